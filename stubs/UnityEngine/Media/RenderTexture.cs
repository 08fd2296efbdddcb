// Stand-in for the engine's RenderTexture and RenderTextureDescriptor (UnityEngine): keeps size, format and
// creation state; a CPU pixel surface stands in for the GPU one (Graphics.Blit copies into it, ReadPixels reads it).
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int mipCount { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public TextureDimension dimension { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }

        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this(width, height, colorFormat, depthBufferBits, 1)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits, int mipCount)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            this.mipCount = mipCount;
            msaaSamples = 1;
            volumeDepth = 1;
            graphicsFormat = RenderTexture.ToGraphicsFormat(colorFormat);
            dimension = TextureDimension.Tex2D;
            sRGB = false;
            useMipMap = false;
            autoGenerateMips = true;
            enableRandomWrite = false;
        }

        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, int depthBufferBits) : this(width, height, RenderTextureFormat.ARGB32, depthBufferBits)
        {
            graphicsFormat = colorFormat;
        }
    }

    public partial class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();
        private RenderTextureFormat colorFormat;
        private bool created;

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool useDynamicScale { get; set; }
        public bool sRGB { get; private set; }
        public int volumeDepth { get; set; } = 1;
        public bool isPowerOfTwo { get { return (width & (width - 1)) == 0 && (height & (height - 1)) == 0; } }
        internal bool isTemporaryInUse;
        private Color32[] surface;

        internal override Color32[] PixelData
        {
            get
            {
                if (surface == null || surface.Length != width * height)
                {
                    surface = new Color32[Math.Max(0, width * height)];
                }
                return surface;
            }
        }

        public RenderTextureFormat format
        {
            get { return colorFormat; }
            set
            {
                colorFormat = value;
                graphicsFormat = ToGraphicsFormat(value);
            }
        }

        public new GraphicsFormat graphicsFormat { get { return gfxFormat; } set { gfxFormat = value; } }

        public RenderTextureDescriptor descriptor
        {
            get
            {
                RenderTextureDescriptor d = new RenderTextureDescriptor(width, height, colorFormat, depth);
                d.graphicsFormat = graphicsFormat;
                d.msaaSamples = antiAliasing;
                d.useMipMap = useMipMap;
                d.autoGenerateMips = autoGenerateMips;
                d.enableRandomWrite = enableRandomWrite;
                d.volumeDepth = volumeDepth;
                d.dimension = dimension;
                return d;
            }
            set
            {
                width = value.width;
                height = value.height;
                colorFormat = value.colorFormat;
                graphicsFormat = value.graphicsFormat;
                depth = value.depthBufferBits;
                antiAliasing = value.msaaSamples;
                useMipMap = value.useMipMap;
                autoGenerateMips = value.autoGenerateMips;
                enableRandomWrite = value.enableRandomWrite;
                volumeDepth = value.volumeDepth;
                dimension = value.dimension;
            }
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, int mipCount) : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            texWidth = width;
            texHeight = height;
            this.depth = depth;
            this.format = format;
            sRGB = readWrite == RenderTextureReadWrite.sRGB;
        }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
            graphicsFormat = format;
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
        }

        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.descriptor)
        {
        }

        internal static GraphicsFormat ToGraphicsFormat(RenderTextureFormat format)
        {
            switch (format)
            {
                case RenderTextureFormat.ARGBFloat:
                    return GraphicsFormat.R32G32B32A32_SFloat;
                case RenderTextureFormat.ARGBHalf:
                case RenderTextureFormat.DefaultHDR:
                    return GraphicsFormat.R16G16B16A16_SFloat;
                case RenderTextureFormat.BGRA32:
                    return GraphicsFormat.B8G8R8A8_UNorm;
                case RenderTextureFormat.R8:
                    return GraphicsFormat.R8_UNorm;
                default:
                    return GraphicsFormat.R8G8B8A8_UNorm;
            }
        }

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }

        public bool IsCreated()
        {
            return created;
        }

        public void DiscardContents()
        {
        }

        public void MarkRestoreExpected()
        {
        }

        public void GenerateMips()
        {
        }

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            foreach (RenderTexture rt in temporaryPool)
            {
                if (!rt.isTemporaryInUse && rt.width == desc.width && rt.height == desc.height && rt.format == desc.colorFormat && rt.depth == desc.depthBufferBits)
                {
                    rt.isTemporaryInUse = true;
                    return rt;
                }
            }
            RenderTexture created = new RenderTexture(desc);
            created.isTemporaryInUse = true;
            created.Create();
            temporaryPool.Add(created);
            return created;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            RenderTextureDescriptor desc = new RenderTextureDescriptor(width, height, format, depthBuffer);
            desc.msaaSamples = antiAliasing;
            return GetTemporary(desc);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format)
        {
            return GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer));
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
            {
                temp.isTemporaryInUse = false;
            }
        }

        static RenderTexture()
        {
            EngineHost.Resetting += ResetStandIn;
        }

        private static void ResetStandIn()
        {
            temporaryPool.Clear();
            active = null;
        }
    }
}
