/*
 * Sends the rendered Live2D camera image to a virtual webcam, an NDI stream and a Spout sender,
 * and stores their settings in ConfigManager. On unsupported setups Awake tears the output setup
 * down. Otherwise it restores toggle and resolution state from config and schedules Spout
 * autostart after 5.1 s and NDI autostart after 6 s. NDI has two paths: the texture post-process
 * when useNDI5 is set, the older sender otherwise. The UI handlers and the API request method
 * share the NDI state fields, and a cooldown flag gates API changes; it first opens about 3.3 s
 * after NDI autostart.
 */
using System;
using System.Runtime.InteropServices;
using InfoWindowNamespace;
using Klak.Ndi;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VirtualWebcam : MonoBehaviour
{
    private const string LOG_TAG = "[Video]";

    private const string OBS_SPOUT_PLUGIN_LINK = "https://knowledge.offworld.live/en/spout-plugin-for-obs-studio/how-to-install-the-spout-plugin-for-obs-studio";

    /// <summary>
    /// When false, Awake destroys the output components and this GameObject.
    /// </summary>
    public bool UseVirtualWebcam;
    public UnityCapture Capture;
    public GameObject WebcamUIClickBlocker;
    public InfoWindow Window;
    public SpoutSenderVTS Spout;
    public Klak.Spout.SpoutSender KlakSpoutSender;
    public Camera Live2DCamera;
    private Klak.Ndi.NdiSender NDI_5;
    private Klak.Ndi.Old.NdiSender NDI_4;
    public Live2DCamTexturePostProcess NDITextureCreator;
    [SerializeField] private bool useNDI5;
    public LeanToggle VirtualWebcamToggle;
    public LeanToggle VirtualWebcamMirrorToggle;
    public LeanToggle NDIToggle;
    public LeanToggle NDI5Toggle;
    public LeanToggle SpoutToggle;
    public LeanToggle SpoutMirrorToggle;
    /// <summary>
    /// Remembers the last requested NDI state, so switching between NDI versions can re-apply it.
    /// </summary>
    private bool ndiActivated;
    public LeanToggle NDIResolutionToggle;
    private bool useManualNDIResolution;
    public TMP_InputField resXField;
    public TMP_InputField resYField;
    private int resX;
    private int resY;
    /// <summary>
    /// Both bounds are multiples of 16, so rounding down after clamping stays inside them.
    /// </summary>
    private const int MIN_RES_XY = 256;
    private const int MAX_RES_XY = 8192;

    /// <summary>
    /// ID given to the info window by the install-help button and matched again in
    /// InfoWindowCallback.
    /// </summary>
    private string openVirtualWebcamFolderEventID = ItemSelectionWindow.EventID("OpenVirtualWebcamFolderEvent");

    /// <summary>
    /// Starts false, so API changes are refused until the delayed autostart opens it. It closes
    /// again for 3 s after each applied API change.
    /// </summary>
    private bool ndiAPIChangeCooldownOver;

    private void Awake()
    {
        NDI_5 = FindFirstObjectByType<Klak.Ndi.NdiSender>();
        // The older NDI sender is expected on the same GameObject as the newer one.
        NDI_4 = NDI_5.gameObject.GetComponent<Klak.Ndi.Old.NdiSender>();

        // The NDI, Spout and texture components are destroyed one by one before this GameObject,
        // so none of them stays active on non-desktop platforms or when the feature is off.
        if (!UseVirtualWebcam || !PlatformHelper.IsDesktop)
        {
            Destroy(NDI_5);
            Destroy(NDI_4);
            Destroy(NDITextureCreator);
            Destroy(KlakSpoutSender);
            Destroy(Spout);
            Destroy(gameObject);
            return;
        }

        // The click blocker over the webcam settings is removed only on Windows, so those settings
        // stay blocked on other desktops.
        if (PlatformHelper.IsWindows)
        {
            Destroy(WebcamUIClickBlocker);
        }

        ConfigManager.SetToggle(VirtualWebcamToggle, ConfigManager.C_VIRTUAL_WEBCAM_ON);
        ConfigManager.SetToggle(VirtualWebcamMirrorToggle, ConfigManager.C_VIRTUAL_WEBCAM_MIRROR);
        ConfigManager.SetToggle(NDI5Toggle, ConfigManager.C_NDI_5);
        // SetToggle returns the stored value, and UseManualNDIRes re-applies it so both NDI paths
        // match the config.
        var manualRes = ConfigManager.SetToggle(NDIResolutionToggle, ConfigManager.C_MANUAL_NDI_RESOLUTION);
        UseManualNDIRes(manualRes);
        // Stored sizes are clamped to 256..8192 here but not rounded to multiples of 16 and 8.
        resX = ConfigManager.GetInt(ConfigManager.C_NDI_RESOLUTION_SETTER_X).ClampBetween(MIN_RES_XY, MAX_RES_XY);
        resY = ConfigManager.GetInt(ConfigManager.C_NDI_RESOLUTION_SETTER_Y).ClampBetween(MIN_RES_XY, MAX_RES_XY);
        resXField.SetTextWithoutNotify(resX.ToString());
        resYField.SetTextWithoutNotify(resY.ToString());

        NDI_4.useManualSize = manualRes;
        NDI_4.targetWidth = resX;
        NDI_4.targetHeight = resY;
        NDITextureCreator.useManualSize = manualRes;
        NDITextureCreator.targetWidthManual = resX;
        NDITextureCreator.targetHeightManual = resY;

        // NDI starts last, and its handler opens the API cooldown 3.3351 s later, about 9.3 s
        // after Awake.
        Invoke(nameof(checkNDIAutostart), 6f);
        Invoke(nameof(checkSpoutAutostart), 5.1f);
    }

    private void checkNDIAutostart()
    {
        // Instances 0 and 1 get no suffix. Instance 3 yields the camera name plus " 3" for the
        // older sender and " NDI5 3" for the newer one, so parallel instances stay distinct.
        var ndiNameNumberSuffix = WindowNameController.GetWindowInstanceNumber() switch
        {
            <= 1 => string.Empty,
            var number => $" {number}",
        };
        NDI_4.ndiName = $"{Live2DCamera.gameObject.name}{ndiNameNumberSuffix}";
        NDI_5.ndiName = $"{Live2DCamera.gameObject.name} NDI5{ndiNameNumberSuffix}";
        ConfigManager.SetToggle(NDIToggle, ConfigManager.C_NDI_ON);
        // api config change cooldown needs some time, so we use Invoke for that
        Invoke(nameof(ndiAPICooldownOver), 3.3351f);
    }

    private void checkSpoutAutostart()
    {
        if (!PlatformHelper.IsWindows)
        {
            return;
        }

        // Numbered like NDI but with an underscore, so the second instance sends under the base
        // name plus "_2".
        var spoutNameNumberSuffix = WindowNameController.GetWindowInstanceNumber() switch
        {
            <= 1 => string.Empty,
            var number => $"_{number}",
        };
        Spout.SetName($"VTubeStudioSpout{spoutNameNumberSuffix}");
        ConfigManager.SetToggle(SpoutMirrorToggle, ConfigManager.C_SPOUT_MIRRORED);
        ConfigManager.SetToggle(SpoutToggle, ConfigManager.C_SPOUT_ON);
    }

    private void Update()
    {
    }

    public void ToggleActivateVirtualWebcam(bool webcamState)
    {
        // Off Windows the capture is always disabled and the stored setting is left unchanged.
        if (!PlatformHelper.IsWindows)
        {
            Capture.enabled = false;
            return;
        }

        Debug.Log($"{LOG_TAG} Virtual webcam is {(webcamState ? "on" : "off")}.");
        Capture.enabled = webcamState;
        ConfigManager.SetBool(ConfigManager.C_VIRTUAL_WEBCAM_ON, webcamState);
    }

    public void ToggleActivateNDI(bool ndiState)
    {
        Debug.Log($"{LOG_TAG} NDI is {(ndiState ? "on" : "off")}.");
        ndiActivated = ndiState;

        // Only one NDI path runs at a time: the texture post-process for NDI 5, otherwise the
        // older sender. Turning NDI off disables both.
        if (ndiState)
        {
            if (useNDI5)
            {
                NDI_4.enabled = false;
                NDITextureCreator.enabled = true;
                NDITextureCreator.TurnOn(true);
            }
            else
            {
                NDITextureCreator.enabled = false;
                NDITextureCreator.TurnOn(false);
                NDI_4.enabled = true;
            }
        }
        else
        {
            NDITextureCreator.enabled = false;
            NDITextureCreator.TurnOn(false);
            NDI_4.enabled = false;
        }

        ConfigManager.SetBool(ConfigManager.C_NDI_ON, ndiState);
    }

    public void ToggleUseNDI5(bool useNDIFive)
    {
        // The lag warning is shown on every change, in either direction.
        Window.ShowInfo(L.GetString("ndi_5_warning_lag"), null, true, false, 4);

        Debug.Log($"{LOG_TAG} Will{(useNDIFive ? " " : " not ")}use NDI 5 when NDI is active.");
        useNDI5 = useNDIFive;
        // Re-running activation swaps the running sender at once, without waiting for the next NDI
        // toggle.
        if (ndiActivated)
        {
            ToggleActivateNDI(true);
        }
        ConfigManager.SetBool(ConfigManager.C_NDI_5, useNDIFive);
    }

    public void ToggleMirrorWebcam(bool mirrored)
    {
        Debug.Log($"{LOG_TAG} Virtual webcam is {(mirrored ? "" : "not ")}mirrored.");
        Capture.MirrorMode = mirrored ? UnityCapture.EMirrorMode.FlipHorizontal : UnityCapture.EMirrorMode.None;
        ConfigManager.SetBool(ConfigManager.C_VIRTUAL_WEBCAM_MIRROR, mirrored);
    }

    /// <summary>
    /// Turns on or off spout sender, based on what the desired state is.
    /// </summary>
    /// <param name="spoutOn">Desired spout senders state (is it on or not).</param>
    public void ToggleSpoutOn(bool spoutOn)
    {
        if (!PlatformHelper.IsWindows)
        {
            return;
        }

        Debug.Log($"{LOG_TAG} Turning {(spoutOn ? "on" : "off")} Spout2.");
        Spout.TurnOn(spoutOn);
        ConfigManager.SetBool(ConfigManager.C_SPOUT_ON, spoutOn);
    }

    public void ToggleSpoutMirrored(bool mirrored)
    {
        if (!PlatformHelper.IsWindows)
        {
            return;
        }
        Debug.Log($"{LOG_TAG} Spout2 is {(mirrored ? "" : "not ")}mirrored.");
        Spout.SetFlipped(mirrored);
        ConfigManager.SetBool(ConfigManager.C_SPOUT_MIRRORED, mirrored);
    }

    public void InstallVirtualWebcam()
    {
        Debug.Log($"{LOG_TAG} Trying to install virtual webcam.");

        // Runs the batch script and shows its output. On any exception only a generic failure
        // message is shown, and the details are left to the log.
        try
        {
            var cmdOutput = RunBatchFile.Run("Install.bat");
            Window.ShowInfo(L.GetString("finished_vw_install") + "\n\n" + cmdOutput);
        }
        catch (Exception)
        {
            Window.ShowInfo(L.GetString("install_failed_see_log"), null, false, true);
        }
    }

    public void InstallNDI()
    {
        Window.ShowInfo(L.GetString("ndi_info"), L.GetString("doc_link"));
    }

    //Helps the user with manually installing the virtual webcam if it isnt installed natively
    //from the menu button
    public void ShowVirtualWebcamInstallHelp()
    {
        // The event ID lets InfoWindowCallback recognise a press of the window's extra button.
        Window.ShowInfo(L.GetString("virtual_webcam_help"), openVirtualWebcamFolderEventID, false, false, -1, "virtual_webcam_open_folder");
    }

    public void ShowSpoutHelp()
    {
        Window.ShowInfo(L.GetString("spout_install_info_m"), OBS_SPOUT_PLUGIN_LINK);
    }

    public void UninstallVirtualWebcam()
    {
        Debug.Log($"{LOG_TAG} Trying to uninstall virtual webcam.");

        try
        {
            var cmdOutput = RunBatchFile.Run("Uninstall.bat");
            Window.ShowInfo(L.GetString("finished_vw_install") + "\n\n" + cmdOutput);
        }
        catch (Exception)
        {
            Window.ShowInfo(L.GetString("install_failed_see_log"), null, false, true);
        }
    }

    public void InfoWindowCallback(string eventID)
    {
        if (eventID.Equals(openVirtualWebcamFolderEventID))
        {
            OpenFolder.OpenVirtualWebcamFolderInFileBrowser();
        }
    }

    public void UseManualNDIRes(bool useNDIRes)
    {
        // Only the flag changes here. The target sizes set earlier stay in place for when manual
        // mode is on.
        useManualNDIResolution = useNDIRes;
        ConfigManager.SetBool(ConfigManager.C_MANUAL_NDI_RESOLUTION, useNDIRes);
        NDI_4.useManualSize = useManualNDIResolution;
        NDITextureCreator.useManualSize = useManualNDIResolution;
    }

    /// <summary>
    /// Resolution got changed, invoked by UnityEvent in inspector.
    /// </summary>
    public void SetNDIResolutionChanged()
    {
        var newResX = 0;
        var newResY = 0;
        // If either field fails to parse, both fall back to the previous values, so a bad width
        // also throws away a valid height.
        if (!int.TryParse(resXField.text.Trim(), out newResX) || !int.TryParse(resYField.text.Trim(), out newResY))
        {
            newResX = resX;
            newResY = resY;
        }
        // Clamping comes first, then rounding down: input 1925 x 1083 becomes 1920 x 1080, and 100
        // x 100 becomes 256 x 256.
        resX = newResX.ClampBetween(MIN_RES_XY, MAX_RES_XY);
        resY = newResY.ClampBetween(MIN_RES_XY, MAX_RES_XY);

        // NDI resolution must always be divisible by 16 & 8
        resX = 16 * (resX / 16);
        resY = 8 * (resY / 8);

        // The stored values and the field texts are written back already rounded, so the fields
        // show what is actually used.
        ConfigManager.SetInt(ConfigManager.C_NDI_RESOLUTION_SETTER_X, resX);
        ConfigManager.SetInt(ConfigManager.C_NDI_RESOLUTION_SETTER_Y, resY);

        resXField.SetTextWithoutNotify(resX.ToString());
        resYField.SetTextWithoutNotify(resY.ToString());
        NDI_4.targetWidth = resX;
        NDI_4.targetHeight = resY;
        NDITextureCreator.targetWidthManual = resX;
        NDITextureCreator.targetHeightManual = resY;
    }

    public int GetNDIWidth()
    {
        return resX;
    }

    public int GetNDIHeight()
    {
        return resY;
    }

    public bool GetUseManualNDIResolution()
    {
        return useManualNDIResolution;
    }

    /// <summary>
    /// False until about 9.3 s after Awake and for 3 s after each applied API change.
    /// </summary>
    public bool IsNDIConfigAPICooldownOver()
    {
        return ndiAPIChangeCooldownOver;
    }

    private void ndiAPICooldownOver()
    {
        ndiAPIChangeCooldownOver = true;
    }

    public NDISettings RequestNDISettingsFromAPI(NDISettings newSettings, bool onlyReturnCurrentSettings)
    {
        // A read-only request returns the current state with all three status arguments false.
        if (onlyReturnCurrentSettings)
        {
            return new(ndiActivated, useNDI5, useManualNDIResolution, resX, resY, false, false, false);
        }

        var resValid = CheckNDIResolution(newSettings.NDIResX, newSettings.NDIResY);
        // Both sizes negative means keep the current resolution. A single negative value fails
        // validation instead.
        var useDefaultResolution = newSettings.NDIResX < 0 && newSettings.NDIResY < 0;
        // A blocked request returns the current state. The seventh argument is true for a cooldown
        // block and the eighth for an invalid resolution.
        if (!ndiAPIChangeCooldownOver || !resValid)
        {
            Debug.Log($"{LOG_TAG} API request to change NDI settings received but resolution invalid or cooldown not over yet.");
            return new(ndiActivated, useNDI5, useManualNDIResolution, resX, resY, false, !ndiAPIChangeCooldownOver, !resValid);
        }
        // Closed before the new settings are applied and reopened by the Invoke at the end.
        ndiAPIChangeCooldownOver = false;
        Debug.Log($"{LOG_TAG} API request to change NDI settings received. Settings valid. Applying new settings.");
        if (!useDefaultResolution)
        {
            resX = newSettings.NDIResX;
            resY = newSettings.NDIResY;
            resXField.SetTextWithoutNotify(resX.ToString());
            resYField.SetTextWithoutNotify(resY.ToString());
            ConfigManager.SetInt(ConfigManager.C_NDI_RESOLUTION_SETTER_X, resX);
            ConfigManager.SetInt(ConfigManager.C_NDI_RESOLUTION_SETTER_Y, resY);
            NDI_4.targetWidth = resX;
            NDI_4.targetHeight = resY;
            NDITextureCreator.targetWidthManual = resX;
            NDITextureCreator.targetHeightManual = resY;
        }

        // A UI toggle is flipped only when the requested state differs, so each toggle ends at the
        // requested value and the UI stays in step.
        if (newSettings.NDIOn != ndiActivated)
        {
            NDIToggle.Toggle();
        }
        if (newSettings.UseNDI5 != useNDI5)
        {
            NDI5Toggle.Toggle();
        }
        if (newSettings.SetManualResolution != useManualNDIResolution)
        {
            NDIResolutionToggle.Toggle();
        }
        // prevents quick on/off toggling
        Invoke(nameof(ndiAPICooldownOver), 3f);
        // The reply echoes the request with the success argument set, including negative sizes
        // when the current resolution was kept.
        return new(newSettings.NDIOn, newSettings.UseNDI5, newSettings.SetManualResolution, newSettings.NDIResX, newSettings.NDIResY, true, false,
            false);
    }

    public bool CheckNDIResolution(int ndiResX, int ndiResY)
    {
        if (ndiResX < 0 && ndiResY < 0) // default values, always valid
        {
            return true;
        }
        // Example: 1920 x 1080 passes, while 1000 x 1080 fails because 1000 is not a multiple of
        // 16.
        return ndiResX >= MIN_RES_XY
            && ndiResY >= MIN_RES_XY
            && ndiResX <= MAX_RES_XY
            && ndiResY <= MAX_RES_XY
            && ndiResX % 16 == 0
            && ndiResY % 8 == 0;
    }
}
