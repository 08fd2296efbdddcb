// Stand-in for the Live2D Cubism SDK's CubismRenderer (Live2D.Cubism.Rendering): holds a drawable's mesh, texture,
// colours and sorting order; nothing is drawn.
using UnityEngine;

namespace Live2D.Cubism.Rendering
{
    public partial class CubismRenderer : MonoBehaviour
    {
        public Mesh Mesh;

        public MeshRenderer MeshRenderer;

        public Texture2D MainTexture;

        public Color Color = Color.white;

        public Color MultiplyColor = Color.white;

        public Color ScreenColor = Color.black;

        public bool OverwriteFlagForDrawableMultiplyColors;

        public bool OverwriteFlagForDrawableScreenColors;

        public int LocalSortingOrder;
    }
}
