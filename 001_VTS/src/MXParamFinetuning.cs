using VTS;
using System;
using System.Collections.Generic;
using System.Linq;
using InfoWindowNamespace;
using Lean.Gui;
using UnityEngine;

/**
 * - Manages the preview window and the parameter finetuning window for MXTracker
 * - Can be shown/hidden by clicking the little button next to the webcam config drop-down. The button is only visible after MXTracker is set up.
 */
public class MXParamFinetuning : SingletonMonoBehaviour<MXParamFinetuning>
{
	public enum MXTrackerWebcamCalibrationDataType
	{
		None,
		Offset,
		Scale,
		Exponent,
		ExpressionBoost
	}

	private const int AUTO_HIDE_GRAPH_AFTER_SECONDS = 60; // Auto-hides the graph after no blendshape was selected for this amount of seconds

	private List<MultiSelectionItemData> calibrationItems = new List<MultiSelectionItemData>();
	private List<MultiSelectionItemData> scaleItems = new List<MultiSelectionItemData>();
	private List<MultiSelectionItemData> exponentItems = new List<MultiSelectionItemData>();
	private Tuple<float, float, float> graphDrawTuple = new Tuple<float, float, float>(0f, 1f, 1f);

	private MultiSelectionWindowRequest paramFinetuneRequest;
	public MXTrackerDefaultCalibration DefaultCalibrationManager;
	private MXTracker mxTracker;
	private MultiSelectionWindowGraphPlotter graphPlotter;

	private MultiSelectionItemData facePreviewOnOffToggleItem = null;
	private MultiSelectionItemData globalExpressionBoostItem = null;

	private bool hasGraphUpdate = false;

	public WebcamTrackingConfigItem WebcamConfigItemUI; // Reference to set and get certain values in the UI

	public GameObject FinetuningButtonObject;
	public GameObject FinetuningButtonObject_Shadow;

	bool pendingChanges = false;
	bool pendingPreviewShowChanges = false;
	bool calibrationDone = false;
	float calibrationProgress = 0f;
	bool showConfigWhenDone = false;

	bool shouldShowPreviewWindow = false;

	public LeanToggle ShowTrackerPreviewToggle; // The toggle that is part of the config window -> Will be turned on/off when the user toggles the preview window

	void Awake()
	{
		SingletonMonoBehaviour<MXParamFinetuning>.InitializeSingleton(this);
	}

	private MXBlendshapeLocations? currentGraphBlendshape = null;

	/// <summary>
	/// Only RTX platforms resolve the plotter and tracker; on other platforms both stay null, and
	/// every later path that touches them relies on the window never opening there.
	/// </summary>
	void Start()
	{
		showHideFinetuningButton();

		if (PlatformHelper.SupportsRTX)
		{
			graphPlotter = MultiSelectionWindowGraphPlotter.Instance();
			mxTracker = MXTracker.Instance();
		}
	}

	/// <summary>
	/// The marker is refreshed every frame while the window is open, but only once a blendshape has
	/// been selected; the curve itself is redrawn separately in checkForGraphUpdates.
	/// </summary>
	private void Update()
	{
		// Just keep updating the graph's marker for the selected blendshape in realtime
		if (paramFinetuneRequest != null)
		{
			if (currentGraphBlendshape.HasValue)
			{
				if (currentGraphBlendshape.HasValue)
				{
					float value = mxTracker.GetRawPreTransferFunctionBlendshape(currentGraphBlendshape.Value);
					graphPlotter.SetCurrentValue(value, currentGraphBlendshape.Value.ToString());
				}
			}
		}
	}

	// Check for new changes made to the blendshape calibration data and notify the tracker
	private void checkForChangesAndNotifyTracker()
	{
		// The flag is cleared before sending, so a change made during the send is picked up on the
		// next 100 ms tick instead of being lost.
		if (pendingChanges)
		{
			pendingChanges = false;

			sendChangesToTrackerNow();
		}
	}

	private void sendChangesToTrackerNow()
	{
		mxTracker.ForceSendCalibrationToTracker();
	}

