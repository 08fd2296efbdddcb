using Lean.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Only runs on clients, NOT on the host client.
/// </summary>
public class VNetItemLoader : VNetSingletonMonoBehaviour<VNetItemLoader>
{
    private static CollabState collabState;

    private static VNetAssetDatabase assetDatabase;

    private static MessageHandler_ItemLoaded loadedItemHandler;

    private static VNetModelLoader vNetModelLoader;

    #region For Item Load Status Check Interval

    /// <summary>
    /// checkIfAnyItemShouldAndCanBeLoadedOrUnloaded() is invoked this many times per second.
    /// 1 = Once per second, 2 = Twice per second, 0.5 = Once every 2 seconds, 10 = Ten times per second
    /// </summary>
    private int CHECK_ITEM_LOAD_UNLOAD_PER_SECOND = 5;

    #endregion

    [SerializeField]
    private List<VNetItemMetadata> vNetInSceneLoadedItemsFromOtherClients = new List<VNetItemMetadata>();

    private static List<ulong> steamIDsWithDeactivatedItems = new List<ulong>();

    #region Various Event Handling

    private SceneItem lastLoadedVNetItem;

    #endregion

    public override void RegisterHandlers() { }

    public override void UnregisterHandlers() { }

    #region Unity Event Functions

    private void Awake()
    {
        InitVNetSingleton(this);
    }

    private void Start()
    {
        collabState = CollabState.Instance();

        assetDatabase = VNetAssetDatabase.Instance();

        loadedItemHandler = MessageHandler_ItemLoaded.Instance();

        vNetModelLoader = VNetModelLoader.Instance();
    }

    #endregion

    /// <summary>
    /// Reacts to three events: joining starts the periodic load check, leaving stops it and clears
    /// everything, and another client leaving unloads only that client's items.
    /// </summary>
    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            // This is the interval in seconds, not a rate. With 5 checks per second it is 0.2
            // seconds.
            float invokePerSeconds = 1f / CHECK_ITEM_LOAD_UNLOAD_PER_SECOND;
            // The first check waits 0.5 seconds plus three intervals (1.1 seconds at 5 per
            // second), which gives the asset database time to fill after joining.
            InvokeRepeating(nameof(checkIfAnyItemShouldAndCanBeLoadedOrUnloaded), 0.5f + (3 * invokePerSeconds), invokePerSeconds);
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            CancelInvoke(nameof(checkIfAnyItemShouldAndCanBeLoadedOrUnloaded));

