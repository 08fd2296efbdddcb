/*
 * Runs the general sound settings panel. Its buttons play or stop sounds, navigate to model
 * settings or show help, and each frame it switches the two VU bars on or off as the panel becomes
 * visible or hidden. On each open it builds a new MultiSelectionWindowRequest dialog that edits
 * the VBAN destination port and the outgoing and incoming VNet sound on/off and volume. While that
 * dialog is up the main config window is hidden, and the close callback shows it again. The VNet
 * values are held in static fields, loaded from ConfigManager in Start and exposed through static
 * getters and setters. Static helpers turn the model's scale and screen position into a volume
 * multiplier and a pan, and write the same figures as live text into spatial-audio rows.
 */
using System;
using UnityEngine;

public class SoundGeneralSettings : SingletonMonoBehaviour<SoundGeneralSettings>
{
    private const string LOG_TAG = "[SoundConfig]";

    public Lean.Gui.LeanToggle PlayInVTSToggle = null;
    public Lean.Gui.LeanToggle SendToOBSToggle = null;

    public Camera FrontUICamera = null;
    public Camera Live2DCamera = null;

    public RectTransform SoundGeneralSettingsPanel = null;

    /// <summary>
    /// Tab whose selection is one of the four conditions checked in shouldUpdateUI.
    /// </summary>
    public ConfigWindowTab ContainingConfigTab;

    public RectTransform ModelCustomizationButton = null;

    /// <summary>
    /// Source of the port shown in the dialog, and the component that decides which port is
    /// accepted in callback_VBANPortChanged.
    /// </summary>
    public VBANSender VBANSenderComponent = null;

    /// <summary>
    /// Both bars are switched on and off together by Update, only on frames where panel visibility
    /// changes.
    /// </summary>
    public VUBarLeftRight VUBar_VTS = null;
    public VUBarLeftRight VUBar_OBS = null;

    /// <summary>
    /// Hidden while the sound dialog is open and shown again by callback_soundConfigWindowClosed if
    /// it had been visible when the dialog opened.
    /// </summary>
    public ConfigWindowController ConfigWindowBase = null;

    /// <summary>
    /// Localized labels filled on first use by UpdateSpatialAudioRealtimeText and then reused for
    /// every later frame.
    /// </summary>
    static string CACHED_SIZE_LABEL_STRING = null;
    static string CACHED_X_POS_LABEL_STRING = null;
    static string CACHED_RANGE_FALLBACK_STRING = null;

    /// <summary>
    /// Set in Start; the click handlers that use it depend on Start having run.
    /// </summary>
    static SoundPlaybackManager playbackManager = null;

    static MultiSelectionWindow multiSelectionWindow = null;

    /// <summary>
    /// Replaced on every open, so only the most recent request is referenced.
    /// </summary>
    static MultiSelectionWindowRequest soundConfigRequest = null;

    /// <summary>
    /// The pair detects a change in panel visibility. The last-frame value starts false, so nothing
    /// is switched until the panel first becomes visible.
    /// </summary>
    static bool updateUIThisFrame = false;
    static bool updateUILastFrame = false;

    /// <summary>
    /// Blocks a second opening of the sound dialog until the close callback clears it.
    /// </summary>
    static bool configWindowActive = false;
    static bool showConfigAfterClosingThis = false;

    /// <summary>
    /// In-memory VNet send state returned by the static getters. The initializers also serve as the
    /// fallbacks Start passes to ConfigManager.
    /// </summary>
    static bool currentVNETSoundOn_send = true;
    static int currentVNETVolume_send = 100;

    /// <summary>
    /// Incoming counterpart. Its fallback volume is 80, while the dialog row's default value is
    /// 100.
    /// </summary>
    static bool currentVNETSoundOn_receive = true;
    static int currentVNETVolume_receive = 80;


    void Awake()
    {
        // ComputeSpatialAudioModifiers reaches Live2DCamera through Instance(), so it relies on
        // this registration.
        SingletonMonoBehaviour<SoundGeneralSettings>.InitializeSingleton(this);
    }

