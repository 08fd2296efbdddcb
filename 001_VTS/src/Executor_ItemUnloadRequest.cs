using Lean.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Executes an item unload request
/// </summary>
public class Executor_ItemUnloadRequest : IAPIRequestExecutor<ItemUnloadRequest>
{
    /// <summary>
    /// Item manager that is currently used in the scene.
    /// </summary>
    private ItemController itemManager = default;

    /// <summary>
    /// Executes an API Request of Type <see cref="ItemUnloadRequest"/>.
    /// </summary>
    /// <param name="payload">Payload received from the API.</param>
    protected override void ExecuteInternal(APIBaseMessage<ItemUnloadRequest> payload)
    {
        // are unloads blocked by some modal or other?
        if (!LeanWindow.NoWindowActive(LeanWindowType.Any))
        {
            // Any open Lean window blocks the whole request, and nothing is unloaded.
            VTubeStudioAPI.SendError(payload, ErrorID.CannotCurrentlyUnloadItem, "Cannot currently unload items. This could be because the user has certain config/item windows open.");
            return;
        }

        // Missing lists are treated as empty, so only the two flags can still select items.
        List<string> instanceIDsToUnload = payload.data.instanceIDs == null ? new List<string>() : payload.data.instanceIDs.ToList();
        List<string> fileNamesToUnload = payload.data.fileNames == null ? new List<string>() : payload.data.fileNames.ToList();
        List<ItemUnloadResponse.UnloadedItems> unloadedItemsToList = new List<ItemUnloadResponse.UnloadedItems>();
        // This is never true here, so removal always goes through the delayed path.
        bool unloadImmediate = false;  // Image items etc can not unload immediately
        bool unloadAllInAssetDirectory = payload.data.unloadAllInScene;
        bool unloadAllLoadedByThisPlugin = payload.data.unloadAllLoadedByThisPlugin;
        bool doNotDeleteItemsNotFromThisPlugin = !payload.data.allowUnloadingItemsLoadedByUserOrOtherPlugins;

        // THE ACTUAL UNLOAD
        SceneItem[] items = itemManager.GetAllItemsInScene().ToArray();
        foreach (SceneItem sceneItem in items)
        {
            ItemMetadata foundInSceneItemData = sceneItem.ItemInfo;
            if (foundInSceneItemData == null)
                continue;
            // One match among the criteria is enough. The ownership filter is applied afterwards
            // inside unloadItem, so even "unload all" can skip other plugins' items.
            if (unloadAllInAssetDirectory  // Unload ALL?
                || instanceIDsToUnload.Contains(foundInSceneItemData.ItemInstanceUUID)  // Instance ID Match?
                || fileNamesToUnload.Contains(foundInSceneItemData.ItemFileName)  // Filename Match?
                || (unloadAllLoadedByThisPlugin && foundInSceneItemData.Plugin != null && foundInSceneItemData.Plugin.Equals(payload.sessionAuthInfo.pluginName, StringComparison.OrdinalIgnoreCase)))  // Loaded by this plugin Match (and owner Auth) 
            {
                unloadItem(sceneItem, unloadedItemsToList, unloadImmediate, doNotDeleteItemsNotFromThisPlugin, payload.sessionAuthInfo.pluginName);
            }
        }

        APIBaseMessage<ItemUnloadResponse> response = VTubeStudioAPI.GetBasicResponse<ItemUnloadResponse>(payload.websocketSessionID, payload.requestID, "ItemUnloadResponse");
        response.data = new ItemUnloadResponse();
        response.data.unloadedItems = unloadedItemsToList.ToArray();
        VTubeStudioAPI.sendToSession(response);
    }

    /// <summary>
    /// Unloads a given item.
    /// </summary>
    /// <param name="sceneItem">Item with item data to unload.</param>
    /// <param name="unloadedItems">
    /// A list to be filled with the unloaded item.
    /// Do not pass in a null value here! You can pass in an empty list if you don't want to track the unloaded items.
    /// </param>
    /// <param name="immediate">
    /// Controls whether the item should be unloaded immediately instantly OR after a short delay.
    /// When unloading items, their animations and other components of the item might have to be shut down.
    /// This can be done immediately, but it's not always technically possible. Set this to false to allow for a
    /// short delay between requesting the item to unload and the item actually being unloaded - this reduces
    /// glitch and error chances.
    /// </param>
    /// <param name="doNotDeleteItemsNotFromThisPlugin">Set to true to only delete items that came from this plugin.</param>
    /// <param name="pluginName">Plugin name of currently authenticated plugin (e.g. the one that owns the request).</param>
    private void unloadItem(SceneItem sceneItem, List<ItemUnloadResponse.UnloadedItems> unloadedItems, bool immediate, bool doNotDeleteItemsNotFromThisPlugin, string pluginName)
    {
        // CHECK
        if (sceneItem == null || sceneItem.ItemInfo == null || unloadedItems == null || pluginName == null)
            return;
        if (doNotDeleteItemsNotFromThisPlugin)
        {
            // Plugin names are compared ignoring case; items with no plugin recorded count as
            // foreign.
            if (sceneItem.ItemInfo.Plugin == null || !sceneItem.ItemInfo.Plugin.Equals(pluginName, StringComparison.OrdinalIgnoreCase))
            {
                // Skipped items are left out of the response list, so the response lists only
                // removed items.
                return;  // Plugin Name from auth does not match
            }
        }

        string instanceID = sceneItem.ItemInfo.ItemInstanceUUID;
        string fileName = sceneItem.ItemInfo.ItemFileName;

        // Add to list of unloaded items (if the items is removed)
        unloadedItems.Add(new ItemUnloadResponse.UnloadedItems(instanceID, fileName));

        // REMOVE
        sceneItem.RemoveItem(immediate, true, false, false);
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        itemManager = UnityEngine.Object.FindFirstObjectByType<ItemController>();
        return itemManager != null;
    }

    /// <inheritdoc/>
    protected override string GetExecutorRequestName() => "ItemUnloadRequest";
}
