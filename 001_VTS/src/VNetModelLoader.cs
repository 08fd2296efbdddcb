using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Participant state is static, so it is shared across scenes and outlives this component instance.
/// </summary>
public class VNetModelLoader : VNetSingletonMonoBehaviour<VNetModelLoader>
{
	// Animations for each person
	// Updated automatically each frame on each client.
	private static Dictionary<ulong, VNetParticipantLoadedModel> currentModelForParticipants = new Dictionary<ulong, VNetParticipantLoadedModel>();

	private static string ownModelName = null;

	private static VNetAssetShareResult currentlyLoadingModel = null;
	private static SceneItem loadedModelItem = null;

	/// <summary>
	/// A Steam ID in this list is hidden; duplicates may be added, and activation removes every
	/// copy.
	/// </summary>
	private static List<ulong> steamIDsWithDeactivatedModels = new List<ulong>();

	public override void RegisterHandlers()
	{
		
	}

	public override void UnregisterHandlers()
	{
		
	}

	// Start is called before the first frame update
	void Awake()
	{
		InitVNetSingleton(this);
	}

	// Called whenever asset order changes.
	public void OrdersUpdated()
	{
		// The participant list is copied with ToList before looping, so the collection is not
		// enumerated directly while orders are applied.
		foreach(ulong steamID in CollabState.Instance().GetParticipants().Select(x => x.GetSteamID()).ToList())
		{
			ulong participantSteamID = steamID;

			// Get own indices
			ulong ownSteamID = CollabState.Instance().GetOwnSteamID();
			int ownChangeAssetIndex = MessageHandler_Order.GetOrderForSteamID(ownSteamID);

			// Get Steam ID order indices
			int itemChangeOrderIndex = MessageHandler_Order.GetOrderForSteamID(participantSteamID);
			int itemChangeOrderIndexItemMode = MessageHandler_Order.GetOrderForSteamID_ItemMode(participantSteamID);

			// Set own fixed order index.
			int fixedOrderIndexOwn = MessageHandler_Order.GetOrderForSteamID_FixedOrder(ownSteamID);

			// Get Steam ID fixed order index
			int fixedOrderIndex = MessageHandler_Order.GetOrderForSteamID_FixedOrder(participantSteamID);

			// Positive or negative offsets of this participant's order from our own decide whether
			// their model draws above or below ours.
			int relativeItemIndex = ownChangeAssetIndex - itemChangeOrderIndex;
			int relativeFixedIndex = fixedOrderIndexOwn - fixedOrderIndex;

			// Get model state
			bool exists = currentModelForParticipants.TryGetValue(participantSteamID, out VNetParticipantLoadedModel modelForParticipant);
			bool isYourModel = false;
			if(exists && modelForParticipant != null && modelForParticipant.ModelController != null && modelForParticipant.IsLoaded)
			{
				isYourModel = modelForParticipant.ModelController.GetCurrentPositionControlType() == VNetModelPositionControlType.YouControlPosition;
			}
			else
			{
				// Participants without a loaded, controlled model still get their items layered,
				// but no model update.
				exists = false;
			}

			// Try setting order depending on what is active
			string sortingLayerName = "Default";
			if(VNetOrderController.UseCustomOrder())
			{
				sortingLayerName = VNetHelper.GetSortingLayerNameForOrder(relativeFixedIndex);
			}
			else
			{
				// A guest model under local control is sorted by its item-mode order, because it
				// then lives among local items; otherwise its order relative to ours is used.
				sortingLayerName = isYourModel ? VNetHelper.GetSortingLayerNameForOrder_ItemMode(itemChangeOrderIndexItemMode) : VNetHelper.GetSortingLayerNameForOrder(relativeItemIndex);
			}

			// Model order
			if(exists)
			{
				modelForParticipant.ModelController?.UpdateSortingLayer(sortingLayerName);
			}

			VNetItemLoader.Instance().SetSortingLayerForUserItems(participantSteamID, sortingLayerName);
		}
	}

	public void VNetModelItemDraggedByUser(SceneItem sceneItem)
	{
		OrdersUpdated();
	}