    void Start()
    {
        playbackManager = SoundPlaybackManager.Instance();

        multiSelectionWindow = MultiSelectionWindow.GetInstance();

        currentVNETSoundOn_send = ConfigManager.GetBool(ConfigManager.C_AUDIO_VNET_SEND_ON_OFF, currentVNETSoundOn_send);
        // The stored or fallback value is clamped to 0..100, so a stored 140 loads as 100 and -5
        // loads as 0.
        currentVNETVolume_send = ((ConfigManager.GetInt(ConfigManager.C_AUDIO_VNET_SEND_VOLUME, currentVNETVolume_send)) ).ClampBetween(0, 100);

        currentVNETSoundOn_receive = ConfigManager.GetBool(ConfigManager.C_AUDIO_VNET_RECEIVE_ON_OFF, currentVNETSoundOn_receive);
        currentVNETVolume_receive = ((ConfigManager.GetInt(ConfigManager.C_AUDIO_VNET_RECEIVE_VOLUME, currentVNETVolume_receive)) ).ClampBetween(0, 100);
    }

    void Update()
    {
        // Without sound support the VU bars are never switched by this method.
        if (PlatformHelper.SupportsSound)
        {
            updateUIThisFrame = shouldUpdateUI();

            // SetBarActive runs only when the flag flips. Going from hidden to shown gives one
            // call with true, and later visible frames make no calls.
            if (updateUIThisFrame != updateUILastFrame)
            {
                VUBar_VTS.SetBarActive(updateUIThisFrame);
                VUBar_OBS.SetBarActive(updateUIThisFrame);
            }
            updateUILastFrame = updateUIThisFrame;
        }
    }

    private bool shouldUpdateUI()
    {
        // All four conditions must hold. They are evaluated left to right, so the camera
        // visibility test runs only when the config window is shown and the tab is selected.
        return PlatformHelper.SupportsSound
            && ConfigWindowController.IsConfigWindowVisible()
                && ContainingConfigTab.IsSelected()
                    && SoundGeneralSettingsPanel.IsVisibleFrom(FrontUICamera);
    }


    public void Clicked_TestSound()
    {
        Debug.Log("[SoundManager] Playing test sound now.");

        // Uses the manager cached in Start.
        playbackManager.PlayTestSoundNow();
    }

    public void Clicked_OpenGeneralSoundConfig()
    {
        Debug.Log("[SoundManager] Opening general sound config.");

        openGeneralSoundConfig();
    }

    public void Clicked_ParamSoundTriggers()
    {
        // Navigation to the model settings happens only when a main model is loaded. Otherwise the
        // localized "no model loaded" info window is shown.
        if (VTubeStudioModelLoader.GetMainModel() != null)
        {
            Debug.Log("[SoundManager] User requested to open Parameter Sound Trigger config.");

            AutoConfigNavigator.Instance().NavigateTo(AutoConfigNavigator.ConfigTabToSwitchTo.VTSModel, ModelCustomizationButton, true, AutoConfigNavigator.ShakeCount.Twice);
        }
        else
        {
            Debug.Log("[SoundManager] User requested to open Parameter Sound Trigger config but no model is currently loaded.");

            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(
                                        L.GetString("cannot_perform_no_model_loaded"),
                                        "https://wiki.example/Sound#parameter-sound-triggers", false, true);
        }
    }

    public void Clicked_StopAllSounds()
    {
        Debug.Log("[SoundManager] Stopping all ongoing sound playback.");

        playbackManager.StopAllSounds();
    }


