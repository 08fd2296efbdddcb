// Stand-in for the Live2D Cubism SDK's CubismPart (Live2D.Cubism.Core).
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public partial class CubismPart : MonoBehaviour
    {
        public string Id;

        public float Opacity = 1f;
    }
}
