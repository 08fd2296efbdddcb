/*
 * Keeps one in-memory set of item pin defaults. It is loaded from the config folder in Awake,
 * mirrored into a dictionary keyed by item file name, and written back after each configuration
 * and on quit. When an item is added or changed in the scene, SceneItemChanged marks its entry as
 * loaded and fills the item's pin fields from stored defaults or built-in fallbacks. When
 * configuration of an item finishes, ItemConfigurationDone copies the item's settings into its
 * entry and saves. Each save removes duplicates, caps the list, and rebuilds the dictionary from
 * it, and all lookups go through that dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using TMPro;
using Live2D.Cubism.Core;
using System.Runtime.CompilerServices;

public class ItemDefaultsController : SingletonMonoBehaviour<ItemDefaultsController>
{
    public const string LOG_TAG = "[ItemDefaults]";
    /// <summary>
    /// Applied on save: once there are more than this many distinct file names, the entries with
    /// the oldest LastConfigured are dropped.
    /// </summary>
    public const int MAX_ENTRIES_DEFAULTS_LIST = 200;
    /// <summary>
    /// Assigned in Awake; the loader and every save write to this path.
    /// </summary>
    private static string ITEM_DEFAULTS_FILE_PATH = string.Empty;
    [SerializeField] private ItemDefaults currentDefaults = null;
    /// <summary>
    /// A lookup view of currentDefaults.ItemDefaultsList, rebuilt after loading and after each
    /// save. It holds the same entry objects as the list, so an edit made through one is seen
    /// through the other.
    /// </summary>
    [SerializeField] private SerializableDictionary<string, ItemDefaults.ItemDefault> ItemDefaultsDictionary = new();

    void Awake()
    {
        // The path depends on the config folder, so it has to be built before the file is loaded.
        SingletonMonoBehaviour<ItemDefaultsController>.InitializeSingleton(this);
        currentDefaults = null;
        ITEM_DEFAULTS_FILE_PATH = Path.Combine(IOHelper.GetConfigFolderPath(), ItemDefaults.FILE_NAME);
        loadDefaultsFileOrCreateIfNoneFound();
    }
    void Start()
    {

    }

    private void loadDefaultsFileOrCreateIfNoneFound()
    {
        Debug.Log($"{LOG_TAG} Attempting to read item defaults file: \"{ItemDefaults.FILE_NAME}\".");
        ItemDefaults loadedDefaults = null;
        try
        {
            // A missing file is not treated as an error: loadedDefaults stays null, and the next
            // block creates a fresh file.
            var fileExists = IOHelper.CheckIfFileExists(ITEM_DEFAULTS_FILE_PATH);
            if (!fileExists)
            {
                Debug.Log($"{LOG_TAG} Item defaults file does not exist. Will create a new one.");
            }
            var jsonString = fileExists ? IOHelper.ReadTextFile(ITEM_DEFAULTS_FILE_PATH) : string.Empty;
            loadedDefaults = fileExists ? ItemDefaults.JSONDeserialize(jsonString) : null;
        }
        catch (Exception ex)
        {
            // Any read or parse failure falls through to the same path as a missing file, so a new
            // file is written to the same path.
            loadedDefaults = null;
            var errorMessage = (ex is not null && ex.Message != null) ? ex.Message : "NULL";
            var errorStackTrace = (ex is not null && ex.StackTrace != null) ? ex.StackTrace : "NULL";
            Debug.LogError($"{LOG_TAG} Failed to read item defaults file: \"{ItemDefaults.FILE_NAME}\". Will use default values and re-create file. Error: {errorMessage}. Stacktrace: {errorStackTrace}.");
        }

        try
        {
            // Covers all three cases that leave this null: no file, a failed read, or a
            // deserialize that returned null.
            if (loadedDefaults == null)
            {
                Debug.Log($"{LOG_TAG} Creating new item defaults file.");
                // loadedDefaults is assigned before the write that may throw, so currentDefaults
                // is not null afterwards even when the write fails.
                loadedDefaults = new ItemDefaults();
                loadedDefaults.UpdateMetadata();
                var jsonString = ItemDefaults.JSONSerialize(loadedDefaults, prettyPrint: true);
                IOHelper.WriteTextFile(ITEM_DEFAULTS_FILE_PATH, jsonString);
                Debug.Log($"{LOG_TAG} Done creating new item defaults file: \"{ItemDefaults.FILE_NAME}\".");
            }
        }
        catch (Exception ex)
        {
            // If the write fails, the in-memory object is still used, and the next save tries to
            // write the file again.
            var errorMessage = (ex is not null && ex.Message != null) ? ex.Message : "NULL";
            var errorStackTrace = (ex is not null && ex.StackTrace != null) ? ex.StackTrace : "NULL";
            Debug.LogError($"{LOG_TAG} Failed to create new item defaults file: \"{ItemDefaults.FILE_NAME}\". Error: {errorMessage}. Stacktrace: {errorStackTrace}.");
        }

        currentDefaults = loadedDefaults;
        updateDictionaryBasedOnList();

        // The list can be null when it comes from JSON, so the count falls back to 0.
        var count = currentDefaults.ItemDefaultsList == null ? 0 : currentDefaults.ItemDefaultsList.Count;
        Debug.Log($"{LOG_TAG} Done reading item defaults. Loaded {count} item default{StringHelper.Plural(count)}.");
    }

    public void SaveCurrentDefaultsFile()
    {
        // Nothing is written when there is no data, so any existing file is left as it is.
        if (currentDefaults == null || currentDefaults.ItemDefaultsList == null)
        {
            Debug.LogWarning($"{LOG_TAG} Could not save item defaults file. Data/List is NULL or invalid.");
            return;
        }

        var count = currentDefaults.ItemDefaultsList.Count;
        Debug.Log($"{LOG_TAG} Saving current item defaults file: \"{ItemDefaults.FILE_NAME}\". " 
            + $"Will save {count} item default{StringHelper.Plural(count)}.");
        // Metadata is stamped before the write so the saved count and times belong to this save.
        currentDefaults.UpdateMetadata();

        // Drops entries with blank file names, keeps one entry per name (the one with the highest
        // LastConfigured, with the earlier list entry winning a tie), orders the survivors newest
        // first, and cuts the list at the cap. Example: a(10), a(30), b(20) becomes a(30), b(20).
        currentDefaults.ItemDefaultsList = currentDefaults.ItemDefaultsList.Where(item => !string.IsNullOrWhiteSpace(item.ItemFileName))
            .GroupBy(item => item.ItemFileName)
            .Select(group => group.OrderByDescending(item => item.LastConfigured).First()) // CURSED LINQ :]
            .OrderByDescending(item => item.LastConfigured)
            .Take(MAX_ENTRIES_DEFAULTS_LIST)
            .ToList();
        // The list now omits dropped duplicates, and the dictionary could still point at them, so
        // it is rebuilt.
        updateDictionaryBasedOnList();

        try
        {
            var jsonString = ItemDefaults.JSONSerialize(currentDefaults, prettyPrint: true);
            IOHelper.WriteTextFile(ITEM_DEFAULTS_FILE_PATH, jsonString);
            Debug.Log($"{LOG_TAG} Done saving item defaults file.");
        }
        catch (Exception ex)
        {
            var errorMessage = (ex is not null && ex.Message != null) ? ex.Message : "NULL";
            var errorStackTrace = (ex is not null && ex.StackTrace != null) ? ex.StackTrace : "NULL";
            Debug.LogError($"{LOG_TAG} Failed to save item defaults file: \"{ItemDefaults.FILE_NAME}\". Error: {errorMessage}. Stacktrace: {errorStackTrace}.");
        }
    }

    private void updateDictionaryBasedOnList()
    {
        if (currentDefaults == null || ItemDefaultsDictionary == null || currentDefaults.ItemDefaultsList == null)
        {
            return;
        }

        // Rebuilt from scratch so removed entries disappear. If a name appears twice, the first
        // entry in list order is kept, which after a save is the newest one.
        ItemDefaultsDictionary.Clear();
        foreach (var item in currentDefaults.ItemDefaultsList)
        {
            if (!ItemDefaultsDictionary.ContainsKey(item.ItemFileName))
            {
                ItemDefaultsDictionary.Add(item.ItemFileName, item);
            }
        }
    }

    public void SceneItemChanged(SceneItem item, ItemController.ItemAction action)
    {
        // Removed items are skipped, as are items for which IsAnyVNet is true.
        if (item == null || item.ItemInfo == null 
            || item.ItemInfo.ItemFileName == null || action == ItemController.ItemAction.Removed || item.IsAnyVNet())
        {
            return;
        }

        if (ItemDefaultsDictionary.TryGetValue(item.ItemInfo.ItemFileName, out var defaultEntry) && defaultEntry != null)
        {
            // Only the in-memory time changes here; it reaches the file at the next save or on
            // quit.
            defaultEntry.LastLoaded = TimeHelper.UnixTimestampMilliseconds();
        }

        loadItemDefaults(item);
    }

    public void ItemConfigurationDone(SceneItem sceneItem)
    {
        // Blank file names are rejected because a save would discard such an entry anyway.
        if (sceneItem == null || sceneItem.ItemInfo == null
            || sceneItem.ItemInfo.ItemFileName == null || StringHelper.IsNullOrEmptyOrWhitespace(sceneItem.ItemInfo.ItemFileName)
            || sceneItem.IsAnyVNet())
        {
            return;
        }

        var fileName = sceneItem.ItemInfo.ItemFileName;
        // An unknown name or a null entry gets a new entry appended to the list. It is not added
        // to the dictionary here, because the save below rebuilds the dictionary from the list.
        if (!ItemDefaultsDictionary.TryGetValue(fileName, out var defaultEntry) || defaultEntry == null)
        {
            defaultEntry = new ItemDefaults.ItemDefault();
            defaultEntry.ItemFileName = fileName;
            currentDefaults.ItemDefaultsList ??= new List<ItemDefaults.ItemDefault>();
            currentDefaults.ItemDefaultsList.Add(defaultEntry);
        }

        defaultEntry.UpdateDefault(sceneItem);
        // Saving immediately persists the change and also applies the dedupe and the cap.
        SaveCurrentDefaultsFile();
    }

    public ItemDefaults.ItemDefault GetDefaultFor(string itemFileName)
    {
        // Returns null for a null name, an unknown name, or a null entry; loadItemDefaults treats
        // all of these as having no stored values.
        if (itemFileName == null || !ItemDefaultsDictionary.TryGetValue(itemFileName, out var defaultValues) || defaultValues == null)
        {
            return null;
        }

        return defaultValues;
    }

    [EditorCools.Button]
    public void ResetItemDefaults()
    {
        // Acts only in play mode, where Awake has already loaded the defaults. The save that
        // follows writes a file with no entries.
        if (Application.isPlaying)
        {
            currentDefaults.ItemDefaultsList.Clear();
            SaveCurrentDefaultsFile();
        }
    }

    // Save data additional security on quit:
    private void OnApplicationQuit()
    {
        Debug.Log($"{LOG_TAG} App is quitting. Saving item defaults file.");
        // This also persists LastLoaded times set by SceneItemChanged, which are never saved on
        // their own.
        SaveCurrentDefaultsFile();
    }

    private void loadItemDefaults(SceneItem sceneItem)
    {
        if (sceneItem == null || sceneItem.ItemInfo == null || sceneItem.ItemInfo.ItemFileName == null)
        {
            return;
        }

        // Items for which IsAnyVNet is true, or which are marked IsVNetBorrowed, keep their
        // settings untouched.
        if (sceneItem.IsAnyVNet() || sceneItem.ItemInfo.IsVNetBorrowed)
        {
            return;
        }

        var itemInfo = sceneItem.ItemInfo;
        var itemFileName = itemInfo.ItemFileName;
        var isFromAPI = itemInfo.FromAPI;
        var hasScene = (itemInfo.Scene != null && !StringHelper.IsNullOrEmptyOrWhitespace(itemInfo.Scene)) 
            || itemInfo.LoadedFromScene;

        // Items loaded from a scene or through the API keep their own settings. Only null strings
        // get fallback values and the pin-layer flag conflict is resolved; stored defaults are not
        // applied.
        if (hasScene || isFromAPI)
        {
            itemInfo.WithinModelPin_ArtMeshID ??= "<<<LAYER_SPECIAL_TOP>>>";
            itemInfo.WithinModelPin_ArtMeshIDBackLayers ??= "<<<LAYER_SPECIAL_BOTTOM>>>";
            itemInfo.WithinModelPin_SpecificPinLayer ??= string.Empty;
            if (itemInfo.WithinModelPin_SpecificPinLayer_On && itemInfo.WithinModelPin_DoNotPinToLayersAboveItem)
            {
                itemInfo.WithinModelPin_DoNotPinToLayersAboveItem = false;
            }
            Debug.Log($"{LOG_TAG} Skipping item defaults check for item \"{itemFileName}\". Reason: Item was loaded via hotkeys or VTube Studio API.");
            return;
        }

        var defaultValues = GetDefaultFor(itemFileName);
        var hasValues = defaultValues != null;
        Debug.Log($"{LOG_TAG} Loading item defaults for item \"{itemFileName}\". {(hasValues ? "Previous values found." : "No previous values found.")}");

        // Model art mesh orders are gathered only for Live2D items. They are used below to pick a
        // split point when there is no stored entry.
        VTubeStudioModel model = null;
        ArtMeshOrderInfo modelOrders = null;
        if (itemInfo.AssetType == ItemAssetType.Live2D)
        {
            model = sceneItem.GetVTubeStudioModel();
            if (model != null && model.ArtMeshOrders != null)
            {
                modelOrders = model.ArtMeshOrders;
                model.ArtMeshOrders.UpdateCachedOrders();
            }
        }

        // Boolean fields are always overwritten with the stored value or a fallback. String fields
        // are filled only when blank, so IDs already on the item take priority over stored
        // defaults.
        itemInfo.WithinModelPin_On = (hasValues) ? defaultValues.Default_WithinModelPin_On : false;
        if (itemInfo.WithinModelPin_ArtMeshID == null || StringHelper.IsNullOrEmptyOrWhitespace(itemInfo.WithinModelPin_ArtMeshID))
        {
            itemInfo.WithinModelPin_ArtMeshID = (hasValues) ? defaultValues.Default_WithinModelPin_ArtMeshID : "<<<LAYER_SPECIAL_TOP>>>";
        }
        itemInfo.WithinModelPin_BackOn = (hasValues) ? defaultValues.Default_WithinModelPin_BackOn : false;
        if (itemInfo.WithinModelPin_ArtMeshIDBackLayers == null || StringHelper.IsNullOrEmptyOrWhitespace(itemInfo.WithinModelPin_ArtMeshIDBackLayers))
        {
            itemInfo.WithinModelPin_ArtMeshIDBackLayers = (hasValues) ? defaultValues.Default_WithinModelPin_ArtMeshIDBackLayers : "<<<LAYER_SPECIAL_BOTTOM>>>";
        }
        itemInfo.WithinModelPin_SpecificPinLayer_On = (hasValues) ? defaultValues.Default_WithinModelPin_SpecificPinLayer_On : false;
        itemInfo.WithinModelPin_DoNotPinToLayersAboveItem = (hasValues) ? defaultValues.Default_WithinModelPin_DoNotPinToLayersAboveItem : true;
        if (itemInfo.WithinModelPin_SpecificPinLayer == null || StringHelper.IsNullOrEmptyOrWhitespace(itemInfo.WithinModelPin_SpecificPinLayer))
        {
            itemInfo.WithinModelPin_SpecificPinLayer = (hasValues) ? defaultValues.Default_WithinModelPin_SpecificPinLayer : string.Empty;
        }
        // With no stored entry, the split point comes from the model. The center-order art mesh is
        // used first, then replaced by GetFirstArtMeshWithSplitInName's result if that is not
        // null. Example: when both are found, the second one is the value kept.
        if (itemInfo.WithinModelPin_SplitLive2DItemAt == null || StringHelper.IsNullOrEmptyOrWhitespace(itemInfo.WithinModelPin_SplitLive2DItemAt))
        {
            itemInfo.WithinModelPin_SplitLive2DItemAt = (hasValues) ? defaultValues.Default_WithinModelPin_SplitLive2DItemAt : string.Empty;
            if (!hasValues && model != null && modelOrders != null)
            {
                var centerArtMesh = modelOrders.GetCenterOrderArtMesh_CACHED();
                if (centerArtMesh != null)
                {
                    itemInfo.WithinModelPin_SplitLive2DItemAt = centerArtMesh.Id == null ? string.Empty : centerArtMesh.Id;
                }
                var artMeshWithSplit = modelOrders.GetFirstArtMeshWithSplitInName();
                if (artMeshWithSplit != null)
                {
                    itemInfo.WithinModelPin_SplitLive2DItemAt = artMeshWithSplit.Id == null ? string.Empty : artMeshWithSplit.Id;
                }
            }
        }

        // A specific pin layer and DoNotPinToLayersAboveItem are never both left on; the specific
        // layer wins. Example: stored values true/true become true/false.
        if (itemInfo.WithinModelPin_SpecificPinLayer_On && itemInfo.WithinModelPin_DoNotPinToLayersAboveItem)
        {
            itemInfo.WithinModelPin_DoNotPinToLayersAboveItem = false;
        }

        // The item is notified only after every field is set, so it reacts to the final state.
        sceneItem.WithinModelPinStatusMayHaveChanged();
    }
}
