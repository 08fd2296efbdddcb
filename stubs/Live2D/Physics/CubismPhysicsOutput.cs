// Stand-in for the Live2D Cubism SDK's CubismPhysicsOutput (Live2D.Cubism.Framework.Physics): the parameter a
// physics group writes.
using System;

namespace Live2D.Cubism.Framework.Physics
{
    [Serializable]
    public struct CubismPhysicsOutput
    {
        public string DestinationId;
    }
}
