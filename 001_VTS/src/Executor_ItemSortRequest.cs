using Live2D.Cubism.Core;
using System;
using System.Linq;
using static ItemMetadata;

/// <summary>
/// Executes sort item requests.
/// </summary>
public class Executor_ItemSortRequest : IAPIRequestExecutor<ItemSortRequest>
{
    /// <summary>
    /// Max supported length for ID strings.
    /// </summary>
    private const int MAX_ID_LEN = 128;
    /// <summary>
    /// Item manager that is currently used in the scene.
    /// </summary>
    private ItemController itemManager = default;
    /// <summary>
    /// Item config window that is currently used in the scene.
    /// Needed to make sure it's currently not open.
    /// </summary>
    private ItemConfigWindow itemConfigWindow = default;
    /// <summary>
    /// Item settings that is currently used in the scene.
    /// Needed to make sure it's currently not open.
    /// </summary>
    private ItemPinSettings itemSettings = default;

    /// <summary>
    /// Executes an API Request of Type <see cref="ItemSortRequest"/>.
    /// </summary>
    /// <param name="payload">Payload received from the API.</param>
    protected override void ExecuteInternal(APIBaseMessage<ItemSortRequest> payload)
    {
        // The response shell is built before the payload null checks, so it dereferences payload
        // before they run.
        APIBaseMessage<ItemSortResponse> response = VTubeStudioAPI.GetBasicResponse<ItemSortResponse>(payload.websocketSessionID, payload.requestID, "ItemSortResponse");
        response.data = new ItemSortResponse();

        /////////////////
        // CHECK PARAMETERS
        /////////////////

        // Check item instance ID
        if (payload == null || payload.data == null || payload.data.itemInstanceID == null
            || StringHelper.IsNullOrEmptyOrWhitespace(payload.data.itemInstanceID) || payload.data.itemInstanceID.Length > MAX_ID_LEN)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInstanceIDNotFound, "The given item instance ID is invalid or empty.");
            return;
        }

        // Do item with given ID exist in the scene?
        SceneItem foundInSceneItem = itemManager.GetItemWithInstanceIDInCurrentScene(payload.data.itemInstanceID);
        // Items using VNet, and Live2D items whose model is not yet available, are reported as not
        // found because they cannot be sorted.
        if (foundInSceneItem == null || foundInSceneItem.ItemInfo == null  // COULD this even happen?
            || foundInSceneItem.IsAnyVNet() || (foundInSceneItem.ItemInfo.AssetType == ItemAssetType.Live2D && foundInSceneItem.GetVTubeStudioModel() == null))  // VNet items + Placeholders can not be sorted
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInstanceIDNotFound, "No item with the given item instance ID is currently loaded.");
            return;
        }
        bool isLoadedItemLive2DModel = foundInSceneItem.ItemInfo.AssetType == ItemAssetType.Live2D;
        VTubeStudioModel foundVTSModel = isLoadedItemLive2DModel ? foundInSceneItem.GetVTubeStudioModel() : null;

        // Get main model
        VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
        // All three must be present before the main model's ArtMesh orders are queried further
        // down; otherwise the front and back layer flags stay false.
        bool mainModelIsLoaded = (mainModel != null && mainModel.Live2DModel != null && mainModel.ArtMeshOrders != null);

        // Check value set types
        ItemSortRequestValueSetType? frontOrderSetType = getValueSetType(payload.data.setFrontOrder);
        ItemSortRequestValueSetType? backOrderSetType = getValueSetType(payload.data.setBackOrder);
        ItemSortRequestValueSetType? splitPointSetType = getValueSetType(payload.data.setSplitPoint);
        // Each of the three set types is checked before anything is changed, so a bad value
        // rejects the whole request with no partial update.
        if (frontOrderSetType == null)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidValueSetType, "Invalid value set type for setFrontOrder parameter.");
            return;
        }
        if (backOrderSetType == null)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidValueSetType, "Invalid value set type for setBackOrder parameter.");
            return;
        }
        if (splitPointSetType == null)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidValueSetType, "Invalid value set type for setSplitPoint parameter.");
            return;
        }

        // Split Point Checks
        string newSplitPointArtMeshID = null;  // if set, will overwrite splitPoint
        // Only Live2D items have a split point; for other items the split point parameter is
        // ignored rather than rejected.
        if (isLoadedItemLive2DModel && (splitPointSetType != ItemSortRequestValueSetType.Unchanged))
        {
            if (splitPointSetType == ItemSortRequestValueSetType.UseArtMeshID)
            {
                // A null split ID becomes empty and is then looked up, so it fails with the split
                // point error instead of throwing.
                string wantedSplitID = payload.data.splitAt == null ? string.Empty : payload.data.splitAt.Trim();
                int checkedMeshCount = foundVTSModel.ArtMeshOrders.GetArtMeshCount();
                if (!foundVTSModel.ArtMeshOrders.TryGetArtMeshWithID(wantedSplitID, out CubismDrawable foundArtMeshWithID))
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidSplitPoint, $"The Live2D item does not have the requested split point. Checked {checkedMeshCount} ArtMesh{(checkedMeshCount == 1 ? string.Empty : "es")} but the requested ArtMesh ID was not found.");
                    return;
                }
                else
                {
                    // The ID stored comes from the found drawable, not from the request text.
                    newSplitPointArtMeshID = foundArtMeshWithID.Id;
                }
            }
            else
            {
                // The split point accepts only an ArtMesh ID; a special layer is rejected here
                // even though front and back accept one.
                VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidValueSetType, $"Invalid value set type for setSplitPoint parameter. For the split point, you can only use \"{ItemSortRequestValueSetType.UseArtMeshID}\" or \"{ItemSortRequestValueSetType.Unchanged}\".");
                return;
            }
        }

        // Sorting Front Checks
        string newArtMeshIDOrWithinModelSplitPosition = null;  // if set, will overwrite ArtMeshID
        bool loadedModelHadRequestedFrontLayer = false;
        // Unchanged leaves the front ArtMesh ID as it was, but the front switch is still set from
        // frontOn below.
        if (frontOrderSetType == ItemSortRequestValueSetType.UseSpecialID)
        {
            // Check for special within-model layer from phone
            if (!Enum.TryParse(payload.data.withinModelOrderFront, true, out SpecialWithinModelLayerType_API frontSpecial))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidFrontOrder, "Given special layer ID for withinModelOrderFront is invalid.");
                return;
            }
            newArtMeshIDOrWithinModelSplitPosition = getSpecialLayerString(frontSpecial);
            // The flag only says that the special ID was recognised; special layers are not looked
            // up in the main model.
            loadedModelHadRequestedFrontLayer = !StringHelper.IsNullOrEmpty(newArtMeshIDOrWithinModelSplitPosition);
        }
        else if (frontOrderSetType == ItemSortRequestValueSetType.UseArtMeshID)
        {

            // Check for ArtMesh to work in
            if (!checkArtMeshIDValid(payload.data.withinModelOrderFront))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidFrontOrder, "Invalid ArtMesh ID for withinModelOrderFront parameter.");
                return;
            }
            string theArtMeshID = payload.data.withinModelOrderFront.Trim();
            newArtMeshIDOrWithinModelSplitPosition = theArtMeshID;
            // The ArtMesh ID is stored even if the current main model lacks it; the flag only
            // reports whether that model has it right now.
            loadedModelHadRequestedFrontLayer = mainModelIsLoaded && mainModel.ArtMeshOrders.TryGetArtMeshWithID(theArtMeshID, out CubismDrawable artMesh) && artMesh != null;
        }

        // Sorting Back Checks
        string newArtMeshIDBackLayers = null;  // if set, will overwrite artmeshBack
        bool loadedModelHadRequestedBackLayer = false;
        // Back sorting applies only to Live2D items; for any other item the back settings are
        // ignored and back sorting is switched off below.
        if (isLoadedItemLive2DModel && backOrderSetType != ItemSortRequestValueSetType.Unchanged)
        {
            if (backOrderSetType == ItemSortRequestValueSetType.UseSpecialID)
            {
                // Check for special within-model layer from phone
                if (!Enum.TryParse(payload.data.withinModelOrderBack, true, out SpecialWithinModelLayerType_API backSpecial) || backSpecial == default(SpecialWithinModelLayerType_API))
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidBackOrder, "Given special layer ID for withinModelOrderBack is invalid.");
                    return;
                }
                newArtMeshIDBackLayers = getSpecialLayerString(backSpecial);
                loadedModelHadRequestedBackLayer = !StringHelper.IsNullOrEmpty(newArtMeshIDBackLayers);
            }
            else if (backOrderSetType == ItemSortRequestValueSetType.UseArtMeshID)
            {
                // Check for ArtMesh to work in
                if (!checkArtMeshIDValid(payload.data.withinModelOrderBack))
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestInvalidBackOrder, "Invalid ArtMesh ID for withinModelOrderBack parameter.");
                    return;
                }
                string theArtMeshID = payload.data.withinModelOrderBack.Trim();
                newArtMeshIDBackLayers = theArtMeshID;
                loadedModelHadRequestedBackLayer = mainModelIsLoaded && mainModel.ArtMeshOrders.TryGetArtMeshWithID(theArtMeshID, out CubismDrawable artMesh) && artMesh != null;
            }
        }

        // Check if item settings or item config window is active, then block setting request
        if (ItemPinSettings.IsWindowActive())
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemSortRequestItemConfigWindowOpen, "Cannot execute this request while item config window is open.");
            return;
        }

        /////////////////
        // SET NEW SETTINGS
        /////////////////
        if (isLoadedItemLive2DModel && newSplitPointArtMeshID != null)
            foundInSceneItem.ItemInfo.WithinModelPin_SplitLive2DItemAt = newSplitPointArtMeshID;
        // The split point, front ID and back ID are each written only when resolved, so null keeps
        // the stored value. The two on/off switches below are always overwritten.
        if (newArtMeshIDOrWithinModelSplitPosition != null)
            foundInSceneItem.ItemInfo.WithinModelPin_ArtMeshID = newArtMeshIDOrWithinModelSplitPosition;
        if (isLoadedItemLive2DModel && newArtMeshIDBackLayers != null)
            foundInSceneItem.ItemInfo.WithinModelPin_ArtMeshIDBackLayers = newArtMeshIDBackLayers;
        foundInSceneItem.ItemInfo.WithinModelPin_On = payload.data.frontOn;
        // For an item that is not Live2D, back sorting is always forced off, whatever backOn says.
        foundInSceneItem.ItemInfo.WithinModelPin_BackOn = isLoadedItemLive2DModel ? payload.data.backOn : false;

        // Apply settings to item
        foundInSceneItem.WithinModelPinStatusMayHaveChanged();

        // Set response data
        response.data.itemInstanceID = payload.data.itemInstanceID;
        response.data.modelLoaded = mainModelIsLoaded;
        // A model counts as loaded only under the stricter check above, so a model without ArtMesh
        // orders reports empty ID and name.
        response.data.modelID = (mainModelIsLoaded && mainModel.ModelJSON.ModelID != null) ? mainModel.ModelJSON.ModelID.Trim() : string.Empty;
        response.data.modelName = (mainModelIsLoaded && mainModel.ModelJSON.Name != null) ? mainModel.ModelJSON.Name : string.Empty;
        response.data.loadedModelHadRequestedFrontLayer = loadedModelHadRequestedFrontLayer;
        response.data.loadedModelHadRequestedBackLayer = loadedModelHadRequestedBackLayer;

        VTubeStudioAPI.sendToSession(response);
    }

    /// <summary>
    /// Gets the special within-model layer string from a <see cref="SpecialWithinModelLayerType_API"/>.
    /// </summary>
    /// <param name="frontSpecial">The special layer to get the string of. Only <see cref="SpecialWithinModelLayerType_API.FullyInFront"/> or <see cref="SpecialWithinModelLayerType_API.FullyInBack"/> are valid.</param>
    /// <returns>Internal special string to sort the item. Returns <see cref="string.Empty"/> if the given enum is unknown.</returns>
    private static string getSpecialLayerString(SpecialWithinModelLayerType_API frontSpecial)
    {
        // Any other enum value falls through to an empty string. The front path accepts that as a
        // valid value and stores it.
        switch (frontSpecial)
        {
            case SpecialWithinModelLayerType_API.FullyInFront:
                return "<<<LAYER_SPECIAL_TOP>>>";
            case SpecialWithinModelLayerType_API.FullyInBack:
                return "<<<LAYER_SPECIAL_BOTTOM>>>";
        }
        return string.Empty;
    }

    /// <summary>
    /// Checks if a given ArtMesh ID string is valid.
    /// </summary>
    /// <param name="artMeshID">ID string to check.</param>
    /// <returns>True if valid.</returns>
    private static bool checkArtMeshIDValid(string artMeshID)
    {
        // This uses a strict less-than, so an ID of exactly 128 characters is rejected here, while
        // the instance ID check allows 128.
        return artMeshID != null && artMeshID.Length < MAX_ID_LEN && !StringHelper.IsNullOrEmptyOrWhitespace(artMeshID.Trim());
    }

    /// <summary>
    /// Gets a value set type from a string.
    /// </summary>
    /// <param name="sortTypeString">String to parse.</param>
    /// <returns>A <see cref="ItemSortRequestValueSetType"/> or null if the given string is was not a valid value set type.</returns>
    private static ItemSortRequestValueSetType? getValueSetType(string sortTypeString)
    {
        // A missing, empty or whitespace-only value means Unchanged, so callers can leave out
        // parameters they don't want to touch.
        if (string.IsNullOrWhiteSpace(sortTypeString))
            return ItemSortRequestValueSetType.Unchanged;
        // Matching ignores case, and the length cap is checked before trimming.
        if (sortTypeString.Length > MAX_ID_LEN || !Enum.TryParse(sortTypeString.Trim(), true, out ItemSortRequestValueSetType setType))
            return null;
        return setType;
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        // The executor reports itself ready only if all three scene objects exist.
        itemManager = UnityEngine.Object.FindFirstObjectByType<ItemController>();
        itemConfigWindow = UnityEngine.Object.FindFirstObjectByType<ItemConfigWindow>();
        itemSettings = UnityEngine.Object.FindFirstObjectByType<ItemPinSettings>();
        return (itemManager != null && itemConfigWindow != null && itemSettings != null);
    }

    /// <inheritdoc/>
    protected override string GetExecutorRequestName() => "ItemSortRequest";
}
