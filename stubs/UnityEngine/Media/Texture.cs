// Stand-in for the engine's Texture base class and texture enums (UnityEngine): plain values, no GPU.
using System;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, BC7 = 25, ETC2_RGBA8 = 47, ASTC_4x4 = 48, RG16 = 62, R8 = 63
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14,
        RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23,
        RGBAUShort = 24, RG16 = 25, R16 = 28
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public partial class Texture : Object
    {
        protected int texWidth;
        protected int texHeight;

        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

        public virtual int width { get { return texWidth; } set { texWidth = value; } }
        public virtual int height { get { return texHeight; } set { texHeight = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get { return wrapMode; } set { wrapMode = value; } }
        public TextureWrapMode wrapModeV { get { return wrapMode; } set { wrapMode = value; } }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount { get; protected set; } = 1;
        public virtual bool isReadable { get; protected set; } = true;
        protected GraphicsFormat gfxFormat = GraphicsFormat.R8G8B8A8_UNorm;
        public GraphicsFormat graphicsFormat { get { return gfxFormat; } }
        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public uint updateCount { get; private set; }
        public Vector2 texelSize { get { return new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f); } }

        internal virtual Color32[] PixelData { get { return null; } }

        // Nearest-pixel read in texture coordinates (0..1 from the bottom left), used by the Blit/readback stand-ins.
        internal Color32 Sample(float u, float v)
        {
            Color32[] px = PixelData;
            if (px == null || width <= 0 || height <= 0 || px.Length < width * height)
            {
                return new Color32(0, 0, 0, 0);
            }
            int x = Math.Clamp((int)Math.Floor(u * width), 0, width - 1);
            int y = Math.Clamp((int)Math.Floor(v * height), 0, height - 1);
            return px[y * width + x];
        }

        public IntPtr GetNativeTexturePtr()
        {
            return IntPtr.Zero;
        }

        public void IncrementUpdateCount()
        {
            updateCount++;
        }
    }
}