	public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
	{
		if(networkEvent == NetworkEventType.YouJoinedAsClient)
		{
			RegisterHandlers();
		}
		else if(networkEvent == NetworkEventType.YouLeftAsClient)
		{
			UnregisterHandlers();

			// Unload own
			SetOwnModel(false, null);

			// Remove all participants
			foreach(KeyValuePair<ulong, VNetParticipantLoadedModel> keyValuePair in currentModelForParticipants)
			{
				if(keyValuePair.Value != null && keyValuePair.Value.IsLoaded)
				{
					ulong steamID = keyValuePair.Key;
					Debug.Log($"{VNet.DEBUG_PREFIX} Client with Steam ID {steamID} left. Removing active model.");
					switchToModelForParticipant(steamID, false, null, null, null);
				}
			}

			// Forget last known disabled state
			steamIDsWithDeactivatedModels.Clear();
		}
		else if(networkEvent == NetworkEventType.AClientLeft)
		{
			NetworkEventData_ParticipantJoinedLeft data = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
			ulong steamID = data.SteamID;
			if(currentModelForParticipants.TryGetValue(steamID, out VNetParticipantLoadedModel model) && model.IsLoaded)
			{
				Debug.Log($"{VNet.DEBUG_PREFIX} Client with Steam ID {steamID} left. Removing active model.");
				switchToModelForParticipant(steamID, false, null, null, null);
			}
		}
	}

	public void SetOwnModel(bool loaded, VNetAssetShareResult model)
	{
		ownModelName = loaded ? model.AssetName : null;
	}

	/// <summary>
	/// Returns true both for an unload (no files) and for a repeat of the same asset ID; false only
	/// for a bad owner, a bad path or a failed load.
	/// </summary>
	public bool LoadModel(ulong owner, VNetAssetShareResult modelToLoad)
	{
		if(owner == 0)
		{
			Debug.LogError($"{VNet.DEBUG_PREFIX} Could not load model for participant because of invalid Steam ID: {owner}");

			// Don't handle model user IDs that are invalid.
			return false;
		}

		if(modelToLoad == null || modelToLoad.Files == null || modelToLoad.Files.Count == 0 || modelToLoad.AssetLoadID == null)
		{
			// Model can be NULL if user does not have a model loaded, that means we need to unload the model.
			Debug.Log($"{VNet.DEBUG_PREFIX} No valid model files provided. Unloading model");
			switchToModelForParticipant(owner, false, null, null, null);

			// This is freeing a model, so will be "successfull".
			return true;
		}

		string absolutePathModelToLoad = modelToLoad.AssetLoadID;
		if(absolutePathModelToLoad == null || StringHelper.IsNullOrEmptyOrWhitespace(absolutePathModelToLoad))
		{
			Debug.LogError($"{VNet.DEBUG_PREFIX} VTube Studio model base file (.vtube.json) path empty or null. Cannot load model.");
			return false;
		}

		if(currentModelForParticipants.TryGetValue(owner, out VNetParticipantLoadedModel currentModelForUser))
		{
			// If the model is identical, do nothing.
			string currentModelRemoteID = currentModelForUser.ModelID;
			string vnetModelRemoteID = modelToLoad.AssetID;
			// Asset IDs are compared ignoring case, so IDs differing only in letter case count as
			// the same model and are not reloaded.
			if(currentModelRemoteID != null && vnetModelRemoteID != null && vnetModelRemoteID.Equals(currentModelRemoteID, System.StringComparison.OrdinalIgnoreCase))
			{
				Debug.Log($"{VNet.DEBUG_PREFIX} Reloading same model. No error but will be ignored.");
				return true;
			}
		}

		{
			// Load the main model base file, but with a custom VNet ItemMetaData object!
			switchToModelForParticipant(owner, false, null, null, null);

			// Load model item
			Debug.Log($"{VNet.DEBUG_PREFIX} Will attempt to load .vtube.json at relative path \"" + absolutePathModelToLoad + "\". Starting model loading process now.");
			// Cleared before ConfigureItem, because ItemChangeEvent fills it synchronously during
			// an instant load; if it is still null afterwards, the load failed.
			loadedModelItem = null;

			// This field is cleared again right after ConfigureItem and is non-null only during
			// that call.
			currentlyLoadingModel = modelToLoad;

			ItemMetadata loadingModel = new ItemMetadata
			{
				// VTube Studio related
				ItemName = modelToLoad.AssetID,
				VNetAsset = modelToLoad,
				IsVNetModel = true,
				IsVNetItem = false,
				VNetOwner = owner,
				ItemFileNameWithFullPath = modelToLoad.AssetLoadID,
				ItemFileName = modelToLoad.AssetLoadID,
				VTubeJSONFullPath = modelToLoad.AssetLoadID,
				IsAnimated = false, // Bool
				Order = 0,
				TrackingModel = true,
				FPS = -1d, // Double
				IsVideo = false, // Bool
				IsModel = true, // Boolean used during setup (maybe others) 
				QuickAdded = true, // Removes extra warnings.
				WasJustDraggedIn = true, // When adding a model by drag and drop, this is set to true.
				LastWriteTime = TimeHelper.CurrentUTC(), // Set date

				// Not necessarily important settings defaults
				AssetType = ItemAssetType.Live2D,
				FileSizeBytes = modelToLoad.SizeBytes,
				FromWorkshop = false
			};

			// Start load but only keep the model loaded.
			ItemConfigWindow.Instance().ConfigureItem(loadingModel, quickAdd: true);

			currentlyLoadingModel = null;

			if(loadedModelItem == null)
			{
				Debug.LogError($"{VNet.DEBUG_PREFIX} Error while loading model. Failed to load model for collab participant, please check the logs.");
				return false;
			}
			else
			{
				Debug.Log($"{VNet.DEBUG_PREFIX} Successfully loaded model for collab participant.");
			}

			// Get model transform
			CubismModel loadedLive2DModel = loadedModelItem.Live2DModelHolder.GetComponentInChildren<CubismModel>();
			Transform loadedLive2DModelTransform = loadedLive2DModel.gameObject.transform;

			// Disable this model for now - our code will turn it back on after the first position is received.
			foreach(Transform child in loadedLive2DModelTransform)
			{
				child.gameObject.SetActive(false);
			}

			// Move to layer
			int live2DLayer = VNetHelper.GetLive2DLayerID();
			loadedLive2DModelTransform.gameObject.layer = live2DLayer;
			loadedLive2DModelTransform.SetChildLayers(live2DLayer);

			// Clean the model so it won't animate itself.
			cleanVNetModel(loadedLive2DModel);

			// Set correct order
			int orderOwn = MessageHandler_Order.GetOrderForSteamID(VNetModelLoader.SteamID);
			int orderOfReceived = MessageHandler_Order.GetOrderForSteamID(owner);
			// Same relative-order rule as OrdersUpdated; for example, own order 2 and theirs 5
			// gives offset -3.
			string sortingLayerName = VNetHelper.GetSortingLayerNameForOrder(orderOwn - orderOfReceived);
			loadedLive2DModelTransform.GetComponent<CubismRenderController>().SortingLayer = sortingLayerName;

			// Save off some model data about this user model - call even when removing model (so it can be removed).
			switchToModelForParticipant(owner, true, modelToLoad, loadedLive2DModel, loadedModelItem);
		}
		return true;
	}

