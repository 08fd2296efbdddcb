using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// Local database (in RAM) for downloading assets from VNet shares such as
/// models used in VNet model change messages and items used in VNet loaded item messages.
/// </summary>
public class VNetAssetDatabase : VNetSingletonMonoBehaviour<VNetAssetDatabase>
{
    /// <summary>
    /// Interval of the repeating download check; each pass starts at most
    /// ASSETS_TO_START_DOWNLOAD_FOR_PER_LOOP downloads, so up to 5 new downloads begin every 0.71
    /// seconds.
    /// </summary>
    private const float DB_LOOP_TIME_SECONDS = 0.71f;
    private const int ASSETS_TO_START_DOWNLOAD_FOR_PER_LOOP = 5;
    /// <summary>
    /// The counter starts at -55, so the first size log comes 55 loops after the loop starts (about
    /// 39 seconds), then every 900 loops (about 10.7 minutes at 0.71 seconds each).
    /// </summary>
    private const int LOG_DB_EVERY_X_LOOPS = 900;
    private const int LOG_NEW_SESSION_LOOPS = 55;

    // ###################################################################################
    // ##### Current database size for debugging etc. #####
    // ###################################################################################
    [SerializeField]
    private int assetsInDatabase = 0;
    [SerializeField]
    private float totalSizeGigabyte = 0f;
    [SerializeField]
    private float totalSizeMegabyte = 0f;

    // ###################################################################################
    // ##### Private members #####
    // ###################################################################################
    // Local database where all received asset shares are saved down temporarily
    [SerializeField]
    private SerializableDictionary<string, VNetAssetDatabaseEntry> database = new SerializableDictionary<string, VNetAssetDatabaseEntry>();
    private bool databaseLoopActive = false; // Only requests new assets to be loaded down if "true".
    /// <summary>
    /// These references are static and set in Start, so anything that runs before Start would see
    /// them as null.
    /// </summary>
    private static CollabState collabState = null;
    private static MessageHandler_ItemLoaded loadedItemHandler = null;
    private static MessageHandler_ModelChanged loadedModelHandler = null;
    private static SoundDatabase soundDatabase = null;
    // To run certain actions only on a change of session ID
    private int databaseLoopCounter = -LOG_NEW_SESSION_LOOPS;
    // The session ID that this database was last active for
    private static string sessionIDTheDatabaseIsFor = null;

    // ###################################################################################
    // ##### Lifecycle #####
    // ###################################################################################
    public override void RegisterHandlers()
    {
    }

    public override void UnregisterHandlers()
    {
    }

    private void Awake()
    {
        InitVNetSingleton(this);
    }

    private void Start()
    {
        collabState = SingletonMonoBehaviour<CollabState>.Instance();
        soundDatabase = SingletonMonoBehaviour<SoundDatabase>.Instance();
        loadedItemHandler = SingletonMonoBehaviour<MessageHandler_ItemLoaded>.Instance();
        loadedModelHandler = SingletonMonoBehaviour<MessageHandler_ModelChanged>.Instance();
    }

