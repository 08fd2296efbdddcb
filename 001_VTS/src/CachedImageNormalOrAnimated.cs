using System.Collections.Generic;
using System.IO;
using System.Linq;
using ThreeDISevenZeroR.UnityGifDecoder;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A still or animated (GIF/frame list) image kept in a static cache by its URL, path or name.
/// </summary>
public class CachedImageNormalOrAnimated
{
    private const float DEFAULT_FRAME_SECONDS = 0.1f;

    private static readonly Dictionary<string, CachedImageNormalOrAnimated> cache = new Dictionary<string, CachedImageNormalOrAnimated>();

    public string Identifier { get; private set; }
    public bool valid { get; private set; }
    public bool animated { get; private set; }
    public Sprite mainSprite { get; private set; }

    private readonly List<Sprite> frames = new List<Sprite>();
    private readonly List<float> frameEndTimes = new List<float>();

    public CachedImageNormalOrAnimated(string identifier, List<Sprite> sprites)
    {
        Identifier = identifier;
        if (sprites != null)
        {
            foreach (Sprite sprite in sprites.Where(s => s != null))
            {
                addFrame(sprite, DEFAULT_FRAME_SECONDS);
            }
        }
        finish();
    }

    private void addFrame(Sprite sprite, float seconds)
    {
        frames.Add(sprite);
        frameEndTimes.Add((frameEndTimes.Count > 0 ? frameEndTimes[frameEndTimes.Count - 1] : 0f) + Mathf.Max(seconds, 0.01f));
    }

    private void addFrame(Texture2D texture, float seconds)
    {
        addFrame(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)), seconds);
    }

    private void finish()
    {
        valid = frames.Count > 0;
        animated = frames.Count > 1;
        mainSprite = valid ? frames[0] : null;
    }

    private void addFromBytes(byte[] bytes, Texture2D decodedStill)
    {
        if (bytes != null && bytes.Length > 6 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
        {
            using (GifStream gif = new GifStream(bytes))
            {
                while (gif.HasMoreData)
                {
                    if (gif.CurrentToken == GifStream.Token.Image)
                    {
                        var image = gif.ReadImage();
                        Texture2D frame = new Texture2D(gif.Header.width, gif.Header.height, TextureFormat.ARGB32, false);
                        frame.SetPixels32(image.colors);
                        frame.Apply();
                        addFrame(frame, image.SafeDelaySeconds);
                    }
                    else
                    {
                        gif.SkipToken();
                    }
                }
            }
        }
        else if (decodedStill != null)
        {
            addFrame(decodedStill, DEFAULT_FRAME_SECONDS);
        }
        else if (bytes != null)
        {
            Texture2D still = new Texture2D(2, 2);
            if (still.LoadImage(bytes))
            {
                addFrame(still, DEFAULT_FRAME_SECONDS);
            }
        }
        finish();
    }

    public Sprite GetForTime(float time)
    {
        if (!valid)
        {
            return null;
        }
        if (!animated)
        {
            return mainSprite;
        }
        float loopTime = Mathf.Repeat(time, frameEndTimes[frameEndTimes.Count - 1]);
        for (int i = 0; i < frames.Count; i++)
        {
            if (loopTime < frameEndTimes[i])
            {
                return frames[i];
            }
        }
        return frames[frames.Count - 1];
    }

    public static bool HasValidInCache(string identifier)
    {
        return identifier != null && cache.TryGetValue(identifier, out var found) && found.valid;
    }

    public static CachedImageNormalOrAnimated CreateOrGetCached(string url, DownloadHandlerTexture handler)
    {
        if (HasValidInCache(url) || handler == null)
        {
            return cache.TryGetValue(url, out var found) ? found : null;
        }
        CachedImageNormalOrAnimated image = new CachedImageNormalOrAnimated(url, null);
        image.addFromBytes(handler.data, null);
        return store(image);
    }

    public static CachedImageNormalOrAnimated CreateOrGetCachedFromFilePath(string path)
    {
        if (HasValidInCache(path))
        {
            return cache[path];
        }
        CachedImageNormalOrAnimated image = new CachedImageNormalOrAnimated(path, null);
        if (File.Exists(path))
        {
            image.addFromBytes(File.ReadAllBytes(path), null);
        }
        return store(image);
    }

    public static CachedImageNormalOrAnimated CreateOrGetCachedFromTexture(string name, List<Texture2D> textures)
    {
        if (HasValidInCache(name))
        {
            return cache[name];
        }
        CachedImageNormalOrAnimated image = new CachedImageNormalOrAnimated(name, null);
        if (textures != null)
        {
            foreach (Texture2D texture in textures.Where(t => t != null))
            {
                image.addFrame(texture, DEFAULT_FRAME_SECONDS);
            }
        }
        image.finish();
        return store(image);
    }

    private static CachedImageNormalOrAnimated store(CachedImageNormalOrAnimated image)
    {
        if (image.valid)
        {
            cache[image.Identifier] = image;
        }
        return image;
    }

    public static int GetCurrentCacheSize()
    {
        return cache.Count;
    }

    public static Dictionary<string, CachedImageNormalOrAnimated> GetFullCache_EDITOR_ONLY_DO_NOT_LEAK_OBJECTS()
    {
        return cache;
    }

    public static void ClearCache()
    {
        cache.Clear();
    }
}
