/*
 * Handles file and folder work for the app. It builds folder paths under a storage root that
 * depends on the platform, and it reads text, bytes and textures through a loader picked per
 * platform. The same loader is handed to Cubism model loading. When a file is not found, both
 * loaders try three paths in turn before throwing FileNotFoundException: the exact path, then the
 * file name with its first letter's case flipped, then a case-insensitive match in the same
 * folder. Two pieces of shared static state sit alongside the loaders: a TextureCache found
 * lazily, and the deleteCPUTextures flag that both loaders read each time they build a texture.
 * The file also has copy, delete, listing and path-comparison helpers, and directory deletion for
 * temporary uploads goes through a check that keeps it inside the storage root.
 */
using Live2D.Cubism.Framework.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;


public static class IOHelper
{
    //Debugging
    const string DEBUG_TAG = "[IOHelper]";
    
    public const string LOADING_FILE_PP_KEY = "vts_currently_loading_file";
    public const string LOADING_FILE_PP_KEY_MODEL = "vts_currently_loading_file_model";
    public const string LOADING_MODEL_PP_KEY = "vts_currently_loading_model";

    public const bool DEBUG_LOAD = false;
    /// <summary>
    /// Extra characters rejected by CheckIfValidFileName, on top of the characters the operating
    /// system reports as invalid in file names.
    /// </summary>
    private static readonly char[] forbiddenFileNameChars = { '\\', '/', '<', '>', '"', '\'', '+', '§' };
    private static bool currentlyLoadingModel = false;
    private static int loadStartIndex = 0;
    private static int loadEndIndex = 0;
    /// <summary>
    /// Both loaders AND this with PlatformHelper.IsDesktop when they create a texture, so mip
    /// chains are only built on desktop platforms.
    /// </summary>
    public static readonly bool useMipMapChain = true;

    /// <summary>
    /// Looked up with FindFirstObjectByType the first time ReadFromTextureCache runs, then reused
    /// for every later call.
    /// </summary>
    private static TextureCache textureCache;

    public static void SetLoadingModel(bool loading)
    {
        currentlyLoadingModel = loading;
    }

    #region Folder and File Paths

    /// <summary>
    /// These names are joined to GetStorageBasePath() by the path getters below. Plugins and
    /// ItemThumbnails are nested under Config, and CustomImageDataThumbnails under Config/Plugins,
    /// rather than sitting at the root.
    /// </summary>
    public static readonly string ModelFolderName = "Live2DModels";
    public static readonly string BackgroundFolderName = "Backgrounds";
    public static readonly string MXTrackerFolderName = "MXTracker";
    public static readonly string BackupFolderName = "Backup";
    public static readonly string PostProcessingFolderName = "Effects";
    public static readonly string ItemFolderName = "Items";
    public static readonly string DragAndDropItemFolderName = "DragAndDropItems";
    public static readonly string ItemScenesFolderName = "ItemScenes";
    public static readonly string LogFolderName = "Logs";
    public static readonly string RecordingsFolderName = "Recordings";
    public static readonly string ConfigFolderName = "Config";
    public static readonly string ItemThumbnailFolderName = "ItemThumbnails";
    public static readonly string WorkshopPreviewsFolderName = "WorkshopPreviews";
    public static readonly string WorkshopCreditsFolderName = "WorkshopCredits";
    public static readonly string TempFolderName = "TempVTSFiles";
    /// <summary>
    /// Prefix, not a full name: ResetTempUploadFolders deletes every direct subfolder of
    /// TempFolderName whose name starts with this text.
    /// </summary>
    public static readonly string TempUploadFolderNameBaseName = "WorkshopUploadTemp";
    public static readonly string PluginsFolderName = "Plugins";
    public static readonly string CustomImageThumbnailFolderName = "CustomImageDataThumbnails";
    public static readonly string LanguageFolderName = "Language";
    public static readonly string EditorAssetsFolderName = "EditorAssets~";

    /// <summary>
    /// Stored without a leading dot because FindAllTranslationFiles builds its search pattern as
    /// "*." plus this value.
    /// </summary>
    public static readonly string JsonExtension = "json";
    public static readonly string CSVExtension = "csv";


    /// <summary>
    /// Unlike the two extensions above, these include the leading dot so they can be used directly
    /// as file-name suffixes.
    /// </summary>
    public static readonly string PNGExtension = ".png";
    public static readonly string Live2DPhysicsFileExtension = ".physics3.json";
    public static readonly string Live2DUserDataFileExtension = ".userdata3.json";

    #endregion

    #region File Operations