	/// <summary>
	/// This is public so other config code can re-run the visibility checks when the model download
	/// or the selected tracker changes.
	/// </summary>
	public void ShowHideFinetuningButtonDependingOnV3ModelAvailabilityAndSelectedTracker()
	{
		showHideFinetuningButton();
	}

	private void showHideFinetuningButton()
	{
		/** If the button could not be destroyed, try again **/
		if (FinetuningButtonObject == null || FinetuningButtonObject_Shadow == null)
		{
			return;
		}

		// The fields are nulled right after Destroy, so the early return above stops any second
		// attempt.
		if (!PlatformHelper.SupportsRTX)
		{
			// Thoroughly destroy button since things are not working on a device without an NIVIDA RTX GPU
			FinetuningButtonObject.SetActive(false);
			Destroy(FinetuningButtonObject);
			FinetuningButtonObject = null;

			FinetuningButtonObject_Shadow.SetActive(false);
			Destroy(FinetuningButtonObject_Shadow);
			FinetuningButtonObject_Shadow = null;

			return;
		}

		if (!MXDownloadChecker.HasV3Model())
		{
			// Only show the finetuning UI if the v3 model is available on the file system
			FinetuningButtonObject.SetActive(false);
			FinetuningButtonObject_Shadow.SetActive(false);
			return;
		}

		if (!WebcamConfigItemUI.NewV3MaxineTrackerSelected())
		{
			// Only show the finetuning UI if the v3 tracker is actually selected
			// Otherwise it might lead to confusion, also the UI can take up quite a lot of space on the config window
			FinetuningButtonObject.SetActive(false);
			FinetuningButtonObject_Shadow.SetActive(false);
			return;
		}

		FinetuningButtonObject.SetActive(true);
		FinetuningButtonObject_Shadow.SetActive(true);
	}

	public void ShowFinetuningWindow()
	{
		// A non-null request means a window is already open; opening a second would overwrite the
		// request and duplicate the repeating invokes.
		if (!PlatformHelper.SupportsRTX || !Application.isPlaying || paramFinetuneRequest != null)
		{
			Debug.LogWarning(MXConfig.TAG + " Cannot show parameter finetuning window right now. Window might already be open.");
			return;
		}

		showConfigWhenDone = false;

		// The config window is always fullscreen. It would be ugly to have a window occupying the screen twice (the config window and the parameter window modal above)
		// So just close the config window. It can be shown again when this window is closed.
		if (ConfigWindowController.IsConfigWindowVisible())
		{
			showConfigWhenDone = true;
			ConfigWindowController.Instance().Hide();
		}

		// These lists are indexed in the same order as GetAllMXBlendshapeLocations, so each must
		// hold at least one entry per blendshape, or the loop below throws.
		List<float> offsetList = mxTracker.GetBlendshapeCalibrationData();
		List<float> scaleList = mxTracker.GetBlendshapeScaleCalibrationData();
		List<float> exponentList = mxTracker.GetBlendshapeExponentCalibrationData();
		float globalExpressionBoostVal = mxTracker.GetExpressionBoostCalibrationData();

		string pinkC = "<color=#FF00AA>";
		string pinkC_end = "</color>";
		string redC = "<color=#990022>";
		string redC_end = "</color>";

		// Worked example: blendshapeVal 0.6, offsetVal 0.1, scalingVal 2, exponentVal 2 gives 1 -
		// (1 - 0.5*2)^2 = 1 - 0 = 1. With scalingVal 1 instead, the result is 1 - 0.5^2 = 0.75.
		string transferFunctionImage = "    " + redC + "result" + redC_end + " = 1 - (" + pinkC + "pow" + pinkC_end + "(1 - (" + pinkC + "max" + pinkC_end + "(" + redC + "blendshapeVal" + redC_end + " - " + redC + "offsetVal" + redC_end + ", 0) * " + redC + "scalingVal" + redC_end + "), " + redC + "exponentVal" + redC_end + "))";
		string additionalExplanation = string.Format(L.GetString("maxine_finetuning_info_b"), "\n\n" + transferFunctionImage + "\n\n\n\n" + L.GetString("click_more_info_for_details_m"));
		string explanationGlobalBoost1 = L.GetString("tracking_m_expression_boost_a");
		string explanationGlobalBoost2 = L.GetString("tracking_m_expression_boost_b");

		string finetuningValue_Offset = L.GetString("general_m_calibration_value");
		string finetuningValue_Scale = L.GetString("general_m_scaling_value");
		string finetuningValue_Exponent = L.GetString("general_m_exponent_value");

		paramFinetuneRequest = new MultiSelectionWindowRequest();
		// Presumably -1 removes the selection limit, since this window is only used for editing
		// values.
		paramFinetuneRequest.AllowedItems = -1;
		paramFinetuneRequest.ShowHelp = true;
		paramFinetuneRequest.HelpString = additionalExplanation;
		paramFinetuneRequest.HelpURL = MXConfig.MX_TRACKER_WIKI_URL_FINETUNING;
		paramFinetuneRequest.HideFilterField = false;
		paramFinetuneRequest.ShowFreezeModelButton = false;
		paramFinetuneRequest.HideCancelButton = true;
		paramFinetuneRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort; // Necessary to preserve the order of the graph tabs
		paramFinetuneRequest.OkButtonTextOverride = L.GetString("general_save");
		paramFinetuneRequest.ShowTopButton = false;
		paramFinetuneRequest.ExplanationString = L.GetString("calibration_mx_recommendation") + " " + L.GetString("general_button_qm_more_info"); // Also increases window width -> important for the Calibrate button
		paramFinetuneRequest.WindowClosedCallback = windowClosed;
		paramFinetuneRequest.AddNewItemWithIDFromBuilder().SectionDivider_______________________________________________________________________________________("General Config").SetSectionDividerFilterType(MultiSelectionItemSectionDividerFilterMode.Never).SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial).SetSectionTitleType(MultiSelectionItemSectionDividerType.Default).SetFirstLine(L.GetString("general_configuration")).SetPreventFiltering(true);

