using InfoWindowNamespace;
using Lean.Gui;
using VirtualEscapes.Common;
using UnityEngine;

/// <summary>
/// Streaming mode dims the phone screen to black while streaming. Any one of three activators can
/// turn it on, but only if the config enables it and the config window is closed.
/// </summary>
public class BrightnessController : MonoBehaviour
{
    public Dimmer dimmer;
    public Animator streamingModeAnimator;
    public ARCorePreviewWindow preview;
    public VTubeStudioModelLoader modelLoader;
    public TransformController transformController;
    public LeanToggle streamingModeToggle;
    public InfoWindow infoWindow;

    float initialBrightness = 1;
    VTubeStudioModel vtsModel = null;

    // whether the streaming mode is enabled in the config
    bool use = true;

    // whether the streaming mode is activated using the HUD node
    bool activated = false;

    // whether the streaming mode is activated by USB extension
    bool activatedUSB = false;

    // whether the streaming mode is activated by the blendshape UDP extension
    bool activatedBlendShapeUDP = false;

    // whether the config is open (this prevents the streaming mode from activating)
    bool configOpen = false;

    bool lastState = false;

    // target brightness
    float targetBrightness = 1;

    // Start is called before the first frame update
    void Start()
    {
        if (PlatformHelper.IsDesktop)
        {
            // no Streaming Mode for desktop
            return;
        }
        // Stops the screen from sleeping, so the stream keeps running while the screen is dimmed.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        initialBrightness = dimmer.brightness;
        targetBrightness = dimmer.brightness;
        activated = false;
        lastState = false;
        configOpen = false;
        use = ConfigManager.SetToggle(streamingModeToggle, ConfigManager.C_STREAMING_MODE);
        // The state is re-evaluated once per second, so activator changes take effect after up to
        // 1 s.
        InvokeRepeating(nameof(updateStreamerModeState), 1, 1);
    }

    // Update is called once per frame
    void Update()
    {
        if (!Mathf.Approximately(dimmer.brightness, targetBrightness))
        {
            // Fades at 1 unit per second, plus an extra 0.001 drop each frame. The clamp keeps the
            // value between 0 and 1.
            dimmer.brightness = Mathf.MoveTowards(dimmer.brightness, targetBrightness, 1 * Time.deltaTime) - 0.001f;
            dimmer.brightness = dimmer.brightness.ClampBetween(0, 1);
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (!PlatformHelper.IsIphone)
        {
            return;
        }
        // On some iPhone versions, the brightness gets reset when the app resumes.
        // We fix this here.
        Debug.Log("App focus status change: " + focusStatus);
        if (focusStatus)
        {
            AppResumedWithChangedBrightnessOnIPhone();
        }
    }

    public void AppResumedWithChangedBrightnessOnIPhone()
    {
        Debug.Log("Setting base brightness of Streaming Mode to " + dimmer.brightness);
        // The brightness the system has just reported becomes the new level to restore to. While
        // dimmed, it only takes effect after deactivation.
        initialBrightness = dimmer.brightness;
        if (!lastState)
        {
            targetBrightness = initialBrightness;
        }
    }

    void updateStreamerModeState()
    {
        // whether any activator has activated the streaming mode
        bool activationState = activated || activatedUSB || activatedBlendShapeUDP;

        // whether streaming mode is enabled, activated and not overridden by the config menu
        activationState = use && activationState && !configOpen;
        // Acts only on a change of state, so the animator trigger and model unloading run once per
        // activation.
        if (lastState != activationState)
        {
            if (activationState)
            {
                // delayed activation (because clicking on the streaming mode button has a
                // high chance of clicking on stuff behind, turning off the screen)
                activateStreamerModeDelayed();
                lastState = true;
            }
            else
            {
                deactivateStreamerMode();
                lastState = false;
            }
        }
    }

    void activateStreamerModeDelayed()
    {
        streamingModeAnimator.SetTrigger("active");
        if (preview.IsShown())
        {
            preview.Toggle();
        }
        if (vtsModel != null)
        {
            // The model is unloaded before dimming whenever one has been reported as loaded.
            modelLoader.UnoadModel();
            transformController.MoveModelOut();
        }
        // Dimming starts 1.61 s later. Deactivating before then cancels it.
        Invoke(nameof(activateStreamerModeNow), 1.61f);
    }

    void activateStreamerModeNow()
    {
        targetBrightness = 0;
    }

    void deactivateStreamerMode()
    {
        CancelInvoke(nameof(activateStreamerModeNow));
        targetBrightness = initialBrightness;
    }

    public void SetStreamerMode(bool on)
    {
        activated = on;
    }

    public void SetStreamerModeUSB(bool on)
    {
        activatedUSB = on;
    }

    public void SetStreamerModeUDPBlendshapes(bool on)
    {
        activatedBlendShapeUDP = on;
    }

    public void SetConfigOpen(bool configOpen)
    {
        this.configOpen = configOpen;
    }

    /// <summary>
    /// Toggles whether the streaming mode is enabled in the config.
    /// If it is turned on, if will be activated as soon as VTS is put into the background.
    /// </summary>
    public void ToggleStreamingModeEnabledInConfig(bool streamingModeEnabled)
    {
        Debug.Log("Streaming mode is now " + (streamingModeEnabled ? "enabled" : "disabled") + ".");
        ConfigManager.SetBool(ConfigManager.C_STREAMING_MODE, streamingModeEnabled);
        use = streamingModeEnabled;
        if (streamingModeEnabled)
        {
            this.infoWindow.ShowInfo(
                L.GetString("streaming_mode_explanation"),
                goBackOnClickedOrClosed: false,
                enableSecretSkipper: false
            );
        }
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }
}
