using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TextureCache : MonoBehaviour
{    
    /// <summary>
    /// Only mirrors cacheSize for display in the inspector; it is not read for any limit.
    /// </summary>
    [SerializeField]
    private int cacheSizeMax = -1;
    /// <summary>
    /// Starts at the smartphone default; Awake replaces it only on smartphone or desktop, so any
    /// other platform keeps 32.
    /// </summary>
    private int cacheSize = TEXTURE_CACHE_SIZE_DEFAULT_SMARTPHONE;
    public const int TEXTURE_CACHE_SIZE_DEFAULT_PC = 512;
    public const int TEXTURE_CACHE_SIZE_MIN_PC = 512;
    const int TEXTURE_CACHE_SIZE_MAX_PC = 2048;
    public const int TEXTURE_CACHE_SIZE_DEFAULT_SMARTPHONE = 32;
    const int TEXTURE_CACHE_SIZE_MIN_SMARTPHONE = 32;
    const int TEXTURE_CACHE_SIZE_MAX_SMARTPHONE = 256;
    private Dictionary<string, TextureCacheEntry> textureCache = new Dictionary<string, TextureCacheEntry>();
    [SerializeField]
    private List<TextureCacheEntry> cachedItems = new List<TextureCacheEntry>();
    [SerializeField]
    private int cacheItemCounter;

    /// <summary>
    /// read config and set texture cache size.
    /// </summary>
    private void Awake()
    {
        if (PlatformHelper.IsSmartphone)
        {
            // The configured value is clamped, for example a setting of 1000 on a smartphone
            // becomes 256, and 10 becomes 32.
            cacheSize = ConfigManager.GetInt(ConfigManager.C_TEXTURE_CACHE_SIZE_SMARTPHONE, TEXTURE_CACHE_SIZE_DEFAULT_SMARTPHONE).ClampBetween(TEXTURE_CACHE_SIZE_MIN_SMARTPHONE, TEXTURE_CACHE_SIZE_MAX_SMARTPHONE);
        }
        else if (PlatformHelper.IsDesktop)
        {
            cacheSize = ConfigManager.GetInt(ConfigManager.C_TEXTURE_CACHE_SIZE_PC, TEXTURE_CACHE_SIZE_DEFAULT_PC).ClampBetween(TEXTURE_CACHE_SIZE_MIN_PC, TEXTURE_CACHE_SIZE_MAX_PC);
        }
        cacheSizeMax = cacheSize;
        Debug.Log(string.Format("[Texture Cache] Cache size set to {0}.", cacheSize));
    }

    /// <summary>
    /// will return a CachedTexture with a reference count incremented by one. caller MUST call RemoveReference after using it, or this entry will never be freed.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public TextureCacheEntry GetCachedTexture(string fileName)
    {
        // Entries holding neither a static texture nor GIF frames are treated as misses. A miss
        // returns null and adds no reference.
        if (fileName != null && !StringHelper.IsNullOrEmptyOrWhitespace(fileName) && textureCache.TryGetValue(fileName, out TextureCacheEntry textureCacheEntry) && textureCacheEntry != null)
        {
            if (textureCacheEntry.Dirty)
            {
                textureCache.Remove(fileName);
                updateCacheCount();
                return null;
            }
            if (textureCacheEntry.CachedTexture != null || textureCacheEntry.CachedTexturesGif != null)
            {
                textureCacheEntry.LastAccessed = Time.time;
                textureCacheEntry.AddReference();
                updateCacheCount();
                return textureCacheEntry;
            }
        }
        return null;
    }

    public void FileInItemFolderChanged(string fullPathOfChangedFile)
    {
        // Invalidate disposes the entry at once if it has no references; otherwise it is disposed
        // when its last reference is removed.
        if(textureCache != null && textureCache.TryGetValue(fullPathOfChangedFile, out TextureCacheEntry textureCacheEntry))
        {
            if(textureCacheEntry != null)
            {
                textureCacheEntry.Invalidate();
            }
        }
    }

    /// <summary>
    /// Evicts before adding, then returns the entry with one reference already held for the caller.
    /// Adding an existing fileName throws, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    public TextureCacheEntry RegisterTexture(string fileName, Texture2D textureToCache)
    {
        removeCacheEntryIfFull();

        TextureCacheEntry textureCacheEntry = new TextureCacheEntry
        {
            TextureCache = this,
            LastAccessed = Time.time,
            CachedTexture = textureToCache,
            Name = fileName
        };
        // The pivot is the center of the texture, at (0.5, 0.5).
        Sprite spriteData = Sprite.Create(textureToCache, new Rect(0.0f, 0.0f, textureToCache.width, textureToCache.height), new Vector2(0.5f, 0.5f));
        textureCacheEntry.CachedSprite = spriteData;

        textureCacheEntry.AddReference();

        textureCache.Add(fileName, textureCacheEntry);

        updateCacheCount();

        return textureCacheEntry;
    }

    /// <summary>
    /// Disposing and removing go together, so the dictionary never keeps a destroyed entry.
    /// </summary>
    public void DisposeOfDirtyTextureCacheEntry(TextureCacheEntry textureCacheEntry)
    {
        textureCacheEntry.Dispose();
        if (textureCache.TryGetValue(textureCacheEntry.Name, out TextureCacheEntry currentEntry) && currentEntry == textureCacheEntry)
        {
            textureCache.Remove(textureCacheEntry.Name);
        }
    }

    /// <summary>
    /// The GIF lists start empty and are filled by the caller; until a texture is added,
    /// GetCachedTexture treats the entry as a miss.
    /// </summary>
    public TextureCacheEntry RegisterTextureGif(string fileName)
    {
        removeCacheEntryIfFull();

        TextureCacheEntry textureCacheEntry = new TextureCacheEntry
        {
            TextureCache = this,
            LastAccessed = Time.time,
            Name = fileName,
            CachedSpritesGif = new List<Sprite>(),
            CachedTexturesGif = new List<Texture2D>(),
            CachedGifFrameTimes = new List<float>()
        };

        textureCacheEntry.AddReference();

        textureCache.Add(fileName, textureCacheEntry);

        updateCacheCount();

        return textureCacheEntry;
    }

    /// <summary>
    /// update the ordered entry list and the entry counter shown in the inspector
    /// </summary>
    private void updateCacheCount()
    {
        // Ordered from oldest to newest access, for inspector display only.
        List<TextureCacheEntry> orderedCache = textureCache.Values.OrderBy(x => x.LastAccessed).ToList();
        cachedItems = orderedCache;
        cacheItemCounter = textureCache.Count;
    }

    /// <summary>
    /// Remove item from long pool if too big
    /// </summary>
    private void removeCacheEntryIfFull()
    {
        // The loop evicts the least recently accessed unreferenced entry each time until the count
        // drops below cacheSize. If every entry is referenced it stops, so the cache can grow past
        // cacheSize.
        while (textureCache.Count >= cacheSize)
        {
            // The index bound uses textureCache.Count, which matches the snapshot length because
            // nothing is removed before the break.
            TextureCacheEntry[] orderedCache = textureCache.Values.OrderBy(x => x.LastAccessed).ToArray();
            bool entryActuallyRemoved = false;
            for (int i = 0; i < textureCache.Count; i++)
            {
                if (!orderedCache[i].HasReferences())
                {
                    orderedCache[i].Dispose();
                    textureCache.Remove(orderedCache[i].Name);
                    entryActuallyRemoved = true;
                    break;
                }
            }
            if (!entryActuallyRemoved)
            {
                break;
            }
        }
        updateCacheCount();
    }

    private void OnDestroy()
    {
        clearCache();
    }

    /// <summary>
    /// remove all cached entries. destroy unmanaged resources created with Unity methods.
    /// </summary>
    private void clearCache()
    {
        // The entries are copied to a list first so the dictionary is not iterated while it is
        // cleared. Referenced entries are destroyed too, because the owner is being destroyed.
        textureCache.ToList().ForEach(entry => { entry.Value?.Dispose(); });
        textureCache.Clear();
        updateCacheCount();
    }
}

