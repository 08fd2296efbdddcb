// Stand-in for the Live2D Cubism SDK's CubismRaycastHit (Live2D.Cubism.Framework.Raycasting), with the barycentric
// hit info the program's raycaster adds.
using Live2D.Cubism.Core;
using UnityEngine;

namespace Live2D.Cubism.Framework.Raycasting
{
    public struct CubismRaycastHit
    {
        public CubismDrawable Drawable;

        public float Distance;

        public Vector3 WorldPosition;

        public Vector3 LocalPosition;

        public CubismRaycaster.CubismRaycastBarycentricHitInfo BarycentricHit;
    }
}
