/*
 * Keeps an in-memory cache of decoded AudioClips and tracks entry count and size in public fields.
 * Each entry is keyed by its lowercased normalized file path, by a built-in sound name, or by a
 * V-Net sound ID hex string. Start deletes leftover temp sound files, registers the inspector's
 * built-in clips, and schedules startUserSoundPreload. That method collects sound files from the
 * folders of recently used models and items. Update then drives checkPreload, which loads those
 * files one at a time until a file, memory or time limit is reached. GetCachedOrLoadAsync is the
 * loader for files on disk, while SaveAssetSounds decodes sounds from downloaded V-Net assets
 * through temp files and stores them under their sound ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


//
// Caching of sound files from model folders and V-Net downloads

public class SoundDatabase : SingletonMonoBehaviour<SoundDatabase>
{
    private const string LOG_TAG = "[SoundDatabase]";
    /// <summary>
    /// Built-in sounds get database keys made from this prefix plus their clip name, so they share
    /// the same string-keyed dictionary as file paths and V-Net IDs.
    /// </summary>
    private const string BUILT_IN_SOUND_FILE_PREFIX = "VTS_BuiltInSound_";


    /// <summary>
    /// Used both for folder scans and, through the lazily built array below, for IsSoundFile;
    /// matching is by file ending.
    /// </summary>
    public static readonly List<string> SUPPORTED_SOUND_FILE_EXTENSION_LIST = new List<string>
    {
        ".mp3",
        ".wav",
        ".ogg",
    };

    /// <summary>
    /// Filled from the list on the first IsSoundFile call and reused afterwards, so later changes
    /// to the list do not reach IsSoundFile.
    /// </summary>
    private static string[] SUPPORTED_SOUND_FILE_EXTENSION_ARRAY = null;


    /// <summary>
    /// Static, so every instance and every caller shares one cache. Keys are lowercased normalized
    /// paths for disk files, prefixed clip names for built-in sounds, and hex sound ID strings for
    /// V-Net sounds.
    /// </summary>
    private static Dictionary<string, SoundDatabaseEntry> database = new();

    /// <summary>
    /// Maps a full sound file path to its V-Net sound ID string.
    /// </summary>
    private static readonly Dictionary<string, string> vNetSoundIdCache = new();

    /// <summary>
    /// Only the built-in entries that passed the checks in Start; GetRandomBuiltInSound picks from
    /// here rather than from the inspector list.
    /// </summary>
    private static List<SoundDatabaseEntry> builtInSounds = new();


    //
    // Preload sounds

    private static bool currentlyLoadingSound = false;

    /// <summary>
    /// Full paths gathered by startUserSoundPreload; checkPreload walks it by index using
    /// initialSoundLoadOffset.
    /// </summary>
    private static List<string> initialSoundFileList = new();

    /// <summary>
    /// Index of the next file to preload, which also equals the number of preload attempts so far.
    /// </summary>
    private static int initialSoundLoadOffset = 0;


    /// <summary>
    /// Maximum # of files to preload into memory.
    /// </summary>
    private static int maxInitialPreloadFileCount = 500;


    /// <summary>
    /// Limit amount of memory used by preloading to 200 MB.
    /// </summary>
    private static int maxInitialPreloadSizeMegabytes = 200;


    //
    // preload progress

    private static bool preloadStarted = false;
    /// <summary>
    /// Set by startUserSoundPreload once the file list is ready; until then Update does nothing.
    /// </summary>
    private static bool runPreload = false;
    /// <summary>
    /// Once true, preloading stops for good; checkPreload and ClearCache both set it.
    /// </summary>
    private static bool preloadDone = false;


    //
    // DEBUG

    public List<SoundDatabaseEntry> DEBUG_databaseEntryList = new();

    /// <summary>
    /// Unix time in milliseconds of the latest GetCachedOrLoadAsync call or cache clear.
    /// </summary>
    public long LastDatabaseAccessTime;

    public int TotalDatabaseAccesses;

    /// <summary>
    /// Incremented for every entry built, including loads whose result is then replaced by an entry
    /// another task already stored.
    /// </summary>
    public int DatabaseEntryCount;

    public long DatabaseSizeBytes;

    /// <summary>
    /// A running sum of the per-entry megabyte values, kept apart from the byte count; checkPreload
    /// converts DatabaseSizeBytes instead of reading this.
    /// </summary>
    public float DatabaseSizeMegabytes;

    /// <summary>
    /// Inspector-assigned built-in clips; Start keeps only non-null entries flagged as built-in
    /// with a clip.
    /// </summary>
    public List<SoundDatabaseEntry> BuiltInSounds;

    /// <summary>
    /// Hex hash strings keyed by full sound file path, written by RegisterSoundHash; serialized so
    /// they show in the inspector.
    /// </summary>
    [SerializeField]
    private SerializableDictionary<string, string> uploadedSoundFileHashes = new();

    private double xx;

    void Awake() {
        InitializeSingleton(this);
    }

    void Start()
    {
        // All cache setup and preloading is skipped on platforms without sound support; Update
        // checks the same flag.
        if (PlatformHelper.SupportsSound)
        {
            // Clean up leftover sound files in the temp folder.
            string tempFolderPath = IOHelper.GetTempFolderPath();
            IOHelper.CreateFolderIfItDoesntExist(tempFolderPath);

            List<string> soundFilesInTempFolder = IOHelper.GetFilesWithAnyOfTheseExtensionsInFolder(
                tempFolderPath,
                SUPPORTED_SOUND_FILE_EXTENSION_LIST,
                searchSubfoldersRecursive: false
            );

            foreach (string tempSoundFilePathRaw in soundFilesInTempFolder)
            {
                // Only files whose path contains both StreamingAssets and the temp folder name,
                // case-insensitively, are deleted, so a temp folder path lacking either part is
                // left untouched.
                if (tempSoundFilePathRaw != null && 
                    tempSoundFilePathRaw.ContainsCaseInsensitive("StreamingAssets") && 
                    tempSoundFilePathRaw.ContainsCaseInsensitive(IOHelper.TempFolderName))
                {
                    IOHelper.DeleteIfExists(tempSoundFilePathRaw);
                }
            }

            DEBUG_databaseEntryList.Clear();

            // Cache audio clips at startup
            string supportedSoundFilesList = StringHelper.CommaList(SUPPORTED_SOUND_FILE_EXTENSION_LIST, " ");
            Debug.Log($"{LOG_TAG} Initializing sound cache. Supported file types: {supportedSoundFilesList}.");

            // Add built-in sounds to database
            foreach (SoundDatabaseEntry builtInSoundEntry in BuiltInSounds)
            {
                // Entries without a clip are skipped because the clip length and name are read
                // below.
                if (builtInSoundEntry != null && builtInSoundEntry.IsBuiltInSound && builtInSoundEntry.Clip != null)
                {
                    long currentTime = TimeHelper.UnixTimestampMilliseconds();
                    builtInSoundEntry.LoadedTimestamp = currentTime;
                    builtInSoundEntry.LastAccessedTimestamp = currentTime;
                    builtInSoundEntry.TotalAccessCount = 1;
                    builtInSoundEntry.FullyLoaded = true;
                    // Built-in clips count as zero bytes, so they never push preloading toward its
                    // memory limit and ClearCache can reset the size to zero while keeping them.
                    builtInSoundEntry.SizeBytes = 0L;
                    builtInSoundEntry.SizeMegabytes = ByteHelper.BytesToMegabytes(builtInSoundEntry.SizeBytes);
                    builtInSoundEntry.LengthSeconds = builtInSoundEntry.Clip.length;

                    // Construct paths for consistency with other sounds
                    string clipName = builtInSoundEntry.Clip.name != null ? builtInSoundEntry.Clip.name.Replace(" ", "_") : "NO_NAME";
                    // Spaces become underscores, so a clip named "Soft Click" gets the key with
                    // suffix Soft_Click. Two clips that map to the same name would make
                    // Dictionary.Add throw below.
                    string builtInSoundPath = $@"{BUILT_IN_SOUND_FILE_PREFIX}{clipName}";
                    builtInSoundEntry.FullFilePath = builtInSoundPath;
                    builtInSoundEntry.FileNameWithExtension = builtInSoundPath;
                    builtInSoundEntry.FileNameWithoutExtension = builtInSoundPath;
                    builtInSoundEntry.FileExtension = ".none";
                    // The ID is hashed from the prefixed name, the same way as for disk paths, so
                    // built-ins carry an ID in the same format.
                    builtInSoundEntry.SoundID = GetVNetSoundIDForFileAtPath(builtInSoundPath);
                    builtInSoundEntry.WasFromVNet = false;

                    database.Add(builtInSoundEntry.FileNameWithExtension, builtInSoundEntry);
                    builtInSounds.Add(builtInSoundEntry);

                    if (Application.isEditor)
                    {
                        DEBUG_databaseEntryList.AddIfNotContained(builtInSoundEntry); // DEBUG
                    }

                    DatabaseEntryCount++;
                    DatabaseSizeBytes += builtInSoundEntry.SizeBytes;
                    DatabaseSizeMegabytes += builtInSoundEntry.SizeMegabytes;
                }
            }

            // Deferred by 1.31 seconds rather than run inside Start.
            Invoke(nameof(startUserSoundPreload), 1.31f);
        }
    }


    private void startUserSoundPreload()
    {
        // Replaced, not appended to, so a second run starts from a fresh list;
        // initialSoundLoadOffset is not reset here.
        initialSoundFileList = new List<string>();

        ModelHistoryData modelHistory = ModelHistoryTracker.Instance().GetModelHistory();
        string modelsFolderPath = IOHelper.GetModelFolderPath();
        string itemsFolderPath = IOHelper.GetItemFolderPath();
        int validModelEntryCount = 0;
        int foundSoundFileCount = 0;

        int maxLookupCount = 100;

        // Take entries sequentially from models & items
        List<ModelHistoryEntry> alreadySeenModels = new List<ModelHistoryEntry>();
        // Interleaves the two histories, up to 100 positions each: main[0], item[0], main[1],
        // item[1] and so on. Duplicates and nulls are dropped, so recent models of both kinds come
        // first.
        for (int i = 0; i < maxLookupCount; i++)
        {
            // Being out of bounds is expected
            if (i < modelHistory.HistoryMainModels.Count)
            {
                alreadySeenModels.AddIfNotContainedAndNotNull(modelHistory.HistoryMainModels[i]);;
            }

            if (i < modelHistory.HistoryItemModels.Count)
            {
                alreadySeenModels.AddIfNotContainedAndNotNull(modelHistory.HistoryItemModels[i]);;
            }
        }


        foreach (ModelHistoryEntry modelEntry in alreadySeenModels) {
            string modelBasePath = modelEntry.ModelBasePath;


            //
            // Step 1. Check if the folder is inside the models or items folder (main model / item).
            if (modelBasePath != null && (IOHelper.IsSubfolderAnyDepth(modelsFolderPath, modelBasePath) || 
                                          IOHelper.IsSubfolderAnyDepth(itemsFolderPath, modelBasePath)))
            {
               
                
                //
                // Step 2. For valid paths, check for sound files with supported file formats & store paths!
                bool searchSubfoldersRecursive = true;

                List<string> modelSoundFilePaths = IOHelper.GetFilesWithAnyOfTheseExtensionsInFolder(
                    modelBasePath,
                    SUPPORTED_SOUND_FILE_EXTENSION_LIST,
                    searchSubfoldersRecursive
                );

                // Files of earlier models come first, so when a limit cuts preloading short, the
                // most recent models' sounds are the ones already loaded.
                initialSoundFileList.AddRange(modelSoundFilePaths);

                if (Application.isEditor)
                {
                    int soundCountInModelFolder = modelSoundFilePaths.Count;
                    Debug.Log($"{LOG_TAG} [EditorOnly] Found {soundCountInModelFolder} file{StringHelper.Plural(soundCountInModelFolder)} in folder: {modelBasePath}");
                }

                validModelEntryCount++;
                foundSoundFileCount += modelSoundFilePaths.Count;
            }
        }


        Debug.Log($"{LOG_TAG} Initializing model sound file preload. Checking previous models: {validModelEntryCount}. Found files: {foundSoundFileCount}.");
        // Hands control to Update and checkPreload; nothing is loaded here.
        runPreload = true;
    }


    void Update() 
    {
        if (runPreload && !preloadDone && PlatformHelper.SupportsSound)
        {
            checkPreload();
        }
    }
    
    
    private void checkPreload() {
        // Throttled to every 9th frame after 0.352 seconds since level load. Preloading also waits
        // while any GetCachedOrLoadAsync call has the loading flag set, so preload requests do not
        // pile up.
        if (Time.timeSinceLevelLoad > 0.352f && Time.frameCount % 9 == 0 && !currentlyLoadingSound) 
        {
            if (!preloadStarted) {
                preloadStarted = true;

                Debug.Log($"{LOG_TAG} Starting sound file preload. Valid sound files found: {initialSoundFileList.Count}.");
            }

            // Limit amount of memory used by preloading to ~200 MB.
            bool reachedMemoryLimit = ByteHelper.BytesToMegabytes(DatabaseSizeBytes) >= maxInitialPreloadSizeMegabytes;

            // Uses a strict comparison, so preloading stops only once the offset reaches 501,
            // meaning indices 0 through 500 can be attempted.
            bool reachedLoadLimit = initialSoundLoadOffset > maxInitialPreloadFileCount;

            // Preloading gives up 120 seconds after level load, whatever is left in the list.
            bool stillHasTime = Time.timeSinceLevelLoad < 120f;

            // One file per throttled frame: with all limits clear and 3 files listed, offsets 0, 1
            // and 2 are loaded on three passes, and the fourth pass falls through to finish.
            if (!reachedMemoryLimit && !reachedLoadLimit && stillHasTime && initialSoundLoadOffset < initialSoundFileList.Count)
            {
                string soundToLoad = initialSoundFileList[initialSoundLoadOffset];
                // Not awaited, but GetCachedOrLoadAsync sets the loading flag before its first
                // await, so the next check waits for this load to finish.
                PreloadSound(soundToLoad);
                initialSoundLoadOffset++;
                return;
            }


            preloadDone = true;

            int loadedFiles = initialSoundLoadOffset;
            // Sizes of at most one byte report as 0 MB; anything larger is rounded up to whole
            // megabytes.
            int loadedMb = (DatabaseSizeBytes <= (1 * 1))
                ? 0
                : Mathf.CeilToInt(ByteHelper.BytesToMegabytes(DatabaseSizeBytes));

            Debug.Log($"{LOG_TAG} Done preloading sound files. Loaded {loadedFiles} file{StringHelper.Plural(loadedFiles)} into memory ({loadedMb} MB).");
        }
    }


    /// <summary>
    /// async void, so callers cannot await it or observe failures; empty or whitespace paths are
    /// ignored without logging.
    /// </summary>
    public async void PreloadSound(string soundToLoad) 
    {
        bool soundNameIsValid = soundToLoad != null &&
                                !StringHelper.IsNullOrEmptyOrWhitespace(soundToLoad);

        if (soundNameIsValid) 
        {
            await GetCachedOrLoadAsync(soundToLoad);
        }
    }
    
    
    public void PreloadSoundBlocking(string soundToLoad) 
    {
        if (string.IsNullOrWhiteSpace(soundToLoad))
        {
            return;
        }

        // The load is started without waiting, since the request needs the main thread to complete.
        PreloadSound(soundToLoad);
    }
    
    
    /// <summary>
    /// Returns the cached entry if present; otherwise decodes the file through UnityWebRequest and
    /// stores it. Returns null on an empty path, a missing file, a request or decode failure, or a
    /// V-Net key that is not cached. The loading flag is cleared on every exit path.
    /// </summary>
    public async Task<SoundDatabaseEntry> GetCachedOrLoadAsync(string databaseKey_fullFilePath, bool shouldBeVNetSound = false) 
    {
        LastDatabaseAccessTime = TimeHelper.UnixTimestampMilliseconds();
        TotalDatabaseAccesses++;
        currentlyLoadingSound = true;

        // Null and blank input is rejected before normalization, since the normalizer and the file
        // check need a real path.
        if (databaseKey_fullFilePath == null || StringHelper.IsNullOrEmptyOrWhitespace(databaseKey_fullFilePath)) {
            Debug.LogError($"{LOG_TAG} Failed to load sound file: path is null or empty.");

            currentlyLoadingSound = false;
            return null;
        }

        // V-Net sound keys are used as they are, all other paths are normalized. V-Net sounds are only served
        // from the cache, since they are registered when the V-Net download is done.
        string databaseKey_fullFilePath_normalized = shouldBeVNetSound
            ? databaseKey_fullFilePath
            : IOHelper.NormalizeAndLowercasePath(databaseKey_fullFilePath);

        // From here on the key is the lowercased, normalized path, or the raw V-Net key. Both the
        // cache lookup and the new entry use this same string; the file itself is opened by its given path.
        string filePathOnDisk = databaseKey_fullFilePath;
        databaseKey_fullFilePath = databaseKey_fullFilePath_normalized;

        // Check cache using normalized path. This completely skips any further loading steps.
        if (database.TryGetValue(databaseKey_fullFilePath, out SoundDatabaseEntry cachedEntry) && cachedEntry != null) 
        {
            // Cache hits update usage stats and set WasFromCache, which PreloadSoundsForModel
            // reads to count new loads.
            cachedEntry.TotalAccessCount++;
            cachedEntry.LastAccessedTimestamp = TimeHelper.UnixTimestampMilliseconds();

            cachedEntry.WasFromCache = true;
            currentlyLoadingSound = false;

            return cachedEntry;
        }


        // Check database using the V-Net sound ID computed from the same path.
        string vnetId = getVNetSoundIDStringForFileAtPath(databaseKey_fullFilePath);

        if (database.TryGetValue(vnetId, out SoundDatabaseEntry existingVNetEntry) && existingVNetEntry != null) 
        {
            existingVNetEntry.TotalAccessCount++;
            existingVNetEntry.LastAccessedTimestamp = TimeHelper.UnixTimestampMilliseconds();
            existingVNetEntry.WasFromCache = true;

            currentlyLoadingSound = false;

            return existingVNetEntry;
        }

        // At this point, we would be loading a V-Net sound, and we return early if such an entry was not found, see
        // previous comments.
        if (shouldBeVNetSound) 
        {
            currentlyLoadingSound = false;

            return null;
        }


        // Only trimmed and lowercased here; no later step in this method reads it.
        string parentFolderName = IOHelper.GetLastFolderNameInPath(databaseKey_fullFilePath);

        parentFolderName = parentFolderName == null 
            ? string.Empty 
            : parentFolderName.TrimAndLower();


        // The existence check uses the path exactly as given, because the normalized key is
        // lowercased and may not match the file on case-sensitive systems.
        if (!IOHelper.CheckIfFileExists(filePathOnDisk))
        {
            Debug.LogError(
                $"{LOG_TAG} Failed to load sound file: file not found or outside of designated folder: {databaseKey_fullFilePath}");

            currentlyLoadingSound = false;
            return null;
        }


        // File name parts come from the normalized key, so the stored names are lowercased.
        string fileName = Path.GetFileName(databaseKey_fullFilePath);
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(databaseKey_fullFilePath);
        string fileExtension = Path.GetExtension(databaseKey_fullFilePath);
    

        // Load sound from file
        SoundDatabaseEntry resultEntry = null;

        {
            using UnityEngine.Networking.UnityWebRequest uw = UnityEngine.Networking.UnityWebRequestMultimedia
                .GetAudioClip("file://" + filePathOnDisk, AudioType.UNKNOWN);

            // Awaiting the request keeps the rest of the method on Unity's main thread; other
            // loads can run meanwhile, which is why the duplicate check further down exists.
            await uw.SendWebRequest();
            
            
            if (uw.result != UnityEngine.Networking.UnityWebRequest.Result.Success) {
                Debug.LogError($"{LOG_TAG} Failed to load sound file: \"{fileName}\". Reason: {uw.error}");

                currentlyLoadingSound = false;
                return null;
            }
            
            // AudioType.UNKNOWN leaves format detection to Unity; a file that downloads but cannot
            // be decoded yields null here.
            AudioClip clip = UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(uw);

            if (clip == null) {
                Debug.LogError($"{LOG_TAG} Failed to decode sound file \"{fileName}\".");
                
                currentlyLoadingSound = false;
                return null;
            }
            
            
            //
            // Success!
            
            long sizeBytes = (long)uw.downloadedBytes;
            float sizeMb = ByteHelper.BytesToMegabytes(sizeBytes);
            // Same derivation as the V-Net ID lookup above, so the entry's SoundID matches the hex
            // key a V-Net download of this path would use.
            byte[] soundId = GetVNetSoundIDForFileAtPath(databaseKey_fullFilePath);
            long currentTime = TimeHelper.UnixTimestampMilliseconds();
            bool fullyLoaded = true;
            bool wasFromCache = false;
            float lengthSeconds = clip.length;
            int totalAccessCount = 1;
            bool wasFromVNet = false;
            
            resultEntry = new SoundDatabaseEntry {
                FullFilePath = databaseKey_fullFilePath,
                FileNameWithExtension = fileName,
                FileNameWithoutExtension = fileNameWithoutExtension,
                FileExtension = fileExtension,
                SoundID = soundId,
                LengthSeconds = lengthSeconds,
                FullyLoaded = fullyLoaded,
                Clip = clip,
                SizeBytes = sizeBytes,
                SizeMegabytes = sizeMb,
                LoadedTimestamp = currentTime,
                LastAccessedTimestamp = currentTime,
                TotalAccessCount = totalAccessCount,
                WasFromCache = wasFromCache,
                WasFromVNet = wasFromVNet,
            };
            // Counters are bumped before the duplicate check, so they also count a load whose
            // entry is then discarded.
            DatabaseEntryCount++;
            DatabaseSizeBytes += sizeBytes;
            DatabaseSizeMegabytes += sizeMb;
            

            // Re-checked after the await because another call may have stored the same key while
            // this one was loading.
            if (!database.TryGetValue(databaseKey_fullFilePath, out SoundDatabaseEntry entry)) 
            {
                database.Add(databaseKey_fullFilePath, resultEntry);

                if (Application.isEditor)
                {
                    DEBUG_databaseEntryList.AddIfNotContained(resultEntry); // DEBUG
                }
            }
            else
            {
                // Another task was faster & already loaded it. We trash the duplicate and use the cached entry instead!
                // This check will avoid exceptions if multiple code parts are loading the same sound concurrently.
                resultEntry = entry;

                resultEntry.TotalAccessCount++;
                resultEntry.LastAccessedTimestamp = TimeHelper.UnixTimestampMilliseconds();
            }
        }

        currentlyLoadingSound = false;
        return resultEntry;
    }


    public void ClearCache() 
    {
        if (database != null && database.Count > 0)
        {
            runPreload = false;
            preloadDone = true;

            // Built-in entries survive, so GetRandomBuiltInSound keeps working after a clear;
            // V-Net entries are removed like disk entries.
            database.RemoveAll((key, val) =>
            {
                return key != null && val != null && !val.IsBuiltInSound;
            });

            if (Application.isEditor)
            {
                DEBUG_databaseEntryList.Clear(); // DEBUG
                DEBUG_databaseEntryList.AddRange(database.Values.ToList()); // DEBUG
            }
            
            LastDatabaseAccessTime = TimeHelper.UnixTimestampMilliseconds();
            // Count is taken from what remains, and size is set to zero because the remaining
            // built-in entries are recorded with zero bytes.
            DatabaseEntryCount = database.Count;
            DatabaseSizeBytes = 0L;
            DatabaseSizeMegabytes = 0f;
        }
    }
    
    
    
    
    /// <summary>
    /// Lists supported sound files under the folder of the model JSON, recursively. On a null model
    /// or any exception, such as a missing ModelJSON, it returns an empty list, never null.
    /// </summary>
    public static List<string> GetAllSoundFileNamesInFolder(
        VTubeStudioModel vtsModel,
        bool sortAlphabetically) 
    {
        if (vtsModel == null) {
            return new List<string>();
        }

        List<string> allSoundFileNamesInFolder = null;
        
        try {
            string modelFilePath = vtsModel.ModelJSON.FilePath;
            string modelFolder = Path.GetDirectoryName(vtsModel.ModelJSON.FilePath);

            // A path with no directory part gives null here, which becomes an empty list below.
            allSoundFileNamesInFolder = modelFolder == null
                ? null
                : IOHelper.GetFilesWithAnyOfTheseExtensionsInFolder(
                    modelFolder,
                    SUPPORTED_SOUND_FILE_EXTENSION_LIST,
                    searchSubfoldersRecursive: true);

            if (allSoundFileNamesInFolder == null) {
                allSoundFileNamesInFolder = new List<string>();
            }

            if (sortAlphabetically) {
                allSoundFileNamesInFolder.SortAlphabetically();
            }
        }
        catch {    
            // The catch is bare, so any failure, including a null ModelJSON, only logs and yields
            // whatever list exists or an empty one.
            Debug.LogError($"{LOG_TAG} Failed to get list of all sound files.");

            if (allSoundFileNamesInFolder == null) {
                allSoundFileNamesInFolder = new List<string>();
            }
        }
        
        return allSoundFileNamesInFolder;
    }


    public SoundDatabaseEntry GetRandomBuiltInSound()
    {
        if (builtInSounds != null) 
        {
            // Picks only among built-ins that passed the checks in Start, not from the inspector
            // list.
            return builtInSounds.RandomItem();
        }

        return null;
    }
    
    
    /// <summary>
    /// Loads a model's sound files one after another, each awaited, so at most one load from this
    /// call runs at a time. The elapsed time and counts are only logged.
    /// </summary>
    public async void PreloadSoundsForModel(VTubeStudioModel vtsModel) 
    {
        if (!PlatformHelper.SupportsSound) 
        {
            return;
        }
        else if (vtsModel == null || vtsModel.ModelJSON == null || vtsModel.ModelJSON.FilePath == null ||
                 StringHelper.IsNullOrEmptyOrWhitespace(vtsModel.ModelJSON.FilePath)) 
        {
            return;
        }


        string modelName = StringHelper.GetInQuotes(Path.GetFileName(vtsModel.ModelJSON.FilePath));

        // Measure time taken to load sounds
        System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
        int loadedCount = 0;
        int newLoadedCount = 0;


        try 
        {
            // Sorted so files load in a fixed, alphabetical order.
            List<string> sounds = GetAllSoundFileNamesInFolder(vtsModel, sortAlphabetically: true);


            foreach (string file in sounds) 
            {
                if (file == null) continue;
                
                SoundDatabaseEntry loadedSoundFile = await GetCachedOrLoadAsync(file);
                
                // Counts every path attempted, whether the load succeeded or returned null.
                loadedCount++;

                // Only fresh loads count as new; the log reports the rest as already cached.
                if (loadedSoundFile != null && !loadedSoundFile.WasFromCache)
                {
                    newLoadedCount++;
                }
            }
        }
        catch 
        {
            Debug.LogError($"{LOG_TAG} Error while preloading sounds for model {modelName}.");
        }
        
        
        stopwatch.Stop();
        var preloadSec = stopwatch.Elapsed.TotalSeconds;

        if (loadedCount == 0) 
        {
            Debug.Log($"{LOG_TAG} Preloading sounds for model {modelName} took 0 seconds, loaded no files.");
        }
        else
        {
            Debug.Log($"{LOG_TAG} Preloading sounds for model {modelName} took {preloadSec:F3} seconds, loaded {loadedCount} sound{StringHelper.Plural(loadedCount)} " +
                      $"({loadedCount - newLoadedCount} already cached).");
        }
    }

    
    public static bool IsSoundFile(string fileNameOrPath) 
    {
        if (SUPPORTED_SOUND_FILE_EXTENSION_ARRAY == null) 
        {
            SUPPORTED_SOUND_FILE_EXTENSION_ARRAY = SUPPORTED_SOUND_FILE_EXTENSION_LIST.ToArray();
        }

        // Case-insensitive match on the ending, so "Voice.WAV" and "voice.wav" are both sound
        // files; null gives false.
        return fileNameOrPath != null && StringHelper.EndsWithAny(
            StringComparison.InvariantCultureIgnoreCase,
            true,
            fileNameOrPath,
            SUPPORTED_SOUND_FILE_EXTENSION_ARRAY
        );
    }
    
    
    
    /// For V-Net files
    public static bool HasSoundFilesInDirectory(string directoryPath) {
        // Used for V-Net checks; a missing folder returns false rather than throwing.
        if (directoryPath == null || !IOHelper.CheckIfDirExists(directoryPath)) {
            return false;
        }
        
        try {
            // Recursive over all subfolders; Any stops at the first match, and access errors while
            // enumerating give false through the catch.
            var foundFile = Directory.EnumerateFiles(
                    directoryPath, 
                    "*.*", 
                    SearchOption.AllDirectories)
                .Any(file => SoundDatabase.IsSoundFile(file));

            return foundFile;
        }
        catch {
            return false;
        }
    }
    
    
    public static byte[] GetVNetSoundIDForFileAtPath(string fileFullPath) 
    {
        if (fileFullPath != null)
        {
            // The ID is the first 8 bytes of the MD5 of "SOUND_" plus the normalized, lowercased
            // path, so paths differing only in case or separators share an ID. SaveAssetSounds
            // accepts only 8-byte IDs, matching this length.
            return HashHelper.ComputeMD5HashBytes("SOUND_" + IOHelper.NormalizeAndLowercasePath(fileFullPath))
                .Take(8)
                .ToArray();
        }
        
        return null;
    }

    
    /// Wrapper to speed up v-net model start/changes. Probably still slow at times, but better than before.
    /// It will inevitably be slow on the first computation when no cache exists yet for a given filepath.
    /// To manually clear cache, restart game.
    private static string getVNetSoundIDStringForFileAtPath(string fileFullPath) 
    {
        if (fileFullPath == null) 
        {
            return null;
        }
        
        // Keyed by the exact string passed in, with no normalization of its own;
        // GetCachedOrLoadAsync passes the normalized key, so equal paths hit the same entry.
        // Entries are never removed, and ClearCache leaves this cache alone.
        if (vNetSoundIdCache.TryGetValue(fileFullPath, out string vNetSoundID))
        {
            return vNetSoundID;
        }

        string vNetSoundIdString = ByteHelper.HexStringFromByteArray(GetVNetSoundIDForFileAtPath(fileFullPath));
        vNetSoundIdCache[fileFullPath] = vNetSoundIdString;

        return vNetSoundIdString;
    }


	/// Loads all sound files contained inside a downloaded V-Net asset and adds them to the cache,
	/// keyed by their V-Net sound ID. The files are written to the temp folder for loading and deleted afterwards.
	public async void SaveAssetSounds(VNetAssetDatabaseEntry downloadedVNetAsset) 
    {
        // Download successful
        if (downloadedVNetAsset is { State: VNetAssetDownloadState.Downloaded, Data: not null } && 
            downloadedVNetAsset.Data.Files != null) 
        {
            string tempFolder = IOHelper.GetTempFolderPath();
            // One random prefix per asset keeps parallel calls apart. Within one asset, files with
            // the same extension reuse the same temp name, which works because each write is
            // followed by an awaited load before the next file.
            string tempFilePrefix = StringHelper.GetRandomString(8); // To avoid collisions
            IOHelper.CreateFolderIfItDoesntExist(tempFolder);


            bool deletedFiles = false;


            foreach (VNetAssetFile file in downloadedVNetAsset.Data.Files) 
            {
                // Only files carrying an 8-byte sound ID that differs from the no-sound marker are
                // treated as sounds; other asset files are skipped.
                if (file.SoundID != null && file.SoundID.Length == 8 && 
                    !file.SoundID.SequenceEqual(SoundConstants.NO_VNET_SOUND_ID))
                {
                    byte[] content = file.FileContentRaw;
                    byte[] soundId = file.SoundID;
                    string soundIdString = ByteHelper.HexStringFromByteArray(soundId);
                    string uploadFileName = file.RelativeFilePath;
                    string uploadFileNameWithoutExtension = Path.ChangeExtension(file.RelativeFilePath, null);
                    string uploadFileExtension = Path.GetExtension(file.RelativeFilePath);
                    
                    // The temp file keeps the original extension, lowercased, since the loader
                    // below is given a real file path.
                    string extension = Path.GetExtension(file.RelativeFilePath).ToLowerInvariant();
                    string tempFileName = $"{tempFilePrefix}{extension}";
                    string tempFilePath = Path.Combine(tempFolder, tempFileName); // Since we need an actual file path...
                    await System.IO.File.WriteAllBytesAsync(tempFilePath, content);
                    // Set once any temp file has been written, so cleanup runs only when something
                    // may exist to delete.
                    deletedFiles = true;


                    SoundDatabaseEntry loadedSound = null;

                    // Clip can be null if file format is unsupported
                    using var uw = UnityEngine.Networking.UnityWebRequestMultimedia
                        .GetAudioClip("file://" + tempFilePath, AudioType.UNKNOWN);
                    
                    await uw.SendWebRequest();

                    // Failed requests and undecodable clips are skipped without logging, and the
                    // using declaration disposes the request when the iteration ends.
                    if (uw.result != UnityEngine.Networking.UnityWebRequest.Result.Success) {
                        // Do nothing for now

                        continue;
                    }

                    AudioClip clip = UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(uw);
                    
                    if (clip == null) {
                        // Do nothing for now
                        continue;
                    }
                    
                    long sizeBytes = (long)uw.downloadedBytes;
                    float sizeMb = ByteHelper.BytesToMegabytes(sizeBytes);

                    long currentTime = TimeHelper.UnixTimestampMilliseconds();
                    bool fullyLoaded = true;
                    float lengthSeconds = clip.length;
                    int totalAccessCount = 1;
                    bool wasFromCache = false;
                    bool wasFromVNet = true;

                    loadedSound = new SoundDatabaseEntry {
                        FullFilePath = uploadFileName,
                        FileNameWithExtension = uploadFileName,
                        FileNameWithoutExtension = uploadFileNameWithoutExtension,
                        FileExtension = uploadFileExtension,
                        SoundID = soundId,
                        LengthSeconds = lengthSeconds,
                        FullyLoaded = fullyLoaded,
                        Clip = clip,
                        
                        SizeBytes = sizeBytes,
                        SizeMegabytes = sizeMb,
                        
                        LoadedTimestamp = currentTime,
                        LastAccessedTimestamp = currentTime,
                        TotalAccessCount = totalAccessCount,
                        WasFromCache = wasFromCache,
                        WasFromVNet = wasFromVNet,
                    };

                    DatabaseEntryCount++;
                    DatabaseSizeBytes += sizeBytes;
                    DatabaseSizeMegabytes += sizeMb;
                    
                    // The first entry stored under a sound ID wins; a later file with the same ID
                    // is not inserted, although the size counters above still include it.
                    if (!database.TryGetValue(soundIdString, out SoundDatabaseEntry entry))
                    {
                        //
                        // Insert uploaded sound into cache
                        database[soundIdString] = loadedSound;
                        
                        if (Application.isEditor)
                        {
                            DEBUG_databaseEntryList.AddIfNotContained(loadedSound); // DEBUG
                        }
                    }
                }
            }

            // Deletes the temp name for each of the three supported extensions, since a single
            // asset may have written any of them.
            if (deletedFiles) 
            {
                // Cleanup temp folder
                IOHelper.DeleteIfExists(Path.Combine(tempFolder, $"{tempFilePrefix}.wav"));
                IOHelper.DeleteIfExists(Path.Combine(tempFolder, $"{tempFilePrefix}.ogg"));
                IOHelper.DeleteIfExists(Path.Combine(tempFolder, $"{tempFilePrefix}.mp3"));
            }
        }
    }
    
    
    /// <summary>
    /// Records a hash as a hex string for a sound file path, replacing any earlier hash for that
    /// path; null input or an empty hash is ignored.
    /// </summary>
    public void RegisterSoundHash(string fullSoundFilePath, byte[] soundFileHash) 
    {
        if (fullSoundFilePath == null || soundFileHash == null || soundFileHash.Length == 0)
        {
            return;
        }
        
        uploadedSoundFileHashes[fullSoundFilePath] = ByteHelper.HexStringFromByteArray(soundFileHash);
    }
    
}
