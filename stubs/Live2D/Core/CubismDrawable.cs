// Stand-in for the Live2D Cubism SDK's CubismDrawable (Live2D.Cubism.Core): an art mesh of the model.
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public partial class CubismDrawable : MonoBehaviour
    {
        public string Id;

        public int UnmanagedIndex;

        public bool IsMasked;

        public bool IsInverted;

        public bool IsDoubleSided;

        public bool MultiplyBlend;

        public CubismDrawable[] Masks = new CubismDrawable[0];

        public Vector3[] VertexPositions = new Vector3[0];

        public Vector2[] VertexUvs = new Vector2[0];

        public int[] Indices = new int[0];

        public int TextureIndex;

        public float Opacity = 1f;
    }
}
