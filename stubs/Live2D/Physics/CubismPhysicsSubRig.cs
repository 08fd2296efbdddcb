// Stand-in for the Live2D Cubism SDK's CubismPhysicsSubRig (Live2D.Cubism.Framework.Physics) as the program's
// physics customisation uses it: one physics group with its strength, wind and world-space multipliers.
using System;
using UnityEngine;

namespace Live2D.Cubism.Framework.Physics
{
    [Serializable]
    public partial class CubismPhysicsSubRig
    {
        public string SubRig_ID;

        public string SubRig_Name;

        public bool SubRig_HasName
        {
            get { return !string.IsNullOrWhiteSpace(SubRig_Name); }
        }

        public CubismPhysicsOutput[] Output = new CubismPhysicsOutput[0];

        public float Customization_PhysicsStrength = 1f;

        public float Customization_PhysicsStrength_Override = -1f;

        public float Customization_WindStrength = 1f;

        public float Customization_WindStrength_Override = -1f;

        public float Customization_WorldSpacePhysics = 1f;

        [NonSerialized]
        public CubismPhysicsRig Rig;

        [NonSerialized]
        public MonoBehaviour MovementTracker;

        [NonSerialized]
        public MonoBehaviour VTSModel;
    }
}
