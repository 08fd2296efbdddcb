/*
 * Holds the face tracking settings as a singleton: the parameter calculation mode, the blink
 * linking, five sensitivity values, three blink fix values and the V2 tracking flag. Awake reads
 * each setting from ConfigManager, sets the matching radio button, slider or toggle, and stores
 * the value in a public field. After that the UI calls the Changed methods, which update the
 * fields. For the radio buttons and the toggle, those methods also write the value back to
 * ConfigManager.
 */
using VTS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GeneralTrackingConfig : SingletonMonoBehaviour<GeneralTrackingConfig>
{
    private const string LOG_TAG = "[GeneralTrackingConfig]";

    [Header("Learn more helper")]
    public InfoWindowNamespace.InfoWindow InformationWindow;

    [Header("General UI")]
    public GameObject ClickBlockerAndroid;
    public GameObject ClickBlockerIOS;

    [Header("General tracking UI")]
    public GenericSlider BlinkSensitivitySlider;
    public GenericSlider EyeOpenSensitivitySlider;
    public GenericSlider MouthOpenSensitivitySlider;
    public GenericSlider MouthSmileSensitivitySlider;
    public GenericSlider BrowSensitivitySlider;

    public GenericSlider BlinkFixSlider_X;
    public GenericSlider BlinkFixSlider_Y;
    public GenericSlider BlinkFixSlider_Z;

    [HideInInspector]
    public float BlinkSensitivityValue;
    [HideInInspector]
    public float EyeOpenSensitivityValue;
    [HideInInspector]
    public float MouthOpenSensitivityValue;
    [HideInInspector]
    public float MouthSmileSensitivityValue;
    [HideInInspector]
    public float BrowSensitivityValue;

    /// <summary>
    /// Blink fix values start as the slider value divided by 100, but the change handlers map the
    /// slider percentage to the range -1 to 1 around a midpoint of 0.5.
    /// </summary>
    [HideInInspector]
    public float BlinkFixValue_X = 0f;
    [HideInInspector]
    public float BlinkFixValue_Y = 0f;
    [HideInInspector]
    public float BlinkFixValue_Z = 0f;

    public ParameterCalculationMode ParamCalcMode;
    public LinkEyeBlinkSetting EyeBlinkLinking;

    public GameObject ParamCalcModeRadioButtonGroup;
    public GameObject EyeBlinkLinkingRadioButtonGroup;

    // iOS settings

    public bool UseV2Tracking = false;

    public Lean.Gui.LeanToggle UseV2TrackingToggle;

    private void Awake()
    {
        this.InitializeSingleton();

        // Only one click blocker is shown, picked by platform; on desktop neither is activated.
        if (PlatformHelper.IsAndroid)
        {
            ClickBlockerAndroid.SetActive(true);
        }
        else if (PlatformHelper.IsIphone)
        {
            ClickBlockerIOS.SetActive(true);
        }

        int paramCalcMode = ConfigManager.GetInt(ConfigManager.C_PARAM_CALC_MODE_SETTING, 0);
        // Default 0 is used when nothing is stored. The radio child at that index is turned on,
        // then the handler sets the field and writes the value back.
        ParamCalcModeRadioButtonGroup.ActivateRadioButtonChild(paramCalcMode);
        // ParamCalcMode still holds its previous value at this point, so the handler logs whenever
        // the stored mode differs from it.
        ParamCalcModeSettingChanged(paramCalcMode);

        int eyeBlinkSetting = ConfigManager.GetInt(ConfigManager.C_LINK_EYE_BLINK_SETTING, 0);

        EyeBlinkLinkingRadioButtonGroup.ActivateRadioButtonChild(eyeBlinkSetting);
        EyeBlinkLinkSettingChanged(eyeBlinkSetting);

        // Example: if Initialize returns 75, the stored sensitivity is 0.75.
        BlinkSensitivityValue = BlinkSensitivitySlider.Initialize("Slider_Blink_Sensitivity", ConfigManager.C_BLINK_SENSITIVITY) / 100.0f;
        EyeOpenSensitivityValue = EyeOpenSensitivitySlider.Initialize("Slider_Eye_Open_Sensitivity", ConfigManager.C_EYE_OPEN_SENSITIVITY) / 100.0f;
        MouthOpenSensitivityValue = MouthOpenSensitivitySlider.Initialize("Slider_Mouth_Open_Sensitivity", ConfigManager.C_MOUTH_OPEN_SENSITIVITY) / 100.0f;
        MouthSmileSensitivityValue = MouthSmileSensitivitySlider.Initialize("Slider_Mouth_Smile_Sensitivity", ConfigManager.C_MOUTH_SMILE_SENSITIVITY) / 100.0f;
        BrowSensitivityValue = BrowSensitivitySlider.Initialize("Slider_Brow_Sensitivity", ConfigManager.C_BROW_SENSITIVITY) / 100.0f;

        BlinkFixValue_X = BlinkFixSlider_X.Initialize("Slider_Blink_Fix_X", ConfigManager.C_IOS_BLINK_FIX_X) / 100.0f;
        BlinkFixValue_Y = BlinkFixSlider_Y.Initialize("Slider_Blink_Fix_Y", ConfigManager.C_IOS_BLINK_FIX_Y) / 100.0f;
        BlinkFixValue_Z = BlinkFixSlider_Z.Initialize("Slider_Blink_Fix_Z", ConfigManager.C_IOS_BLINK_FIX_Z) / 100.0f;

        UseV2TrackingToggle.On = ConfigManager.GetBool(ConfigManager.C_PARAM_USE_V2_IOS_TRACKING, false);

        if (PlatformHelper.IsDesktop)
        {
            Debug.Log($"{LOG_TAG} Current webcam settings: \"{ParamCalcMode}\", {BlinkSensitivityValue}, {EyeOpenSensitivityValue}, " +
                $"{MouthOpenSensitivityValue}, {MouthSmileSensitivityValue}, {BrowSensitivityValue}");
        }
    }

    /// <summary>
    /// Passes null to SetValueManual on the five sensitivity sliders; the blink fix sliders have
    /// their own reset below.
    /// </summary>
    public void ResetSensitivitySliders()
    {
        BlinkSensitivitySlider.SetValueManual(null);
        EyeOpenSensitivitySlider.SetValueManual(null);
        MouthOpenSensitivitySlider.SetValueManual(null);
        MouthSmileSensitivitySlider.SetValueManual(null);
        BrowSensitivitySlider.SetValueManual(null);
    }

    public void ResetBlinkFixSliders()
    {
        BlinkFixSlider_X.SetValueManual(null);
        BlinkFixSlider_Y.SetValueManual(null);
        BlinkFixSlider_Z.SetValueManual(null);
    }

    public void ParamCalcModeSettingChanged(int settingID)
    {
        var oldMode = ParamCalcMode;
        // The value is written to ConfigManager before the cast, and any int is stored and cast
        // without a range check; casting an int to an enum never throws.
        ConfigManager.SetInt(ConfigManager.C_PARAM_CALC_MODE_SETTING, settingID);
        ParamCalcMode = (ParameterCalculationMode)settingID;

        if (oldMode != ParamCalcMode)
            Debug.Log($"{LOG_TAG} Webcam parameter calculation mode set to \"{ParamCalcMode}\".");
    }

    public void EyeBlinkLinkSettingChanged(int settingID)
    {
        ConfigManager.SetInt(ConfigManager.C_LINK_EYE_BLINK_SETTING, settingID);
        // Persists the choice, then keeps it as the enum in EyeBlinkLinking.
        EyeBlinkLinking = (LinkEyeBlinkSetting)settingID;
    }

    public void BlinkSensitivityChanged(string sliderName, int newValue, float percentage)
    {
        // The percentage is stored as given, with no clamping.
        BlinkSensitivityValue = percentage;
    }

    public void EyeOpenSensitivityChanged(string sliderName, int newValue, float percentage)
    {
        EyeOpenSensitivityValue = percentage;
    }

    public void MouthOpenSensitivityChanged(string sliderName, int newValue, float percentage)
    {
        MouthOpenSensitivityValue = percentage;
    }

    public void MouthSmileSensitivityChanged(string sliderName, int newValue, float percentage)
    {
        MouthSmileSensitivityValue = percentage;
    }

    public void BrowSensitivityChanged(string sliderName, int newValue, float percentage)
    {
        BrowSensitivityValue = percentage;
    }

    public void BlinkFixChanged_X(string sliderName, int newValue, float percentage)
    {
        // Maps the slider fraction to a signed offset: 0 gives -1, 0.5 gives 0, 0.75 gives 0.5 and
        // 1 gives 1.
        BlinkFixValue_X = (percentage - 0.5f) * 2.0f;
    }

    public void BlinkFixChanged_Y(string sliderName, int newValue, float percentage)
    {
        BlinkFixValue_Y = (percentage - 0.5f) * 2.0f;
    }

    public void BlinkFixChanged_Z(string sliderName, int newValue, float percentage)
    {
        BlinkFixValue_Z = (percentage - 0.5f) * 2.0f;
    }

    public void ToggledV2TrackingToggle(bool newValue)
    {
        UseV2Tracking = newValue;
        // Saved right away, so Awake reads the choice back on the next start.
        ConfigManager.SetBool(ConfigManager.C_PARAM_USE_V2_IOS_TRACKING, newValue);
    }

    public void ShowIOSBlinkFixHelp()
    {
        Debug.Log("Showing help for iOS blink fix functionality.");
        // Looks up localized help text by key and shows it in the info window.
        InformationWindow.ShowInfo(L.GetString("ios_blink_fix_explanation"));
    }

    public void ShowV2TrackingHelp()
    {
        Debug.Log("Showing help for iOS V2 tracking functionality.");
        InformationWindow.ShowInfo(L.GetString("ios_v2_tracking_explanation"));
    }
}
