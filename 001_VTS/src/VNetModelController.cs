using Live2D.Cubism.Rendering;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles per-user VNet model position, scale and rotation controls and fade effects.
/// Is added to model base Live2D item game object during moddel loading.
/// </summary>
public class VNetModelController : MonoBehaviour
{
	#region Class members - SERIALIZABLE

	#endregion

	#region Class members - NON-SERIALIZABLE
	/// <summary>
	/// Keyed by session, Steam ID and model ID, so a remembered placement only comes back for the
	/// same guest wearing the same model in the same session.
	/// </summary>
	private static Dictionary<string, SceneItemPosition> lastRecordedPositions = new Dictionary<string, SceneItemPosition>();
	/// <summary>
	/// Fetched once by the first controller to initialize and shared by all of them; when it is
	/// null, placements are neither restored nor remembered.
	/// </summary>
	private static MultiplayerGeneralConfigWindow multiplayerConfig = null;

	private VNetParticipantLoadedModel vNetModel;
	private VNetModelPositionSmoothingData smoothingData = new VNetModelPositionSmoothingData();
	private VNetModelPositionControlType currentControlType = VNetModelPositionControlType.OwnerControlsPosition;
	private bool positionControlledByYou = true;
	/// <summary>
	/// Stays true until the model has been loaded long enough to show, so the first-show work
	/// (control type, child activation, recolor) runs exactly once per controller.
	/// </summary>
	private bool newSpawnAndNotYetShown = true;
	#endregion

	#region Private methods

	/// <summary>
	/// Must run right after AddComponent, because LateUpdate does nothing while vNetModel is null.
	/// </summary>
	private void initialize(VNetParticipantLoadedModel model)
	{
		vNetModel = model;
		if(multiplayerConfig == null)
		{
			multiplayerConfig = MultiplayerGeneralConfigWindow.Instance();
		}
	}

	public VNetModelPositionControlType GetCurrentPositionControlType()
	{
		return currentControlType;
	}

	private void unpinIfPinned()
	{
		// Unpin model when youw ant to control it.
		if(vNetModel != null && vNetModel.Live2DItem != null)
		{
			bool unpinned = vNetModel.Live2DItem.UnpinIfPinned();
			Debug.Log($"[VNet] Tried to unpin VNet model \"{vNetModel.ModelName}\". Result: {(unpinned ? "success" : "already unpinned")}.");
		}
	}

	/// <summary>
	/// Returns false and changes nothing while a control-switch fade is still running, so fades
	/// cannot be stacked on top of each other.
	/// </summary>
	public bool SetControlType(VNetModelPositionControlType newControlType)
	{
		// Switching during a fade would reset smoothing midway and make the model jump between the
		// two parent containers.
		bool fadeInProgress = smoothingData.IsControlSwitchFadeActive();
		if(fadeInProgress)
		{
			Debug.Log($"[VNet] Cannot switch user model position control type right now. Position fade still ongoing, please wait.");
			return false;
		}

		if(newControlType == VNetModelPositionControlType.YouControlPosition)
		{
			// Unlock model position, fade from current position to owner sent position and then start controlling with own mouse.
			Debug.Log($"[VNet] Changing user model position control type for model \"{vNetModel.ModelName}\". You can now control the position/rotation/scale for this model.");
			setWhoControlsModelPositionRotationScale(newControlType, false);
		}
		else
		{
			// Lock model position, fade from your custom position to current placed model position, and then start controlling from remote.
			Debug.Log($"[VNet] Changing user model position control type for model \"{vNetModel.ModelName}\". Model position/rotation/scale is now controlled by owner.");
			setWhoControlsModelPositionRotationScale(VNetModelPositionControlType.OwnerControlsPosition, false);
		}

		// Reorder things.
		VNetModelLoader.Instance().OrdersUpdated();

		return true;
	}