    public void Help_PlayInVTS()
    {
        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("sfx_help_play_in_vts"), "https://wiki.example/Sound#normal-desktop-audio-playback");
    }

    public void Help_SendToOBS()
    {
        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("sfx_help_send_to_obs"), "https://wiki.example/Sound#send-audio-directly-into-obs-via-vban");
    }

    /// <summary>
    /// Builds and opens the sound dialog. Each VNet row is an OnOffValue item with integer-only
    /// values from 0 to 100 and a default of 100. Each row starts from the current static on/off
    /// and volume, and its callback writes straight back to those statics.
    /// </summary>
    private void openGeneralSoundConfig()
    {
        // Returns early without sound support or while the dialog is already open, so repeated
        // clicks do not stack dialogs.
        if (!PlatformHelper.SupportsSound
                || configWindowActive)
        {
            return;
        }

        Debug.Log(LOG_TAG + " Showing general sound settings.");

        // A new request each time means every row starts from the port and VNet values current at
        // open time.
        soundConfigRequest = new MultiSelectionWindowRequest();

        soundConfigRequest.AllowedItems = -1; // Item selection not really used, but whatever
        soundConfigRequest.ShowHelp = true;
        soundConfigRequest.HideFilterField = true;
        // With no cancel button there is nothing to revert. Every edit is applied by its item
        // callback as it happens, and the close callback applies no values.
        soundConfigRequest.HideCancelButton = true;
        soundConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;

        soundConfigRequest.WindowClosedCallback = callback_soundConfigWindowClosed;

        soundConfigRequest.ExplanationString = L.GetString("sfx_general_sound_settings");
        soundConfigRequest.HelpString = L.GetString("sfx_general_sound_help_m")
                                + "\n\n"
                                + L.GetString("help_general_more_info_o");

        soundConfigRequest.HelpURL = "https://wiki.example/Sound";

        // >> VBAN


        soundConfigRequest.AddNewItemWithIDFromBuilder().SectionDivider_______________________________________________________________________________________("VBAN Settings")
                                                        .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                                                        .SetSectionDividerFilterType(MultiSelectionItemSectionDividerFilterMode.FilterWhenSectionEmpty)
                                                        .SetFirstLine(L.GetString("sfx_vban_settings"));

        // The port row starts from the sender's current port, accepts only integers, and offers
        // the VBAN default port as its default text.
        int currentVBANPort = VBANSenderComponent.GetPort();
        string currentVBANPort_Text = currentVBANPort.ToString();

        soundConfigRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
                                                        .SetTextChangeDoneCallback(callback_VBANPortChanged)
                                                        .SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.Numeric_Integer)
                                                        .SetFirstLine(L.GetString("sfx_vban_dest_port"))
                                                        .SetInitialText(currentVBANPort_Text)
                                                        .SetCurrentText(currentVBANPort_Text)
                                                        .SetDefaultText(VBANConstants.DEFAULT_VBAN_PORT.ToString());

        // >> VNet SFX

        soundConfigRequest.AddNewItemWithIDFromBuilder().SectionDivider_______________________________________________________________________________________("VNet SFX Settings")
                                                        .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                                                        .SetSectionDividerFilterType(MultiSelectionItemSectionDividerFilterMode.FilterWhenSectionEmpty)
                                                        .SetFirstLine(L.GetString("sfx_sound_vnet_general"));

        //
        // VNET LIPSYNC OUTGOING
        //

        soundConfigRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
                                                        .SetFirstLine(L.GetString("sfx_sound_vnet_on_off_a"))
                                                        .SetSecondLine(L.GetString("sfx_volume_multiplier_g"))
                                                        .SetHelpLine(L.GetString("sfx_vnet_sound_reduction_a"))
                                                        .SetOnlyIntegers(true)
                                                        .SetMinValue(0.0f)
                                                        .SetMaxValue(100.0f)
                                                        .SetCurrentValue(currentVNETVolume_send)
                                                        .SetInitialValue(currentVNETVolume_send)
                                                        .SetDefaultValue(100)
                                                        .SetCurrentlyOn(currentVNETSoundOn_send)
                                                        .SetInitiallyOn(currentVNETSoundOn_send)
                                                        .SetValueChangedCallback(callback_changedVNetSendSound);

        //
        // VNET LIPSYNC INCOMING
        //

        soundConfigRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
                                                        .SetFirstLine(L.GetString("sfx_sound_vnet_on_off_b"))
                                                        .SetSecondLine(L.GetString("sfx_volume_multiplier_g"))
                                                        .SetHelpLine(L.GetString("sfx_vnet_sound_reduction_b"))
                                                        .SetOnlyIntegers(true)
                                                        .SetMinValue(0.0f)
                                                        .SetMaxValue(100.0f)
                                                        .SetCurrentValue(currentVNETVolume_receive)
                                                        .SetInitialValue(currentVNETVolume_receive)
                                                        .SetDefaultValue(100)
                                                        .SetCurrentlyOn(currentVNETSoundOn_receive)
                                                        .SetInitiallyOn(currentVNETSoundOn_receive)
                                                        .SetValueChangedCallback(callback_changedVNetReceiveSound);


        // <<

        showConfigAfterClosingThis = ConfigWindowController.IsConfigWindowVisible();
        // Remembered so the close callback restores the main config window only if it was visible
        // at this point.
        if (showConfigAfterClosingThis)
        {
            ConfigWindowBase.Hide();
        }

        // Set before ShowForResult so the early-return guard above is already in effect once the
        // dialog is shown.
        configWindowActive = true;

        multiSelectionWindow.ShowForResult(soundConfigRequest);
    }

    private void callback_VBANPortChanged(MultiSelectionItem item, string newPortText)
    {
        int newPortAccepted;

        // Blank or whitespace input falls back to the default port. Other text goes through
        // VerifyPort, with the default port's text as its fallback argument.
        if (newPortText == null || newPortText.IsNullOrEmptyOrWhitespace())
        {
            newPortAccepted = VBANConstants.DEFAULT_VBAN_PORT;
        }
        else
        {
            newPortAccepted = StringHelper.VerifyPort(newPortText, VBANConstants.DEFAULT_VBAN_PORT.ToString());
        }

        // The port SetPort returns, not the typed number, is taken as the accepted port.
        newPortAccepted = VBANSenderComponent.SetPort(newPortAccepted, true, true);

        // The field is rewritten with the accepted port, so blank input ends up showing the
        // default port number.
        item.GetData().UIEntryItem.Text_Input.SetTextWithoutNotify(newPortAccepted.ToString());
    }

    private void callback_soundConfigWindowClosed(MultiSelectionWindowCloseType a)
    {
        // Because of this guard, the window is restored at most once per opening, even if the
        // callback fires more than once.
        if (configWindowActive)
        {
            configWindowActive = false;
            if (showConfigAfterClosingThis)
            {
                ConfigWindowBase.Show();
            }
        }
    }

    private void callback_changedVNetSendSound(MultiSelectionItem item, GenericSlider slider, bool stillDragging, bool newOnOff, float newValue)
    {
        // Rounds and then clamps, so 57.6 becomes 58 and 100.4 becomes 100.
        int newVolume = ((int)Math.Round(newValue)).ClampBetween(0, 100);

        currentVNETSoundOn_send = newOnOff;
        currentVNETVolume_send = newVolume;

        // During a drag only the in-memory values change, so the getters follow the slider live.
        // ConfigManager is written once, when dragging ends.
        if(stillDragging)
        {
            return;
        }

        ConfigManager.SetBool(ConfigManager.C_AUDIO_VNET_SEND_ON_OFF, newOnOff);
        ConfigManager.SetInt(ConfigManager.C_AUDIO_VNET_SEND_VOLUME, newVolume);
    }

    private void callback_changedVNetReceiveSound(MultiSelectionItem item, GenericSlider slider, bool stillDragging, bool newOnOff, float newValue)
    {
        // Same flow as the send callback, applied to the incoming VNet values.
        int newVolume = ((int)Math.Round(newValue)).ClampBetween(0, 100);

        currentVNETSoundOn_receive = newOnOff;
        currentVNETVolume_receive = newVolume;

        if (stillDragging)
        {
            return;
        }

        ConfigManager.SetBool(ConfigManager.C_AUDIO_VNET_RECEIVE_ON_OFF, newOnOff);
        ConfigManager.SetInt(ConfigManager.C_AUDIO_VNET_RECEIVE_VOLUME, newVolume);
    }

    /// <summary>
    /// These getters return the in-memory values, which during a slider drag can be ahead of what
    /// ConfigManager holds.
    /// </summary>
    public static bool GetVNetSoundOn_Send()
    {
        return currentVNETSoundOn_send;
    }

    public static int GetVNetSoundVolume_Send()
    {
        return currentVNETVolume_send;
    }

    public static bool GetVNetSoundOn_Receive()
    {
        return currentVNETSoundOn_receive;
    }

    public static int GetVNetSoundVolume_Receive()
    {
        return currentVNETVolume_receive;
    }

    public static void SetVNetSendSound(bool on, int volume)
    {
        // Unlike the dialog callbacks, this setter always saves immediately after clamping the
        // volume to 0..100.
        volume = volume.ClampInt_0_100();

        currentVNETSoundOn_send = on;
        currentVNETVolume_send = volume;

        ConfigManager.SetBool(ConfigManager.C_AUDIO_VNET_SEND_ON_OFF, on);
        ConfigManager.SetInt(ConfigManager.C_AUDIO_VNET_SEND_VOLUME, volume);
    }

    public static void SetVNetReceiveSound(bool on, int volume)
    {
        // Incoming counterpart of SetVNetSendSound, with the same clamping and immediate save.
        volume = volume.ClampInt_0_100();

        currentVNETSoundOn_receive = on;
        currentVNETVolume_receive = volume;

        ConfigManager.SetBool(ConfigManager.C_AUDIO_VNET_RECEIVE_ON_OFF, on);
        ConfigManager.SetInt(ConfigManager.C_AUDIO_VNET_RECEIVE_VOLUME, volume);
    }

    /// <summary>
    /// ln(101) is the divisor that makes a raw scale of 100 give exactly 100 on the log curve.
    /// </summary>
    private static readonly float logScale101 = Mathf.Log(101f);

    // Converts the raw model scale into a perceptual 0 to 100 size value.
    private static float scaleToPerceptual(float rawScale)
    {
        // Negative scales count as 0. The log curve gives 0 for 0, about 52.0 for 10 and 100 for
        // 100, and that figure is then passed through MapAndClamp with the bounds 30..150 and
        // 0..100.
        return (Mathf.Log(1f + Mathf.Max(0f, rawScale)) / logScale101 * 100f)
                .MapAndClamp(30f, 150f, 0f, 100f);
    }

    // Returns the (volume multiplier, pan) to apply, based on the current avatar state and the per-item
    // range values. Multiplier defaults to 1.0 and pan to 0.0 when the features are off or the model is unavailable.
    public static (float volumeMul, float panExact) ComputeSpatialAudioModifiers(VTubeStudioModel vtsModel,
                                                                                 bool volumeByDistanceOn, int volumeByDistanceMin, int volumeByDistanceMax,
                                                                                 bool panByPositionOn, int panByPositionMin, int panByPositionMax)
    {
        float volMul = 1f;
        float pan = 0f;

        // With both features off, the model is never read and both neutral values are returned.
        if (!(volumeByDistanceOn || panByPositionOn))
        {
            return (volMul, pan);
        }

        if (vtsModel == null || vtsModel.Live2DModel == null)
        {
            return (volMul, pan);
        }

        Transform modelTransform = vtsModel.Live2DModel.transform;

        // Volume-by-distance modifier, based on the perceptual avatar size.
        if (volumeByDistanceOn)
        {
            // Only the x component of lossyScale is used, so scaling from parent transforms counts
            // as well.
            float currentScale = scaleToPerceptual(modelTransform.lossyScale.x);
            float span = volumeByDistanceMax - volumeByDistanceMin;
            // Degenerate band (|max - min| ≈ 0): saturate to 0 or 1 at the boundary instead of dividing by ~0.
            if (Mathf.Abs(span) < 0.001f)
            {
                volMul = currentScale >= volumeByDistanceMax ? 1f : 0f;
            }
            else
            {
                // With min 20 and max 60, a size of 40 gives (40-20)/40 = 0.5 and a size of 70
                // clamps to 1. With min 60 and max 20 the span is negative: size 40 still gives
                // 0.5, but larger sizes give less volume.
                volMul = Mathf.Clamp01((currentScale - volumeByDistanceMin) / span);
            }
        }

        // Pan-by-position, based on the horizontal screen position of the model.
        if (panByPositionOn)
        {
            Vector3 modelPos = modelTransform.position;
            // Viewport x from 0 to 1 across the camera view becomes -100..100, so 0.75 gives 50.
            // The camera is this singleton's Live2DCamera.
            float viewportX = (Instance().Live2DCamera.WorldToViewportPoint(modelPos).x - 0.5f) * 200f; // exact box is (-100 to +100)
            float spanX = panByPositionMax - panByPositionMin;
            if (Mathf.Abs(spanX) < 0.001f)
            {
                // A min equal to max means no pan, centered.
                pan = 0f;
            }
            else
            {
                // Maps min..max onto -1..+1: with min -100, max 100 and x 50 this gives 0.5.
                // Outside the band the value keeps growing and is only capped at ±10, so min -10,
                // max 10 and x 50 gives 5.
                pan = ((viewportX - panByPositionMin) / spanX) * 2f - 1f;
                pan = Mathf.Clamp(pan, -10f, 10f);
            }
        }

        return (volMul, pan);
    }

    // Per-frame update of the live "current" text segments inside already-built items.
    public static void UpdateSpatialAudioRealtimeText(VTubeStudioModel vtsModel, MultiSelectionItemData volByDistItem, MultiSelectionItemData panByPosItem)
    {
        // Lazily cache localized labels — avoids two L.GetString lookups per spatial item every frame.
        if (CACHED_SIZE_LABEL_STRING == null)
        {
            CACHED_SIZE_LABEL_STRING = L.GetString("sfx_spatial_size_label");
        }
        if (CACHED_X_POS_LABEL_STRING == null)
        {
            CACHED_X_POS_LABEL_STRING = L.GetString("sfx_spatial_x_pos_label");
        }

        if (CACHED_RANGE_FALLBACK_STRING == null)
        {
            // Shown on a row whenever its value cannot be computed.
            CACHED_RANGE_FALLBACK_STRING = "?";
        }

        // Without a model, each row that is passed in shows the fallback text.
        bool modelOk = vtsModel != null && vtsModel.Live2DModel != null;

        // Volume-by-distance row.
        if (volByDistItem != null)
        {
            TMPro.TextMeshProUGUI volSecondLine = volByDistItem.UIEntryItem.SecondTextLine;
            if (modelOk)
            {
                // The same perceptual size that ComputeSpatialAudioModifiers uses.
                float volScale = scaleToPerceptual(vtsModel.Live2DModel.transform.lossyScale.x);
                string str = CACHED_SIZE_LABEL_STRING + "  " + volScale.ToString("0.0").EmphasisNonBold();
                // The multiplier suffix is added only while the row is on and has a range. It uses
                // the row's own CurrentRange values.
                if (volByDistItem.CurrentlyOn && (volByDistItem.CurrentRange != null))
                {
                    float minRange = volByDistItem.CurrentRange.Value.Min;
                    float maxRange = volByDistItem.CurrentRange.Value.Max;
                    float span = maxRange - minRange;
                    // Same formula as the volume branch of ComputeSpatialAudioModifiers, so a size
                    // of 40 with range 20..60 shows "(×0.50)".
                    float resultingVolume = Mathf.Abs(span) < 0.001f
                                                ? (volScale >= maxRange ? 1f : 0f)
                                                : Mathf.Clamp01((volScale - minRange) / span);
                    str += "    " + ("(" + "×".SizePercent(60) + resultingVolume.ToString("0.00") + ")").EmphasisNonBold(); // e.g. "(×0.50)"
                }
                volSecondLine.text = str;
            }
            else
            {
                volSecondLine.text = CACHED_RANGE_FALLBACK_STRING;
            }
        }

        // Pan-by-position row.
        if (panByPosItem != null)
        {
            TMPro.TextMeshProUGUI panSecondLine = panByPosItem.UIEntryItem.SecondTextLine;
            if (modelOk)
            {
                VTubeStudioModelLoader modelLoader = VTubeStudioModelLoader.Instance();
                // This row takes its camera from VTubeStudioModelLoader. If the loader or its
                // camera is null, the row shows the fallback text.
                Camera cam = (modelLoader != null) ? modelLoader.Live2DCamera : null;
                if (cam != null)
                {
                    Vector3 modelPos = vtsModel.Live2DModel.transform.position;
                    var vp = cam.WorldToViewportPoint(modelPos);
                    float viewportX = (vp.x - 0.5f) * 200f; // Exact box is (-100 to +100)
                    string str = CACHED_X_POS_LABEL_STRING + "  " + viewportX.ToString("0.0").EmphasisNonBold();
                    if (panByPosItem.CurrentlyOn && (panByPosItem.CurrentRange != null))
                    {
                        float minX = panByPosItem.CurrentRange.Value.Min;
                        float maxX = panByPosItem.CurrentRange.Value.Max;
                        float spanX = maxX - minX;
                        // Same formula and ±10 cap as the pan branch of
                        // ComputeSpatialAudioModifiers.
                        float resultingPan = Mathf.Abs(spanX) < 0.001f
                                                 ? 0f
                                                 : Mathf.Clamp((viewportX - minX) / spanX * 2f - 1f, -10f, 10f);
                        // Negative values already carry "-" from ToString, so only non-negative
                        // values get "+", and 0 shows "+0.00".
                        string signPrefix = (resultingPan >= 0f ? "+" : "");
                        str += "    " + ("(" + signPrefix + resultingPan.ToString("0.00") + ")").EmphasisNonBold(); // e.g. "(-0.12)" or "(+0.99)"
                    }
                    panSecondLine.text = str;
                }
                else
                {
                    panSecondLine.text = CACHED_RANGE_FALLBACK_STRING;
                }
            }
            else
            {
                panSecondLine.text = CACHED_RANGE_FALLBACK_STRING;
            }
        }
    }
}
