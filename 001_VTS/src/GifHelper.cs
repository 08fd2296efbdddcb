using UnityEngine;

/// <summary>
/// Checks GIF data that plugins send as custom item images.
/// </summary>
public static class GifHelper
{
    /// <summary>
    /// Walks the GIF blocks and returns a texture of the GIF's size when the data is a complete GIF within the
    /// size and frame limits, else null. The GIF bytes themselves are what gets stored, so the pixels stay blank.
    /// </summary>
    public static Texture2D CheckIfGifValidForAPILoadAndGetFirstFrameIfSo(byte[] gif, int minWidth, int maxWidth, int minHeight, int maxHeight, int maxFrames)
    {
        if (gif == null || gif.Length < 14 || gif[0] != 'G' || gif[1] != 'I' || gif[2] != 'F')
        {
            return null;
        }
        int width = gif[6] | (gif[7] << 8);
        int height = gif[8] | (gif[9] << 8);
        if (width < minWidth || width > maxWidth || height < minHeight || height > maxHeight)
        {
            return null;
        }
        int pos = 13 + colorTableSize(gif[10]);
        int frames = 0;
        while (pos < gif.Length && gif[pos] != 0x3B)
        {
            if (gif[pos] == 0x21)
            {
                pos += 2;
            }
            else if (gif[pos] == 0x2C && pos + 10 < gif.Length)
            {
                frames++;
                pos += 11 + colorTableSize(gif[pos + 9]);
            }
            else
            {
                return null;
            }
            while (pos < gif.Length && gif[pos] != 0)
            {
                pos += gif[pos] + 1;
            }
            pos++;
        }
        if (pos >= gif.Length || frames < 1 || frames > maxFrames)
        {
            return null;
        }
        return new Texture2D(width, height);
    }

    private static int colorTableSize(byte packed)
    {
        return (packed & 0x80) != 0 ? 3 * (1 << ((packed & 7) + 1)) : 0;
    }
}
