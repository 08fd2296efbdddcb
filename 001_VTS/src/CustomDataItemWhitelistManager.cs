/*
 * Keeps a per-plugin list of approved custom image hashes and persists it as indented JSON in the
 * plugins folder. Awake builds the file path and Start schedules loadWhitelist on desktop
 * platforms only; until that load finishes, the static whitelistReady flag stays false, so
 * IsWhitelisted returns false and the clear methods do nothing. AddToWhitelist only changes memory
 * and marks the list as changed, and OnApplicationQuit writes it out. The clear methods and the
 * load-time reset write the file straight away. Each plugin is keyed by a double MD5 of its name
 * and developer, so the file never holds the raw pair as a key.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using EditorCools;
using Newtonsoft.Json;

/// <summary>
/// Class that deals with reading the custom data item's whitelist file and check images against it.
/// </summary>
public class CustomDataItemWhitelistManager : SingletonMonoBehaviour<CustomDataItemWhitelistManager>
{
    private const string LOG_TAG = "[CustomDataImageWhitelist]";

    #region Variables

    private string whitelistFilePath;
    public const string WHITELIST_FILE_NAME = "vts_custom_data_item_whitelist.json";
    /// <summary>
    /// Static, so these flags are shared by every instance and outlive any one component;
    /// saveCurrentWhitelist resets whitelistChanged to false.
    /// </summary>
    private static bool whitelistReady, whitelistChanged;

    [SerializeField]
    private CustomDataItemWhitelist itemWhitelist = new CustomDataItemWhitelist();

    #endregion

    #region Unity Events

    void Awake()
    {
        // The path has to be set here, before Start schedules loadWhitelist, because load and save
        // both read it.
        whitelistFilePath = Path.Combine(IOHelper.GetPluginsFolderPath(), WHITELIST_FILE_NAME);

        SingletonMonoBehaviour<CustomDataItemWhitelistManager>.InitializeSingleton(this);
    }

    private void Start()
    {
        // Invoke finds the method by its string name, so renaming loadWhitelist silently stops the
        // load and leaves the whitelist never ready.
        if (PlatformHelper.IsDesktop)
            Invoke("loadWhitelist", 0.9f); // Odd number to be after but also not synced with auto check of plugin folder, etc.
    }

    #endregion

    #region Helper Functions

    // Make sure the folders exist
    void makeSureFoldersExist()
    {
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetConfigFolderPath());
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetPluginsFolderPath());
    }

    #endregion

    #region Reading/Writing Whitelist

    /// <summary>
    /// Creates the file if it is missing, reads and deserializes it, and falls back to a new empty
    /// whitelist that is written back if anything fails. It always ends ready and unchanged.
    /// </summary>
    public void loadWhitelist()
    {
        makeSureFoldersExist();

        if (!IOHelper.CheckIfFileExists(whitelistFilePath))
        {
            // Writing the in-memory default first means the read below always has a file to open.
            saveCurrentWhitelist(); // Create new empty file.
        }

        try
        {
            string loadedData = IOHelper.ReadTextFile(whitelistFilePath);
            itemWhitelist = JsonConvert.DeserializeObject<CustomDataItemWhitelist>(loadedData);
        }
        catch
        {
            // An exception and a null result are handled the same way by the check below, so one
            // reset path covers both.
            itemWhitelist = null;
        }

        // Deserializing an empty file or the literal null yields null without throwing, which also
        // lands here and overwrites the file.
        if (itemWhitelist == null)
        {
            Debug.LogError($"{LOG_TAG} Error while reading/deserializing whitelist file \"{WHITELIST_FILE_NAME}\". Will reset file.");
            itemWhitelist = new CustomDataItemWhitelist();
            saveCurrentWhitelist();
        }

        whitelistReady = true;
        whitelistChanged = false;
    }

    // Only saved when there is a change.
    void saveCurrentWhitelist()
    {
        makeSureFoldersExist();

        string json = JsonConvert.SerializeObject(itemWhitelist, Formatting.Indented);
        IOHelper.WriteTextFile(whitelistFilePath, json);
        whitelistChanged = false;
    }

    /// <summary>
    /// Removes one plugin's entry by its derived ID and saves even if nothing was removed. A null
    /// name or developer gives a null key.
    /// </summary>
    public void ClearWhitelistForPlugin(string pluginName, string pluginDeveloper)
    {
        if (!whitelistReady) return;

        string pluginKey = getPluginID(pluginName, pluginDeveloper);

        if (itemWhitelist.WhitelistPerPlugin.ContainsKey(pluginKey))
        {
            itemWhitelist.WhitelistPerPlugin.Remove(pluginKey);
        }

        saveCurrentWhitelist();
    }

    [Button]
    public void ClearWhitelistForAllPlugins()
    {
        // Guarded because it is also an inspector button, which can be pressed outside play mode.
        if (!Application.isPlaying)
        {
            Debug.LogError($"{LOG_TAG} Cannot show/modify custom data item whitelist while app is not running.");
            return;
        }

        if (whitelistReady)
        {
            itemWhitelist = new CustomDataItemWhitelist();
            saveCurrentWhitelist();
        }
    }

    #endregion
    #region Other Public Functions

    /// <summary>
    /// Check if a specific image's hash (and other info) are in the whitelist
    /// </summary>
    /// <param name="pluginName"></param>
    /// <param name="pluginDeveloper"></param>
    /// <param name="hash"></param>
    /// <returns></returns>
    public bool IsWhitelisted(string pluginName, string pluginDeveloper, string hash)
    {
        string pluginID = getPluginID(pluginName, pluginDeveloper);

        // The && chain short-circuits, so itemWhitelist is never read before the load has run and
        // null inputs never reach TryGetValue. A hit also needs the stored HashInfo to have
        // non-null Name and Hash.
        return whitelistReady && pluginID != null && hash != null && // Input values must be not null...
            itemWhitelist.WhitelistPerPlugin.TryGetValue(pluginID, out CustomDataItemWhitelistEntry foundValue) // try to read whitelist entry
            && foundValue != null && foundValue.HashList.TryGetValue(hash, out CustomDataItemWhitelistEntry.HashInfo foundHash) // try to read hash in whitelist entry
            && foundHash != null && foundHash.Hash != null && foundHash.Name != null; // ... along with resulting "hash database thingy"
    }

    /// <summary>
    /// Entries are keyed by hash, so adding a hash that is already present keeps the first file
    /// name. Nothing is written to disk here; the change waits for OnApplicationQuit or the next
    /// save.
    /// </summary>
    public void AddToWhitelist(string pluginName, string pluginDeveloper, string hash, string fileName)
    {
        string pluginID = getPluginID(pluginName, pluginDeveloper);

        // Empty strings are rejected as well as nulls. pluginID can only be empty if the hash
        // helper returns an empty string.
        if (pluginID == null || hash == null || fileName == null // Check input data to see we can actually add it...
            || pluginID.Length < 1 || hash.Length < 1 || fileName.Length < 1) return;

        // Add plugin if it doesn't exist
        if (!itemWhitelist.WhitelistPerPlugin.TryGetValue(pluginID, out CustomDataItemWhitelistEntry foundEntry))
        {
            // A new plugin entry alone does not set whitelistChanged; only an added hash below
            // does, so a quit right after this saves only if a hash was added.
            foundEntry = new CustomDataItemWhitelistEntry();
            foundEntry.PluginName = pluginName;
            foundEntry.PluginDeveloper = pluginDeveloper;
            itemWhitelist.WhitelistPerPlugin.Add(pluginID, foundEntry);
        }

        // Add found plugin's hash list if it exists, otherwise create one first
        if (!foundEntry.HashList.ContainsKey(hash))
        {
            CustomDataItemWhitelistEntry.HashInfo info = new CustomDataItemWhitelistEntry.HashInfo(fileName, hash);
            foundEntry.HashList.Add(hash, info);
            whitelistChanged = true;
        }
    }
    #endregion

    /// <summary>
    /// Returns null when either part is null. Otherwise it hashes the joined string twice, for
    /// example name "A" and developer "B" hash "A_B_vts_plugin" and then hash that result again.
    /// </summary>
    private string getPluginID(string pluginName, string pluginDeveloper)
    {
        // Generate unique ID for the plugin.
        return pluginName != null && pluginDeveloper != null ? HashHelper.ComputeMD5Hash(HashHelper.ComputeMD5Hash(pluginName + "_" + pluginDeveloper + "_vts_plugin")) : null;
    }


    #region Debug, Test, etc

    private void OnApplicationQuit()
    {
        if (whitelistReady && PlatformHelper.IsDesktop)
        {
            // Only a pending AddToWhitelist change triggers a write here, because the clear
            // methods and the load reset have already saved.
            if (whitelistChanged)
            {
                Debug.Log($"{LOG_TAG} Whitelist was modified. Saving whitelist: \"{WHITELIST_FILE_NAME}\".");
                saveCurrentWhitelist();
            }
            else
            {
                Debug.Log($"{LOG_TAG} Whitelist was not modified. Will not save.");
            }
        }
    }

    /// <summary>
    /// Inspector-only helper that lists every stored hash, with its file name and a thumbnail
    /// looked up by hash, in a selection window.
    /// </summary>
    [Button]
    private void showWhitelist()
    {
        if (!Application.isPlaying)
        {
            Debug.LogError($"{LOG_TAG} Cannot show/modify custom data item whitelist while app is not running.");
            return;
        }

        #region Question Request

        MultiSelectionWindowRequest request = new MultiSelectionWindowRequest();
        request.AllowedItems = -1;
        request.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        request.ShowAnimationGraph = false;
        request.ShowHelp = false;
        request.OkButtonTextOverride = L.GetString("done_b_1");
        request.HideCancelButton = true;
        request.ExplanationString = "aaa";
        request.HelpString = null;

        foreach(KeyValuePair<string, CustomDataItemWhitelistEntry> valuePair in itemWhitelist.WhitelistPerPlugin)
        {
            foreach(KeyValuePair<string, CustomDataItemWhitelistEntry.HashInfo> content in valuePair.Value.HashList)
            {
                for (int i = 0; i < 1; i++)
                {
                    CustomDataItemWhitelistEntry.HashInfo info = content.Value;

                    // Each entry's thumbnail path is the API thumbnail folder plus the hash with a
                    // .jpg extension, so a thumbnail has to be stored under that exact name to
                    // show.
                    request.AddNewItemWithIDFromBuilder()
                        .SetFirstLine(info.Name)
                        .SetSecondLine(info.Hash)
                        .SetHelpLine("")
                        .SetInfoType(MultiSelectionRequestUIInfoType.None)
                        .SetGenericData("")
                        .SetCurrentlyOn(true)
                        .SetInitiallyOn(true)
                        .SetSelfDownloadingIconURL(Path.Combine(IOHelper.GetAPICustomImageDataThumbnailPath(), info.Hash + ".jpg"))
                        .SetRequestType(MultiSelectionRequestUIEntryType.SingleSelectionWithIcon);
                }
            }
        }

        #endregion

        MultiSelectionWindow.GetInstance().ShowForResult(request);
    }
    #endregion
}
