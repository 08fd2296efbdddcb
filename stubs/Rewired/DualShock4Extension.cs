// Stand-in for the controller input library's motion/touch pad extension interface
// (Rewired.ControllerExtensions.IDualShock4Extension). No such controller is present here.
using UnityEngine;

namespace Rewired.ControllerExtensions
{
    public partial interface IDualShock4Extension
    {
        int maxTouches { get; }
        int touchCount { get; }
        int vibrationMotorCount { get; }
        Quaternion GetOrientation();
        void ResetOrientation();
        bool IsTouching(int index);
        int GetTouchId(int index);
        bool GetTouchPosition(int index, out Vector2 position);
        void SetVibration(float leftMotorLevel, float rightMotorLevel, float leftMotorDuration, float rightMotorDuration);
    }
}

namespace Rewired.Interfaces
{
}
