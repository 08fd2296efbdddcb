// Stand-in for the Live2D Cubism SDK's CubismMaskTexture (Live2D.Cubism.Rendering.Masking): the shared mask
// texture's settings; no render target is drawn.
using UnityEngine;

namespace Live2D.Cubism.Rendering.Masking
{
    public partial class CubismMaskTexture : ScriptableObject
    {
        private static CubismMaskTexture globalMaskTexture;

        public static CubismMaskTexture GlobalMaskTexture
        {
            get { return globalMaskTexture ??= CreateInstance<CubismMaskTexture>(); }
        }

        public int Size = 1024;

        public int Subdivisions = 3;

        public int Channels
        {
            get { return 4; }
        }

        private int sourceCount;

        public void SetSizeAndSubdivs(int size, int subdivisions)
        {
            Size = size;
            Subdivisions = subdivisions;
        }

        public int GetSourceCount()
        {
            return sourceCount;
        }

        public void RefreshRenderTexture()
        {
        }
    }
}
