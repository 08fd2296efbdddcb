/*
 * Answers a request for the items in the current scene and the item files that can be loaded, each
 * optionally filtered by file name or instance ID. Scene instances are described one by one with
 * their placement, pinning and animation state. Available files are listed with how many instances
 * of each are currently in the scene. The list of available files is cached and cleared five
 * seconds after it was filled, so repeated requests in that window skip the lookup. Scene counts
 * and limits are always reported, whichever sections were requested.
 */
using System.Collections.Generic;

public class Executor_ItemListRequest : IAPIRequestExecutor<ItemListRequest>
{
    private const string ITEM_TYPE_UNKNOWN = "Unknown";
    private const float ITEM_FILE_CACHE_VALIDITY_SECONDS = 5F;

    private ItemController itemManager;

    /// <summary>
    /// Null means the cache is empty; it is filled on the next request that lists available files.
    /// </summary>
    List<ItemMetadata> availableItemFilesCached;

    protected override void ExecuteInternal(APIBaseMessage<ItemListRequest> payload)
    {
        APIBaseMessage<ItemListResponse> apiResponse =
            VTubeStudioAPI.GetBasicResponse<ItemListResponse>(payload.websocketSessionID, payload.requestID, ItemListResponse.NAME);

        apiResponse.data = new ItemListResponse();

        // items currently in scene
        ItemScene currentItemScene = this.itemManager.GetCurrentItemScene(SceneItemPinType.Both, false, false, true);
        apiResponse.data.itemsInSceneCount = currentItemScene.Items.Count;
        apiResponse.data.totalItemsAllowedCount = ItemConfigWindow.GetMaxItemCount();
        // Loading is only possible while no window is open and the scene has room.
        apiResponse.data.canLoadItemsRightNow = Lean.Gui.LeanWindow.NoWindowActive() && !this.itemManager.IsSceneFull();
        // When spots are not requested an empty array is sent, not null.
        apiResponse.data.availableSpots = payload.data.includeAvailableSpots ? this.itemManager.GetAvailableSpots().ToArray() : new int[0];

        // prepare data items
        List<ItemListResponse.ItemInSceneInstance> itemInstancesInScene = new();
        List<ItemListResponse.AvailableItems> availableItemFiles = new();

        // available items
        bool needsFilterItemname = payload.data.onlyItemsWithFileName != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.onlyItemsWithFileName);
        bool needsFilterInstanceID = payload.data.onlyItemsWithInstanceID != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.onlyItemsWithInstanceID);

        if (payload.data.includeItemInstancesInScene) {
            foreach (ItemMetadata itemInScene in currentItemScene.Items)
            {
                bool includeInstance = true;
                // When both filters are given, an instance must match both, because the ID check
                // still runs after a matching file name.
                if (needsFilterItemname && !payload.data.onlyItemsWithFileName.Equals(itemInScene.ItemFileName))
                {
                    includeInstance = false;
                }
                else if (needsFilterInstanceID && !payload.data.onlyItemsWithInstanceID.Equals(itemInScene.ItemInstanceUUID))
                {
                    includeInstance = false;
                }

                if (includeInstance)
                {
                    ItemListResponse.ItemInSceneInstance instance = new ItemListResponse.ItemInSceneInstance();
                    instance.fileName = itemInScene.ItemFileName;
                    instance.order = itemInScene.Order;
                    instance.instanceID = itemInScene.ItemInstanceUUID;
                    instance.type = this.getTypeString(itemInScene);
                    instance.censored = itemInScene.IsCensored;
                    instance.flipped = itemInScene.IsFlipped;
                    instance.locked = itemInScene.IsLocked;
                    instance.smoothing = itemInScene.Smoothing;
                    // FPS is cast to float for the response field.
                    instance.framerate = (float)itemInScene.FPS;
                    instance.pinnedToModel = itemInScene.IsPinned;
                    instance.pinnedModelID = itemInScene.PinnedModel_InternalID;
                    instance.pinnedArtMeshID = itemInScene.PinnedTo;
                    instance.groupName = itemInScene.Group;
                    instance.sceneName = itemInScene.Scene;
                    instance.fromWorkshop = itemInScene.FromWorkshop;
                    instance.frameCount = itemInScene.SceneItemComponent.GetNumberOfFramesForAnimatedItems();
                    instance.currentFrame = itemInScene.SceneItemComponent.GetCurrentFrameForAnimatedItems();
                    itemInstancesInScene.Add(instance);
                }
            }
        }
        
        if (payload.data.includeAvailableItemFiles)
        {
            // Counts instances per file name, e.g. two copies of "a.png" in the scene give a count
            // of 2.
            Dictionary<string, int> counterPerItemFilename = new Dictionary<string, int>();
            foreach (ItemMetadata itemInScene in currentItemScene.Items)
            {
                if (counterPerItemFilename.ContainsKey(itemInScene.ItemFileName))
                {
                    counterPerItemFilename[itemInScene.ItemFileName] += 1;
                }
                else
                {
                    counterPerItemFilename.Add(itemInScene.ItemFileName, 1);
                }
            }

            bool cacheMiss = false;
            cacheMiss = this.availableItemFilesCached == null;
            // On a hit the cached list is reused as is, so files added or removed within the
            // validity window are not seen until it expires.
            this.availableItemFilesCached = cacheMiss ? this.itemManager.FindAvailableItems() : this.availableItemFilesCached;

            foreach (ItemMetadata itemMetadata in this.availableItemFilesCached)
            {
                // filter
                bool includeItem = true;
                if (needsFilterItemname && !payload.data.onlyItemsWithFileName.Equals(itemMetadata.ItemFileName))
                {
                    includeItem = false;
                }
                else if (needsFilterInstanceID)
                {
                    includeItem = false;
                }

                if (includeItem)
                {
                    ItemListResponse.AvailableItems availableFile = new ItemListResponse.AvailableItems();
                    availableFile.fileName = itemMetadata.ItemFileName;
                    availableFile.type = this.getTypeString(itemMetadata);
                    bool containsKey = counterPerItemFilename.TryGetValue(itemMetadata.ItemFileName, out int loadedCount);
                    availableFile.loadedCount = containsKey ? loadedCount : 0;
                    availableItemFiles.Add(availableFile);
                }
            }

            // The invalidation timer is only scheduled on a miss, so at most one is pending per
            // filled cache.
            if (cacheMiss) {
                // cache invalidation
                Invoke(nameof(invalidateItemFileCache), ITEM_FILE_CACHE_VALIDITY_SECONDS);
            }
        }

        apiResponse.data.itemInstancesInScene = itemInstancesInScene.ToArray();
        apiResponse.data.availableItemFiles = availableItemFiles.ToArray();

        VTubeStudioAPI.sendToSession(apiResponse);
    }

    private void invalidateItemFileCache()
    {
        availableItemFilesCached = null;
    }

    /// <summary>
    /// Maps the asset type to the string sent to plugins; a null item or an unlisted type gives
    /// "Unknown".
    /// </summary>
    private string getTypeString(ItemMetadata itemMetadata)
    {
        if (itemMetadata == null)
        {
            return ITEM_TYPE_UNKNOWN;
        }

        switch (itemMetadata.AssetType)
        {
            case ItemAssetType.AnimationGIF:
                return "GIF";
            case ItemAssetType.AnimationFolder:
                return "AnimationFolder";
            case ItemAssetType.Live2D:
                return "Live2D";
            case ItemAssetType.Web:
                return "Web";
            case ItemAssetType.Image:
                return this.pngOrJPG(itemMetadata);
        }

        return ITEM_TYPE_UNKNOWN;
    }

    /// <summary>
    /// Only a name ending in .jpg, in any case and ignoring surrounding whitespace, yields "JPG";
    /// any other name, including null, yields "PNG".
    /// </summary>
    private string pngOrJPG(ItemMetadata itemMetadata)
    {
        if (itemMetadata.ItemFileName == null || !itemMetadata.ItemFileName.Trim().EndsWith(".jpg", System.StringComparison.OrdinalIgnoreCase))
        {
            return "PNG";
        }

        return "JPG";
    }

    protected override bool InitializeInternal()
    {
        this.itemManager = FindFirstObjectByType<ItemController>();
        return this.itemManager != null;
    }

    protected override string GetExecutorRequestName()
    {
        return ItemListRequest.NAME;
    }
}