		// The in-window toggle starts out mirroring the config window's preview toggle, so the two
		// agree when the window opens.
		shouldShowPreviewWindow = ShowTrackerPreviewToggle.On;
		facePreviewOnOffToggleItem = paramFinetuneRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.OnOff).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("show_face_preview_m")).SetCurrentlyOn(shouldShowPreviewWindow).SetInitiallyOn(shouldShowPreviewWindow).SetOnOffCallback(toggledFacePreviewOnOff).SetPreventFiltering(true);

		paramFinetuneRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("btn_reset")).SetSecondLine(L.GetString("general_m_reset_all_to_default")).SetGenericButtonText(L.GetString("btn_reset")).SetHideResetButtonForGenericButton(true).SetGenericButtonCallback(clicked_Reset).SetPreventFiltering(true);
		paramFinetuneRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("webc_b_calibrate")).SetSecondLine(L.GetString("maxine_calibrate_explanation")).SetGenericButtonText(L.GetString("webc_b_calibrate")).SetHideResetButtonForGenericButton(true).SetGenericButtonCallback(clicked_Calibrate).SetPreventFiltering(true);

		// The boost slider is bounded to 0.5..3 and resets to 1, which is the neutral multiplier.
		float globalExpressionBoostMin = 0.5f;
		float globalExpressionBoostMax = 3f;

		globalExpressionBoostItem = paramFinetuneRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.Value).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(explanationGlobalBoost1).SetSecondLine(explanationGlobalBoost2).SetMinValue(globalExpressionBoostMin).SetMaxValue(globalExpressionBoostMax).SetDefaultValue(1f).SetInitialValue(globalExpressionBoostVal).SetCurrentValue(globalExpressionBoostVal).SetValueChangedCallback(valueChanged_ExpressionBoost).SetPreventFiltering(true);

		List<MXBlendshapeLocations> allBlendshapes = MXTracker.GetAllMXBlendshapeLocations();
		int index = 0;

		// Only calibrationItems is cleared here; scaleItems and exponentItems are cleared in
		// windowClosed. All three must hold the same count, in blendshape order.
		calibrationItems.Clear();

		foreach (MXBlendshapeLocations bsLocation in allBlendshapes)
		{
			// The index follows iteration order, and the callbacks later index by the blendshape's
			// enum value, so the enum values must equal the positions in this list.
			float offsetVal = offsetList[index];
			float scaleVal = scaleList[index];
			float exponentVal = exponentList[index];

			string bsStr = bsLocation.ToString();

			string sizeStr = StringHelper.EmphasisNonBold(StringHelper.GetInSquareBrackets(StringHelper.SizePercent(bsStr, 81)));
			string spacer = "   ";

			var calibItem = paramFinetuneRequest.AddNewItemWithIDFromBuilder()
				.SectionDivider_______________________________________________________________________________________("Blendshape finetuning for: " + bsStr)
				.SetSectionDividerFilterType(MultiSelectionItemSectionDividerFilterMode.FilterWhenSectionEmpty)
				.SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
				.SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
				.SetFirstLine(bsStr); // Full width title

			float calibrationMin = 0f;
			float calibrationMax = 1f;

			float offsetDefaultValue = DefaultCalibrationManager.GetDefaultFor(MXTrackerWebcamCalibrationDataType.Offset, bsLocation);

			var calibItem2 = paramFinetuneRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.Value).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(sizeStr + spacer + finetuningValue_Offset).SetMinValue(calibrationMin).SetMaxValue(calibrationMax).SetDefaultValue(offsetDefaultValue).SetInitialValue(offsetVal).SetCurrentValue(offsetVal).SetGenericData(bsLocation).SetItemBodyClickedCallback(itemBodyClickedCallback).SetValueChangedCallback(valueChanged_Calibration);
			calibrationItems.Add(calibItem2);

			// SCALE
			float scaleCalibrationMin = 0.5f;
			float scaleCalibrationMax = 2f;

			float scaleDefaultValue = DefaultCalibrationManager.GetDefaultFor(MXTrackerWebcamCalibrationDataType.Scale, bsLocation);

			var scaleItem = paramFinetuneRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.Value).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(sizeStr + spacer + finetuningValue_Scale).SetMinValue(scaleCalibrationMin).SetMaxValue(scaleCalibrationMax).SetDefaultValue(scaleDefaultValue).SetInitialValue(scaleVal).SetCurrentValue(scaleVal).SetGenericData(bsLocation).SetItemBodyClickedCallback(itemBodyClickedCallback).SetValueChangedCallback(valueChanged_Scaling);
			scaleItems.Add(scaleItem);

			// EXPONENT
			float exponentCalibrationMin = 0.3f;
			float exponentCalibrationMax = 2.5f;

			float exponentDefaultValue = DefaultCalibrationManager.GetDefaultFor(MXTrackerWebcamCalibrationDataType.Exponent, bsLocation);

			var exponentItem = paramFinetuneRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.Value).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(sizeStr + spacer + finetuningValue_Exponent).SetMinValue(exponentCalibrationMin).SetMaxValue(exponentCalibrationMax).SetDefaultValue(exponentDefaultValue).SetInitialValue(exponentVal).SetCurrentValue(exponentVal).SetGenericData(bsLocation).SetItemBodyClickedCallback(itemBodyClickedCallback).SetValueChangedCallback(valueChanged_Exponent);
			exponentItems.Add(exponentItem);

			index++;
		}

		// Check if anything has changed with the calibration data and send changes to the tracker
		pendingChanges = true;
		// The four intervals are staggered (100, 180, 213 and 447 ms), which appears to keep them
		// from firing on the same frame.
		InvokeRepeating(nameof(checkForChangesAndNotifyTracker), 0.100f, 0.100f);

		// Check if new info should be plotted out to the graph. The graph info may not be plotted from another thread than the main thread.
		InvokeRepeating(nameof(checkForGraphUpdates), 0.180f, 0.180f);

		// Request debug info and use it to update the current blendshape value in the graph
		InvokeRepeating(nameof(requestDebugInfo), 0.213f, 0.213f);

		// Check for changes to the preview toggle -> Since TurnOn and TurnOff change the toggle's state during the animation, needless window closing and openings may occur otherwise...
		InvokeRepeating(nameof(checkChangesForShowingWindow), 0.447f, 0.447f);

		MultiSelectionWindow.GetInstance().ShowForResult(paramFinetuneRequest);
	}

	/// <summary>
	/// All four repeating invokes are cancelled here; otherwise they would keep running against the
	/// null request and the cleared item lists.
	/// </summary>
	private void windowClosed(MultiSelectionWindowCloseType closeType)
	{
		paramFinetuneRequest.Dispose();
		paramFinetuneRequest = null;
		pendingChanges = false;
		CancelInvoke(nameof(checkForChangesAndNotifyTracker));
		CancelInvoke(nameof(checkForGraphUpdates));
		CancelInvoke(nameof(requestDebugInfo));
		CancelInvoke(nameof(checkChangesForShowingWindow));

		if (pendingPreviewShowChanges)
		{
			// Still pending preview window changed (should have been handled in checkChangesForShowingWindow)
			pendingPreviewShowChanges = false;
		}

		globalExpressionBoostItem = null;
		facePreviewOnOffToggleItem = null;

		calibrationItems.Clear();
		scaleItems.Clear();
		exponentItems.Clear();
		calibrationDone = false;
		calibrationProgress = 0f;
		currentGraphBlendshape = null;
		hasGraphUpdate = false;

		graphPlotter.HideImmediatelyIfShown();

		// Calibration is sent on every close, Save or not, because each slider change was already
		// applied to the tracker live. Only saving to disk depends on OK.
		sendChangesToTrackerNow();

		if (closeType == MultiSelectionWindowCloseType.ClosedOK)
		{
			saveConfig();
		}

		if (showConfigWhenDone)
		{
			ConfigWindowController.Instance().Show();
		}
	}

	private void saveConfig()
	{
		mxTracker.UserModifiedCalibrationData(MXTrackerWebcamCalibrationDataType.None, 0, 0f, true); // Will save to system config file
	}

	// Reset everything
	private void clicked_Reset(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
	{
		// Resetting fires each item's value-changed callback, and each callback moves the graph
		// selection to that item, so the user's selection is saved first and restored afterwards.
		var restoreHighlightItem = currentGraphBlendshape;

		globalExpressionBoostItem?.UIEntryItem?.ResetValueButtonClicked();

		foreach (var dataItem in calibrationItems.Concat(scaleItems).Concat(exponentItems).ToList())
		{
			dataItem?.UIEntryItem?.ResetValueButtonClicked();
		}

		currentGraphBlendshape = restoreHighlightItem;

		if (currentGraphBlendshape.HasValue)
		{
			if (currentGraphBlendshape.HasValue)
			{
				updateGraph((int)currentGraphBlendshape.Value, currentGraphBlendshape.Value);
			}
		}
		else
		{
			graphPlotter.HideImmediatelyIfShown();
		}

		pendingChanges = true;
	}

	private void clicked_Calibrate(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
	{
		calibrationDone = false;
		calibrationProgress = 0f;

		// A false return means no calibration ran, so the user is told it failed and no progress
		// window is opened.
		bool didRequireCalibration = mxTracker.DoCalibrationNow();

		if (didRequireCalibration)
		{
			ProgressWindow.Instance().StartProgressWindow(L.GetString("running_calibration_start"));

			// Wait at least this amount of time for the calibration operation to finish
			Invoke(nameof(stopWaitingForCalibration), 1.1f);

			// Show some fake progress indication starting now
			InvokeRepeating(nameof(calibrationStep), 0.09f, 0.09f);
		}
		else
		{
			calibrationDone = true;
			InfoWindow.Instance().ShowInfo(L.GetString("running_calibration_end_failed"));
			return;
		}
	}

	private void calibrationStep()
	{
		calibrationProgress += 0.1f;
		ProgressWindow.Instance().SetProgress(calibrationProgress.Clamp01());
	}

	public void CalibrationDone()
	{
		// Called by MXTracker

		if (paramFinetuneRequest != null && IsInvoking(nameof(stopWaitingForCalibration)))
		{
			calibrationDone = true;
		}
	}

	private void stopWaitingForCalibration()
	{
		CancelInvoke(nameof(calibrationStep));
		calibrationProgress = 0f;

		// Only do the following if the calibration was done (which should always be the case)
		// Otherwise it meant the calibration was locked and the following will break the UI
		bool wasDone = calibrationDone; // Gets overwritten by the next line
		{
			calibrationDone = true;

			// Set the new calibration values coming from the tracker.
			// This also triggers the valueChanged callback which should forward the values back to the tracker.

			ProgressWindow.Instance().QuitProgressWindow();

			var restoreGraph = currentGraphBlendshape;

			if (wasDone)
			{
				List<float> offsetList = mxTracker.GetBlendshapeCalibrationData();
				List<float> scaleList = mxTracker.GetBlendshapeScaleCalibrationData();
				List<float> exponentList = mxTracker.GetBlendshapeExponentCalibrationData();

                for (int index = 0; index < calibrationItems.Count; index++)
                {
                    MultiSelectionItemData item = calibrationItems[index];

                    float value = offsetList[index];
                    // Setting the value through the text field fires the value-changed callback,
                    // which sends each value back to the tracker and moves the graph selection;
                    // that is why restoreGraph is put back afterwards.
                    item.UIEntryItem.SetValueFromTextField(value.ToString());

                    MultiSelectionItemData item_scale = scaleItems[index];

                    float value_scale = scaleList[index];
                    item_scale.UIEntryItem.SetValueFromTextField(value_scale.ToString());

                    MultiSelectionItemData item_exp = exponentItems[index];

                    float value_exp = exponentList[index];
                    item_exp.UIEntryItem.SetValueFromTextField(value_exp.ToString());
                }
            }

			currentGraphBlendshape = restoreGraph;

			if (currentGraphBlendshape.HasValue)
			{
				if (currentGraphBlendshape.HasValue)
				{
					updateGraph((int)currentGraphBlendshape.Value, currentGraphBlendshape.Value);
				}
			}

			pendingChanges = true;
		}
	}

	private void itemBodyClickedCallback(MultiSelectionItem item)
	{
		MXBlendshapeLocations blendSLoc = (MXBlendshapeLocations)item.GetData().GenericData;
		// This relies on the enum value matching the list position used when the items were built.
		int itemOffset = (int)blendSLoc; // The item offset is also the index of the list element we want to look at
		updateGraph(itemOffset, blendSLoc);
	}

	private void toggledFacePreviewOnOff(MultiSelectionItem item, bool isOn)
	{
		shouldShowPreviewWindow = isOn;

		pendingChanges = true;

		// The config window's toggle is changed later by the polling timer, not here, because
		// TurnOn and TurnOff animate the toggle and would otherwise bounce the preview window open
		// and shut.
		pendingPreviewShowChanges = true; // Only show/hide if window is closed. Will be handled by checkChangesForShowingWindow().
	}

	public void TrackerWindowClosed()
	{
		// The preview window has been closed -> turn the preview toggle off

		if (paramFinetuneRequest != null)
		{
			// Turning the toggle off fires toggledFacePreviewOnOff, which queues the change, so
			// the config toggle follows on the next poll.
			if (facePreviewOnOffToggleItem != null)
			{
				if (facePreviewOnOffToggleItem.UIEntryItem != null)
				{
					if (facePreviewOnOffToggleItem.UIEntryItem.OnOffToggle.On)
					{
						facePreviewOnOffToggleItem.UIEntryItem.OnOffToggle.TurnOff();
					}
				}
			}
		}
	}

	private void checkChangesForShowingWindow()
	{
		if (pendingPreviewShowChanges)
		{
			// The comparison uses ShowTrackerPreviewToggle.On, so nothing is done when the toggle
			// already matches, even in the middle of an animation.
			if (ShowTrackerPreviewToggle.On != shouldShowPreviewWindow)
			{
				if (shouldShowPreviewWindow)
				{
					ShowTrackerPreviewToggle.TurnOn();
				}
				else
				{
					ShowTrackerPreviewToggle.TurnOff();
				}
			}

			pendingPreviewShowChanges = false;
		}
	}

	// Global value multiplication
	private void valueChanged_ExpressionBoost(MultiSelectionItem item, GenericSlider slider, bool stillDragging, bool itemOn, float currentValue)
	{
		var restoreHighlightItem = currentGraphBlendshape;

		// Index 0 is ignored for the global boost, since it applies to all blendshapes.
		mxTracker.UserModifiedCalibrationData(MXTrackerWebcamCalibrationDataType.ExpressionBoost, 0, currentValue);

		pendingChanges = true;

		// Restore highlight on currently selected blendshape
		currentGraphBlendshape = restoreHighlightItem;

		if (restoreHighlightItem.HasValue)
		{
			if (currentGraphBlendshape.HasValue)
			{
				int itemOffset = (int)currentGraphBlendshape.Value;
				updateGraph(itemOffset, restoreHighlightItem.Value);
			}
		}
	}

	private void valueChanged_Calibration(MultiSelectionItem item, GenericSlider slider, bool stillDragging, bool itemOn, float currentValue)
	{
		MXBlendshapeLocations blendSLoc = (MXBlendshapeLocations)item.GetData().GenericData;
		int itemOffset = (int)blendSLoc; // The item offset is also the index of the list element we want to look at

		mxTracker.UserModifiedCalibrationData(MXTrackerWebcamCalibrationDataType.Offset, itemOffset, currentValue);

		pendingChanges = true;

		updateGraph(itemOffset, blendSLoc);
	}

	private void valueChanged_Scaling(MultiSelectionItem item, GenericSlider slider, bool stillDragging, bool itemOn, float currentValue)
	{
		MXBlendshapeLocations blendSLoc = (MXBlendshapeLocations)item.GetData().GenericData;
		int itemOffset = (int)blendSLoc; // The item offset is also the index of the list element we want to look at

		mxTracker.UserModifiedCalibrationData(MXTrackerWebcamCalibrationDataType.Scale, itemOffset, currentValue);

		pendingChanges = true;

		updateGraph(itemOffset, blendSLoc);
	}

	private void valueChanged_Exponent(MultiSelectionItem item, GenericSlider slider, bool stillDragging, bool itemOn, float currentValue)
	{
		MXBlendshapeLocations blendSLoc = (MXBlendshapeLocations)item.GetData().GenericData;
		int itemOffset = (int)blendSLoc; // The item offset is also the index of the list element we want to look at

		mxTracker.UserModifiedCalibrationData(MXTrackerWebcamCalibrationDataType.Exponent, itemOffset, currentValue);

		pendingChanges = true;

		updateGraph(itemOffset, blendSLoc);
	}

	// Here "item offset" is actually the list index for the respecive blendshape value -> Not just an item
	private void updateGraph(int itemOffset, MXBlendshapeLocations bsLoc)
	{
		// This runs in slider callbacks, so only the coefficients and a flag are stored here;
		// plotting waits for the main-thread timer.
		graphDrawTuple = mxTracker.GetABCForGraph(itemOffset);

		currentGraphBlendshape = bsLoc;

		hasGraphUpdate = true;
	}

	void checkForGraphUpdates()
	{
		if (hasGraphUpdate)
		{
			if (currentGraphBlendshape.HasValue)
			{
				if (currentGraphBlendshape.HasValue)
				{
					// The boost is read when the graph is plotted, so a boost change redraws the
					// graph with the new multiplier.
					float boost = globalExpressionBoostItem.CurrentValue;

					hasGraphUpdate = false;

					graphPlotter.PlotGraph(graphDrawTuple.Item1, graphDrawTuple.Item2, graphDrawTuple.Item3, boost, AUTO_HIDE_GRAPH_AFTER_SECONDS);
				}
			}
		}
	}

	private void requestDebugInfo()
	{
		mxTracker.RequestDebugInfo();
	}
}