            // Unloads every item before the deactivated owner list is cleared, so a later session
            // starts with everyone's items visible again.
            UnloadAllItemsForUser(true);
            steamIDsWithDeactivatedItems.Clear();
        }
        else if (networkEvent == NetworkEventType.AClientLeft)
        {
            NetworkEventData_ParticipantJoinedLeft data = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
            // Only this owner's items go. Items from the remaining participants stay loaded.
            UnloadAllItemsForUser(false, data.SteamID);
        }
    }

    /// <summary>
    /// Builds two set differences against the database's wanted list. Loaded but no longer wanted
    /// means unload; wanted but not yet loaded means load.
    /// </summary>
    private void checkIfAnyItemShouldAndCanBeLoadedOrUnloaded()
    {
        List<VNetItemMetadata> shouldBeLoadedButNotSpawned = assetDatabase.GetItemsThatShouldBeLoadedAndAreDownloaded();
        // Except relies on the equality of VNetItemMetadata. If the database hands back new
        // instances for the same item, the old instance counts as unwanted and gets unloaded.
        List<VNetItemMetadata> shouldBeUnloaded = vNetInSceneLoadedItemsFromOtherClients.Except(shouldBeLoadedButNotSpawned).ToList();
        List<VNetItemMetadata> shouldBeLoad = shouldBeLoadedButNotSpawned.Except(vNetInSceneLoadedItemsFromOtherClients).ToList();

        // Unloading happens before the blocking check, so stale items are removed even while
        // loading is blocked by an open window.
        foreach (VNetItemMetadata vNetItemMeta in shouldBeUnloaded)
        {
            UnloadItemForUser(vNetItemMeta);
        }

        if (!checkIfLoadingItemsIsPossibleRightNow())
        {
            return;
        }

        // Items skipped while blocked are found again on the next tick, because they are still
        // missing from the loaded list.
        foreach (VNetItemMetadata vNetItemMeta in shouldBeLoad)
        {
            loadItemForUser(vNetItemMeta);
        }
    }

    private bool checkIfLoadingItemsIsPossibleRightNow()
    {
        bool loadingAllowed = LeanWindow.VNetItemLoadingBlocked() == false;
        return loadingAllowed;
    }

    /// <summary>
    /// With allUsers false, steamID must be non-zero. Zero is treated as an invalid ID and only
    /// gets logged.
    /// </summary>
    public void UnloadAllItemsForUser(bool allUsers, ulong steamID = 0)
    {
        if (vNetInSceneLoadedItemsFromOtherClients != null && vNetInSceneLoadedItemsFromOtherClients.Count > 0)
        {
            if (allUsers || (!allUsers && steamID > 0))
            {
                List<VNetItemMetadata> vNetItemInSceneForUser = 
                    allUsers
                    ? vNetInSceneLoadedItemsFromOtherClients.ToList()
                    : vNetInSceneLoadedItemsFromOtherClients.Where(loadedItemInScene => loadedItemInScene != null && loadedItemInScene.Owner == steamID).ToList();

                int vNetItemInSceneForUserCount = vNetItemInSceneForUser.Count;

                if (allUsers || (!allUsers && vNetItemInSceneForUserCount > 0))
                {
                    string allTargetItemsUnderlineDescription = allUsers ? $"Unloading all loaded VNet items." : $"Unloading loaded VNet items for user {steamID}.";

                    Debug.Log(
                        $"{LOG_PREFIX} {allTargetItemsUnderlineDescription} " +
                        $"Currently loaded: {vNetItemInSceneForUserCount} item{StringHelper.Plural(vNetItemInSceneForUserCount)}.");

                    // Iterates over a copy, because UnloadItemForUser removes entries from the
                    // loaded list.
                    foreach (VNetItemMetadata itemToUnload in vNetItemInSceneForUser.ToList())
                    {
                        UnloadItemForUser(itemToUnload);
                    }
                }
                else
                {
                    Debug.Log($"{LOG_PREFIX} Tried unloading VNet items for user {steamID} but this user has no loaded items.");
                }
            }
            else
            {
                Debug.Log($"{LOG_PREFIX} Tried unloading VNet items for user {steamID} but this Steam ID is invalid.");
            }
        }
        else
        {
            if (allUsers)
            {
                Debug.Log($"{LOG_PREFIX} Tried unloading all loaded VNet items but none are currently loaded.");
            }
            else
            {
                Debug.Log($"{LOG_PREFIX} Tried unloading VNet items for user {steamID} but no VNet items are currently loaded.");
            }
        }
    }

    #region Item Load & Unload Handling

    private void loadItemForUser(VNetItemMetadata vNetItemToLoad)
    {
        if (vNetItemToLoad == null || steamIDsWithDeactivatedItems.Contains(vNetItemToLoad.Owner))
        {
            return;
        }

        // A pinned item is deferred until the owner's model with the matching ID has been loaded
        // for more than 1.6 seconds. Otherwise the pin would have no model to attach to. A
        // deferred item is retried on the next tick.
        bool needToWaitForPinnableModelToLoadFirst = false;

        if (vNetItemToLoad.Position.Pinned && vNetItemToLoad.Position.PinData.PinnedModel_InternalID != null)
        {
            VNetParticipantLoadedModel loadedModelForUser = VNetModelLoader.GetLoadedModelFor(vNetItemToLoad.Owner);
            bool pinnedModelIsUsedForItem = loadedModelForUser != null && loadedModelForUser.ModelID.Equals(vNetItemToLoad.Position.PinData.PinnedModel_InternalID);

            if (!pinnedModelIsUsedForItem || loadedModelForUser.SecondsLoaded <= 1.6f)
            {
                needToWaitForPinnableModelToLoadFirst = true;
            }
        }

        if (needToWaitForPinnableModelToLoadFirst)
        {
            return;
        }
        else
        {
            // The item is recorded as loaded before the scene object exists. If configuring fails,
            // the item stays in the list and is not retried until it is unloaded.
            vNetInSceneLoadedItemsFromOtherClients.Add(vNetItemToLoad);
        }

        Debug.Log($"{LOG_PREFIX} Loading item \"{vNetItemToLoad.ItemFileName}\" for user {vNetItemToLoad.Owner}. File owner: {vNetItemToLoad.FileOwner}");

        VNetAssetShareResult itemAssetInfo = assetDatabase.GetFromDatabase(vNetItemToLoad).Data;

        bool isLive2D = itemAssetInfo.AssetType == VNetAssetType.Item_Live2D || itemAssetInfo.AssetType == VNetAssetType.VTubeStudioModel;

        bool isAnimated = itemAssetInfo.AssetType == VNetAssetType.Item_GIF || itemAssetInfo.AssetType == VNetAssetType.Item_AnimFolder;

        // Only Live2D and VTube Studio model assets get a model JSON path. Every other type gets
        // an empty string.
        string live2DJSONPath = isLive2D ? vNetItemToLoad.Live2DModelRel : string.Empty;

        // The asset ID stands in for both file name fields. FPS is -1 for items that are not
        // animated.
        ItemMetadata vNetItem = new ItemMetadata
        {
            ItemName = vNetItemToLoad.ItemDisplayName,

            VNetAsset = itemAssetInfo,
            VNetItemID = vNetItemToLoad.ItemID,
            IsVNetModel = false,
            IsVNetItem = true,

            VNetOwner = vNetItemToLoad.Owner,
            VNetFileOwner = vNetItemToLoad.FileOwner,
            IsVNetBorrowed = vNetItemToLoad.FileOwner != 0 && vNetItemToLoad.FileOwner != vNetItemToLoad.Owner,

            ItemFileNameWithFullPath = itemAssetInfo.AssetID,
            ItemFileName = itemAssetInfo.AssetID,
            VTubeJSONFullPath = live2DJSONPath,

            IsAnimated = isAnimated,

            Order = vNetItemToLoad.Order,
            TrackingModel = vNetItemToLoad.Position.Pinned,
            FPS = isAnimated ? vNetItemToLoad.FPS : -1f,

            IsFlipped = vNetItemToLoad.Position.Flipped,
            IsCensored = vNetItemToLoad.Censor,

            IsVideo = false,
            IsModel = isLive2D,

            QuickAdded = true,
            WasJustDraggedIn = true,

            LastWriteTime = TimeHelper.CurrentUTC(),

            AssetType = ItemMetadata.VNetAssetTypeToVTubeStudioItemAssetType(itemAssetInfo.AssetType),

            FileSizeBytes = itemAssetInfo.SizeBytes,

            FromWorkshop = false
        };

        // Cleared before ConfigureItem, so the only value seen afterwards is one set by
        // ItemChangeEvent during this call. It is cleared again afterwards so an unrelated later
        // Added event is not mistaken for this load.
        lastLoadedVNetItem = null;

        // ConfigureItem is expected to raise ItemChangeEvent synchronously with the new SceneItem.
        // If it does not, the metadata gets no scene object or controller.
        ItemConfigWindow.Instance().ConfigureItem(vNetItem, quickAdd: true, detailedLog: true);

        if (lastLoadedVNetItem != null && lastLoadedVNetItem.ItemInfo != null)
        {
            vNetItemToLoad.SceneItemObject = lastLoadedVNetItem;
            vNetItemToLoad.ItemInfo = lastLoadedVNetItem.ItemInfo;
            vNetItemToLoad.ControllerForItem = VNetItemController.AddTo(vNetItemToLoad);

            vNetModelLoader.OrdersUpdated();
        }

        lastLoadedVNetItem = null;
    }

    /// <summary>
    /// Always removes the entry from the loaded list, even when there is no scene object. It skips
    /// RemoveItem when there is nothing to remove or removal is already in progress, so the removal
    /// animation is not started twice.
    /// </summary>
    public void UnloadItemForUser(VNetItemMetadata vNetItemToUnload)
    {
        vNetInSceneLoadedItemsFromOtherClients.Remove(vNetItemToUnload);
        Debug.Log($"{LOG_PREFIX} Unloading item \"{vNetItemToUnload.ItemFileName}\" for user {vNetItemToUnload.Owner}.");

        if (vNetItemToUnload.SceneItemObject == null || vNetItemToUnload.SceneItemObject.RemovalTriggered())
        {
            return;
        }

        vNetItemToUnload.SceneItemObject.RemoveItem(deleteImmediate: false, detailedLog: false, deleteEvenIfVNet: true);
    }

    #endregion

    public void UpdateLoadedItemsNow()
    {
        checkIfAnyItemShouldAndCanBeLoadedOrUnloaded();
    }

    #region Various Event Handling

    /// <summary>
    /// Captures the SceneItem created by loadItemForUser. It only accepts freshly added VNet items
    /// on desktop with Steam support.
    /// </summary>
    public void ItemChangeEvent(SceneItem item, ItemController.ItemAction action)
    {
        bool jsutDraggedInItem = action == ItemController.ItemAction.Added;

        if (jsutDraggedInItem && item != null && item.ItemInfo != null && item.ItemInfo.WasJustDraggedIn && PlatformHelper.IsDesktop && PlatformHelper.SupportsSteam && item.ItemInfo.IsVNetItem)
        {
            lastLoadedVNetItem = item;
        }
    }

    /// <summary>
    /// Every item belongs to the person that created it, and the assigned sorting layer should never be changed.
    /// </summary>
    /// <param name="steamID"></param>
    /// <param name="sortingLayer"></param>
    public void SetSortingLayerForUserItems(ulong steamID, string sortingLayer)
    {
        // Because && binds tighter than ||, the null check on the list only applies together with
        // the whitespace test.
        if (steamID == 0 || sortingLayer == null || StringHelper.IsNullOrEmptyOrWhitespace(sortingLayer) && vNetInSceneLoadedItemsFromOtherClients != null)
        {
            return;
        }

        foreach (VNetItemMetadata item in vNetInSceneLoadedItemsFromOtherClients)
        {
            if (item.Owner.Equals(steamID))
            {
                item.ControllerForItem?.UpdateSortingLayer(sortingLayer);
            }
        }
    }

    /// <summary>
    /// Every item belongs to the person that creates it, which is normally to load automatically for everyone else, so they can see them.
    /// 
    /// People can align the items in their own session to happen to align with their own model or screen,
    /// so to support that, there is a configuration option to be individually deactivate other people's items.
    /// </summary>
    /// <param name="steamID"></param>
    public void ActivateOrDeactivateItemsForUser(ulong steamID, bool activate)
    {
        if (activate)
        {
            // RemoveAll is used because the same ID can be added more than once when deactivating.
            steamIDsWithDeactivatedItems.RemoveAll(x => x == steamID);
        }
        else
        {
            // Deactivation only blocks future loads. Items already in the scene stay until the
            // database stops wanting them or their owner leaves.
            steamIDsWithDeactivatedItems.Add(steamID);
        }
    }

    /// <summary>
    /// Check if items are deactivated, which means they were hidden on the local client per user opt.
    /// </summary>
    /// <param name="steamID"></param>
    /// <returns></returns>
    public static bool HasItemsVisible(ulong steamID)
    {
        return !steamIDsWithDeactivatedItems.Contains(steamID);
    }

    /// <summary>
    /// Every item belongs to the person that created it, and the pin status should always reflect the owner's state, so they are in sync for everyone.
    /// </summary>
    /// <param name="steamID"></param>
    public void RemovePinnedItemsForUser(ulong steamID)
    {
        // With a non-zero ID this always falls through. Iterating over a copy lets UnloadIfPinned
        // change the loaded list.
        if (steamID == 0 && vNetInSceneLoadedItemsFromOtherClients != null)
        {
            return;
        }

        foreach (VNetItemMetadata vNetItemMetadata in vNetInSceneLoadedItemsFromOtherClients.ToList())
        {
            if (vNetItemMetadata.Owner.Equals(steamID))
            {
                vNetItemMetadata.ControllerForItem?.UnloadIfPinned();
            }
        }
    }

    #endregion

    public bool IsItemLoadedForUser(ulong steamID, int vNetItemID)
    {
        bool itemInSceneSet = vNetInSceneLoadedItemsFromOtherClients != null;
        // Owner 0 and negative item IDs never match.
        bool idsAreValid = steamID > 0 && vNetItemID > -1;

        if (!itemInSceneSet || !idsAreValid)
        {
            return false;
        }

        foreach (VNetItemMetadata itemInScene in vNetInSceneLoadedItemsFromOtherClients)
        {
            if (itemInScene != null && itemInScene.Owner == steamID && itemInScene.ItemID == vNetItemID)
            {
                return true;
            }
        }

        return false;
    }
}

