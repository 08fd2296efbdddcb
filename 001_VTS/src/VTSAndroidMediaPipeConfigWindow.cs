/*
 * Builds the Android settings window for mobile face tracking and writes the user's choices into a
 * shared static config. ShowConfig builds one request of seven entries from currentConfig: buttons
 * for tracker, camera, resolution, calculation mode and video read mode, then toggles for showing
 * video and flipping. The choice callbacks and toggles write into currentConfig at once and
 * relabel their button, and closing with OK calls configChangedApplyNow. The request field stays
 * non-null while the window is open, which blocks a second ShowConfig until windowClosed clears
 * it. Choosing a different tracker type quits the app after a short delay.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class VTSAndroidMediaPipeConfigWindow : SingletonMonoBehaviour<VTSAndroidMediaPipeConfigWindow>
{
    /// <summary>
    /// Its member names become the stored strings: ToString gives "CPU" or "GPU", the same spelling
    /// as the DEFAULT_ mode constants and the case-insensitive "CPU" checks below.
    /// </summary>
    private enum MediaPipeExecutionType
    {
        CPU, 
        GPU
    }

    public const string LOG_TAG = "[MediaPipeConfig]";

    private const bool SHOW_ALL_RESOLUTIONS = false;

    private MultiSelectionWindowRequest mediapipeConfigRequest;
    /// <summary>
    /// Static, so all instances and callbacks share it. ShowConfig reads it without a null check,
    /// so it must be set before the window opens. Edits land here right away, not only when OK is
    /// pressed.
    /// </summary>
    private static VTSAndroidMediaPipeConfig currentConfig;

    public VTSAndroidMediaPipe AndroidMediaPipeController;
	
	/// <summary>
	/// Carried as the generic object of a resolution choice; an FPS of 0.001 or less counts as
	/// unset and is left out of labels.
	/// </summary>
	private struct ResolutionChoiceStruct
	{
		public int Width;
		public int Height;
		public double FPS;
	}

    // ---- Functions ----

    // ---- Init / Show / Close

    private void Awake()
    {
        InitializeSingleton(this);
    }

    // Start is called before the first frame update
    private void Start()
    {
		if (!PlatformHelper.IsAndroid)
		{ // Do nothing on non Android
			return;
		}
	}

    [EditorCools.Button]
    public void ShowConfig()
    {
        // Refuses outside Android and outside play mode, so the editor button does nothing in edit
        // mode.
        if (!PlatformHelper.IsAndroid || (!Application.isPlaying))
        {
            Debug.LogWarning(LOG_TAG + " Cannot show Android MediaPipe config on non-Android platform.");
            return;
        }

        if (this.mediapipeConfigRequest != null)
        {
            Debug.LogWarning(LOG_TAG + " Cannot show Android MediaPipe config. Config already open.");
            return;
        }

        this.mediapipeConfigRequest = new MultiSelectionWindowRequest();
        this.mediapipeConfigRequest.AllowedItems = -1;
        this.mediapipeConfigRequest.ShowHelp = false;
        this.mediapipeConfigRequest.HideFilterField = true;
        this.mediapipeConfigRequest.ShowFreezeModelButton = false;
        this.mediapipeConfigRequest.HideCancelButton = true;
        this.mediapipeConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;

        this.mediapipeConfigRequest.OkButtonTextOverride = L.GetString("item_order_all_ok");

        this.mediapipeConfigRequest.ExplanationString = L.GetString("amp_track_config");
        this.mediapipeConfigRequest.WindowClosedCallback = windowClosed;

		// The tracker button shows the enum name, MediaPipe or Mocap4Face.
		string trackerTypeString = currentConfig.TrackingType.ToString();

		this.mediapipeConfigRequest.AddNewItemWithIDFromBuilder().
            SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).
            SetInfoType(MultiSelectionRequestUIInfoType.None).
            SetFirstLine(L.GetString("amp_sel_tracker")).
            SetGenericButtonText(trackerTypeString).
            SetHideResetButtonForGenericButton(true).
            SetGenericButtonCallback(this.buttonClicked_ChooseTrackerType);

		// A null, empty or whitespace name shows as "-". The calculation mode and video read mode
		// entries use the same fallback.
		string webcamName = currentConfig.CameraName == null || StringHelper.IsNullOrEmptyOrWhitespace(currentConfig.CameraName) ? "-" : currentConfig.CameraName;

		this.mediapipeConfigRequest.AddNewItemWithIDFromBuilder().
            SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).
            SetInfoType(MultiSelectionRequestUIInfoType.None).
            SetFirstLine(L.GetString("amp_sel_camera")).
            SetGenericButtonText(webcamName).
            SetHideResetButtonForGenericButton(true).
            SetGenericButtonCallback(this.buttonClicked_ChooseCamera);

		// Resolution 
		string resolutionString = currentConfig.CameraResolutionWidth.ToString() + "x" + currentConfig.CameraResolutionHeight.ToString();
		// For example, 1280x720 at 30 FPS gives "1280x720 (30 FPS)", while 0 FPS gives just
		// "1280x720". resolutionChoiceDone rebuilds the label the same way, so the two must stay
		// in step.
		bool fpsIsZero = (currentConfig.CameraResolutionFPS <= 0.001f);
		resolutionString += (fpsIsZero ? "" : " (" + currentConfig.CameraResolutionFPS.ToString() + " FPS)");

		this.mediapipeConfigRequest.AddNewItemWithIDFromBuilder().
            SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).
            SetInfoType(MultiSelectionRequestUIInfoType.None).
            SetFirstLine(L.GetString("amp_sel_resolution")).
            SetGenericButtonText(resolutionString).
            SetHideResetButtonForGenericButton(true).
            SetGenericButtonCallback(this.buttonClicked_ChooseResolution);

		string mediaPipeExecString = currentConfig.CalculationMode == null || StringHelper.IsNullOrEmptyOrWhitespace(currentConfig.CalculationMode) ? "-" : currentConfig.CalculationMode;

		// Unlike the entries above, the two mode entries carry a question-mark help line.
		this.mediapipeConfigRequest.AddNewItemWithIDFromBuilder().
			SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).
			SetInfoType(MultiSelectionRequestUIInfoType.Questionmark).
			SetFirstLine(L.GetString("amp_sel_calc_mode")).
			SetGenericButtonText(mediaPipeExecString).
			SetHideResetButtonForGenericButton(true).
			SetHelpLine(L.GetString("amp_gpu_support_a")).
			SetGenericButtonCallback(this.buttonClicked_SelectExecutionMode);

		string videoReadMedthod = currentConfig.VideoReadMode == null || StringHelper.IsNullOrEmptyOrWhitespace(currentConfig.VideoReadMode) ? "-" : currentConfig.VideoReadMode;

		this.mediapipeConfigRequest.AddNewItemWithIDFromBuilder().
			SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).
			SetInfoType(MultiSelectionRequestUIInfoType.Questionmark).
			SetFirstLine(L.GetString("amp_sel_video_read_mode")).
			SetGenericButtonText(videoReadMedthod).
			SetHideResetButtonForGenericButton(true).
			SetHelpLine(L.GetString("amp_gpu_support_b")).
			SetGenericButtonCallback(this.buttonClicked_SelectVideoReadMode);

		// Show Video option
		bool showVideo = currentConfig.ShowVideo;
		// Initial and current state both come from the config; toggling writes straight into
		// currentConfig through showVideoOnOff.
		this.mediapipeConfigRequest.AddNewItemWithIDFromBuilder().
			SetRequestType(MultiSelectionRequestUIEntryType.OnOff).
			SetInfoType(MultiSelectionRequestUIInfoType.None).
			SetFirstLine(L.GetString("amp_show_video")).
			SetOnOffCallback(this.showVideoOnOff).
			SetInitiallyOn(showVideo).
			SetCurrentlyOn(showVideo);

		// Flip Option
		bool flipped = currentConfig.Flipped;
		this.mediapipeConfigRequest.AddNewItemWithIDFromBuilder().
			SetRequestType(MultiSelectionRequestUIEntryType.OnOff).
			SetInfoType(MultiSelectionRequestUIInfoType.None).
			SetFirstLine(L.GetString("amp_flip_tracking")).
			SetOnOffCallback(this.flippedOnOff).
			SetInitiallyOn(flipped).
			SetCurrentlyOn(flipped);

		MultiSelectionWindow.GetInstance().ShowForResult(this.mediapipeConfigRequest);
    }

    /// <summary>
    /// The request is disposed and nulled first so ShowConfig can open again. Other close types
    /// keep the edits already written to currentConfig but do not apply them.
    /// </summary>
    private void windowClosed(MultiSelectionWindowCloseType closeType)
    {
        this.mediapipeConfigRequest.Dispose();
        this.mediapipeConfigRequest = null;
        if (closeType == MultiSelectionWindowCloseType.ClosedOK)
        {
            this.configChangedApplyNow(true);
        }
    }

    /// <summary>
    /// startTracker is false only from trackerTypeChoiceDone, where a changed tracker quits the
    /// app; every other caller passes true.
    /// </summary>
    private void configChangedApplyNow(bool startTracker)
    {
        if (!PlatformHelper.IsAndroid)
		{ // Do nothing on non Android
			return;
		}
	}

    private void flippedOnOff(MultiSelectionItem item, bool isOn)
    {
		currentConfig.Flipped = isOn;
    }

    private void showVideoOnOff(MultiSelectionItem item, bool isOn)
	{
		currentConfig.ShowVideo = isOn;
    }

    /// <summary>
    /// Not gated by checkSettingAllowed: that check refuses whenever the tracker is not MediaPipe,
    /// which would block switching back to MediaPipe from here.
    /// </summary>
    private void buttonClicked_ChooseTrackerType(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonClickType)
    {
        List<GenericSelectionItemMetadata<MobileTrackingType>> choices =
            new List<GenericSelectionItemMetadata<MobileTrackingType>>();

        MobileTrackingType currentTrackingType = currentConfig.TrackingType;

        GenericSelectionItemMetadata<MobileTrackingType> mediaPipe = new GenericSelectionItemMetadata<MobileTrackingType>();
        mediaPipe.ItemID = string.Empty;
        mediaPipe.ItemText = MobileTrackingType.MediaPipe.ToString();
        mediaPipe.ItemGenericObject = MobileTrackingType.MediaPipe;
        // PreSelected marks the current type. The item is stored so the choice callback can
        // relabel this button.
        mediaPipe.PreSelected = (currentTrackingType == MobileTrackingType.MediaPipe);
        mediaPipe.MultiSelectionItem = item;
        choices.Add(mediaPipe);

        GenericSelectionItemMetadata<MobileTrackingType> mocap4face = new GenericSelectionItemMetadata<MobileTrackingType>();
        mocap4face.ItemID = string.Empty;
        mocap4face.ItemText = MobileTrackingType.Mocap4Face.ToString();
        mocap4face.ItemGenericObject = MobileTrackingType.Mocap4Face;
        mocap4face.PreSelected = (currentTrackingType == MobileTrackingType.Mocap4Face);
        mocap4face.MultiSelectionItem = item;
        choices.Add(mocap4face);

        ItemSelectionProxy.Instance().StartGenericListSelection(
            this.trackerTypeChoiceDone,
            choices,
            L.GetString("amp_info_sel_tracker"));

        // The restart notice opens in the same click as the list, whatever is picked later.
        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(
            StringHelper.SizePercent(
            L.GetString("app_restart_tracker") + "\n\n" +
            L.GetString("app_mediapipe_mobile_req"), 106)
            , null, false, false
            , bottomButtonKey: "ok_b_1");
    }

    private void trackerTypeChoiceDone(bool success, int selectedID, GenericSelectionItemMetadata<MobileTrackingType> selectedItem)
    {
        if (!success)
        {
            return;
        }

        MobileTrackingType previousTrackingType = currentConfig.TrackingType;
        // The label and config are updated before the apply step, so they keep the choice even if
        // that step throws.
        selectedItem.MultiSelectionItem.GenericSelectButtonText.text = selectedItem.ItemGenericObject.ToString();
        currentConfig.TrackingType = selectedItem.ItemGenericObject;

        bool isChanged = (previousTrackingType != currentConfig.TrackingType);

        try // Prevent Exception in case playback window does not exist.
        {
            // Do not re-start tracker if we need to re-start the app.
            this.configChangedApplyNow(false);
        } catch
        {
        }

        // Only a real change quits, with input blocked for 2.51 s; picking the type already set
        // leaves the app running.
        if (isChanged)
        {
            AppQuitHelper.BlockInputAndQuitAppInSeconds(2.51f);
        }
    }

    private void buttonClicked_SelectExecutionMode(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonClickType)
    {
        if (!checkSettingAllowed())
        {
			return;
		}

        List<GenericSelectionItemMetadata<MediaPipeExecutionType>> choices =
            new List<GenericSelectionItemMetadata<MediaPipeExecutionType>>();

        // For preselection, null, empty or whitespace counts as CPU, as does "cpu" in any casing;
        // anything else, "GPU" included, preselects GPU. For example, "Cpu" and "" give CPU, and
        // "gpu" gives GPU.
        bool isCPU = false;
        if (currentConfig.CalculationMode == null || StringHelper.IsNullOrEmptyOrWhitespace(currentConfig.CalculationMode))
        {
            isCPU = true;
        } else
        {
            if (isCPU || currentConfig.CalculationMode != null && currentConfig.CalculationMode.Equals("CPU", StringComparison.InvariantCultureIgnoreCase))
            {
                isCPU = true;
            }
        }

        GenericSelectionItemMetadata<MediaPipeExecutionType> cpu = new GenericSelectionItemMetadata<MediaPipeExecutionType>();
        cpu.ItemID = string.Empty;
        cpu.ItemText = MediaPipeExecutionType.CPU.ToString();
        cpu.ItemGenericObject = MediaPipeExecutionType.CPU;
        cpu.PreSelected = isCPU;
        cpu.MultiSelectionItem = item;
        choices.Add(cpu);

        GenericSelectionItemMetadata<MediaPipeExecutionType> gpu = new GenericSelectionItemMetadata<MediaPipeExecutionType>();
        gpu.ItemID = string.Empty;
        gpu.ItemText = MediaPipeExecutionType.GPU.ToString();
        gpu.ItemGenericObject = MediaPipeExecutionType.GPU;
        gpu.PreSelected = !isCPU;
        gpu.MultiSelectionItem = item;
        choices.Add(gpu);

        ItemSelectionProxy.Instance().StartGenericListSelection(
            this.calculationTypeChoiceDone,
            choices,
            L.GetString("amp_info_sel_calc_mode"));
    }

    private void calculationTypeChoiceDone(bool success, int selectedID, GenericSelectionItemMetadata<MediaPipeExecutionType> selectedItem)
    {
        if (!success)
        {
            return;
        }

        selectedItem.MultiSelectionItem.GenericSelectButtonText.text = selectedItem.ItemGenericObject.ToString();
        // Stores the enum name, "CPU" or "GPU", which the next ShowConfig shows and this
        // preselection reads back.
        currentConfig.CalculationMode = selectedItem.ItemGenericObject.ToString();
        this.configChangedApplyNow(true);
    }

    private void buttonClicked_SelectVideoReadMode(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonClickType)
    {
		if (!checkSettingAllowed())
		{
			return;
		}

		List<GenericSelectionItemMetadata<MediaPipeExecutionType>> choices =
			new List<GenericSelectionItemMetadata<MediaPipeExecutionType>>();

		bool isCPU = false;
		// This differs from the calculation mode check: only an explicit "CPU" in any casing sets
		// isCPU, so null or empty preselects GPU. For example, a null VideoReadMode preselects
		// GPU, while a null CalculationMode preselects CPU.
		if (currentConfig.VideoReadMode != null && currentConfig.VideoReadMode.Equals("CPU", StringComparison.InvariantCultureIgnoreCase))
		{
			isCPU = true;
		}

		GenericSelectionItemMetadata<MediaPipeExecutionType> cpu = new GenericSelectionItemMetadata<MediaPipeExecutionType>();
		cpu.ItemID = string.Empty;
		cpu.ItemText = MediaPipeExecutionType.CPU.ToString();
		cpu.ItemGenericObject = MediaPipeExecutionType.CPU;
		cpu.PreSelected = isCPU;
		cpu.MultiSelectionItem = item;
		choices.Add(cpu);

		GenericSelectionItemMetadata<MediaPipeExecutionType> gpu = new GenericSelectionItemMetadata<MediaPipeExecutionType>();
		gpu.ItemID = string.Empty;
		gpu.ItemText = MediaPipeExecutionType.GPU.ToString();
		gpu.ItemGenericObject = MediaPipeExecutionType.GPU;
		gpu.PreSelected = !isCPU;
		gpu.MultiSelectionItem = item;
		choices.Add(gpu);

		ItemSelectionProxy.Instance().StartGenericListSelection(
			this.videoReadTypeChoiceDone,
			choices,
			L.GetString("amp_sel_video_read_mode"));
	}

	private void videoReadTypeChoiceDone(bool success, int selectedID, GenericSelectionItemMetadata<MediaPipeExecutionType> selectedItem)
	{
		if (!success)
		{
			return;
		}

		selectedItem.MultiSelectionItem.GenericSelectButtonText.text = selectedItem.ItemGenericObject.ToString();
		currentConfig.VideoReadMode = selectedItem.ItemGenericObject.ToString();
		this.configChangedApplyNow(true);
	}

	private void buttonClicked_ChooseCamera(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonClickType)
    {
		if (!checkSettingAllowed())
		{
			return;
		}
	}

	private void webcamChoiceDone(bool success, int selectedID, GenericSelectionItemMetadata<string> selectedItem)
	{
		if (!success)
		{
			return;
		}

		// A null name is stored as empty, which ShowConfig later shows as "-".
		currentConfig.CameraName = selectedItem.ItemGenericObject == null ? string.Empty : selectedItem.ItemGenericObject;

		MultiSelectionWindow.GetInstance().OKClicked(); // Just close the config cause we would need to re-start the app.
	}

	private void buttonClicked_ChooseResolution(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonClickType)
    {
		if (!checkSettingAllowed())
		{
			return;
		}
	}

	private void resolutionChoiceDone(bool success, int selectedID, GenericSelectionItemMetadata<ResolutionChoiceStruct> selectedItem)
	{
		if (!success)
		{
			return;
		}

		// All three values are taken from one chosen struct, so width, height and FPS always match
		// a single offered choice.
		currentConfig.CameraResolutionWidth = selectedItem.ItemGenericObject.Width;
		currentConfig.CameraResolutionHeight = selectedItem.ItemGenericObject.Height;
		currentConfig.CameraResolutionFPS = selectedItem.ItemGenericObject.FPS;

		string resolutionString = currentConfig.CameraResolutionWidth.ToString() + "x" + currentConfig.CameraResolutionHeight.ToString();
		bool fpsIsZero = (currentConfig.CameraResolutionFPS <= 0.001f);
		resolutionString += (fpsIsZero ? "" : " (" + currentConfig.CameraResolutionFPS.ToString() + " FPS)");
		// For example, 1920x1080 at 60 FPS relabels the button as "1920x1080 (60 FPS)".
		selectedItem.MultiSelectionItem.GenericSelectButtonText.text = resolutionString;
		this.configChangedApplyNow(true);
	}

	private bool checkSettingAllowed()
	{
		// Guards the camera, resolution, calculation mode and video read mode buttons. With any
		// tracker other than MediaPipe it shows an info window and returns false instead of
		// letting the choice open.
		if (currentConfig.TrackingType != MobileTrackingType.MediaPipe)
		{
			InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("setting_no_effect_tr"), null, false, true,
					bottomButtonKey: "ok_b_1");
			return false;
		}
		return true;
	}

    public int HidePreviewAfterSeconds()
    {
		return 1; // -1 to hide after startup, > 0 to hide after configured time.
	}
}