    /// <summary>
    /// Checks if a directory exists and creates it if it doesn't already exist. False if something went wrong.
    /// </summary>
    public static bool CreateFolderIfItDoesntExist(this string folderPath)
    {
        // Only IOException is caught and turned into false. Other exception types from
        // CreateDirectory, such as an access error, propagate to the caller.
        if (!Directory.Exists(folderPath))
        {
            try
            {
                Directory.CreateDirectory(folderPath);
            }
            catch (IOException)
            {
                Debug.LogError(DEBUG_TAG + " Could not create directory: " + folderPath);
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Deletes a file if it exists. Returns the file path if it existed, null if it didn't.
    /// </summary>
    public static string DeleteIfExists(string filePath)
    {
        // The path is returned so callers can tell whether anything was deleted; an exception from
        // File.Delete is not caught.
        if (CheckIfFileExists(filePath))
        {
            File.Delete(filePath);
            return filePath;
        }
        return null;
    }

    public static string GetStorageBasePath()
    {
        // Root for every Get...FolderPath method. Non-smartphone platforms use the StreamingAssets
        // path, and smartphones use the persistent data path instead.
        if (!PlatformHelper.IsSmartphone)
        {
            return Application.streamingAssetsPath;
        }
        return Application.persistentDataPath;
    }

    #endregion

    #region File info

    /// <summary>
    /// Gets the size of a file in bytes. Null-safe and returns 0 if file doesn't exist or parameter is empty/null.
    /// </summary>
    public static long GetFileSizeBytes(string fullFilePath)
    {
        // Example: for a missing file this returns 0, so GetFileSizeBytesHumamReadable reports a
        // zero size instead of throwing.
        if (fullFilePath != null && CheckIfFileExists(fullFilePath))
        {
            FileInfo fileInfo = new FileInfo(fullFilePath);

            return fileInfo.Length;
        }

        return 0;
    }

    /// <summary>
    /// Null-safe check if the file is flagged read-only. Also returns true if the file doesn't exist.
    /// </summary>
    public static bool IsReadOnly(string fullFilePath)
    {
        // A missing file counts as read-only here, which is why ExistsAndIsReadOnly checks
        // existence separately.
        if (!CheckIfFileExists(fullFilePath))
        {
            return true;
        }

        FileInfo f = new FileInfo(fullFilePath);
        return f.IsReadOnly;
    }

    /// <summary>
    /// Null-safe check if file exists and is read-only.
    /// </summary>
    public static bool ExistsAndIsReadOnly(string fullFilePath)
    {
        // Unlike IsReadOnly, this returns false for a missing file: it is true only when the path
        // is non-empty, the file exists and its read-only flag is set.
        return StringHelper.IsNotNullOrEmpty(fullFilePath) && CheckIfFileExists(fullFilePath) && IsReadOnly(fullFilePath);
    }

    /// <summary>
    /// Gets the size of a file in a human-readable format. Null-safe and returns "0 B" if file doesn't exist or parameter is empty/null.
    /// </summary>
    public static string GetFileSizeBytesHumamReadable(string fullFilePath)
    {
        return StringHelper.GetHumanReadableFileSizeFromBytes(GetFileSizeBytes(fullFilePath));
    }


    #endregion

    #region Path Searchers

    /// <summary>
    /// None of these getters creates the folder; callers that write into one must call
    /// CreateFolderIfItDoesntExist first.
    /// </summary>
    public static string GetModelFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), ModelFolderName);
    }

