using System;
using Live2D.Cubism.Core;
using Mirror;
using UnityEngine;

public class VNetItemController : MonoBehaviour
{
    private const float FADE_DELAY_SECS = 0.075f;
    /// <summary>
    /// A pin to another user's model waits until that model has existed for 0.14 seconds.
    /// </summary>
    private const float MIN_MODEL_LOAD_TIME_UNTIL_PIN = 0.14f;
    /// <summary>
    /// Z of an item that is not pinned; the synced z value holds the scale, not depth.
    /// </summary>
    private const int DEFAULT_VNET_ITEM_Z_POS = 100;

    [SerializeField]
    private VNetItemMetadata vNetItemData;
    private FadeVector3 fadePos = new FadeVector3(FADE_DELAY_SECS, 0f, 0f, 0f);
    private FadeFloat fadeScale = new FadeFloat(FADE_DELAY_SECS, 1f);
    private FadeQuaternion fadeRotation = new FadeQuaternion(FADE_DELAY_SECS, 0f);
    private MessageHandler_ItemPosition itemPositionHandler;
    private string currentPinID = string.Empty;
    private string lastSetSortingLayer = "Default";

    // Data for item only used for Live2D updates
    private bool isLive2D = false;
    private ModelDataTimeInterpolate modelStateInterpolator = null;
    private VTubeStudioModel vtsModelForItem = null;

    // ###################################################################################
    // ##### Private member methods #####
    // ###################################################################################
    private void initialize(VNetItemMetadata loadedItem)
    {
        vNetItemData = loadedItem;
        isLive2D = (loadedItem.AssetType == VNetAssetType.Item_Live2D);
        itemPositionHandler = SingletonMonoBehaviour<MessageHandler_ItemPosition>.Instance();

        if (isLive2D)
        {
            vtsModelForItem = loadedItem.SceneItemObject.GetVTubeStudioModel();
            MessageHandler_Recolor.UpdateRecolors();
        }
    }

    private void Update()
    {
        // Updates every frame
        VNetItemPositionState? updatedPositionOrNull = itemPositionHandler.GetPositionFor(vNetItemData);
        // No synced position means the item stays as it is this frame.
        if (updatedPositionOrNull == null || !updatedPositionOrNull.HasValue)
        {
            return;
        }
        VNetItemPositionState updatedPosition = updatedPositionOrNull.Value;

        vNetItemData.Position = updatedPositionOrNull.Value;

        SceneItem sceneItem = vNetItemData.SceneItemObject;

        // Update "vNetItemData.ItemInfo" value to ensure that flipping states of item are correct when users join a session
        if (!vNetItemData.ItemInfo.IsFlipped.Equals(updatedPosition.Flipped))
        {
            vNetItemData.SceneItemObject.FlipNow();
        }

        sceneItem.ItemInfo.Order = updatedPosition.Order;

        // A null art mesh ID means no pin on that side.
        bool pinFront = updatedPosition.WithinModelIDFront != null;
        bool pinBack = updatedPosition.WithinModelIDBack != null;

        // Needs to be done before updating the "WithinModelPin_ArtMeshID" variable since this does a "isPinned" check
        sceneItem.ItemInfo.WithinModelPin_On = pinFront;
        sceneItem.ItemInfo.WithinModelPin_BackOn = pinBack;
        sceneItem.ItemInfo.WithinModelPin_SplitLive2DItemAt = updatedPosition.ItemSplitID;
        sceneItem.ItemInfo.WithinModelPin_ArtMeshID = updatedPosition.WithinModelIDFront;
        sceneItem.ItemInfo.WithinModelPin_ArtMeshIDBackLayers = updatedPosition.WithinModelIDBack;
        sceneItem.WithinModelPinStatusMayHaveChanged();

        // May unload this item when the target model is missing, too new or of another model ID.
        bool forceUpdate = checkIfPinRequired(vNetItemData.Position.PinData); // Checks and also updates pins for items
        bool isPinned = vNetItemData.SceneItemObject.ItemInfo.IsPinned;

        changeLayerIfDragging(updatedPosition.Dragging);

        if (isPinned)
        {
            // For a pinned item only scale and rotation are faded, and position comes from the
            // pin.
            fadeScale.Target = updatedPosition.Position.z;
            fadeRotation.SetTargetQuaternionZ(updatedPosition.Rotation);

            if (forceUpdate)
            {
                // After a pin change the fades jump straight to the target rather than slide.
                fadeScale.Value = updatedPosition.Position.z;
                fadeRotation.SetValueQuaternionZ(updatedPosition.Rotation);
            }

            fadeScale.Update();
            fadeRotation.Update();
            sceneItem.SetRotationAndScaleImmediately_VNet(fadeRotation.Value.eulerAngles.z, fadeScale.Value);
        }
        else
        {
		    // Only x and y come from the synced data; z is fixed.
		    Vector3 pos = transform.position;
            pos.x = updatedPosition.Position.x;
            pos.y = updatedPosition.Position.y;
            pos.z = DEFAULT_VNET_ITEM_Z_POS;

            fadePos.Target = updatedPosition.Position;
            fadeScale.Target = updatedPosition.Position.z;
            fadeRotation.SetTargetQuaternionZ(updatedPosition.Rotation);

            fadePos.Update();
            fadeScale.Update();
            fadeRotation.Update();

            // The jump comes after Update here, so the snap takes effect the same frame.
            if (forceUpdate && !isPinned)
            {
                fadePos.Value = updatedPosition.Position;
                fadeScale.Value = updatedPosition.Position.z;
                fadeRotation.SetValueQuaternionZ(updatedPosition.Rotation);
            }

            pos.x = fadePos.Value.x;
            pos.y = fadePos.Value.y;
            transform.position = pos;
            transform.rotation = fadeRotation.Value;
            transform.localScale = new Vector3(fadeScale.Value, fadeScale.Value, 1f);
        }
    }

