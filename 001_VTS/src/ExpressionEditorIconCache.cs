/*
 * Loads the PNG files found in a model's folder into textures once, keyed by model kind, model ID
 * and file name, and hands them back when a section icon is asked for by name.
 * CacheAllIconsForModel collects candidate paths, skips any path already tried, and passes each
 * one through load128Texture, which rejects files by byte size and pixel size.
 * GetIconTextureForSectionWithName builds the same key from the section name, so it returns
 * something only after a caching pass for that model. clearCache destroys every texture and
 * forgets every tried path, so the next caching pass reads all files again.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;

public class ExpressionEditorIconCache : SingletonMonoBehaviour<ExpressionEditorIconCache>
{
    private const string LOG_TAG = "[ExpressionEditorIconCache]";

    /// <summary>
    /// Maps keys built by getKeyForModelAndSection to loaded textures; only textures that passed
    /// every check are stored.
    /// </summary>
    private Dictionary<string, Texture2D> iconCache = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Every path ever handed to a load attempt, whether or not it succeeded.
    /// </summary>
    private HashSet<string> loadedFilePaths = new HashSet<string>();

    private const bool USE_MIPMAPS_FOR_ICONS = true;

    // Both width and height have to be greater than these limits
    private const int MIN_ICON_SIZE_PIXELS = 16;
    // Both width and height have to be less than these limits
    public const int MAX_ICON_SIZE_PIXELS = 128;

    // Just for cleanliness
    private const int HARD_LIMIT_CACHE_SIZE = 2048;

    public const int KB_LIMIT_ICON = 100;

    void Awake()
    {
        InitializeSingleton(this);
    }

    public void CacheAllIconsForModel(VTubeStudioModel vtsModel)
    {
        // A null model or null ModelJSON both end in a null path and an error log.
        string path = vtsModel == null || vtsModel.ModelJSON == null ? null : vtsModel.ModelJSON.FilePath;

        if (path == null)
        {
            Debug.LogError(LOG_TAG + " Cannot cache icons for null model or model with null JSON.");
            return;
        }

        // Icons are searched under the directory of the model's JSON file; the next check rejects
        // a directory of five characters or fewer, or one without StreamingAssets in it, compared
        // ignoring case.
        path = Path.GetDirectoryName(path);

        // CHECK that model path exists and is valid
        if (path.Length <= 5 || !path.ContainsCaseInsensitive("StreamingAssets")) // may be too small a path for possible C:/ condition
        {
            Debug.LogError(LOG_TAG + " Invalid model path: " + path);
            return;
        }

        // Loading stops only when Count is above 2048; the same check runs before each load in the
        // loop, so a cache at exactly 2048 entries takes one more icon and stops at 2049.
        if (iconCache.Count > HARD_LIMIT_CACHE_SIZE)
        {
            Debug.LogWarning(LOG_TAG + " Cache full. Will not load any more icons.");
            return;
        }


        // Get all file paths that match required conditions:
        string[] PNGs = IOHelper.GetFilesWithExtensionInFolder(path, ".png", true);

        List<string> matchingFilePaths = new List<string>();

        // A null result is treated as no files found.
        if (PNGs == null)
        {
            PNGs = new string[] { };
        }

        // Null entries and names that don't end in .png once trimmed, compared ignoring case, are
        // blanked and skipped; the rest go into matchingFilePaths.
        for (int i = 0; i < PNGs.Length; i++)
        {
            if (PNGs[i] == null)
            {
                PNGs[i] = string.Empty;
                continue;
            }

            string filename = Path.GetFileName(PNGs[i]);
            if (filename == null || !filename.Trim().EndsWith(".png", System.StringComparison.InvariantCultureIgnoreCase))
            {
                PNGs[i] = string.Empty;
                continue;
            }

            matchingFilePaths.Add(PNGs[i]);
            // file may exist but not be in an ExpressionEditor FolderName
        }

        int totalIconsFound = matchingFilePaths.Count;

        if (totalIconsFound <= 0)
        {
            Debug.Log(LOG_TAG + " No section header icons found for model.");
            return; // no matching paths found
        }

        Debug.Log(LOG_TAG + $" Found {totalIconsFound} section header icon{totalIconsFound.Plural()} for model.");

        int newItemsLoaded = 0;

        foreach (var filePath in matchingFilePaths)
        {
            if (filePath == null || loadedFilePaths.Contains(filePath))
            {
                continue;
            }

            if (iconCache.Count > HARD_LIMIT_CACHE_SIZE)
            {
                Debug.LogWarning(LOG_TAG + " Cache full. Will not load any more icons.");
                return;
            }

            // The path is recorded before the key check and the load, so a file that fails to load
            // is not tried again until clearCache empties loadedFilePaths.
            loadedFilePaths.Add(filePath);

            string filename = Path.GetFileName(filePath);

            if (filename.IsNullOrEmptyOrWhitespace())
            {
                continue;
            }

            string keyname = getKeyForModelAndSection(vtsModel, filename);
            if (keyname == null)
            {
                continue;
            }

            // The key leaves out the folder, so two PNGs with the same file name in different
            // subfolders of one model share a key and only the first to load is kept.
            if (iconCache.ContainsKey(keyname))
            {
                continue; // already cached icon
            }

            Texture2D texture = load128Texture(filePath);

            if (texture != null)
            {
                iconCache[keyname] = texture;
                newItemsLoaded += 1;
            }
        }

        if (newItemsLoaded > 0)
        {
            Debug.Log(LOG_TAG + $" Loaded {newItemsLoaded} new section header icon{newItemsLoaded.Plural()} for model.");
        }
        else
        {
            Debug.Log(LOG_TAG + $" No new section header icons loaded for model. All icons already cached in memory.");
        }
    }

    /// <summary>
    /// The section name takes the place of the file name in the key, so a lookup hits only when it
    /// equals a cached icon's file name, .png included, after trimming and lowercasing; any missing
    /// input or key gives null.
    /// </summary>
    public Texture2D GetIconTextureForSectionWithName(VTubeStudioModel vtsModel, string sectionName)
    {
        if (iconCache.Count == 0)
        {
            return null;
        }

        if (vtsModel == null || sectionName == null || sectionName.IsNullOrEmptyOrWhitespace())
        {
            return null;
        }

        string keyname = getKeyForModelAndSection(vtsModel, sectionName);

        if (keyname != null && iconCache.TryGetValue(keyname, out var result) && result != null)
        {
            return result;
        }

        return null;
    }

    private Texture2D load128Texture(string path)
    {
        if (path == null || !File.Exists(path))
        {
            return null;
        }

        // File size check
        FileInfo file = new FileInfo(path);
        // Files larger than the KB_LIMIT_ICON kilobyte limit plus one byte are rejected before any
        // bytes are read.
        long cutoff = ByteHelper.KilobytesToBytes(KB_LIMIT_ICON) + 1;
        if (file == null || file.Length > cutoff)
        {
            return null;
        }

        try
        {
            byte[] fileData = File.ReadAllBytes(path);

            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, USE_MIPMAPS_FOR_ICONS);
            // (initializing with a small size is required for some reason, otherwise icons will be weird colors)

            bool isLoaded = texture.LoadImage(fileData);

            // The texture is destroyed when the bytes can't be decoded, so no unused Texture2D is
            // left behind.
            if (!isLoaded)
            {
                Object.Destroy(texture);
                return null;
            }

            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            // have to call .Apply() after changing texture properties
            // passing updateMipmaps true is required for icon to be visible AND maintain mipmaps
            bool makeNoLongerReadable = USE_MIPMAPS_FOR_ICONS;
            // With makeNoLongerReadable true the CPU copy of the pixels is released, so pixels
            // can't be read back from the returned texture.
            texture.Apply(updateMipmaps: true, makeNoLongerReadable: makeNoLongerReadable);

            // texture width and height will be overwritten by image load, so we check it after loading
            if (texture.width < MIN_ICON_SIZE_PIXELS || texture.width > MAX_ICON_SIZE_PIXELS || texture.height < MIN_ICON_SIZE_PIXELS || texture.height > MAX_ICON_SIZE_PIXELS)
            {
                // remove texture
                Object.Destroy(texture);
                return null;
            }

            // Reaching here means both sides lie between 16 and 128 pixels inclusive: 128x64
            // passes, while 8x8 or 256x256 was destroyed above.
            return texture;
        }
        catch
        {
            // Any exception, such as a failed file read, gives null, the same as a rejected icon.
            return null;
        }
    }

    private string getKeyForModelAndSection(VTubeStudioModel vtsModel, string fileName)
    {
        if (vtsModel == null || fileName == null || vtsModel.ModelJSON == null || vtsModel.ModelJSON.ModelID == null ||
            fileName.IsNullOrEmptyOrWhitespace())
        {
            return null;
        }

        // Example: a model (not an item) with ID " AbC " and file "Face.PNG" gives
        // "model_abc_face.png".
        return (vtsModel.IsItem() ? "item_" : "model_") + vtsModel.ModelJSON.ModelID.TrimAndLower() + "_" + fileName.TrimAndLower();
    }

    private void OnApplicationQuit()
    {
        // Only in the editor is the cache cleared and its textures destroyed on quit.
        if (Application.isEditor)
        {
            clearCache();
        }
    }

    [EditorCools.Button]
    private void clearCache()
    {
        if (iconCache == null || iconCache.Count <= 0)
        {
            Debug.Log(LOG_TAG + $" Clearing section header icon cache... Cache was already empty.");
            return;
        }

        int totalItems = iconCache.Count;
        Debug.Log(LOG_TAG + $" Clearing section header icon cache... Cleared {totalItems} texture{totalItems.Plural()}.");

        foreach (var kvp in iconCache)
        {
            if (kvp.Value != null)
            {
                Object.Destroy(kvp.Value);
            }
        }

        // Both collections are emptied together, so a later CacheAllIconsForModel call treats
        // every file as new.
        iconCache.Clear();
        loadedFilePaths.Clear();
    }
}