	// This cleans most Live2D model components that would animate the model by itself. We don't need this when controlling by VNet, we only want to display parameter updates.
	private void cleanVNetModel(CubismModel loadedModel)
	{
		Debug.Log($"{VNet.DEBUG_PREFIX} Cleaning VNet model.");
		Transform transform = loadedModel.transform;

		// Works with all VTuber models I tried at the time
		MiscExtensions.DestroyIfFound(transform, typeof(Live2D.Cubism.Framework.Physics.CubismPhysicsController), false);
		MiscExtensions.DestroyIfFound(transform, typeof(Live2D.Cubism.Framework.CubismEyeBlinkController), false);
		MiscExtensions.DestroyIfFound(transform, typeof(Live2D.Cubism.Framework.CubismAutoEyeBlinkInput), false);
		MiscExtensions.DestroyIfFound(transform, typeof(ModelParamStateController), false);
		MiscExtensions.DestroyIfFound(transform, typeof(Live2DExpressionMixer), false);
		MiscExtensions.DestroyIfFound(transform, typeof(Live2DAnimationMixer), false);
		MiscExtensions.DestroyIfFound(transform, typeof(Animator), false);
	}

	/// <summary>
	/// Creates the dictionary entry when missing; entries are never removed, only marked as
	/// unloaded.
	/// </summary>
	private void switchToModelForParticipant(ulong owner, bool loaded, VNetAssetShareResult sharedModelAsset, CubismModel loadedLive2DModel, SceneItem loadedModelItem)
	{
		if(!currentModelForParticipants.TryGetValue(owner, out VNetParticipantLoadedModel currentModelForUser))
		{
			currentModelForUser = new VNetParticipantLoadedModel();
			currentModelForParticipants.Add(owner, currentModelForUser);
		}

		// Remove previous model if loaded.
		if(!loaded && currentModelForUser.IsLoaded && currentModelForUser.Live2DModel != null)
		{
			// Unloads only when loaded is false; a load path must call this with false first to
			// free the old model.
			unloadExistingModel(currentModelForUser);
		}

		// Get model state
		ModelDataTimeInterpolate receivedModelData = MessageHandler_ModelData.Instance().GetDataForSteamID(owner);

		// Save
		currentModelForUser.IsLoaded = loaded;
		currentModelForUser.Live2DModel = loadedLive2DModel;
		currentModelForUser.Live2DItem = loadedModelItem;
		// Resetting to zero restarts the 0.6 s show delay for every newly set model.
		currentModelForUser.SecondsLoaded = 0;
		currentModelForUser.ModelID = loaded ? sharedModelAsset.AssetID : string.Empty;
		currentModelForUser.ModelName = loaded ? sharedModelAsset.AssetName : string.Empty;
		currentModelForUser.ModelFileData = sharedModelAsset;
		currentModelForUser.SteamID = owner;
		currentModelForUser.ModelState = receivedModelData;
		currentModelForUser.Live2DModelTransform = loaded ? loadedLive2DModel.transform : null;
		currentModelForUser.BaseTransform = loaded ? loadedModelItem.ItemInfo.ItemObjectInScene.transform : null;

		// Set the VTube Studio Model separately so it works with Cubism and Legacy VTS models.
		currentModelForUser.VTubeStudioModel = loaded && loadedModelItem != null && loadedModelItem.GetVTubeStudioModel() != null ? loadedModelItem.GetVTubeStudioModel() : null;

		// Set controllers that will mainly mover models and animtions
		currentModelForUser.ModelController = VNetModelController.AddTo(currentModelForUser);

		// Let control window update matching user.
		CollabControlWindow.Instance().UserChangedModel(owner, currentModelForUser);

		Debug.Log($"{VNet.DEBUG_PREFIX} Set model for {owner} to \"" + (loaded ? sharedModelAsset.AssetID : "UNLOADED") + "\".");
	}

