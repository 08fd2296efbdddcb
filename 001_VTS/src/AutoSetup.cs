/*
 * Replaces or extends a model's parameter mappings with default mappings for the Live2D parameters
 * that have a known default ID. UpdateModel must supply the model first; without one, both entry
 * points show an info message and stop. In the full flow, AutoSetupClicked asks for confirmation
 * through itemSelectionWindow, and OnItemSelectionEventOver, matched by autoSetupEventID, runs
 * DoAutoSetup, which clears the config window and adds one ParameterSetting and one smoothing
 * filter per default parameter. In the lipsync flow, a YesNo answer leads to DoAutoSetup_Lipsync,
 * which swaps only the lipsync mappings and shows a summary.
 */
using System.Collections.Generic;
using System.Linq;
using InfoWindowNamespace;
using Live2D.Cubism.Core;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AutoSetup : MonoBehaviour
{
	public enum AutoSetupPlatform 
	{
		generic,
		IOS
	}

	const string LOG_TAG = "[AutoSetup]";

	public ItemSelectionWindow itemSelectionWindow;

	/// <summary>
	/// Both counts are filled by AutoSetupClicked and only feed the confirmation text.
	/// </summary>
	int currentVTSParams;
	int newVTSParams;

	/// <summary>
	/// Remembers whether the last confirmation had anything to apply, because the answer arrives
	/// later in OnItemSelectionEventOver.
	/// </summary>
	bool canUseAutoSetup;

	VTubeStudioModel model;

	public ConfigTab_VTSModel modelConfigWindow;

	public TMP_InputField filterInputField;

	/// <summary>
	/// Defaults to generic, the enum's zero value, and is passed to CreateDefaultVTSParam in both
	/// flows.
	/// </summary>
	AutoSetupPlatform autoSetupPlatform;

	/// <summary>
	/// Computed once so the same ID is sent with the question and compared when the answer arrives.
	/// </summary>
	private string autoSetupEventID = ItemSelectionWindow.EventID("AutoParamSetup");

	const string ARROW_SPACE = "   →   ";

	// Triggered by editor events
	public void AutoSetupClicked(string platform)
	{
		// Any other string leaves the platform from the previous call in place.
		if (platform.Equals("generic"))
		{
			autoSetupPlatform = AutoSetupPlatform.generic;
		}

		// Like LipSyncAutoSetupClicked, shows a message and stops when no model is set.
		if (model == null)
		{
			InfoWindow.Instance().ShowInfo(L.GetString("cannot_perform_no_model_loaded"), null, false, true);
			return;
		}

		// Example: with 3 existing settings and 20 default-named parameters in the Live2D model,
		// the "some" message is built with 3 and 20.
		currentVTSParams = model.ModelJSON.ParameterSettings.Count;
		newVTSParams = GetDefaultParamsInLive2DModel(model.Live2DModel);

		string message = string.Empty;

		// The window is still shown in this case, but canUseAutoSetup is false, so answering yes
		// changes nothing.
		if (newVTSParams == 0)
		{
			canUseAutoSetup = false;

			message = L.GetString("cannot_use_auto_setup");

			itemSelectionWindow.ShowForResult(autoSetupEventID, message, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO, false, false);

			return;
		}

		canUseAutoSetup = true;

		if (currentVTSParams == 0)
		{
			message = string.Format(L.GetString("autosetup_new_delete_none"), StringHelper.Emphasis(newVTSParams));
		}
		else
		{
			message = string.Format(L.GetString("autosetup_new_delete_some"), StringHelper.Emphasis(currentVTSParams), StringHelper.Emphasis(newVTSParams));
		}

		message += ".";

		itemSelectionWindow.ShowForResult(autoSetupEventID, message, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO, true, false);
	}

	// Get number of default params in the live2d model
	int GetDefaultParamsInLive2DModel(CubismModel live2DModel)
	{
		// A missing Live2D model counts as zero, which leads to the cannot-use message.
		if (live2DModel == null)
		{
			return 0;
		}

		int result = 0;

		foreach (var param in live2DModel.Parameters)
		{
			string id = param.Id;

			if (Live2DParamNames.IsDefaultParam(id))
			{
				result++;
			}
		}

		return result;
	}

	// From editor event
	public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
	{
		// Other dialogs share the selection window, so results for other event IDs are ignored.
		if (!autoSetupEventID.Equals(eventID))
		{
			return;
		}

		// Needs both a positive answer and a non-zero default count from the preceding
		// AutoSetupClicked.
		if (success && canUseAutoSetup)
		{
			if (PlatformHelper.IsDesktop)
			{
				filterInputField.text = string.Empty;
			}

			DoAutoSetup();
		}
	}

	/// <summary>
	/// Updates the model reference - called when a new model has been selected.
	/// </summary>
	/// <param name="newModel">new model reference</param>
	public void UpdateModel(VTubeStudioModel newModel)
	{
		model = newModel;
	}

	// Actual method to do the deed
	void DoAutoSetup()
	{
		UnityEngine.Debug.Log("Running auto setup for model \"" + model.ModelJSON.Name + "\".");

		// Existing mappings are removed first, so the result holds only the default mappings
		// created below.
		modelConfigWindow.DeleteAllItems(false);

		var parameters = model.Live2DModel.Parameters;

		int paramsCount = 0;

		foreach (CubismParameter param in parameters)
		{
			string new_param_id = param.Id;

			if (Live2DParamNames.IsDefaultParam(new_param_id))
			{
				// setup new ParameterSetting object
				var newParam = ParameterSettingFactory.CreateDefaultVTSParam(param, autoSetupPlatform, false);

				// copy and re-create ParameterSetting without ModelConfigItem
				var vtsParam = new ParameterSetting(
																			newParam.Name,
																			newParam.Input,
																			newParam.InputRangeLower,
																			newParam.InputRangeUpper,
																			newParam.OutputRangeLower,
																			newParam.OutputRangeUpper,
																			newParam.ClampInput,
																			newParam.ClampOutput,
																			newParam.UseBlinking,
																			newParam.UseBreathing,
																			newParam.OutputLive2D,
																			newParam.Smoothing);

				var modelParam = param;

				// Example: a range of -30 to 30 gives 60, and Abs keeps the width positive even if
				// the maximum is below the minimum.
				float modelParameterDelta = modelParam.MaximumValue - modelParam.MinimumValue;
				modelParameterDelta = UnityEngine.Mathf.Abs(modelParameterDelta);

				// The filter is keyed by the Live2D parameter ID and scaled to that parameter's
				// range with the setting's smoothing.
				model.SmoothingFilters.Add(new_param_id, new OneEuroFilter(new OneEuroFilter.OneEuroParams(vtsParam.Smoothing, modelParameterDelta)));

				// The setting is stored in the model JSON and shown in the config window, so both
				// stay in step.
				model.ModelJSON.ParameterSettings.Add(vtsParam);

				modelConfigWindow.AddExistingItem(vtsParam);

				UnityEngine.Debug.Log("Auto setup created VTS parameter mapping <b>\"" + vtsParam.Name + "\"</b>:\n\"" + vtsParam.Input + "\" => \"" + vtsParam.OutputLive2D + "\"");

				paramsCount++;
			}
		}

		UnityEngine.Debug.Log(string.Format("Auto setup done, created {0} VTS parameters.", paramsCount));

		// Runs once after all items are added, followed by the change notification.
		modelConfigWindow.AutoSetupDone();
		modelConfigWindow.ModelConfigChanged();
	}


	/// <summary>
	/// Only ULipSync prompts; any other lipsync type returns without doing anything.
	/// </summary>
	public void LipSyncAutoSetupClicked(LipsyncType lipsyncType)
	{
		if (model == null)
		{
			InfoWindow.Instance().ShowInfo(L.GetString("cannot_perform_no_model_loaded"), null, false, true);
			return;
		}

		string message = string.Empty;

		if (lipsyncType == LipsyncType.ULipSync)
		{
			List<Live2DParamNames.Live2DParameterID> lipsyncLive2DParams = ParameterSettingFactory.GetAllLipsyncLive2DParameterIDs();

			// The prompt lists every lipsync parameter ID whose mappings will be deleted.
			message = $"{L.GetString("delete_params_with_output")}  {StringHelper.CombineStringList(lipsyncLive2DParams.Select((x) => StringHelper.EmphasisNonBold(x.ToString())).ToList())}\n\n{L.GetString("new_mappings_voice_lipsync")} ";

			SingletonMonoBehaviour<YesNo>.Instance().Ask(decidedRunLipsyncAutoSetup, message);
		}

	}

	void decidedRunLipsyncAutoSetup(YesNoResult yesNoResult)
	{
		// Only an explicit No cancels; any other result runs the lipsync setup.
		if (yesNoResult == YesNoResult.No)
		{
            return;
		} 
		else
		{
            DoAutoSetup_Lipsync();
        }
	}

	void DoAutoSetup_Lipsync()
	{
        UnityEngine.Debug.Log("Running lipsync auto setup for model \"" + model.ModelJSON.Name + "\".");

        // The Live2D parameters that currently have a mapping, read before anything is deleted.
        List<CubismParameter> usedLive2DParams = modelConfigWindow.GetAllUsedLive2DParameters(true);

        List<Live2DParamNames.Live2DParameterID> lipsyncLive2DParams = ParameterSettingFactory.GetAllLipsyncLive2DParameterIDs();

        var none = L.GetString("general_none_m");

		string newMessage = StringHelper.EmphasisNonBold(L.GetString("general_deleted_m")) + "\n";
		string dash = "    ";
		string arrow = StringHelper.EmphasisNonBold(ARROW_SPACE);

		int counterDeleted = 0;

        foreach (CubismParameter param in usedLive2DParams)
        {
            string live2DId = param.Id;

            Live2DParamNames.Live2DParameterID live2DParamID = Live2DParamNames.GetParamID(live2DId);


            // A mapping is deleted when its output is a lipsync parameter, whatever its input is.
            if (lipsyncLive2DParams.Contains(live2DParamID))
            {
				var out2D = live2DId;

				ModelConfigItem modelConfigItem = modelConfigWindow.GetParamSettingForLive2DParam(param);

                string in2D = modelConfigItem.GetParamSetting().Input;
				// A null input is shown as "<Empty>" in both the summary and the log.
				in2D = in2D == null ? "<Empty>" : in2D;


				string deletedMessage = dash + in2D + arrow + out2D;
				newMessage += deletedMessage + "\n";

				UnityEngine.Debug.Log("[AutoSetup] Deleting lipsync parameter mapping:   " + in2D + ARROW_SPACE + out2D);

                modelConfigWindow.DeleteItem(modelConfigItem);

				counterDeleted++;
			}
		}

		// The summary shows the none text instead of an empty deleted section.
		if (counterDeleted == 0)
		{
			newMessage += dash + none + "\n";
		}
		

        newMessage += "\n" +  StringHelper.EmphasisNonBold(L.GetString("general_created_m")) + "\n";


        // new lipsync parameters

        int counterCreated = 0;

        foreach (CubismParameter param in model.Live2DModel.Parameters)
        {
            string live2DId = param.Id;

			// Only parameters with a default ID are considered for new lipsync mappings.
			if (Live2DParamNames.IsDefaultParam(live2DId))
			{ 
				Live2DParamNames.Live2DParameterID live2DParamID = Live2DParamNames.GetParamID(live2DId);

				// Because matched IDs are removed below, a second model parameter with the same ID
				// gets no second mapping.
				if (lipsyncLive2DParams.Contains(live2DParamID))
				{
					// remove from list so only unused params are left
					lipsyncLive2DParams.Remove(live2DParamID);


					ParameterSetting defaultParam = ParameterSettingFactory.CreateDefaultVTSParam(param, autoSetupPlatform, true);

					// copy and re-create ParameterSetting without ModelConfigItem
					var vtsParam = new ParameterSetting(
																				defaultParam.Name,
																				defaultParam.Input,
																				defaultParam.InputRangeLower,
																				defaultParam.InputRangeUpper,
																				defaultParam.OutputRangeLower,
																				defaultParam.OutputRangeUpper,
																				defaultParam.ClampInput,
																				defaultParam.ClampOutput,
																				defaultParam.UseBlinking,
																				defaultParam.UseBreathing,
																				defaultParam.OutputLive2D,
																				defaultParam.Smoothing);


					var modelParam = param;

					float modelParameterDelta = modelParam.MaximumValue - modelParam.MinimumValue;
					modelParameterDelta = UnityEngine.Mathf.Abs(modelParameterDelta);

					model.SmoothingFilters.Add(live2DId, new OneEuroFilter(new OneEuroFilter.OneEuroParams(vtsParam.Smoothing, modelParameterDelta)));

					model.ModelJSON.ParameterSettings.Add(vtsParam);

					modelConfigWindow.AddExistingItem(vtsParam);

					newMessage += dash + vtsParam.Input + arrow + vtsParam.OutputLive2D + "\n";

                    UnityEngine.Debug.Log("[AutoSetup] Creating lipsync parameter mapping \"" + vtsParam.Name + "\":   " + vtsParam.Input + ARROW_SPACE + vtsParam.OutputLive2D);



                    counterCreated++;
                }
			}

            
        }

		// The summary shows the none text instead of an empty created section.
		if (counterCreated == 0)
		{
			newMessage += dash + none + "\n";
		}

		// not found params

		if (lipsyncLive2DParams.Count > 0)
		{
            newMessage += "\n" + StringHelper.EmphasisNonBold(L.GetString("not_found_in_model_m")) + "\n";

            newMessage += dash + StringHelper.CombineStringList(lipsyncLive2DParams.Select((x) => x.ToString()).ToList());
        }

        newMessage += "\n";

        UnityEngine.Debug.Log($"{LOG_TAG} Lipsync auto setup done, created {counterCreated} VTS parameters.");

        modelConfigWindow.AutoSetupDone();
        modelConfigWindow.ModelConfigChanged();


		// The summary is shown only after the config window has been updated.
		InfoWindow.Instance().ShowInfo(newMessage);


    }

}
