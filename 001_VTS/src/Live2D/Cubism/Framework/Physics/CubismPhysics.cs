using System;
using UnityEngine;

namespace Live2D.Cubism.Framework.Physics
{
    /// <summary>
    /// Live2D Physics.
    /// </summary>
    public static class CubismPhysics
    {
        /// <summary>
        /// Threshold of movement.
        /// </summary>
        public const Single MovementThreshold = 0.001f;

        /// <summary>
        /// Global gravity.
        /// </summary>
        public static Vector2 Gravity = Vector2.down;

        /// <summary>
        /// Global wind.
        /// </summary>
        public static Vector2 Wind = Vector2.zero;

        /// <summary>
        /// Global air resistance. The field is static, so one value is shared by every instance and
        /// changing it affects all of them at once.
        /// </summary>
        public static Single AirResistance = 5;

        /// <summary>
        /// Global maximum weight. Like the other settings here, it is static and shared across all
        /// instances.
        /// </summary>
        public static Single MaximumWeight = 100;

        /// <summary>
        /// Whether to ignore Time.deltaTime and use Time.fixedDeltaTime.
        /// </summary>
        public static Boolean UseFixedDeltaTime = false;

        /// <summary>
        /// Whether or not to correct hair swaying along model's rotation.
        /// </summary>
        public static bool UseAngleCorrection = true;

        /// <summary>
        /// Whether physics are frozen
        /// </summary>
        public static int PhysicsFreeze = 1;

        /// <summary>
        /// Physics strength, as configured through the VTS developer API.
        /// </summary>
        public static float PhysicsStrength_API_Override = -1f;

        /// <summary>
        /// Physics wind, as configured through the VTS developer API.
        /// </summary>
        public static float PhysicsWind_API_Override = -1f;
    }
}
