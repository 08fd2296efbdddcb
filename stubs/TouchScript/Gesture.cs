// Stand-in for TouchScript's Gesture and TransformGesture (TouchScript.Gestures): no touches reach
// them here, so there is nothing to cancel.
using UnityEngine;

namespace TouchScript.Gestures
{
    public partial class Gesture : MonoBehaviour
    {
        public void Cancel()
        {
        }
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    public partial class TransformGesture : Gesture
    {
    }
}