	private void unloadExistingModel(VNetParticipantLoadedModel currentModelForUser)
	{
		// Model is null or already unloaded.
		if(currentModelForUser == null || !currentModelForUser.IsLoaded || currentModelForUser.Live2DItem == null)
		{
			Debug.LogError($"{VNet.DEBUG_PREFIX} Requested model unloading but model was already unloaded.");
			return;
		}

		// Update order model
		VNetItemLoader.Instance().UpdateLoadedItemsNow();

		// In case the model was pinned, return cross-pinned items to their previous state
		VNetItemCrossPinningController.Instance().VNetGuestModelUnloaded(currentModelForUser);

		// Remove old collab model from scene
		if(currentModelForUser.Live2DModelTransform != null)
		{
			GameObject oldModelContainer = currentModelForUser.Live2DModelTransform.gameObject;
			// Destroy takes effect at the end of the frame, so the object still exists while
			// RemoveItem runs below.
			Destroy(oldModelContainer);
		}
		currentModelForUser.Live2DItem.RemoveItem(deleteEvenIfVNet: true);

		currentModelForUser.Live2DModel = null;
		currentModelForUser.Live2DItem = null;
	}

	public static string GetLoadedModelNameFor(ulong steamIDToGetModelNameFor)
	{
		if(steamIDToGetModelNameFor == VNetModelLoader.SteamID)
		{
			return ownModelName;
		}

		if(currentModelForParticipants.TryGetValue(steamIDToGetModelNameFor, out VNetParticipantLoadedModel model) && model.IsLoaded)
		{
			return model.ModelName;
		}
		return null;
	}

	public static VNetParticipantLoadedModel GetLoadedModelFor(ulong steamIDToGetVNetLoadedModelFor)
	{
		if(currentModelForParticipants.TryGetValue(steamIDToGetVNetLoadedModelFor, out VNetParticipantLoadedModel model) && model.IsLoaded)
		{
			return model;
		}

		return null;
	}