	// Update is called once per frame
	void LateUpdate()
	{
		if (vNetModel == null)
		{
			return;
		}

		// Set parameters of this model to where it should be.
		VNetParticipantLoadedModel modelInfo = vNetModel;
		if (modelInfo.IsLoaded)
		{
			// Get loaded model info.
			ulong steamID = modelInfo.SteamID;

			// The state can be null when the model finished loading before any data arrived for
			// this Steam ID, so it is fetched again each frame until it shows up.
			if(modelInfo.ModelState == null)
			{
				// Try getting model state again if needed
				ModelDataTimeInterpolate updatedModelData = MessageHandler_ModelData.Instance().GetDataForSteamID(modelInfo.SteamID);
				modelInfo.ModelState = updatedModelData;
			}

			// Skips the frame when the received data belongs to a model other than the one loaded,
			// because parameter and part arrays only line up within a single model.
			if(modelInfo.ModelState == null || modelInfo.ModelState.ModelID == null || !(!StringHelper.IsNullOrEmptyOrWhitespace(modelInfo.ModelID) && modelInfo.ModelState.ModelID.Equals(modelInfo.ModelID)))
			{
				if(VNet.DETAILED_LOG)
				{
					if(modelInfo == null || modelInfo.ModelState == null || modelInfo.ModelState.ModelID == null || modelInfo.ModelID == null)
					{
						Debug.LogWarning($"{VNet.DEBUG_PREFIX} Null values in model data.");
					}
					else
					{
						Debug.LogWarning($"{VNet.DEBUG_PREFIX} Received data for model {modelInfo.ModelState.ModelID} owned by {steamID} " +
							$"but this participant currently has another model loaded: {modelInfo.ModelID}.");
					}
				}
				return;
			}

			// Copy to new variables
			ModelDataTimeInterpolate modelData = modelInfo.ModelState;
			Transform modelTransform = modelInfo.Live2DModelTransform;
			Live2D.Cubism.Core.CubismModel model = modelInfo.Live2DModel;
			if(model == null)
			{
				if(VNet.DETAILED_LOG)
				{
					Debug.LogError($"{VNet.DEBUG_PREFIX} Model for {steamID} has a NULL Live2D model.");
				}
				return;
			}

			if(model.Parameters == null)
			{
				if(VNet.DETAILED_LOG)
				{
					Debug.LogError($"{VNet.DEBUG_PREFIX} Model for {steamID} has a NULL parameter array.");
				}
				return;
			}

			if(modelData.Parameters == null)
			{
				if(VNet.DETAILED_LOG)
				{
					Debug.LogError($"{VNet.DEBUG_PREFIX} Model state parameters for {steamID} are NULL.");
				}
				return;
			}

			// Handle position/hide/show update.
			// But give it a few frames after load before showing only, because while waiting for load, the last known position is used as a fallback.
			bool shouldDisplay = modelInfo.SecondsLoaded > 0.6f;
			if(shouldDisplay)
			{
				// Activate object if needed.
				if(newSpawnAndNotYetShown)
				{
					newSpawnAndNotYetShown = false;

					// Set correct position control type.
					VNetModelPositionControlType newModelPositionControlType = CollabControlWindow.Instance().GetRequestedModelControlTypeForUser(steamID);
					setWhoControlsModelPositionRotationScale(newModelPositionControlType, true);

					// Set all children active.
					foreach(Transform child in modelTransform)
					{
						child.gameObject.SetActive(true);
					}

					// Recolor models in case there are any recolor filters.
					MessageHandler_Recolor.UpdateRecolors();
				}

				if(!positionControlledByYou)
				{
					// Controlled by another user.
					// Using full world z-rotation and model scale as Z, but 1 for Z scale because we don't want 3D scale.
					Vector3 targetPos = modelData.Position;
					// Z carries the scale, not depth, so it is cleared here to keep the model on
					// the 2D plane.
					targetPos.z = 0f;
					// Uniform X/Y scale comes from the received z; for example, z = 1.5 gives
					// (1.5, 1.5, 1).
					Vector3 targetScale = new Vector3(modelData.Position.z, modelData.Position.z, 1f);
					smoothingData.SetTarget(targetPos, modelData.Rotation, targetScale);
				}
				else
				{
					// It's yours! Very infrequently send over position updates so the position is correct if switching back to user control type.
					if(Time.frameCount % 55 == 0 && (int)modelInfo.SecondsLoaded % 3 == 0 && modelInfo.SecondsLoaded > 4f)
					{
						// Positions taken mid-drag or while pinned are skipped so that no
						// transient or pinned placement is remembered.
						if(!modelInfo.Live2DItem.IsDragging() && !modelInfo.Live2DItem.ItemInfo.IsPinned)
						{
							string key = getModelPositionDictionaryID(modelInfo);
							lastRecordedPositions[key] = modelInfo.Live2DItem.GetPositionRotationScale();
						}
					}
				}
			}

			// Run smoothing to smoothly move to the target position (the position that was received over the network - and either that one or our own)
			smoothingData.ProgressSmoothing(Time.deltaTime);

			// Apply the position and a potential fade, either to our model's position, or the user's model's position.
			// This will work fine either way because in the "New position received" callback we're updating CollabState, which is read by VNetAdapter.
			// The model position is then updated only in VNetAdapter.
			smoothingData.FadeTransformToTarget(modelTransform);

			// Check lengths match before processing parameters.
			bool parameterLengthMatches = model.Parameters.Length == modelData.Parameters.Length;
			bool opacityLengthMatches = model.Parts.Length == modelData.Opacities.Length;

			if(parameterLengthMatches)
			{
				// Set all parameter values to match received model
				for(int i = 0; i < model.Parameters.Length; i++)
				{
					float newValue = modelData.Parameters[i];
					model.Parameters[i].Value = newValue;
				}
			}
			else if(VNet.DETAILED_LOG)
			{
				Debug.LogError($"{VNet.DEBUG_PREFIX} Model parameter length mismatch for model {modelInfo.ModelID} " +
					$"from Steam ID {modelInfo.SteamID}: " +
					$"Model has {model.Parameters.Length} parameters but animation data had {modelData.Parameters.Length}.");
			}

			if(opacityLengthMatches)
			{
				for(int i = 0; i < model.Parts.Length; i++)
				{
					float newValue = modelData.Opacities[i];
					model.Parts[i].Opacity = newValue;
				}
			}
			else if(VNet.DETAILED_LOG)
			{
				Debug.LogError($"{VNet.DEBUG_PREFIX} Model opacity length mismatch for model {modelInfo.ModelID} " +
					$"from Steam ID {modelInfo.SteamID}: " +
					$"Model has {model.Parts.Length} parts but animation data had {modelData.Opacities.Length}.");
			}

			if(shouldDisplay)
			{
				// Handle hide/show
				hideOrShow();
			}
			// Grows only on frames that get past the validity checks above, so frames with missing
			// or mismatched data do not count toward the show delay.
			modelInfo.SecondsLoaded += Time.deltaTime;
		}
	}

