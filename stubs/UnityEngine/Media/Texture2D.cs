// Stand-in for the engine's Texture2D (UnityEngine): a CPU pixel buffer (row 0 = bottom) that keeps its size,
// format and pixels; Apply/Compress do nothing since there is no GPU.
using System;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        private Color32[] pixelStore;
        private Texture2D pixelOwner;

        // Instantiate copies a texture member-wise; the copy takes its own pixel array on first use.
        private Color32[] pixels
        {
            get
            {
                if (!ReferenceEquals(pixelOwner, this))
                {
                    pixelStore = (Color32[])pixelStore?.Clone();
                    pixelOwner = this;
                }
                return pixelStore;
            }
            set
            {
                pixelStore = value;
                pixelOwner = this;
            }
        }
        private static Texture2D white;
        private static Texture2D black;

        public TextureFormat format { get; private set; }
        public bool alphaIsTransparency { get; set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            Allocate(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            format = textureFormat;
            mipmapCount = Math.Max(1, mipCount);
            Allocate(width, height);
        }

        public Texture2D(int width, int height, GraphicsFormat graphicsFormat, TextureCreationFlags flags) : this(width, height, TextureFormat.RGBA32, false, false)
        {
        }

        public static Texture2D whiteTexture
        {
            get { return white ??= Filled(new Color32(255, 255, 255, 255)); }
        }

        public static Texture2D blackTexture
        {
            get { return black ??= Filled(new Color32(0, 0, 0, 255)); }
        }

        private static Texture2D Filled(Color32 c)
        {
            Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            Array.Fill(t.pixels, c);
            return t;
        }

        private void Allocate(int w, int h)
        {
            texWidth = Math.Max(0, w);
            texHeight = Math.Max(0, h);
            pixels = new Color32[texWidth * texHeight];
        }

        internal void SetDecoded(int w, int h, Color32[] data, TextureFormat fmt)
        {
            texWidth = w;
            texHeight = h;
            pixels = data;
            format = fmt;
        }

        internal Color32[] RawPixels { get { return pixels; } }

        internal override Color32[] PixelData { get { return pixels; } }

        public override int width { get { return texWidth; } set { throw new NotSupportedException("Texture2D width is read-only"); } }
        public override int height { get { return texHeight; } set { throw new NotSupportedException("Texture2D height is read-only"); } }

        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            Allocate(width, height);
            return true;
        }

        public bool Resize(int width, int height)
        {
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            return Reinitialize(width, height, format, hasMipMap);
        }

        public void Apply()
        {
            IncrementUpdateCount();
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            IncrementUpdateCount();
        }

        public void Compress(bool highQuality)
        {
        }

        private int Index(int x, int y)
        {
            if (texWidth == 0 || texHeight == 0)
            {
                return -1;
            }
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % texWidth) + texWidth) % texWidth;
                y = ((y % texHeight) + texHeight) % texHeight;
            }
            else
            {
                x = Math.Clamp(x, 0, texWidth - 1);
                y = Math.Clamp(y, 0, texHeight - 1);
            }
            return y * texWidth + x;
        }

        private static Color ToColor(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        private static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }

        public Color GetPixel(int x, int y)
        {
            int i = Index(x, y);
            return i < 0 ? new Color(0, 0, 0, 0) : ToColor(pixels[i]);
        }

        public Color GetPixel(int x, int y, int mipLevel)
        {
            return GetPixel(x, y);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            return GetPixel((int)Math.Floor(u * texWidth), (int)Math.Floor(v * texHeight));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= texWidth || y >= texHeight)
            {
                return;
            }
            pixels[y * texWidth + x] = ToColor32(color);
        }

        public void SetPixel(int x, int y, Color color, int mipLevel)
        {
            SetPixel(x, y, color);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0, 0, texWidth, texHeight);
        }

        public Color[] GetPixels(int miplevel)
        {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    result[row * blockWidth + col] = ToColor(pixels[(y + row) * texWidth + x + col]);
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            SetPixels(0, 0, texWidth, texHeight, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    pixels[(y + row) * texWidth + x + col] = ToColor32(colors[row * blockWidth + col]);
                }
            }
        }

        public Color32[] GetPixels32(int miplevel = 0)
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            if (colors == null || colors.Length < pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel = 0)
        {
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(colors, row * blockWidth, pixels, (y + row) * texWidth + x, blockWidth);
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Color32[] src = RenderTexture.active != null ? RenderTexture.active.PixelData : null;
            if (src == null)
            {
                return;
            }
            int srcW = RenderTexture.active.width, srcH = RenderTexture.active.height;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx >= 0 && sy >= 0 && sx < srcW && sy < srcH && dx >= 0 && dy >= 0 && dx < texWidth && dy < texHeight)
                    {
                        pixels[dy * texWidth + dx] = src[sy * srcW + sx];
                    }
                }
            }
        }

        private int BytesPerPixel()
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.R8:
                    return 1;
                case TextureFormat.RGB24:
                    return 3;
                default:
                    return 4;
            }
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel();
            if (data == null || data.Length < pixels.Length * bpp)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.Alpha8:
                        pixels[i] = new Color32(255, 255, 255, data[o]);
                        break;
                    case TextureFormat.R8:
                        pixels[i] = new Color32(data[o], 0, 0, 255);
                        break;
                    case TextureFormat.RGB24:
                        pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                        break;
                    case TextureFormat.ARGB32:
                        pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                        break;
                    case TextureFormat.BGRA32:
                        pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                        break;
                    default:
                        pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                        break;
                }
            }
        }

        public void LoadRawTextureData(IntPtr data, int size)
        {
            byte[] bytes = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, size);
            LoadRawTextureData(bytes);
        }

        public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct
        {
            LoadRawTextureData(System.Runtime.InteropServices.MemoryMarshal.AsBytes(data.AsSpan()).ToArray());
        }

        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel();
            byte[] data = new byte[pixels.Length * bpp];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.Alpha8:
                        data[o] = c.a;
                        break;
                    case TextureFormat.R8:
                        data[o] = c.r;
                        break;
                    case TextureFormat.RGB24:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                        break;
                    case TextureFormat.ARGB32:
                        data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b;
                        break;
                    case TextureFormat.BGRA32:
                        data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a;
                        break;
                    default:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
                        break;
                }
            }
            return data;
        }

        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            byte[] raw = GetRawTextureData();
            T[] items = new T[raw.Length / System.Runtime.CompilerServices.Unsafe.SizeOf<T>()];
            System.Runtime.InteropServices.MemoryMarshal.AsBytes(items.AsSpan()).Fill(0);
            raw.AsSpan(0, items.Length * System.Runtime.CompilerServices.Unsafe.SizeOf<T>()).CopyTo(System.Runtime.InteropServices.MemoryMarshal.AsBytes(items.AsSpan()));
            return new NativeArray<T>(items, Allocator.None);
        }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            return new Texture2D(width, height, format, mipChain, linear);
        }

        public void UpdateExternalTexture(IntPtr nativeTex)
        {
        }
    }
}