	public static bool IsThisModelLoadedForParticipant(ulong participantSteamID, VNetAssetShareResult model)
	{
		// Get model for user
		VNetAssetShareResult currentlyLoadedModelFile = currentModelForParticipants.TryGetValue(participantSteamID, out VNetParticipantLoadedModel currentModelForUser) &&
													currentModelForUser != null && currentModelForUser.ModelFileData != null && currentModelForUser.IsLoaded ?
													currentModelForUser.ModelFileData : null;

		// Two nulls count as a match; exactly one null counts as no match; otherwise the database
		// keys are compared.
		return model == null && currentlyLoadedModelFile == null ? true : model == null || currentlyLoadedModelFile == null ? false : VNetAssetDatabase.SameDatabaseKey(currentlyLoadedModelFile, model);
	}

	public static List<VNetParticipantLoadedModel> GetLoadedModelsForAllParticipants(bool includeOwn)
	{
		return currentModelForParticipants.Values.Where(x => x != null && x.IsLoaded && (includeOwn || (!includeOwn && !(x.SteamID == VNetModelLoader.SteamID)))).ToList();
	}

	public static VNetModelPositionControlType GetModelPositionControlTypeForUser(ulong steamIDToGetControlTypeFor)
	{
		// Steam ID 0 is treated as invalid and gets the owner-control default.
		if(steamIDToGetControlTypeFor > 0 && currentModelForParticipants.TryGetValue(steamIDToGetControlTypeFor, out VNetParticipantLoadedModel model) && model != null && model.IsLoaded && model.ModelController != null)
		{
			return model.ModelController.GetCurrentPositionControlType();
		}

		// Should never get here, but falls back to this in case.
		return VNetModelPositionControlType.OwnerControlsPosition;
	}

	// Save off newly loaded item here.
	public void ItemChangeEvent(SceneItem item, ItemController.ItemAction action)
	{
		// Only items in the middle of a VNet model load are picked up here; VNet items and regular
		// user drops are ignored.
		if(action == ItemController.ItemAction.Added && item != null && item.ItemInfo != null && item.ItemInfo.WasJustDraggedIn && PlatformHelper.IsDesktop && PlatformHelper.SupportsSteam && item.ItemInfo.IsVNetModel && !item.ItemInfo.IsVNetItem)
		{
			// Set as loaded model item so cross-pinning can happen on first frame after load.
			loadedModelItem = item;
		}
	}

	public static bool SetModelMovementTypeForParticipant(ulong participantSteamID, VNetModelPositionControlType controlType)
	{
		if(!PlatformHelper.IsDesktop || CollabState.Instance() == null || !CollabState.Instance().IsActive())
		{
			return false;
		}

		CollabParticipant participant = CollabState.Instance().GetParticipantBySteamID(participantSteamID);
		// Our own model and disconnected or user-less participants cannot be taken over.
		if(participant != null && participant.GetSteamID() > 0 && !CollabState.Instance().IsMe(participant.GetSteamID()) && participant.HasUser() && participant.IsConnected())
		{
			ulong steamIDToToggle = participant.GetSteamID();
			if(currentModelForParticipants.TryGetValue(steamIDToToggle, out VNetParticipantLoadedModel model) && model != null && model.IsLoaded && model.ModelController != null)
			{
				Debug.Log($"{VNet.DEBUG_PREFIX} Toggling model pin state for model of user {steamIDToToggle}.");

				return model.ModelController.SetControlType(controlType);
			}
		}

		return false;
	}

	#region Event propagations

	public void ModelLoadStarted(ModelDefinitionJSON loadingModel)
	{
		if(PlatformHelper.IsDesktop && PlatformHelper.SupportsSteam && currentModelForParticipants != null && currentModelForParticipants.Count > 0 && CollabState.Instance().IsActive())
		{
			foreach(KeyValuePair<ulong, VNetParticipantLoadedModel> nextParticipantModelContainer in currentModelForParticipants)
			{
				VNetParticipantLoadedModel value = nextParticipantModelContainer.Value;
				if(value != null && value.ModelController != null)
				{
					value.ModelController.ModelLoadStarted(loadingModel);
				}
			}
		}
	}

	public void ActivateOrDeactivateModelForUser(ulong steamID, bool activate)
	{
		if(activate)
		{
			steamIDsWithDeactivatedModels.RemoveAll(x => x == steamID);
		}
		else
		{
			steamIDsWithDeactivatedModels.Add(steamID);
		}
	}

	public static bool IsShown(ulong steamID)
	{
		return !steamIDsWithDeactivatedModels.Contains(steamID);
	}

	#endregion
}