	/// <summary>
	/// Disabling both the drawables' parent and the CubismModel component stops rendering and model
	/// updates for guests hidden by the local user.
	/// </summary>
	private void hideOrShow()
	{
		// enabled or disabled - whether to display the current model of this user.
		bool display = VNetModelLoader.IsShown(vNetModel.SteamID);

		if(vNetModel.Live2DModel != null)
		{
			Live2D.Cubism.Core.CubismDrawable[] drawables = vNetModel.Live2DModel.Drawables;
			// A model with no drawables is left as is, because the parent is found through the
			// first drawable.
			if(drawables.Length > 0)
			{
				// Hide and disable animation (according to https://docs.live2d.com/en/cubism-sdk-tutorials/performance-optimisation/) to get performance improvement
				GameObject drawablesParent = drawables[0].transform.parent.gameObject;
				drawablesParent.SetActive(display);

				vNetModel.Live2DModel.enabled = display;
			}
		}
	}

	/// <summary>
	/// Returns null unless the model is loaded and has a transform, so unloaded participant entries
	/// get a null ModelController.
	/// </summary>
	public static VNetModelController AddTo(VNetParticipantLoadedModel currentModelForUser)
	{
		// model null checks
		if(currentModelForUser != null && currentModelForUser.IsLoaded && currentModelForUser.Live2DModelTransform != null)
		{
			var controller = currentModelForUser.Live2DModelTransform.gameObject.AddComponent<VNetModelController>();
			controller.initialize(currentModelForUser);
			return controller;
		}
		return null;
	}