    private void LateUpdate()
    {
        if (!isLive2D || vtsModelForItem == null)
        {
            return;
        }

		ulong steamIDForUser = vNetItemData.Owner;
		int itemID = vNetItemData.ItemID;

        if (modelStateInterpolator == null)
        {
            // Taken once and cached; while it is null, the lookup is tried again next frame.
            modelStateInterpolator = SingletonMonoBehaviour<MessageHandler_ModelData>.Instance().GetDataForSteamID(steamIDForUser);
        }

        ModelDataTimeInterpolate myModelData = modelStateInterpolator;
        if (myModelData == null)
        {
            return;
        }
        CubismModel model = vtsModelForItem.Live2DModel;
        if (model == null)
        {
            if (VNet.DETAILED_LOG)
            {
                Debug.LogError(string.Format(
                    "{0} Model for {1} has a NULL Live2D model.",
                    "[VNet]",
                    steamIDForUser
                ));
            }
            return;
        }

        if (model.Parameters == null)
        {
            if (VNet.DETAILED_LOG)
            {
                Debug.LogError(string.Format(
                    "{0} Model for {1} has a NULL parameter array.",
                    "[VNet]",
                    steamIDForUser
                ));
            }
            return;
        }

        if (myModelData.Parameters == null)
        {
            if (VNet.DETAILED_LOG)
            {
                Debug.LogError(string.Format(
                    "{0} Model state parameters for {1} are NULL.",
                    "[VNet]",
                    steamIDForUser
                ));
            }
            return;
        }

        Tuple<bool, float[], float[]> liveUpdateData = myModelData.GetLive2DItemData(itemID);
        if (liveUpdateData != null && liveUpdateData.Item1)
        {
            float[] parameterValues = liveUpdateData.Item2;
            float[] modelObjectOpacities = liveUpdateData.Item3;
            // This COULD happen where there is a mismatch between the server model and client model loaded!
            bool parameterCountsMatch = model.Parameters.Length == parameterValues.Length;
            bool objectCountsMatch = model.Parts.Length == modelObjectOpacities.Length;

            if (parameterCountsMatch)
            {
                // VTube Studio model parameters
                for (int i = 0; i < model.Parameters.Length; i++)
                {
                    float value = parameterValues[i];
                    model.Parameters[i].Value = value;
                }
            }

            if (objectCountsMatch)
            {
                // VTube Studio model parts ie. objects
                for (int i = 0; i < model.Parts.Length; i++)
                {
                    float value = modelObjectOpacities[i];
                    model.Parts[i].Opacity = value;
                }
            }
        }
    }

