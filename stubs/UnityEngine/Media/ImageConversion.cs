// Stand-in for the engine's ImageConversion (UnityEngine): LoadImage reads PNG, JPEG, GIF and BMP sizes and decodes
// 8-bit PNG pixels (zlib via System.IO.Compression; other pixels stay grey; undecodable data leaves the texture as it
// was); EncodeToPNG writes a valid PNG. EncodeToJPG returns PNG bytes
// (no JPEG encoder here), which image readers accept by their signature.
using System;
using System.IO;
using System.IO.Compression;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public static partial class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] crcTable;

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length < 10)
            {
                return false;
            }
            try
            {
                if (StartsWith(data, PngSignature))
                {
                    return DecodePng(tex, data);
                }
                int w, h;
                if (data[0] == 0xFF && data[1] == 0xD8 && JpegSize(data, out w, out h))
                {
                    return Placeholder(tex, w, h, TextureFormat.RGB24);
                }
                if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
                {
                    return Placeholder(tex, data[6] | data[7] << 8, data[8] | data[9] << 8, TextureFormat.RGBA32);
                }
                if (data[0] == 'B' && data[1] == 'M' && data.Length >= 26)
                {
                    return Placeholder(tex, BitConverter.ToInt32(data, 18), Math.Abs(BitConverter.ToInt32(data, 22)), TextureFormat.RGBA32);
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException)
            {
            }
            return false;
        }

        private static bool Placeholder(Texture2D tex, int w, int h, TextureFormat format)
        {
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            Color32[] px = new Color32[w * h];
            Array.Fill(px, new Color32(128, 128, 128, 255));
            tex.SetDecoded(w, h, px, format);
            return true;
        }

        private static bool StartsWith(byte[] data, byte[] prefix)
        {
            return data.AsSpan().StartsWith(prefix);
        }

        private static int BigEndian(byte[] d, int o)
        {
            return d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3];
        }

        private static bool JpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF)
                {
                    i++;
                    continue;
                }
                byte marker = d[i + 1];
                if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i++;
                    continue;
                }
                int len = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }

        private static bool DecodePng(Texture2D tex, byte[] data)
        {
            int pos = 8;
            int w = 0, h = 0, depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = BigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (type == "IHDR")
                {
                    w = BigEndian(data, body);
                    h = BigEndian(data, body + 4);
                    depth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "PLTE")
                {
                    palette = data.AsSpan(body, len).ToArray();
                }
                else if (type == "tRNS")
                {
                    trns = data.AsSpan(body, len).ToArray();
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, body, len);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = body + len + 4;
            }
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            if ((depth != 8 && depth != 16) || interlace != 0)
            {
                return Placeholder(tex, w, h, TextureFormat.RGBA32);
            }
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0)
            {
                return false;
            }
            int bpp = channels * depth / 8;
            int stride = w * bpp;
            byte[] raw = new byte[h * (stride + 1)];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0)
                {
                    read += n;
                }
                if (read < raw.Length)
                {
                    throw new InvalidDataException("PNG image data is truncated");
                }
            }
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            Color32[] px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int rowStart = y * (stride + 1);
                byte filter = raw[rowStart];
                Unfilter(filter, raw.AsSpan(rowStart + 1, stride), cur, prev, bpp);
                int outRow = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    px[outRow + x] = PngPixel(cur, x * bpp, depth / 8, colorType, palette, trns);
                }
                (prev, cur) = (cur, prev);
            }
            tex.SetDecoded(w, h, px, colorType == 2 && trns == null ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            return true;
        }

        private static void Unfilter(byte filter, ReadOnlySpan<byte> src, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < src.Length; i++)
            {
                int a = i >= bpp ? cur[i - bpp] : 0;
                int b = prev[i];
                int c = i >= bpp ? prev[i - bpp] : 0;
                int v = src[i];
                switch (filter)
                {
                    case 1: v += a; break;
                    case 2: v += b; break;
                    case 3: v += (a + b) >> 1; break;
                    case 4: v += Paeth(a, b, c); break;
                }
                cur[i] = (byte)v;
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static Color32 PngPixel(byte[] row, int o, int step, int colorType, byte[] palette, byte[] trns)
        {
            switch (colorType)
            {
                case 0:
                {
                    byte g = row[o];
                    byte a = trns != null && trns.Length >= 2 && (trns[0] << 8 | trns[1]) == (step == 1 ? g : (row[o] << 8 | row[o + 1])) ? (byte)0 : (byte)255;
                    return new Color32(g, g, g, a);
                }
                case 2:
                    return new Color32(row[o], row[o + step], row[o + 2 * step], 255);
                case 3:
                {
                    int idx = row[o];
                    byte a = trns != null && idx < trns.Length ? trns[idx] : (byte)255;
                    return palette != null && idx * 3 + 2 < palette.Length
                        ? new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], a)
                        : new Color32(0, 0, 0, a);
                }
                case 4:
                    return new Color32(row[o], row[o], row[o], row[o + step]);
                default:
                    return new Color32(row[o], row[o + step], row[o + 2 * step], row[o + 3 * step]);
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            return EncodePng(tex.RawPixels, tex.width, tex.height);
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToPNG(tex);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            return EncodeToPNG(tex);
        }

        public static NativeArray<byte> EncodeNativeArrayToPNG<T>(NativeArray<T> input, GraphicsFormat format, uint width, uint height, uint rowBytes = 0) where T : struct
        {
            byte[] bytes = System.Runtime.InteropServices.MemoryMarshal.AsBytes(input.AsSpan()).ToArray();
            Color32[] px = new Color32[width * height];
            for (int i = 0; i < px.Length && i * 4 + 3 < bytes.Length; i++)
            {
                px[i] = new Color32(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]);
            }
            return new NativeArray<byte>(EncodePng(px, (int)width, (int)height), Allocator.Persistent);
        }

        public static NativeArray<byte> EncodeNativeArrayToJPG<T>(NativeArray<T> input, GraphicsFormat format, uint width, uint height, uint rowBytes = 0, int quality = 75) where T : struct
        {
            return EncodeNativeArrayToPNG(input, format, width, height, rowBytes);
        }

        private static byte[] EncodePng(Color32[] px, int w, int h)
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[w * 4 + 1];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = px[y * w + x];
                        int o = 1 + x * 4;
                        row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b; row[o + 3] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(PngSignature, 0, 8);
            byte[] ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, w);
            WriteBigEndian(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteBigEndian(byte[] d, int o, int v)
        {
            d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc32(head.AsSpan(4, 4), 0xFFFFFFFFu);
            crc = Crc32(body, crc) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        private static uint Crc32(ReadOnlySpan<byte> data, uint crc)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            foreach (byte b in data)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