	/// <summary>
	/// newlyLoadedModel is true only on first show; a remembered placement is restored only then,
	/// never on a manual switch.
	/// </summary>
	private void setWhoControlsModelPositionRotationScale(VNetModelPositionControlType controlType, bool newlyLoadedModel)
	{
		// Update displayed text and expected behavior.
		positionControlledByYou = controlType == VNetModelPositionControlType.YouControlPosition;

		Transform collabContainerTransform = CollabState.Instance().CollabContainer.transform;

		Transform localAdapterContainerTransform = vNetModel.Live2DItem.Live2DModelHolder.transform;
		if(positionControlledByYou)
		{
			// Set parent to own adapter.
			vNetModel.Live2DModelTransform.SetParent(localAdapterContainerTransform);
			smoothingData.SetTargetToLive2DItem();

			// Try moving it to the last known own position if it's a re-switch, or movementPos is disabled.
			if(multiplayerConfig != null && multiplayerConfig.Config_RememberParticipantPositions)
			{
				if(newlyLoadedModel)
				{
					string key = getModelPositionDictionaryID(vNetModel);
					if(lastRecordedPositions.TryGetValue(key, out SceneItemPosition lastRecorded))
					{
						vNetModel.Live2DItem.ForceSetPositionRotationScaleImmediate(lastRecorded.ItemPosition, lastRecorded.ItemRotation, lastRecorded.ItemScale);
					}
				}
			}
		}
		else
		{
			// Set parent to collab container
			vNetModel.Live2DModelTransform.SetParent(collabContainerTransform);

			// Clear old recorded model positions for this user
			lastRecordedPositions.Keys.Where(k => k.Contains(vNetModel.SteamID.ToString(), System.StringComparison.OrdinalIgnoreCase)).ToList().ForEach(k => lastRecordedPositions.Remove(k));
		}
		// Stored before OrdersUpdated, because order calculation reads the current control type.
		currentControlType = controlType;

		// Fade of its own, because the position between user variants is wildly different
		smoothingData.ResetCurrentSmoothingToBase();

		// Reorder things.
		VNetModelLoader.Instance().OrdersUpdated();
	}

	public void ModelLoadStarted(ModelDefinitionJSON loadingModel)
	{
		// Unpin own model if the user switched away from the selected model and they are the current owner of it.
		if(PlatformHelper.IsDesktop && vNetModel != null && vNetModel.Live2DItem != null && vNetModel.Live2DItem.ItemInfo != null && vNetModel.Live2DItem.ItemInfo.TrackingModel)
		{
			unpinIfPinned();
		}
	}

	/// <summary>
	/// The session ID hex is part of the key, so placements from an earlier session never match in
	/// a new one.
	/// </summary>
	private string getModelPositionDictionaryID(VNetParticipantLoadedModel model)
	{
		// {Session ID} - {Player's Steam ID} - {Model}
		return $"{ByteHelper.HexStringFromByteArray(CollabState.Instance().GetSessionID())}-{model.SteamID}-{model.ModelID}";
	}

	public void UpdateSortingLayer(string newSortingLayerName)
	{
		// Update sorting layer.
		if(newSortingLayerName != null && newSortingLayerName.Length > 0)
		{
			CubismRenderController renderCtrl = vNetModel.Live2DModel.GetComponent<CubismRenderController>();
			renderCtrl.SortingLayer = newSortingLayerName;

			vNetModel.SortLayerID = SortingLayer.GetLayerValueFromName(newSortingLayerName);
			if(VNet.DETAILED_LOG)
			{
				Debug.Log($"{VNet.DEBUG_PREFIX} Order update received for model. Changing layer for model of {vNetModel.SteamID} to \"{newSortingLayerName}\" ({vNetModel.SortLayerID}).");
			}
		}
	}

	#endregion
}