    // ###################################################################################
    // ##### Helper methods #####
    // ###################################################################################
    /// <summary>
    /// Is called by VNetItemLoader when an item is loaded with this behavior.
    /// </summary>
    public static VNetItemController AddTo(VNetItemMetadata loadedItem)
    {
        // The component is only added when the item is loaded and has an object in the scene;
        // otherwise null is returned.
        if (loadedItem != null && loadedItem.Loaded && loadedItem.SceneItemObject != null && loadedItem.SceneItemObject.ItemInfo != null && loadedItem.SceneItemObject.ItemInfo.ItemObjectInScene != null)
        {
            GameObject itemObjectInScene = loadedItem.SceneItemObject.ItemInfo.ItemObjectInScene.gameObject;
            VNetItemController controller = itemObjectInScene.AddComponent<VNetItemController>();

            // Prevent TouchScript from interfering
            UnityEngine.Object.Destroy(itemObjectInScene.GetComponent<TouchScript.Behaviors.Transformer>());
            UnityEngine.Object.Destroy(itemObjectInScene.GetComponent<TouchScript.Gestures.TransformGestures.TransformGesture>());

            controller.initialize(loadedItem);
            return controller;
        }
        return null;
    }

    private void changeLayerIfDragging(bool itemIsBeingDragged)
    {
        // While dragged, the item moves to the drag layer, then goes back to the last layer set
        // through UpdateSortingLayer.
        string newLayerName = itemIsBeingDragged ? VNetHelper.GetItemDragSortingLayer() : lastSetSortingLayer;
        vNetItemData.SceneItemObject.SetSortingLayer_VNet(newLayerName);
    }

    public void UpdateSortingLayer(string newSortingLayerName)
    {
        if (newSortingLayerName == null || newSortingLayerName.IsNullOrEmptyOrWhitespace() || vNetItemData == null || vNetItemData.SceneItemObject == null)
        {
            return;
        }
        vNetItemData.SceneItemObject.SetSortingLayer_VNet(newSortingLayerName);
        lastSetSortingLayer = newSortingLayerName;
    }

