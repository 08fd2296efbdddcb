// Stand-in for the unity.webp package (WebP.Texture2DExt, WebP.Error, WebpImporter): reads the WebP container for
// real (canvas size, animation flag, ANMF frames with their durations); the frames are blank textures of the right
// size because no served package here decodes VP8/VP8L image data.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace WebP
{
    public enum Error
    {
        Success,
        InvalidHeader,
        DecodingError
    }

    public static partial class Texture2DExt
    {
        internal static bool IsWebP(byte[] data)
        {
            return data != null && data.Length >= 30 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WEBP";
        }

        internal static IEnumerable<(string id, int offset, int size)> Chunks(byte[] data, int start, int end)
        {
            for (int at = start; at + 8 <= end;)
            {
                int size = BitConverter.ToInt32(data, at + 4);
                if (size < 0 || at + 8 + size > end)
                {
                    yield break;
                }
                yield return (Encoding.ASCII.GetString(data, at, 4), at + 8, size);
                at += 8 + size + (size & 1);
            }
        }

        static int Read24(byte[] data, int at)
        {
            return data[at] | data[at + 1] << 8 | data[at + 2] << 16;
        }

        internal static Vector2Int ImageSize(byte[] data, string id, int offset)
        {
            switch (id)
            {
                case "VP8X":
                    return new Vector2Int(Read24(data, offset + 4) + 1, Read24(data, offset + 7) + 1);
                case "VP8 ":
                    return new Vector2Int(BitConverter.ToUInt16(data, offset + 6) & 0x3FFF, BitConverter.ToUInt16(data, offset + 8) & 0x3FFF);
                case "VP8L":
                    uint bits = BitConverter.ToUInt32(data, offset + 1);
                    return new Vector2Int((int)(bits & 0x3FFF) + 1, (int)((bits >> 14) & 0x3FFF) + 1);
            }
            return Vector2Int.zero;
        }

        public static Texture2D CreateTexture2DFromWebP(byte[] data, bool mipmap, bool linear, out Error error, Func<int, int, int> scalingFunction = null, bool makeNoLongerReadable = true)
        {
            error = Error.InvalidHeader;
            if (!IsWebP(data))
            {
                return null;
            }
            foreach (var chunk in Chunks(data, 12, data.Length))
            {
                Vector2Int size = ImageSize(data, chunk.id, chunk.offset);
                if (size.x > 0 && size.y > 0)
                {
                    error = Error.Success;
                    return new Texture2D(size.x, size.y, TextureFormat.RGBA32, mipmap, linear);
                }
            }
            error = Error.DecodingError;
            return null;
        }

        public static List<(Texture2D tex, int delay)> LoadTexture2DFromWebP(byte[] data, bool lossless)
        {
            List<(Texture2D tex, int delay)> frames = new List<(Texture2D tex, int delay)>();
            if (!IsWebP(data))
            {
                return frames;
            }
            foreach (var chunk in Chunks(data, 12, data.Length))
            {
                if (chunk.id == "ANMF")
                {
                    int width = Read24(data, chunk.offset + 6) + 1;
                    int height = Read24(data, chunk.offset + 9) + 1;
                    frames.Add((new Texture2D(width, height, TextureFormat.RGBA32, false), Read24(data, chunk.offset + 12)));
                }
            }
            return frames;
        }
    }
}

public static partial class WebpImporter
{
    public static bool isAnimationWebp(byte[] data)
    {
        if (!WebP.Texture2DExt.IsWebP(data))
        {
            return false;
        }
        foreach (var chunk in WebP.Texture2DExt.Chunks(data, 12, data.Length))
        {
            if (chunk.id == "VP8X")
            {
                return (data[chunk.offset] & 0x02) != 0;
            }
        }
        return false;
    }
}