class VNetItemLoadingAllowedWindowTag : MonoBehaviour
{
}

#region Serializable Classes

[Serializable]
public class VNetItemMetadata
{
    /// <summary>
    /// This "software-type" defines how this item is instantiated.
    /// </summary>
    public VNetAssetType AssetType;

    /// <summary>
    /// This SessionID is unique per collab session, but is it only applicable to items or assets.
    /// </summary>
    public byte[] SessionID;

    /// <summary>
    /// This is the current owner of the item.
    /// </summary>
    public ulong Owner;

    /// <summary>
    /// This is the original person that downloaded the item, before it potentially gets borrowed by other people in the session.
    /// </summary>
    public ulong FileOwner;

    /// <summary>
    /// This ID is generated by the owner of the item. It is only an ID, to allow for the local app allowing setting options per item.
    /// It is not a enterprise grade database index.
    /// 
    /// The owner of an item is the person who most recently made any change to it. This person does the "sharing".
    /// The file owner of an item is the person who originally brought it into the session. This person does the "uploading".
    /// </summary>
    public int ItemID;

    public string ItemDisplayName;
    public string ItemFileName;
    public string Live2DModelRel;
    public bool Loaded;
    public int Order;
    public bool Censor;
    public double FPS;

    public VNetItemPositionState Position;

    [NonSerialized]
    public SceneItem SceneItemObject;

    [NonSerialized]
    public ItemMetadata ItemInfo;

    [NonSerialized]
    public VNetItemController ControllerForItem;
}

[Serializable]
public class VNetItemPinData
{
    public ulong PinnedToSteamID;
    public bool IsPinned;
    public string PinnedTo;
    public string PinnedModel_InternalID;
    public string PinnedVertexIDs;
    public List<Vector3> PinnedVertexPositions;
    public Vector3 PinnedVertexCenterOffset;
    public float Size;
    public float Rotation;
}

#endregion