    // ###################################################################################
    // ##### Functionality #####
    // ###################################################################################
    // This callback triggers when you have joined/connected to a server or left/disconnected from a server
    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            clearDatabaseIfThisSessionIsDifferentFromTheLastOne();
            setDatabaseLoopRunning(true);
        }
        else if(networkEvent == NetworkEventType.YouLeftAsClient)
        {
            setDatabaseLoopRunning(false);
        }
        else if(networkEvent == NetworkEventType.YouClosedAServer)
        {
            // Resetting database if I close a server.
            // People that just leave a server will do a "connect to new ip" to that same server,
            // thus just if you close the server, you "reconnect to self" in a way to clear the database.
            clearDatabase();
        }
    }

    public void setDatabaseLoopRunning(bool running)
    {
        // Resetting the counter here restarts the log delay on every start or stop, so a new
        // session logs about 55 loops after joining.
        databaseLoopCounter = -LOG_NEW_SESSION_LOOPS;

        // Start/stop loop at set interval that checks of some asset needs a download
        if (IsInvoking("databaseProcessLoop"))
        {
            // Cancel first so that calling this twice never leaves two repeating loops running at
            // once.
            CancelInvoke("databaseProcessLoop");
        }
        if (running)
        {
            InvokeRepeating("databaseProcessLoop", DB_LOOP_TIME_SECONDS, DB_LOOP_TIME_SECONDS);
        }

        databaseLoopActive = running;
    }

    private void databaseProcessLoop()
    {
        // The loop still fires while inactive but does nothing; downloads only begin while a
        // collab session is active and the Mirror client is connected.
        if (!databaseLoopActive || !collabState.IsActive() || !NetworkClient.active)
        {
            return;
        }

        logDatabase();

        // Get all items and models that are currently active for other clients
        List<VNetAssetShareResult> models = loadedModelHandler.GetAllModelsCurrentlyActiveByOtherClients();
        List<VNetItemMetadata> items = loadedItemHandler.GetAllItemsCurrentlyLoadedByOtherClients();

        List<VNetAssetDatabaseEntry> assetsToStartDownloadingFirstTime = new List<VNetAssetDatabaseEntry>();
        List<VNetAssetDatabaseEntry> assetsToStartDownloadingFailed = new List<VNetAssetDatabaseEntry>();
        bool downloadRequired = false;

        // Add assets to solely represent the assets that need downloading
        foreach (VNetAssetShareResult model in models)
        {
            string key = getKeyFor(model);
            VNetAssetDatabaseEntry dbEntry = GetFromDatabase(key);
            // Only entries already in the database and still not downloaded qualify; shares never
            // passed to PutInDatabase are skipped here, and entries that are downloading or held
            // in memory are left alone.
            if (dbEntry != null && dbEntry.State == VNetAssetDownloadState.NotDownloaded)
            {
                downloadRequired = true;
                // An entry whose earlier download ended with a failure or a session change is set
                // back to NotDownloaded while keeping HadDownloadAttempt, so it goes to the retry
                // list.
                if (dbEntry.HadDownloadAttempt)
                {
                    assetsToStartDownloadingFailed.Add(dbEntry);
                }
                else
                {
                    assetsToStartDownloadingFirstTime.Add(dbEntry);
                }
            }
        }

        // Add assets to solely represent the assets that need downloading
        foreach (VNetItemMetadata item in items)
        {
            string key = getKeyFor(item);
            VNetAssetDatabaseEntry dbEntry = GetFromDatabase(key);
            if (dbEntry != null && dbEntry.State == VNetAssetDownloadState.NotDownloaded)
            {
                downloadRequired = true;
                if (dbEntry.HadDownloadAttempt)
                {
                    assetsToStartDownloadingFailed.Add(dbEntry);
                }
                else
                {
                    assetsToStartDownloadingFirstTime.Add(dbEntry);
                }
            }
        }

        // With nothing to start, the pass ends here.
        if (!downloadRequired) // Nothing new to download right now
        {
            return;
        }

        List<VNetAssetDatabaseEntry> assetsToTrulyStartDownloadFor = new List<VNetAssetDatabaseEntry>();
        int spotsUntilConsideredDone = 0; // Spot that is considered "done" in the list

        // First-time downloads take the slots before any retry, so failing assets cannot block new
        // ones from starting.
        if (assetsToStartDownloadingFirstTime.Count > 0 && spotsUntilConsideredDone < ASSETS_TO_START_DOWNLOAD_FOR_PER_LOOP)
        {
            // Distinct drops an entry that appears twice because two clients share the same key;
            // the oldest added entry is served first.
            assetsToStartDownloadingFirstTime = assetsToStartDownloadingFirstTime
                .Distinct()
                .OrderBy(x => x.AddedTime)
                .ToList();
            for (int x = 0; x < assetsToStartDownloadingFirstTime.Count && spotsUntilConsideredDone < ASSETS_TO_START_DOWNLOAD_FOR_PER_LOOP; x++)
            {
                assetsToTrulyStartDownloadFor.Add(assetsToStartDownloadingFirstTime[x]);
                spotsUntilConsideredDone++;
            }
        }

        if (assetsToStartDownloadingFailed.Count > 0 && spotsUntilConsideredDone < ASSETS_TO_START_DOWNLOAD_FOR_PER_LOOP)
        {
            // Retries go in order of their last start time, so the entry that waited longest is
            // tried again first.
            assetsToStartDownloadingFailed = assetsToStartDownloadingFailed
                .Distinct()
                .OrderBy(x => x.DownloadStartTime)
                .ToList();
            // Retries only fill the slots left over, e.g. 3 new assets leave 2 slots for retries.
            for (int x = 0; x < assetsToStartDownloadingFailed.Count && spotsUntilConsideredDone < ASSETS_TO_START_DOWNLOAD_FOR_PER_LOOP; x++)
            {
                assetsToTrulyStartDownloadFor.Add(assetsToStartDownloadingFailed[x]);
                spotsUntilConsideredDone++;
            }
        }

        foreach (VNetAssetDatabaseEntry itemToStartDownloadFor in assetsToTrulyStartDownloadFor)
        {
            startDownloadForItem(itemToStartDownloadFor);
        }
    }

    private void logDatabase()
    {
        databaseLoopCounter++;

        if (collabState.IsActive() && (databaseLoopCounter % LOG_DB_EVERY_X_LOOPS == 0))
        {
            int sharesInDatabase = database.Count;
            Debug.Log(string.Format(
                "{0} Local VNet asset in-memory DB currently contains {1} asset{2}.",
                "[VNet]",
                sharesInDatabase,
                StringHelper.Plural(sharesInDatabase)
            ));

            // Adds 0.61 and then truncates, e.g. 12.3 MB gives 12 and 12.5 MB gives 13; an empty
            // database always shows 0.
            int sizeMegabytesRounded = (sharesInDatabase == 0) ? 0 : (int)(totalSizeMegabyte + 0.61f); // Only "ceiled"
            Debug.Log(string.Format(
                "{0} Local VNet asset in-memory DB size: {1} MB.",
    "[VNet]",
                sizeMegabytesRounded
            ));
        }
    }

    private void startDownloadForItem(VNetAssetDatabaseEntry itemToStartDownloadFor)
    {
        // Sets the state to Downloading before the request goes out, so later loop passes skip
        // this entry while the download is in flight.
        itemToStartDownloadFor.DownloadStartTime = Time.time;
        itemToStartDownloadFor.HadDownloadAttempt = true;
        itemToStartDownloadFor.State = VNetAssetDownloadState.Downloading;
        VNetAssetShareResult data = itemToStartDownloadFor.Data;

        // The download is set up to unpack with GZip and decrypt with AES using these two objects;
        // its result arrives in downloadDone.
        VNetAssetDownloadRequest request = new VNetAssetDownloadRequest(
            data,
            data.SessionID,
            data.AssetType,
            new VNetCompressor_GZip(CompressionLevel.Optimal), // Compression algorithm to unpack the incoming data
            new VNetEncryptor_AES(), // Encryption algorithm to decrypt the incoming data
            downloadDone // Delegate that is called when download is finished
        );
        new VNetShare_AmazonS3().Download(request);
    }

    private void downloadDone(VNetAssetShareResult assetDownloadFinished)
    {
        // The entry is found again by key from the returned result, so a database cleared
        // mid-download just drops the result.
        string key = getKeyFor(assetDownloadFinished);
        VNetAssetDatabaseEntry dbEntry = GetFromDatabase(key);
        if (dbEntry == null)
        {
            return;
        }

        // A result from an older session puts the entry back to NotDownloaded and does not add its
        // size, so the database total only counts assets of the current session.
        if (!collabState.IsCurrentSession(assetDownloadFinished.SessionID))
        {
            Debug.Log("[VNet] Finished downloading an asset but session was closed or changed. Ignoring.");
            dbEntry.State = VNetAssetDownloadState.NotDownloaded;
            dbEntry.Data.DownloadState = VNetAssetDownloadState.NotDownloaded;
            dbEntry.TotalSizeMegabyte = 0f;
            return;
        }

        // Setting the state back to NotDownloaded is what makes the loop pick the entry up again
        // as a retry on a later pass.
        if (!assetDownloadFinished.Success)
        {
            dbEntry.State = VNetAssetDownloadState.NotDownloaded;
            dbEntry.Data.DownloadState = VNetAssetDownloadState.NotDownloaded;
            dbEntry.TotalSizeMegabyte = 0f;
            Debug.LogError("[VNet] Download failed for asset \"" + assetDownloadFinished.AssetID + "\". " + "Will automatically retry in a few seconds.");
            return;
        }

        dbEntry.State = VNetAssetDownloadState.Downloaded;
        dbEntry.Data.DownloadState = VNetAssetDownloadState.Downloaded;

        dbEntry.TotalSizeMegabyte = dbEntry.Data.SizeMegaBytes;
        // The running totals only grow here and are only reset by clearDatabase.
        totalSizeMegabyte += dbEntry.TotalSizeMegabyte;
        totalSizeGigabyte += ByteHelper.MegabytesToGigabytes(dbEntry.TotalSizeMegabyte);

        dbEntry.DownloadStartFinishedTime = Time.time;
        // Clamped so the logged time is never zero or negative even if the start time was never
        // set.
        dbEntry.DownloadSeconds = (dbEntry.DownloadStartFinishedTime - dbEntry.DownloadStartTime).ClampBetween(0.01f, 100000f);

        soundDatabase.SaveAssetSounds(dbEntry);

        Debug.Log("[VNet] Download finished for asset \"" + assetDownloadFinished.AssetID + "\". " +
                $"Took {dbEntry.DownloadSeconds} seconds to download {dbEntry.TotalSizeMegabyte} MB.");
    }

    // ###################################################################################
    // ##### Database operations #####
    // ###################################################################################
    public VNetAssetDatabaseEntry GetFromDatabase(VNetAssetShareResult shareResult)
    {
        return (shareResult == null) ? null : GetFromDatabase(getKeyFor(shareResult));
    }
    /// <summary>
    /// Returns null when the key is not present.
    /// </summary>
    public VNetAssetDatabaseEntry GetFromDatabase(string key)
    {
        // Not found or is default
        if (!database.TryGetValue(key, out VNetAssetDatabaseEntry data))
        {
            return null;
        }
        return data;
    }

    public VNetAssetDatabaseEntry GetFromDatabase(VNetItemMetadata assetToGet)
    {
        return (assetToGet == null) ? null : GetFromDatabase(getKeyFor(assetToGet));
    }

    /// <summary>
    /// Puts an item in the local memory database to download it.
    /// </summary>
    /// <param name="receivedShareResult">The Amazon S3 link.</param>
    /// <param name="assetType">The asset type.</param>
    /// <param name="ownItemAsset">If the item to save is from this HMD. In that case, no download is required.</param>
    public void PutInDatabase(VNetAssetShareResult receivedShareResult, VNetAssetDatabaseEntryType assetType, bool ownItemAsset)
    {
        if (receivedShareResult == null)
        {
            Debug.LogError($"[VNet] Tried to put NULL VNet asset of type \"{assetType}\" into local database.");
            return;
        }

        // Never save down your own assets to download again (this check can only work for non-local servers ie. internet lobbies)
        if (!ownItemAsset && (receivedShareResult.Owner <= 0 || receivedShareResult.Owner.Equals(SteamID)))
        {
            Debug.LogError($"[VNet] Tried to put own asset into local database. Steam ID was {receivedShareResult.Owner}.");
            return;
        }

        // Required for "SameSessionID()" check to work
        if (!collabState.IsActive())
        {
            Debug.LogError($"[VNet] Tried to put asset into local database but no collab session is currently active.");
            return;
        }

        string key = getKeyFor(receivedShareResult);
        // A duplicate key is ignored, so the first entry with its state and times is kept and Add
        // cannot throw.
        if (database.ContainsKey(key))
        {
            return;
        }

        VNetAssetDatabaseEntry newEntry = new VNetAssetDatabaseEntry();
        newEntry.EntryType = assetType;
        newEntry.Data = receivedShareResult;
        // Own assets are already in memory, so they are marked as held in memory and never put in
        // the download lists.
        newEntry.Data.DownloadState = ownItemAsset ? VNetAssetDownloadState.DownloadedExistsInMemory : VNetAssetDownloadState.NotDownloaded;
        newEntry.State = ownItemAsset ? VNetAssetDownloadState.DownloadedExistsInMemory : VNetAssetDownloadState.NotDownloaded;
        newEntry.AddedTime = Time.time;
        newEntry.DownloadStartTime = -1f;

        database.Add(key, newEntry);

        if (ownItemAsset)
        {
            soundDatabase.SaveAssetSounds(newEntry);
        }

        databaseContentUpdated();
    }

    #region Queries
    public bool IsDownloaded(VNetAssetShareResult result)
    {
        string key = getKeyFor(result);
        // Only the Downloaded state counts; an own asset held in memory (DownloadedExistsInMemory)
        // returns false.
        return database.TryGetValue(key, out VNetAssetDatabaseEntry dbEntry) && dbEntry != null && dbEntry.Data != null && dbEntry.State == VNetAssetDownloadState.Downloaded;
    }
    public bool IsDownloaded(VNetItemMetadata result)
    {
        string key = getKeyFor(result);
        return database.TryGetValue(key, out VNetAssetDatabaseEntry dbEntry) && dbEntry != null && dbEntry.Data != null && dbEntry.State == VNetAssetDownloadState.Downloaded;
    }

    public List<VNetItemMetadata> GetItemsThatShouldBeLoadedAndAreDownloaded()
    {
        // Returns an empty list while the loop is stopped, so nothing from others is loaded
        // outside a session.
        if (!databaseLoopActive)
        {
            return new List<VNetItemMetadata>();
        }

        // Get all items that should be loaded and then filter out this list to only contain what is already downloaded.
        // This check should prevent errors where a user is loaded in for instance item displays that haven't yet been
        // downloaded. Additionally, the user that originally loaded the item will also not load in until all items can be made.
        List<VNetItemMetadata> currentList = loadedItemHandler.GetAllItemsCurrentlyLoadedByOtherClients().ToList();
        currentList.RemoveAll(x => !IsDownloaded(x));
        return currentList;
    }

    public void RemoveItemsFromListThatAreNotDownloadedYet(ref List<VNetItemMetadata> itemsThatShouldBeLoaded)
    {
        if (itemsThatShouldBeLoaded == null || itemsThatShouldBeLoaded.Count == 0)
        {
            return;
        }
        // Iterates over a copy so the removals do not change the list being looped over.
        foreach (VNetItemMetadata item in itemsThatShouldBeLoaded.ToList())
        {
            if (!IsDownloaded(item))
            {
                itemsThatShouldBeLoaded.Remove(item);
            }
        }
    }
    #endregion Queries

    // ###################################################################################
    // ##### Internal helper methods #####
    // ###################################################################################
    private static string getKeyFor(VNetAssetShareResult result)
    {
        // The key joins file name, asset type, owner and session ID as hex, so the same file in
        // another session is a new entry.
        return getKeyFor(result.AssetID, result.AssetType, result.Owner, result.SessionID);
    }

    private static string getKeyFor(VNetItemMetadata result)
    {
        return getKeyFor(result.ItemFileName, result.AssetType, result.FileOwner, result.SessionID);
    }

    private static string getKeyFor(string assetFilenameRelative, VNetAssetType assetType, ulong assetOwner, byte[] assetSessionID)
    {
        // This results check was built to prevent null-exceptions since it is very important that the database at all time is FULLY correct.
        // More specifically, the app crashed because the "fileMegabytes" variable was null for an asset that seemingly rejected to save down,
        // it did, however, save another key (the key is just concatenated together by the 4 variables). This meant that when the model downloaded,
        // it saved down the same key again which made an exception when calling "Add(...)" one time further down.
        // So there is now the same null-checks troughout.
        if (assetFilenameRelative == null)
        {
            // A null name becomes empty and a null session ID falls back to a fixed 32-byte array,
            // so key building never throws on these.
            assetFilenameRelative = String.Empty;
        }

        string sessionIDString = ByteHelper.HexStringFromByteArray(assetSessionID ?? VNet.ZERO_BYTE_ARRAY_32);
        return $"{assetFilenameRelative}_{assetType}_{assetOwner}_{sessionIDString}";
    }

    public static bool SameDatabaseKey(VNetAssetShareResult assetA, VNetAssetShareResult assetB)
    {
        string databaseKeyA = getKeyFor(assetA);
        string databaseKeyB = getKeyFor(assetB);
        return databaseKeyA.Equals(databaseKeyB);
    }

    private void clearDatabase()
    {
        // File data of every entry is unloaded before the entries are dropped.
        foreach (KeyValuePair<string, VNetAssetDatabaseEntry> entry in database)
        {
            if (entry.Value != null && entry.Value.Data != null)
            {
                foreach (VNetAssetFile file in entry.Value.Data.Files)
                {
                    file?.UnloadAll();
                }
            }
        }

        database.Clear();
        totalSizeMegabyte = 0f;
        totalSizeGigabyte = 0f;

        databaseContentUpdated();
    }

    /// <summary>
    /// Clears the database if the session ID doesn't match. Also sets the session ID variable so future checks have something to compare to.
    /// [READ BEFORE CHANGING] Very important that this match only happens when you join a NEW client, NOT when you host a server locally.
    /// </summary>
    private void clearDatabaseIfThisSessionIsDifferentFromTheLastOne()
    {
        byte[] thisSessionBytes = collabState.GetSessionID();
        string thisSessionIDString = (thisSessionBytes == null) ? null : ByteHelper.HexStringFromByteArray(thisSessionBytes);
        // A missing old or new session ID counts as a change, so the database is cleared when
        // either is unknown.
        if (sessionIDTheDatabaseIsFor == null || thisSessionIDString == null || !sessionIDTheDatabaseIsFor.Equals(thisSessionIDString))
        {
            Debug.Log("[VNet] Session has changed. Clearing local VNet asset in-memory database.");
            clearDatabase();
        }
        // Stored even when null, so the next join clears again.
        sessionIDTheDatabaseIsFor = thisSessionIDString;
    }

    private void databaseContentUpdated()
    {
        // Keeps the inspector count in step with the dictionary after every add or clear.
        assetsInDatabase = database.Count();
    }
}

[Serializable]
public class VNetAssetDatabaseEntry
{
    public VNetAssetShareResult Data;
    public VNetAssetDatabaseEntryType EntryType;
    public VNetAssetDownloadState State;
    public float AddedTime = -1f;
    public float DownloadStartTime = -1f;
    public float DownloadStartFinishedTime = -1f;
    public float DownloadSeconds = -1f;
    public float TotalSizeMegabyte;
    public bool HadDownloadAttempt = false;
}