    /// <summary>
    /// Function to check if the pin state has changed for item as opposed to last frame or if a change is required because an item just got loaded in.
    /// </summary>
    /// <returns>True if already pinned item is re-pinned to center on model (a change that requires sending to other users) or on a
    /// change of pin state or when model related to pin is loaded in. Otherwise false.</returns>
    private bool checkIfPinRequired(VNetItemPinData pinData)
    {
        SceneItem item = vNetItemData.SceneItemObject;
        bool fposChanged = false;
        bool isPinnedToSceneItem = vNetItemData.SceneItemObject.ItemInfo.IsPinned;
        bool shouldBePinned = vNetItemData.Position.Pinned;

        // "VERTEX1,VERTEX2_MODELID_OFFESTXY"
        string currentPinIDUpdated = shouldBePinned ? $"{pinData.PinnedVertexIDs}_{pinData.PinnedModel_InternalID}_{pinData.PinnedVertexCenterOffset}" : String.Empty;
        bool forceUpdate = isPinnedToSceneItem != shouldBePinned || (shouldBePinned && !currentPinID.Equals(currentPinIDUpdated));
        bool needsReload = false;
        // The pin ID is stored only while the item is already pinned, so a pending pin keeps
        // forcing an update every frame.
        currentPinID = isPinnedToSceneItem ? currentPinIDUpdated : String.Empty;

        // Pin state was changed (note that the controller always re-pins to the latest pin even if it wasn't "OFF" first).
        // "VNetParticipantLoadedModel" can be both a "MyModel" or "VNetModel" so it can be used for both personal and VNet items.
        if (forceUpdate)
        {
            if (shouldBePinned)
            {
                bool userIsMe = SingletonMonoBehaviour<CollabState>.Instance().IsMe(vNetItemData.Position.PinData.PinnedToSteamID);
                VNetParticipantLoadedModel ownerModelContainer = VNetModelLoader.GetLoadedModelFor(vNetItemData.Position.PinData.PinnedToSteamID);
                // A pin to this user's own model uses the main model and skips the age wait.
                VTubeStudioModel vtsModel = userIsMe ? VTubeStudioModelLoader.GetMainModel() : (ownerModelContainer != null && ownerModelContainer.Live2DItem != null) ? ownerModelContainer.Live2DItem.GetVTubeStudioModel() : null;

                // Wait "X" seconds with loading in the pin. This has to do with the Live2D rendering anchor marker having a layer-order issue where it is on the first layer.
                // This rendering order is FIXED ie. cannot be changed since Live2D is part of the immovable core Unity rendering. Thus the only way to ensure that the rendering order
                // is displayed correctly is to wait X amount of time until the rendering has faded in at 0.0 to 1.0 opacity after X amount of seconds.
                bool itemAgeBigEnough = userIsMe || (!userIsMe && vtsModel != null && ownerModelContainer.Live2DItem.GetItemAgeSeconds() > MIN_MODEL_LOAD_TIME_UNTIL_PIN);
                if (vtsModel != null && itemAgeBigEnough)
                {
                    bool internalIDMatches = vtsModel.ModelJSON.ModelID?.Equals(vNetItemData.Position.PinData.PinnedModel_InternalID) ?? false;
                    if (internalIDMatches)
                    {
                        // A pin to this user's own model sets no state here and does not report a
                        // change.
                        if (!userIsMe)
                        {
                            item.UnpinIfPinned();
                            item.PinThisVNetItemToAVNetModelOrMyOwnModel(false, ownerModelContainer.Live2DItem, vNetItemData.Position.PinData, null);
                            Debug.Log("[VNet] Changed pin state for item: " + vNetItemData.ItemDisplayName + " " + (!shouldBePinned).ToString() + " => " + shouldBePinned.ToString());
                            fposChanged = true;
                        }
                    }
                    else
                    {
                        needsReload = true;
                    }
                }
                else
                {
                    // Model wasn't found or wasn't loaded long enough to pin VNet item to it!
                    needsReload = true;
                }
            }
            else
            {
                item.UnpinIfPinned();
                Debug.Log("[VNet] Changed pin state for item: " + vNetItemData.ItemDisplayName + " " + (!shouldBePinned).ToString() + " => " + shouldBePinned.ToString());
                fposChanged = true;
            }
        }

        // Reload item if pinned to model that hasn't been downloaded/loaded yet
        if (needsReload)
        {
            Debug.Log("[VNet] VNet item \"" + vNetItemData.ItemDisplayName + "\" was just pinned to a model that is not yet downloaded or loaded. Unloading. Will load again when model is available.");
            // After unloading, the item loads again once the model it is pinned to is there.
            SingletonMonoBehaviour<VNetItemLoader>.Instance().UnloadItemForUser(vNetItemData);
        }
        return fposChanged;
    }

    /// <summary>
    /// Unloads the item if it is pinned to a model.
    /// </summary>
    public void UnloadIfPinned()
    {
        // Important check to determine unload
        if (vNetItemData.Position.PinData != null && vNetItemData.Position.PinData.PinnedModel_InternalID != null && vNetItemData.Position.PinData.PinnedModel_InternalID.Length > 0)
        {
            // The item is only unloaded when its pin names a non-empty model ID.
            SingletonMonoBehaviour<VNetItemLoader>.Instance().UnloadItemForUser(vNetItemData);
        }
    }
}
