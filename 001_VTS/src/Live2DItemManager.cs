/*
 * Turns the loaded main model into a Live2D item and runs hotkeys inside Live2D items already in
 * the scene. Creating an item unloads scene items tied to the target folder, replaces that folder
 * with a fresh copy of the model's directory, then quick-adds it. Actions either target the last
 * clicked item by hotkey number or every same-named item by hotkey name. Loading an item reads its
 * model JSON from a VNet asset or from disk, builds the model and attaches a Live2DItem component.
 * Hotkey objects are built lazily and cached on their entries.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.IO;
using System;

/// <summary>
/// Scene-wide singleton; Awake registers this instance so other code can reach the shared
/// controllers below.
/// </summary>
public class Live2DItemManager : SingletonMonoBehaviour<Live2DItemManager>
{
    private const string L2D_ITEM_SUFFIX = "";
    public const string LIVE2D_ITEM_HELP_URL = "https://help.example/wiki/Live2D-Items";

    public ItemController SceneItemController;
    public ItemSelectionWindow SelectionWindow;
    public ItemThumbnailCreator ItemThumbnails;
    public HotkeyManager HotkeyController;
    public Camera Live2DItemRaycastCamera;

    void Awake()
    {
        InitializeSingleton(this);
    }

    public bool LoadCurrentModelAsItem()
    {

        VTubeStudioModel loadedMainModel = VTubeStudioModelLoader.GetMainModel();

        if (loadedMainModel == null)
        {
            Debug.LogError("[Live2DItem] Failed to load current model as item: No model loaded.");
            return false;
        }

        // The whole folder holding the model JSON is the copy source, so textures and other files
        // next to it come along.
        string sourceDirectoryPath = Path.GetDirectoryName(loadedMainModel.ModelJSON.FilePath);
        string sourceDirName = (IOHelper.GetLastFolderNameInPath(sourceDirectoryPath) ?? "");
        // The item folder is named after the model's own folder, followed by L2D_ITEM_SUFFIX. For
        // example, a model JSON at Models/Foo/foo.json gives an item folder "Foo" under the item
        // folder path.
        string l2dItemFolderPath = Path.Combine(IOHelper.GetItemFolderPath(), sourceDirName + L2D_ITEM_SUFFIX);

        // Unload Live2D Items in scene with given parent folder path
        SceneItemController.UnloadLive2DItems(l2dItemFolderPath);

        // Items using this folder were unloaded just above, before the old copy is deleted, so the
        // new copy starts in an empty folder with no stale files.
        if (IOHelper.CheckIfDirExists(l2dItemFolderPath))
        {
            Debug.Log("[Live2DItem] Deleting old Live2D item folder at path: " + l2dItemFolderPath);
            IOHelper.DeleteDirIfInBaseStoragePath(l2dItemFolderPath);
        }

        Debug.Log("[Live2DItem] Creating Live2D item folder at path: " + l2dItemFolderPath);
        IOHelper.CreateFolderIfItDoesntExist(l2dItemFolderPath);

        Debug.Log($"[Live2DItem] Copying files from current model into newly created item folder.");
        // Copy all files, subfolders and subfiles from the current model's folder into the newly created item folder
        IOHelper.CopyFilesRecursively(sourceDirectoryPath, l2dItemFolderPath, null);

        // Load the item from the Live2D Item folder path
        SceneItemController.TryToQuickAddItemAtPath(l2dItemFolderPath);

        // True means a main model existed and the copy ran; the outcome of the quick-add is not
        // part of the result.
        return true;
    }

    /// <summary>
    /// Builds the list from Live2D items found on disk, skipping entries with no JSON path,
    /// unreadable text or a null parse result.
    /// </summary>
    public List<ModelDefinitionJSON> GetAllLive2DItemModelsDeserializedJSON()
    {
        List<ModelDefinitionJSON> l2dItems = new List<ModelDefinitionJSON>();

        List<ItemMetadata> items = SceneItemController.FindAvailableItemsOfType(ItemAssetType.Live2D, false);

        foreach (ItemMetadata item in items)
        {
            if (item == null || item.VTubeJSONFullPath == null) { continue; }

            string fullJSONPath = item.VTubeJSONFullPath;
            // The catch lets one broken file be logged and skipped without dropping the rest of
            // the list.
            try
            {
                string fileText = IOHelper.ReadTextFile(fullJSONPath);

                if (fileText != null)
                {
                    ModelDefinitionJSON res = JsonUtility.FromJson<ModelDefinitionJSON>(fileText);

                    if (res != null)
                    {
                        // The deserialized JSON does not carry its own location, so the source
                        // path is set here.
                        res.FilePath = fullJSONPath;
                        l2dItems.Add(res);
                    }
                }
            }
            catch
            {
                Debug.Log("[Live2DItem] Failed to read or deserialize Live2D Item VTube Studoio model file: " + fullJSONPath);
                continue;
            }
        }

        return l2dItems;
    }

    /// <summary>
    /// A generic action returns false when no item was clicked, the item is VNet, or it has no
    /// model. A named action sets success again for each matching item, so the result is the
    /// outcome for the last matching item with a model.
    /// </summary>
    public bool TriggerItemAction(Live2DItemAction itemAction)
    {
        if (itemAction == null || !itemAction.IsValid())
        {
            Debug.Log("[Live2DItem] Tried to trigger Item Action for Live2D Item but given Item Action was invalid.");
            return false;
        }

        bool success = false;

        // Generic actions address hotkeys by number in the last clicked item; named actions
        // address them by name in every same-named item.
        if (itemAction.IsGeneric())
        {
            Debug.Log($"[Live2DItem] Trying to trigger hotkey #{itemAction.ItemGenericID} in last clicked Live2D Item.");
            SceneItem item = SceneItemController.GetLastClickedLive2DItem();

            if (item == null)
            {
                Debug.Log("[Live2DItem] No active clicked Live2D item. Click/Load one first.");
            }
            else if (item.IsAnyVNet())
            {
                Debug.Log("[Live2DItem] Cannot trigger Item Action for VNet model.");
            }
            else
            {
                VTubeStudioModel itemModel = item.GetVTubeStudioModel();

                if (itemModel != null)
                {
                    Debug.Log($"[Live2DItem] Triggering hotkey #{itemAction.ItemGenericID} in last clicked Live2D Item \"{item.ItemInfo.ItemFileName}\".");
                    success = triggerHotkeyByNumber(itemModel, itemAction.ItemGenericID);
                }
            }
        }
        else
        {
            Debug.Log("[Live2DItem] Trying to trigger hotkey \"" + itemAction.HotkeyName + "\" in Live2D Item \"" + itemAction.ItemName + "\".");

            List<SceneItem> openedItems = SceneItemController.GetLive2DItemsWithNameInCurrentScene(itemAction.ItemName);

            foreach (SceneItem item in openedItems)
            {
                VTubeStudioModel itemModel = item.GetVTubeStudioModel();

                if (itemModel != null)
                {
                    Debug.Log("[Live2DItem] Live2D Item model found in scene! Triggering hotkey \"" + itemAction.HotkeyName + "\" in Live2D Item \"" + itemAction.ItemName + "\".");
                    success = triggerHotkeyByNameInModel(itemModel, itemAction.HotkeyName);
                }
            }
        }

        return success;
    }

    public bool TryGetItemWithInstanceID(string itemInstanceID, out SceneItem item)
    {
        item = SceneItemController.GetItemWithInstanceIDInCurrentScene(itemInstanceID, ItemAssetType.Live2D);
        return item != null;
    }

    /// <summary>
    /// Names match ignoring case; only the first matching entry runs, and its Hotkey is built on
    /// first use.
    /// </summary>
    private bool triggerHotkeyByNameInModel(VTubeStudioModel model, string hotkeyName)
    {
        foreach (HotkeyEntry hotkeyEntry in model.ModelJSON.Hotkeys)
        {
            if (hotkeyEntry.Name != null && hotkeyName != null && hotkeyEntry.Name.Equals(hotkeyName, StringComparison.OrdinalIgnoreCase))
            {
                if (hotkeyEntry.Hotkey == null) { hotkeyEntry.Hotkey = HotkeyManager.CreateHotkeyFromHotkeyEntryJSON(hotkeyEntry); }
                HotkeyController.ExecuteHotkey(hotkeyEntry, null, model);
                return true;
            }
        }

        Debug.Log("[Live2DItem] Triggering hotkey failed because none with the given name was found.");
        return false;
    }

    /// <summary>
    /// The number is 1-based and counts only hotkeys whose action Live2D items support. For
    /// example, with entries [A supported, B unsupported, C supported], number 2 runs C; 0 or less
    /// returns false at once.
    /// </summary>
    private bool triggerHotkeyByNumber(VTubeStudioModel model, int hotkeyNumber)
    {
        if (hotkeyNumber <= 0) { return false; }

        int supportedHotkeyCount = 0;
        foreach (HotkeyEntry hotkeyEntry in model.ModelJSON.Hotkeys)
        {
            // Each entry checked is given a Hotkey, because the supported-action test reads it.
            if (hotkeyEntry.Hotkey == null) { hotkeyEntry.Hotkey = HotkeyManager.CreateHotkeyFromHotkeyEntryJSON(hotkeyEntry); }

            if (hotkeyEntry.Hotkey.Action.IsSupportedByLive2DItems())
            {
                supportedHotkeyCount++;
                if (supportedHotkeyCount == hotkeyNumber)
                {
                    HotkeyController.ExecuteHotkey(hotkeyEntry, null, model);
                    return true;
                }
            }
        }
        Debug.Log($"[Live2DItem] Triggering hotkey failed because the last clicked item only has {supportedHotkeyCount} "
            + "hotkey" + StringHelper.Plural(supportedHotkeyCount) + " of supported types.");
        return false;
    }

    /// <summary>
    /// The JSON comes from the VNet asset when one is attached, otherwise from the file at the
    /// item's path.
    /// </summary>
    public Live2DItem TryLoadLive2DItem(ItemMetadata itemInfo)
    {
        string jsonPath = itemInfo.VTubeJSONFullPath;

        string modelJSONContent = (itemInfo.VNetAsset != null
             ? IOHelper.ReadVNetAssetFileAsString(itemInfo.VNetAsset, jsonPath)
             : IOHelper.ReadTextFile(jsonPath));
        ModelDefinitionJSON json = ModelDefinitionJSON.FromJson(modelJSONContent);
        json.FilePath = jsonPath;

        VTubeStudioModel newModel = VTubeStudioModelLoader.LoadLive2DItem(json, itemInfo);

        // The Live2DItem component lives on the model's GameObject and receives the raycast camera
        // used for item hits.
        Live2DItem newItem = newModel.gameObject.AddComponent<Live2DItem>();

        newItem.Initialize(newModel, itemInfo, Live2DItemRaycastCamera);

        if (!itemInfo.IsAnyVNet())
        {
            // Need to update the loaded Live2D item model so hotkeys work immediately
            newModel.ModelAnimator.UpdateModel(newModel);
        }

        // Recolor is notified only for non-VNet items, and only where the platform supports Steam.
        if (!itemInfo.IsAnyVNet() && PlatformHelper.SupportsSteam)
        {
            MessageHandler_Recolor recolor = MessageHandler_Recolor.Instance();
            if (recolor != null) { recolor.Live2DItemLoaded(newModel); }
        }

        return newItem;
    }
}
