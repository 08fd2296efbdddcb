// Stand-in for the Live2D Cubism SDK's CubismRaycastable (Live2D.Cubism.Framework.Raycasting): marks a drawable as
// hit-testable.
using UnityEngine;

namespace Live2D.Cubism.Framework.Raycasting
{
    public partial class CubismRaycastable : MonoBehaviour
    {
        public CubismRaycastablePrecision Precision;
    }
}