[System.Serializable]
public class TextureCacheEntry
{
    public string Name;
    public string CacheEntryID = string.Empty;
    public int ReferenceCounter;
    public bool Dirty;
    public Texture2D CachedTexture;
    public List<Texture2D> CachedTexturesGif;
    public Sprite CachedSprite;
    public List<Sprite> CachedSpritesGif;
    public List<float> CachedGifFrameTimes;
    public float LastAccessed;
    public TextureCache TextureCache;

    public TextureCacheEntry()
    {
        CacheEntryID = HashHelper.GetRandomUUID(true);
    }

    /// <summary>
    /// mark the cached texture as dirty due to a file change.
    /// If nothing references it anymore, it is disposed right away, otherwise when the last reference is removed.
    /// </summary>
    public void Invalidate()
    {
        Dirty = true;

        if (!HasReferences())
        {
            TextureCache.DisposeOfDirtyTextureCacheEntry(this);
        }
    }

    /// <summary>
    /// Dispose destroys all unmanaged textures. Only safe to dispose if not referenced anymore, because it destroys all referenced textures.
    /// </summary>
    public void Dispose()
    {
        // -1 sorts a disposed entry before any live one when ordering by LastAccessed.
        LastAccessed = -1;

        if (CachedTexture != null)
        {
            Object.Destroy(CachedTexture);
            CachedTexture = null;
        }

        if (CachedSprite != null)
        {
            Object.Destroy(CachedSprite);
            CachedSprite = null;
        }

        // The GIF lists keep the destroyed objects, which then compare equal to null in Unity;
        // only the frame times are cleared.
        if (CachedTexturesGif != null && CachedTexturesGif.Count > 0)
        {
            foreach (Texture2D toDestroy in CachedTexturesGif.ToArray())
            {
                Object.Destroy(toDestroy);
            }
        }

        if (CachedSpritesGif != null && CachedSpritesGif.Count > 0)
        {
            foreach (Sprite toDestroy in CachedSpritesGif.ToArray())
            {
                Object.Destroy(toDestroy);
            }
        }

        if (CachedGifFrameTimes != null)
        {
            CachedGifFrameTimes.Clear();
        }
    }

    /// <summary>
    /// Be very careful to make sure this is called for every object that uses a given texture cache entry.
    /// </summary>
    public void AddReference()
    {
        ReferenceCounter += 1;
    }

    /// <summary>
    /// Be very careful to make sure this is called for every object that uses a given texture cache entry.
    /// </summary>
    public void RemoveReference()
    {
        // Nothing stops the count from dropping below zero. A dirty entry is disposed as soon as
        // the count reaches zero or below.
        ReferenceCounter -= 1;

        if (!HasReferences() && Dirty)
        {
            TextureCache.DisposeOfDirtyTextureCacheEntry(this);
        }
    }

    public bool HasReferences()
    {
        return ReferenceCounter > 0;
    }
}