    public static string GetConfigFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), ConfigFolderName);
    }

    public static string GetBackupFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), BackupFolderName);
    }

    public static string GetPostProcessingFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), PostProcessingFolderName);
    }

    public static string GetPluginsFolderPath()
    {
        // Resolves to <storage root>/Config/Plugins, not to a Plugins folder at the root.
        return Path.Combine(GetStorageBasePath(), ConfigFolderName, PluginsFolderName);
    }

    public static string GetAPICustomImageDataThumbnailPath()
    {
        // Resolves to <storage root>/Config/Plugins/CustomImageDataThumbnails.
        return Path.Combine(GetStorageBasePath(), ConfigFolderName, PluginsFolderName, CustomImageThumbnailFolderName);
    }

    public static string GetItemThumbnailFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), ConfigFolderName, ItemThumbnailFolderName);
    }

    public static string GetLogFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), LogFolderName);
    }

    public static string GetRecordingsFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), RecordingsFolderName);
    }

    public static string GetEditorAssetsFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), EditorAssetsFolderName);
    }

    public static string GetBackgroundFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), BackgroundFolderName);
    }

    public static string GetWorkshopCreditsFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), WorkshopCreditsFolderName);
    }

    public static string GetMXTrackerPath()
    {
        return Path.Combine(GetStorageBasePath(), MXTrackerFolderName);
    }

    public static string GetLanguageFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), LanguageFolderName);
    }

    public static string GetItemFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), ItemFolderName);
    }

    public static string GetItemScenesFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), ItemScenesFolderName);
    }

    public static string GetWorkshopPreviewsFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), WorkshopPreviewsFolderName);
    }

    public static string GetTempFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), TempFolderName);
    }

    public static string GetDragAndDropItemFolderPath()
    {
        return Path.Combine(GetStorageBasePath(), DragAndDropItemFolderName);
    }

    public static CubismModel3Json.LoadAssetAtPathHandler GetCubismAssetLoadingHandler()
    {
        // The returned delegate matches Cubism's LoadAssetAtPathHandler signature. ReadTextFile,
        // ReadRawFile and ReadTexture2D also call through it, so the capitalization fallbacks
        // apply to them as well. Smartphones read straight from the file system, while other
        // platforms go through UnityWebRequest.
        if (PlatformHelper.IsSmartphone)
        {
            return CubismLoadAssetExternal;
        }
        else
        {
            return CubismLoadAssetFromStreamingAssets;
        }
    }

    public static string GetPathOfFileInModelFolder(params string[] pathElements)
    {
        // Path.Combine throws on a null element, so a null or empty array, or any null entry,
        // returns null instead. Example: ("MyModel", "MyModel.model3.json") gives <storage
        // root>/Live2DModels/MyModel/MyModel.model3.json.
        if (pathElements != null && pathElements.Length > 0 && !pathElements.Any(x => x == null))
        {
            return Path.Combine(GetModelFolderPath(), Path.Combine(pathElements));
        }
        return null;
    }

    public static bool CheckIfFileExists(this string fileName)
    {
        // File.Exists returns false for null, empty or malformed paths rather than throwing, which
        // is why several callers pass unchecked strings here.
        return File.Exists(fileName);
    }

    public static bool CheckIfDirExists(this string directoryName)
    {
        return Directory.Exists(directoryName);
    }

    #endregion

    #region File format readers

    public static string ReadTextFile(string fileName)
    {
        // A missing file returns null here instead of reaching the loader, which would throw
        // FileNotFoundException.
        if (!CheckIfFileExists(fileName))
        {
            return null;
        }

        return (string)GetCubismAssetLoadingHandler().Invoke(typeof(string), fileName);
    }

    public static bool CheckIfValidFileName(string newInput)
    {
        if (newInput == null)
        {
            return false;
        }
        // Trimming happens first, so surrounding spaces are not counted toward the 128-character
        // limit and do not make a name invalid. Examples: " skin " passes as "skin", "a/b" fails
        // on the extra list, and a 129-character name fails on length.
        newInput = newInput.Trim();
        if (StringHelper.IsNullOrEmptyOrWhitespace(newInput) || newInput.Length <= 0)
        {
            return false;
        }
        if (newInput.IndexOfAny(forbiddenFileNameChars) >= 0)
        {
            return false;
        }
        if (newInput.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return false;
        }
        if (newInput.Length > 128)
        {
            return false;
        }
        return true;
    }

    public static string ReadVNetAssetFileAsString(VNetAssetShareResult shareResult, string fileName)
    {
        // Returns null when the share result or name is null, or when the asset has no data at
        // that path. Otherwise the bytes are decoded as UTF-8. Because DEBUG_ASSET_READING is a
        // true constant, every attempt is logged along with its outcome.
        byte[] dataFromAssetAtPath = shareResult == null || fileName == null ? null : shareResult.GetDataFromAssetAtPath(fileName);
        bool success = dataFromAssetAtPath != null;
        string readString = success ? System.Text.Encoding.UTF8.GetString(dataFromAssetAtPath) : null;
        const bool DEBUG_ASSET_READING = true;
        if (DEBUG_ASSET_READING)
        {
            UnityEngine.Debug.Log($"{DEBUG_TAG} Trying to access VNet asset \"{shareResult?.AssetName}\" using file name \"{fileName}\". Result: {(success ? "success" : "failed")}.");
        }
        return readString;
    }

    public static byte[] ReadRawFile(string fileName)
    {
        // Same contract as ReadTextFile: null for a missing file, otherwise the loader's bytes.
        if (!CheckIfFileExists(fileName))
        {
            return null;
        }

        return (byte[])GetCubismAssetLoadingHandler().Invoke(typeof(byte[]), fileName);
    }

    public static void WriteTextFile(string fileName, string text)
    {
        // Creates or overwrites the file; File.WriteAllText writes UTF-8 without a byte-order mark
        // and throws if the directory does not exist.
        File.WriteAllText(fileName, text);
    }

    public static Texture2D ReadTexture2D(string fileName)
    {
        // Each call builds a new Texture2D through the loader; nothing caches it, so the caller
        // owns the result. ReadFromTextureCache is the cached path.
        if (!CheckIfFileExists(fileName))
        {
            return null;
        }
        return (Texture2D)GetCubismAssetLoadingHandler().Invoke(typeof(Texture2D), fileName);
    }

    public static TextureCacheEntry ReadFromTextureCache(string fileName, bool isGif)
    {
        // Requires a TextureCache object to exist in the loaded scene; the lookup happens once and
        // the result is kept in the static field.
        if (textureCache == null)
        {
            textureCache = UnityEngine.Object.FindFirstObjectByType<TextureCache>();
        }
        TextureCacheEntry cached = textureCache.GetCachedTexture(fileName);

        // A hit is returned by file name without touching the disk, so a file changed after its
        // first load keeps its cached texture.
        if (cached != null)
        {
            return cached;
        }

        if (isGif)
        {
            // GIFs are handed to the cache by file name, and the cache does its own reading. Other
            // formats are loaded here first, and a missing non-GIF file passes a null texture to
            // RegisterTexture.
            return textureCache.RegisterTextureGif(fileName);
        }
        else
        {
            Texture2D tex = ReadTexture2D(fileName);
            return textureCache.RegisterTexture(fileName, tex);
        }
    }

    /// <summary>
    /// (Cubism interface pt.1) Reads an asset from a path (StreamingAssets) via Cubism's <see cref="CubismModel3Json.loadAssetAtPathHandler"/> "handler" and casts the result to the specified type as per what Cubism wants to be received. Supports "byte[]", "Text", and <see cref="UnityEngine.Texture2D"/>.
    /// </summary>
    /// <param name="assetType">The expected type of the asset.</param>
    /// <param name="absolutePath">The path to the asset.</param>
    /// <returns>The asset at the specified path, casted to <paramref name="assetType"/>.</returns>
    private static object CubismLoadAssetFromStreamingAssets(Type assetType, string absolutePath)
    {
        string originalPath = absolutePath;
        absolutePath = AddFileToStringIfMac(absolutePath);
        loadStarted(absolutePath);
        UnityWebRequest uwr = UnityWebRequest.Get(absolutePath);
        // The request is polled in a busy loop so that the asset can be returned synchronously, as
        // the Cubism handler signature requires; the calling thread is blocked until the download
        // finishes.
        uwr.SendWebRequest();

        while (!uwr.isDone)
        { }

        if (uwr.responseCode == 404)
        {
            //Cubism assumes first letter of asset as lowercase, returning 404 as file may not exist
            absolutePath = AddFileToStringIfMac(ToggleCapitalizationOfFileName(originalPath));
            uwr = UnityWebRequest.Get(absolutePath);
            uwr.SendWebRequest();
            while (!uwr.isDone)
            { }
            if (uwr.responseCode == 404)
            {
                // The scan uses Directory.GetFiles on the plain original path, so it works on the
                // file system rather than through the web request.
                absolutePath = AddFileToStringIfMac(CheckIfFileExistsAnyCapitalization(originalPath));
                uwr = UnityWebRequest.Get(absolutePath);
                uwr.SendWebRequest();
                while (!uwr.isDone)
                { }
                if (uwr.responseCode == 404)
                {
                    // All three candidates returned 404, so the caller receives
                    // FileNotFoundException; ReadTextFile, ReadRawFile and ReadTexture2D avoid
                    // most of these by checking existence first.
                    loadDone();
                    throw new FileNotFoundException();
                }
            }
        }

        if (assetType == typeof(byte[]))
        {
            loadDone();
            return uwr.downloadHandler.data;
        }
        else if (assetType == typeof(string))
        {
            loadDone();
            return uwr.downloadHandler.text;
        }
        else if (assetType == typeof(Texture2D))
        {
            bool useMipsNow = useMipMapChain && PlatformHelper.IsDesktop;
            // The 4x4 size is only a starting size: LoadImage resizes the texture to the decoded
            // PNG or JPG, and it fills in the mip levels when the texture has a mip chain.
            Texture2D texture = new Texture2D(4, 4, TextureHelper.GetSupportedTextureFormat(), useMipsNow);
            texture.wrapMode = TextureWrapMode.Clamp;

            texture.LoadImage(uwr.downloadHandler.data);

            // With the flag set, Apply releases the CPU-side pixel copy to save memory. After
            // that, the texture cannot be read back with GetPixels or re-encoded. updateMipmaps is
            // false because LoadImage has already produced the mips.
            if (deleteCPUTextures)
            {
                texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            }

            loadDone();
            return texture;
        }
        loadDone();
        // Only byte[], string and Texture2D are supported; any other requested type throws
        // NotSupportedException.
        throw new NotSupportedException();
    }

    /// <summary>
    /// (Cubism interface pt.2) Reads an asset from a path (NOT StreamingAssets) via Cubism's <see cref="CubismModel3Json.loadAssetAtPathHandler"/> "handler" and casts the result to the specified type as per what Cubism wants to be received. Supports "byte[]", "Text", and <see cref="UnityEngine.Texture2D"/>.
    /// </summary>
    /// <param name="assetType">The expected type of the asset.</param>
    /// <param name="absolutePath">The path to the asset.</param>
    /// <returns>The asset at the specified path, casted to <paramref name="assetType"/>.</returns>
    private static object CubismLoadAssetExternal(Type assetType, string absolutePath)
    {
        string originalPath = absolutePath;
        bool fileExists = File.Exists(absolutePath);
        loadStarted(absolutePath);
        if (!fileExists)
        {
            //Cubism assumes first letter of asset as lowercase, returning 404 as file may not exist
            absolutePath = ToggleCapitalizationOfFileName(originalPath);
            fileExists = File.Exists(absolutePath);
        }
        if (!fileExists)
        {
            absolutePath = CheckIfFileExistsAnyCapitalization(originalPath);
            fileExists = File.Exists(absolutePath);
        }

        if (fileExists)
        {
            // The file is read once in full and then converted according to the requested type.
            byte[] rawData = File.ReadAllBytes(absolutePath);

            if (assetType == typeof(byte[]))
            {
                loadDone();
                return rawData;
            }
            else if (assetType == typeof(string))
            {
                loadDone();
                // Decoded as UTF-8; a byte-order mark at the start of the file stays in the string
                // as a U+FEFF character.
                return System.Text.Encoding.UTF8.GetString(rawData);
            }
            else if (assetType == typeof(Texture2D))
            {
                bool useMipsNow = useMipMapChain && PlatformHelper.IsDesktop;
                // The 1x1 size is replaced by LoadImage. Mip and CPU-copy handling match the
                // StreamingAssets loader.
                Texture2D texture = new Texture2D(1, 1, TextureHelper.GetSupportedTextureFormat(), useMipsNow);
                texture.wrapMode = TextureWrapMode.Clamp;

                texture.LoadImage(rawData);

                if (deleteCPUTextures)
                {
                    texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
                }

                loadDone();
                return texture;
            }
            loadDone();
            throw new NotSupportedException();
        }
        loadDone();
        // Neither the exact path nor either capitalization fallback exists.
        throw new FileNotFoundException();
    }

    private static void loadStarted(string filePath)
    {
    }

    private static void loadDone()
    {
    }


    public static byte[] ReadFileFromStreamingAssets(string absolutePath)
    {
        if (PlatformHelper.IsMac)
        {
            absolutePath = AddFileToStringIfMac(absolutePath);
        }

        // On iPhone the read happens outside the try block, so a missing file throws from
        // File.ReadAllBytes instead of returning null as the other platforms do.
        if (PlatformHelper.IsIphone)
        {
            //iOS apps can/have to read from streaming assets locally (doesn't currently work on Android)
            //Note: On iOS, app has to be built with "Data files" option instead of just Scripts
            return File.ReadAllBytes(absolutePath);
        }

        try
        {
            UnityWebRequest uwr = UnityWebRequest.Get(absolutePath);
            uwr.SendWebRequest();
            while (!uwr.isDone)
            { }
            // A 404 is turned into FileNotFoundException only so that the catch below can map it
            // to null; other failed responses return whatever data the download handler holds.
            if (uwr.responseCode == 404)
            {
                throw new FileNotFoundException();
            }

            return uwr.downloadHandler.data;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }

    public static void WriteFile(string absolutePath, byte[] data)
    {
        // FileMode.Create truncates an existing file or creates a new one; the directory must
        // already exist.
        Stream s = File.Open(absolutePath, FileMode.Create, FileAccess.Write);
        s.Write(data, 0, data.Length);
        s.Close();
    }

    public static string AddFileToStringIfMac(string absolutePath)
    {
        // Prefixes the file URI scheme on Mac so that UnityWebRequest treats the absolute path as
        // a local file.
        if (PlatformHelper.IsMac)
        {
            return "file://" + absolutePath;
        }
        return absolutePath;
    }

    public static string[] GetFilesWithExtensionInFolder(string folder, string extension, bool includeSubDir = false)
    {
        // The extension is appended to "*" as given. Examples: ".png" gives "*.png", "" gives "*"
        // (every file, as DeleteFilesWithPrefixInFolder uses it), and ".*" gives "*.*".
        // Directory.GetFiles throws if the folder does not exist.
        string queryExtension = "*" + extension;
        return Directory.GetFiles(folder, queryExtension, includeSubDir ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Returns the full paths of all files in the provided folder that end in any one of the extensions.
    /// </summary>
    public static List<string> GetFilesWithAnyOfTheseExtensionsInFolder(string folder, List<string> extensionList, bool searchSubfoldersRecursive = false)
    {
        // Bad input returns an empty list rather than throwing. That covers a null or empty
        // folder, a folder path of eight characters or fewer, a null or empty extension list, and
        // a folder that does not exist.
        bool invalid = folder == null || StringHelper.IsNullOrEmpty(folder) || folder.Length <= 8 || extensionList == null || extensionList.Count <= 0 || !CheckIfDirExists(folder);
        List<string> newList = new List<string>();
        if (invalid)
        {
            return newList;
        }

        string[] extensionsArray = extensionList.ToArray();
        string[] allFilesInDir = new string[0];

        try
        {
            // Every file is listed and then filtered by suffix in memory, because
            // Directory.GetFiles accepts only one pattern per call.
            allFilesInDir = Directory.GetFiles(folder, "*.*", searchSubfoldersRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
        catch
        {
            // A listing error is logged and leaves the empty array, so the method returns an empty
            // list.
            UnityEngine.Debug.LogError($"{DEBUG_TAG} Failed to read file list.");
        }

        if (allFilesInDir == null || allFilesInDir.Length == 0)
        {
            return newList;
        }

        foreach (var filePath in allFilesInDir)
        {
            // Suffixes are matched by StringHelper.EndsWithAny with
            // StringComparison.InvariantCultureIgnoreCase.
            if (!String.IsNullOrEmpty(filePath) && StringHelper.EndsWithAny(StringComparison.InvariantCultureIgnoreCase, true, filePath, extensionsArray))
            {
                newList.Add(filePath);
            }
        }

        return newList;
    }

    public static void DeleteFilesWithExtensionInFolder(string folder, string extension, bool includeSubDir = false)
    {
        // A null argument or a missing folder makes this do nothing. An empty extension gives the
        // pattern "*", which deletes every file in the folder (and in subfolders if includeSubDir
        // is set).
        if (folder != null && extension != null && CheckIfDirExists(folder))
        {
            string[] files = GetFilesWithExtensionInFolder(folder, extension, includeSubDir);
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Deletes any files in the specified folder with a certain prefix. Null-safe. Returns number of files deleted
    /// </summary>
    public static int DeleteFilesWithPrefixInFolder(string folder, string prefix)
    {
        int filesDeleted = 0;
        if (folder != null && prefix != null && CheckIfDirExists(folder))
        {
            // Prefixes of three characters or fewer delete nothing. Only top-level files are
            // considered, matched case-insensitively on the name without its extension. Example:
            // prefix "temp_" removes "Temp_1.png" but not "a_temp_1.png", while prefix "tmp"
            // removes nothing.
            if (prefix.Length > 3)
            {
                string[] files = GetFilesWithExtensionInFolder(folder, "");
                foreach (var file in files)
                {
                    if (file != null && file.Length > 0)
                    {
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);

                        if (fileNameWithoutExtension != null && fileNameWithoutExtension.Length > 0 && fileNameWithoutExtension.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                        {
                            File.Delete(file);
                            ++filesDeleted;
                        }
                    }
                }
            }
        }

        return filesDeleted;
    }

    #endregion

    #region Template expansion - Localization
    private static string ToggleCapitalizationOfFileName(string originalPath)
    {
        // Returns string.Empty for blank input. The loaders then fail the existence check on that
        // empty path and move on to the next fallback.
        if (string.IsNullOrWhiteSpace(originalPath) || string.IsNullOrEmpty(originalPath))
        {
            return string.Empty;
        }

        string newPath = originalPath;

        string fileName = Path.GetFileName(originalPath);
        string directory = Path.GetDirectoryName(originalPath);

        string newPathFileName = fileName;

        if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrEmpty(originalPath))
        {
            return originalPath;
        }

        char firstChar = (char)fileName[0];
        // Only a basic Latin first letter is flipped, and only that one character changes.
        // Example: ".../textures/texture_00.png" becomes ".../textures/Texture_00.png". Any other
        // first character leaves the name as it was, recombined with its directory.
        if (StringHelper.IsBasicLetter(firstChar))
        {
            if (StringHelper.IsLowercaseLatinLetter(firstChar))
            {
                newPathFileName = fileName.First().ToString().ToUpperInvariant() + fileName.Substring(1);
            }
            else if (StringHelper.IsUppercaseLatinLetter(firstChar))
            {
                newPathFileName = fileName.First().ToString().ToLowerInvariant() + fileName.Substring(1);
            }
        }

        newPath = Path.Combine(directory, newPathFileName);
        // The warning is logged on every call, including when the name was left unchanged.
        Debug.LogWarning($"FileNotFoundException while loading file.\nDid not find file:  \"{originalPath}\"\nTrying alternative: \"{newPath}\"");
        return newPath;
    }

    private static string CheckIfFileExistsAnyCapitalization(string originalPath)
    {
        if (String.IsNullOrWhiteSpace(originalPath) || String.IsNullOrEmpty(originalPath))
        {
            return String.Empty;
        }

        // Lists every file in the original path's folder, using the pattern "*.*", so the match is
        // limited to that same directory.
        string[] filesInFolder = GetFilesWithExtensionInFolder(Path.GetDirectoryName(originalPath), ".*");

        string orignalFileName = null;

        foreach (string file in filesInFolder)
        {
            Debug.Log("Comparing (case-insensitive):\n\"" + originalPath + "\"\n\"" + file + "\"");
            // Full paths are compared ignoring case, and the first match in listing order wins.
            if (file.Equals(originalPath, StringComparison.InvariantCultureIgnoreCase))
            {
                orignalFileName = file;
                break;
            }
        }

        bool success = (orignalFileName != null);

        // On smartphones the candidate is checked again with File.Exists before it is accepted.
        if (success && PlatformHelper.IsSmartphone)
        {
            success = File.Exists(orignalFileName);
        }

        if (success)
        {
            Debug.Log($"FileNotFoundException while loading file including alternative capitalization, but found candidate in same folder.\nOriginal (not found):  \"{originalPath}\"\nFound in same folder: \"{orignalFileName}\"");
            return orignalFileName;
        }
        else
        {
            Debug.LogWarning("FileNotFoundException while loading file including alternative capitalization. Also found no other candidates in same folder.");
            // Returning the unchanged original path makes the caller's final existence check or
            // request fail, and that failure is what produces FileNotFoundException.
            return originalPath;
        }
    }

    /// <summary>
    /// Searches for all localization files in the Language directory.
    /// </summary>
    /// <param name="json">If true, returns Json files if false CSV</param>
    /// <returns></returns>
    public static List<string> FindAllTranslationFiles(bool json)
    {
        string languageFolderPath = IOHelper.GetLanguageFolderPath();
        // The folder is created first so that Directory.GetFiles does not throw on a fresh
        // install; files are collected from all subfolders.
        IOHelper.CreateFolderIfItDoesntExist(languageFolderPath);
        string type = "*." + (json ? IOHelper.JsonExtension : IOHelper.CSVExtension);

        List<string> allCandidateFiles = Directory.GetFiles(languageFolderPath, type, SearchOption.AllDirectories)
                .Where(fileName => !fileName.EndsWith("Readme.csv", StringComparison.InvariantCultureIgnoreCase)).Where(fileName => !fileName.EndsWith("Language Codes.csv", StringComparison.InvariantCultureIgnoreCase)).ToList();

        List<string> list = new List<string>();

        string englishLocFile = string.Empty;
        //put the English translation file  first.
        foreach (string fileName in allCandidateFiles)
        {
            // A file whose path contains the English localization file name is held back and
            // inserted at index 0 after the loop. If several paths match, only the last one is
            // kept, and the earlier ones are left out of the result entirely.
            if (StringHelper.ContainsMatchInsensitive(fileName, "VTS Community Localization - English.csv"))
            {
                englishLocFile = fileName;
            }
            else
            {
                list.Add(fileName);
            }
        }

        if (StringHelper.IsNullOrEmptyOrWhitespace(englishLocFile))
        {
            // The error is logged but the list is still returned, without an English entry.
            Debug.LogError($"[LOC] Fatal error: English translation file not found! Make sure \"VTS Community Localization - English.csv\" exists in the \"Language\" folder.");
        }
        else
        {
            list.Insert(0, englishLocFile);
        }

        return list;
    }
    #endregion

    #region Template expansion - Item Switches
    /// <summary>
    /// Converts a JSON dictionary into a regular imtemID:Status dictionary.<br></br>
    /// Example input:<br></br>
    /// <code> <![CDATA[[{ "Key" : "foo", "Value" : "1" }, { "Key" : "bar", "Value" : "0" }]]]> </code><br></br>
    /// Example output:<br></br>
    /// <code> <![CDATA[{  "foo" => 1, "bar" => 0 }]]> </code>
    /// </summary>
    /// <param name="tupleList">Input JSON dictionary</param>
    /// <returns>Regular C# dictionary</returns> 
    public static Dictionary<string, float> DictFromJSONDict(List<StringFloatTuple> tupleList)
    {
        if (tupleList == null || tupleList.IsEmpty())
        {
            return new Dictionary<string, float>();
        }
        // ToDictionary throws ArgumentException on a repeated ID and ArgumentNullException on a
        // null ID, so input with duplicate IDs does not load here.
        return tupleList.ToDictionary(tuple => tuple.ID, tuple => tuple.Value);
    }

    /// <summary>
    /// Converts a C# dictionary into a JSON-friendly version<br></br>
    /// Example input:<br></br>
    /// <code> <![CDATA[{  "foo" => 1, "bar" => 0 }]]> </code><br></br>
    /// Example output:<br></br>
    /// <code> <![CDATA[[{ "Key" : "foo", "Value" : "1" }, { "Key" : "bar", "Value" : "0" }]]]> </code><br></br>
    /// </summary>
    /// <param name="dict">Input C# dict</param>
    /// <returns>JSON "dictionary"</returns>
    public static List<StringFloatTuple> JSONDictFromDict(Dictionary<string, float> dict)
    {
        List<StringFloatTuple> resultDict = new List<StringFloatTuple>();
        if (dict != null && dict.Count > 0)
        {
            foreach (var iter in dict)
            {
                // Null keys are skipped. Entries keep the dictionary's enumeration order, which
                // DictFromJSONDict does not depend on.
                if (iter.Key != null)
                    resultDict.Add(new StringFloatTuple(iter.Key, iter.Value));
            }
        }
        return resultDict;
    }
    #endregion

    #region Copy File

    /// <summary>
    /// Copies information from one File to another. This is non-buffered. Null-safe, creates necessary file path of target, ensures the directory of the target file path exists.
    /// </summary>
    public static bool CopyFileAndCreateDirsIfRequired(string fromAbsolutePath, string toAbsolutePath, bool overwrite, List<System.Tuple<string, string>> replacements = null)
    {
        var doReplacements = replacements != null && replacements.Count >= 1;

        // This returns false when either path is blank or the source file is missing. It also
        // returns false when the target has no directory part: for example, a bare "out.txt"
        // yields an empty directory name.
        if (fromAbsolutePath != null && toAbsolutePath != null && !StringHelper.IsNullOrEmptyOrWhitespace(fromAbsolutePath) && !StringHelper.IsNullOrEmptyOrWhitespace(toAbsolutePath) && File.Exists(fromAbsolutePath))
        {
            string directoryName = Path.GetDirectoryName(toAbsolutePath);

            if (directoryName != null && !StringHelper.IsNullOrEmptyOrWhitespace(directoryName))
            {
                Directory.CreateDirectory(directoryName);

                if (!doReplacements)
                {
                    // Without replacements this is a plain File.Copy, which throws IOException if
                    // the target exists and overwrite is false.
                    File.Copy(fromAbsolutePath, toAbsolutePath, overwrite);
                }
                else
                {
                    // With replacements and overwrite false, an existing target is left untouched,
                    // yet the method still returns true.
                    if (overwrite || (!overwrite && !CheckIfFileExists(toAbsolutePath)))
                    {
                        // The source is read through ReadTextFile and therefore through the
                        // platform loader, not File.ReadAllText.
                        string text = ReadTextFile(fromAbsolutePath);

                        foreach (var item in replacements)
                        {
                            if (item.Item1 != null && item.Item2 != null)
                            {
                                // Replacements run in list order, each on the output of the
                                // previous one. Example: [("a","b"), ("b","c")] turns "a" into
                                // "c". Pairs with a null side are skipped.
                                text = text.Replace(item.Item1, item.Item2);
                            }
                        }

                        WriteTextFile(toAbsolutePath, text);
                    }
                }

                return true;
            }
        }

        return false;
    }

    public static void CopyAllFilesWithExtensionFromToKeepRelative(string baseDirFrom, string baseDirTo, string extension, bool overwrite, List<System.Tuple<string, string>> replacements = null, string debugTagOverride = DEBUG_TAG)
    {
        // A null or blank tag falls back to DEBUG_TAG so that log lines always carry a prefix.
        if (debugTagOverride == null || StringHelper.IsNullOrEmptyOrWhitespace(debugTagOverride))
        {
            debugTagOverride = DEBUG_TAG;
        }

        if (baseDirFrom == null || baseDirTo == null || extension == null || StringHelper.IsNullOrEmptyOrWhitespace(baseDirFrom) || StringHelper.IsNullOrEmptyOrWhitespace(baseDirTo) || StringHelper.IsNullOrEmptyOrWhitespace(extension))
        {
            UnityEngine.Debug.LogError(debugTagOverride + " CopyAllFilesWithExtensionFromToKeepRelative(...) called with invalid parameters.");
        }
        else
        {
            // Listing is recursive. A missing source folder makes Directory.GetFiles throw here,
            // because this call sits outside the per-file try block.
            var entireFolder = GetFilesWithExtensionInFolder(baseDirFrom, extension, true);

            if (entireFolder != null && entireFolder.Length > 0)
            {
                foreach (var item in entireFolder)
                {
                    if (item != null && File.Exists(item))
                    {
                        // Keeps the folder layout. Example: with baseDirFrom "/src" and baseDirTo
                        // "/dst", "/src/sub/a.json" is copied to "/dst/sub/a.json", and missing
                        // folders under "/dst" are created by CopyFileAndCreateDirsIfRequired.
                        var relativePath = PathExtensions.GetRelativePath(baseDirFrom, item);

                        if (relativePath != null && !StringHelper.IsNullOrEmptyOrWhitespace(relativePath))
                        {
                            var debugDestPath = Path.Combine(baseDirTo, relativePath);

                            try
                            {
                                if (!CopyFileAndCreateDirsIfRequired(item, debugDestPath, overwrite, replacements))
                                {
                                    // A false return is turned into an exception so that it is
                                    // logged the same way as a real copy failure; the loop then
                                    // carries on with the next file.
                                    throw new Exception("CopyFileAndCreateDirsIfRequired(...) returned false.");
                                }
                            }
                            catch (Exception e)
                            {
                                UnityEngine.Debug.LogError(debugTagOverride + " Failed to copy file. Source: \"" + item + "\". Destination: \"" + debugDestPath + "\". Reason: \"" + e.Message + "\".");
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Delete Directory Trees For Workshop Thumbnails

    public static string GetLastFolderNameInPath(string fileOrFolderPath)
    {
        if (fileOrFolderPath == null || StringHelper.IsNullOrEmptyOrWhitespace(fileOrFolderPath))
        {
            return string.Empty;
        }

        DirectoryInfo di = new DirectoryInfo(fileOrFolderPath);
        string dirPath = di.FullName;

        var isDir = Directory.Exists(dirPath);

        // An existing directory yields its own name, and anything else is treated as a file path,
        // which yields the name of its parent folder. Examples: "/a/b/c.txt" gives "b", "/a/b"
        // gives "b" when that directory exists, and "a" when it does not.
        if (isDir)
        {
            return new DirectoryInfo(fileOrFolderPath).Name;
        }
        else
        {
            return new DirectoryInfo(Path.GetDirectoryName(dirPath)).Name;
        }
    }

    public static void ResetTempUploadFolders()
    {
        string[] allDirsInTempFolder;

        try
        {
            var tempFolder = GetTempFolderPath();
            // A missing temp folder means there is nothing to delete, so the loop gets an empty
            // array instead of letting GetDirectories throw.
            allDirsInTempFolder = CheckIfDirExists(tempFolder) ? Directory.GetDirectories(tempFolder) : new string[0];
        }
        catch
        {
            WorkshopHelper.LogError($"Failed to get list of temporary Workshop upload folders.");
            return;
        }

        foreach (var dirPath in allDirsInTempFolder)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(dirPath);
                var createdTempDirPath = di.FullName;

                var exactTempFolderRelativeDirName = GetLastFolderNameInPath(createdTempDirPath);

                // Only direct subfolders whose names start with TempUploadFolderNameBaseName are
                // removed, so other content in the temp folder survives.
                if (Directory.Exists(createdTempDirPath) && exactTempFolderRelativeDirName.StartsWith(TempUploadFolderNameBaseName))
                {
                    WorkshopHelper.Log($"Deleting temporary upload directory \"{exactTempFolderRelativeDirName}\": {createdTempDirPath}");
                    DeleteDirIfInBaseStoragePath(createdTempDirPath);
                }
            }
            catch
            {
                WorkshopHelper.LogError($"Failed to delete temporary upload directory: {dirPath}");
                // A failure on one folder is logged and does not stop the remaining deletions.
                continue;
            }
        }
    }

    public static bool DeleteDirIfInBaseStoragePath(string dirToDelete)
    {
        string baseStoragePath = new DirectoryInfo(GetStorageBasePath()).FullName;
        string absoluteDirPath = new DirectoryInfo(dirToDelete).FullName;

        // Both paths are first expanded to full form, so relative segments such as ".." cannot
        // carry the target out of the storage root.
        bool isLegitFileDeletionRequest = IsSubfolderAnyDepth(baseStoragePath, absoluteDirPath);

        if (isLegitFileDeletionRequest)
        {
            // Deletes recursively. The storage root itself is never deleted, because
            // IsSubfolderAnyDepth requires the child path to be strictly longer than the parent.
            Directory.Delete(absoluteDirPath, true);
        }
        else
        {
            Debug.LogError($"[Critical] App attempted to delete file outside of permitted directory.");
        }

        return isLegitFileDeletionRequest;
    }

    public static bool IsSubfolderAnyDepth(string parentPath, string childPath)
    {
        if (parentPath == null || childPath == null || StringHelper.IsNullOrEmptyOrWhitespace(parentPath) || StringHelper.IsNullOrEmptyOrWhitespace(childPath))
        {
            return false;
        }

        var parentNormalized = Path.GetFullPath(parentPath);
        var childNormalized = Path.GetFullPath(childPath);
        // Both paths are made absolute and then compared as plain string prefixes with
        // String.StartsWith. Example: parent "/data" with child "/data/x" gives true, while parent
        // "/data" with child "/data" gives false because the lengths are equal.
        return parentNormalized.Length < childNormalized.Length && childNormalized.StartsWith(parentNormalized);
    }

    #endregion

    public static void CopyFilesRecursively(string sourcePath, string targetPath, Func<string, bool> fileExtensionWhitelist = null)
    {
        // Fixes two options for IOExtensions.CopyFilesRecursively: existing files are always
        // overwritten, and files are copied rather than symlinked. The optional predicate is
        // passed through unchanged.
        IOExtensions.CopyFilesRecursively(sourcePath, targetPath, overwriteExisting: true, useSymlinks: false, fileExtensionWhitelist: fileExtensionWhitelist);
    }

    public static void CopyFile(this string sourcePath, string targetPath)
    {
        // Always overwrites an existing target.
        IOExtensions.CopyFile(sourcePath, targetPath, overwrite: true);
    }

    internal static string FindFirstPNGOrJPGInFolder(string path)
    {
        // PNGs take priority over JPGs. "First" means the first entry in Directory.GetFiles'
        // order, which is not guaranteed to be sorted. A missing folder throws.
        var files = GetFilesWithExtensionInFolder(path, ".png");
        if (files.Count() > 0)
        {
            return files[0];
        }
        else
        {
            var filesJpg = GetFilesWithExtensionInFolder(path, ".jpg");
            if (filesJpg.Count() > 0)
            {
                return filesJpg[0];
            }
        }

        return null;
    }

    /// <summary>
    /// Null-safe path equality test
    /// </summary>
    public static bool PathEquals(string path1, string path2)
    {
        if (path1 == null || path2 == null)
        {
            return false;
        }

        // Compares full paths ignoring case. A trailing separator makes paths differ: "/a/b/" is
        // not equal to "/a/b".
        return Path.GetFullPath(path1).Equals(Path.GetFullPath(path2), StringComparison.OrdinalIgnoreCase);
    }

    public static string MakeRelativePath(string fromPath, string toPath)
    {
        String relativePath = null;

        if (fromPath != null && toPath != null)
        {
            try
            {
                // Uri treats fromPath as a folder only when it ends in a separator. Example: from
                // "C:\a\b\" to "C:\a\b\c\d.txt" gives "c\d.txt", but from "C:\a\b" it gives
                // "b\c\d.txt".
                Uri fromUri = new Uri(fromPath);
                Uri toUri = new Uri(toPath);

                // When the two URIs have different schemes, no relative form exists, so the target
                // is returned unchanged.
                if (fromUri.Scheme != toUri.Scheme)
                { return toPath; }

                // MakeRelativeUri escapes characters such as spaces (%20), and UnescapeDataString
                // turns them back before separators are converted for file paths.
                relativePath = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());

                if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                {
                    relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                }
            }
            catch
            {
                // A path that Uri cannot parse, such as a bare relative path, makes the method
                // return null.
                relativePath = null;
            }
        }
        return relativePath;
    }

    public static string NormalizeAndLowercasePath(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        // Produces a comparison key: a full path with forward slashes, no trailing slash,
        // lowercased. Example: "C:\Models\Foo\" becomes "c:/models/foo". Null or empty input
        // returns an empty string.
        return Path.GetFullPath(path)
                   .Replace('\\', '/')
                   .TrimEnd('/')
                   .ToLowerInvariant().Trim();
    }

    public static void DeleteCPUTextureWhenLoading(bool deleteCPU)
    {
        // Takes effect only for textures that the loaders create after this call; textures already
        // loaded keep their current readability.
        deleteCPUTextures = deleteCPU;
    }

    /// <summary>
    /// Defaults to true, so loaded textures drop their CPU copy unless
    /// DeleteCPUTextureWhenLoading(false) is called before loading.
    /// </summary>
    private static bool deleteCPUTextures = true;

    public static bool PathContainsStreamingAssetsSubstring(string pathToCheck)
    {
        // Looks for "StreamingAssets" anywhere in the path via
        // StringHelper.ContainsCaseInsensitive, so the text also matches inside a longer folder or
        // file name.
        return pathToCheck != null && StringHelper.ContainsCaseInsensitive(pathToCheck, "StreamingAssets");
    }
}
