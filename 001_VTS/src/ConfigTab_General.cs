/*
 * Runs the general tab of the configuration window. Start and every Initialize copy stored
 * booleans from ConfigManager into the toggles and into cached fields, and each toggle handler
 * logs, applies and persists its new value. The log-to-file choice is mirrored inversely into
 * Logger.Instance.SkipWritingLogToFile. GPU priority, on desktop only, is applied through
 * GPUManagementPlugin at once but saved after a delay. Initialize activates mouseInput for the
 * selected tab and ClosedConfig deactivates it, so the two calls pair up.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigTab_General : ConfigWindowTab
{
    const string LOG_TAG = "[ConfigTab-General]";

    public Camera FrontUICamera;
    public ScrollRect scrollRect;
    public Slider slider;
    public Animator ScrollDownAnimator, ScrollUpAnimator;
    public IAPManager InAppPurchaseManager;

    public GameObject DebugConfigListItem; //standalone specific
    public GameObject NetworkServerListItem; //smartphone specific
    public GameObject NetworkClientListItem; //desktop specific

    public Lean.Gui.LeanToggle logToFileToggle, saveSceneToggle, showControlsToggle, gpuPriorityToggle;
    public bool WriteLogToFile { get; set; }
    private bool saveScene, showControlsWhenLoadingModel, setGPUPriority;

    public MouseInput mouseInput; 

    public GameObject bottomItem, topItem;

    public override void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        UpdateScrollUpDownButtons();
        UpdateSliderPosition(newScrollRectPos.y);
    }

    /// <summary>
    /// Desktop only: each arrow shows while the item at its end of the list is off screen for
    /// FrontUICamera.
    /// </summary>
    public override void UpdateScrollUpDownButtons()
    {
        if (PlatformHelper.IsDesktop)
        {
            bool isBottomOnScreen = bottomItem.GetComponent<RectTransform>().IsVisibleFrom(FrontUICamera);
            bool isTopOnScreen = topItem.GetComponent<RectTransform>().IsVisibleFrom(FrontUICamera);

            ScrollDownAnimator.SetBool("Show", !isBottomOnScreen);
            ScrollUpAnimator.SetBool("Show", !isTopOnScreen);
        }
    }

    /// <summary>
    /// position is the vertical normalized scroll value, 0 at the bottom and 1 at the top.
    /// </summary>
    private void UpdateSliderPosition(float position)
    {
        if (PlatformHelper.IsDesktop)
        {
            slider.normalizedValue = position;
        }
    }

    public void ScrollToBottom()
    {
        scrollRect.normalizedPosition = new Vector2(0, 0);

        UpdateScrollUpDownButtons();
    }

    public void ScrollToTop()
    {
        scrollRect.normalizedPosition = new Vector2(0, 1);

        UpdateScrollUpDownButtons();
    }

    public override float GetScrollPos()
    {
        return scrollRect.normalizedPosition.y;
    }

    /// <summary>
    /// Keeps the property, the logger and the config in agreement; the logger flag is the inverse,
    /// so true here means logs are written.
    /// </summary>
    public void ToggleWriteToLogFile(bool writeToLogFile)
    {
        Debug.Log($"{LOG_TAG} Write to log file: {writeToLogFile}");
        WriteLogToFile = writeToLogFile;
        Logger.Instance.SkipWritingLogToFile = !writeToLogFile;
        ConfigManager.SetBool(ConfigManager.C_WRITE_TO_LOG_FILE, writeToLogFile);
    }

    public void ToggleRememberSceneSetup(bool rememberSceneSetup)
    {
        Debug.Log($"{LOG_TAG} Save scene setup: {rememberSceneSetup}");
        ConfigManager.SetBool(ConfigManager.C_REMEMBER_SCENE_SETUP, rememberSceneSetup);
        saveScene = rememberSceneSetup;
    }

    public void ToggleShowControls(bool showControls)
    {
        Debug.Log($"{LOG_TAG} Show controls when model is loaded: {showControls}");
        ConfigManager.SetBool(ConfigManager.C_SHOW_CONTROLS_WHEN_LOADING_MODEL, showControls);
        showControlsWhenLoadingModel = showControls;
    }

    /// <summary>
    /// Does nothing off desktop. A second call within 1.3 seconds cancels the pending save, so a
    /// quick on-off-on sequence stores only the final value.
    /// </summary>
    public void ToggleGPUPriority(bool gpuPriority)
    {
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        setGPUPriority = gpuPriority;
        if (setGPUPriority)
            Debug.Log($"{LOG_TAG} [{GPUManagementPlugin.DEBUG_TAG}] Setting GPU priority. VTube Studio will now have priority when accessing your GPU.");
        else
            Debug.Log($"{LOG_TAG} [{GPUManagementPlugin.DEBUG_TAG}] Removing GPU priority from VTube Studio.");
        
        GPUManagementPlugin.SetPriority(setGPUPriority);
        
        CancelInvoke("saveGPUPriorityState");
        Invoke("saveGPUPriorityState", 1.3f); //try to save the state after a second only - plugin does not always successfully udpate the priority...
    }

    private void saveGPUPriorityState()
    {
        ConfigManager.SetBool(ConfigManager.C_GPU_SET_PRIORITY, setGPUPriority); // save the value here as it can fail if the user has not been given rights to change the setting
    }

    private void Start()
    {
        setToggleButtonsAccordingToConfig();
    }

    /// <summary>
    /// Toggles are re-synced from config on every call, selected or not; only the selected tab
    /// hides the debug item, re-checks purchases and activates mouseInput.
    /// </summary>
    public override void Initialize(int selectedTab)
    {
        setIsSelected(selectedTab);
        hideOrShowDependingOnIfSelected();

        setToggleButtonsAccordingToConfig();
        UpdateScrollUpDownButtons();

        if (!isSelected)
        {
            return;
        }

        DebugConfigListItem.SetActive(false);

        if (InAppPurchaseManager != null)
        {
            InAppPurchaseManager.ReCheckIAP();
        }

        mouseInput.Activate();
    }

    /// <summary>
    /// SetToggle updates the visual toggle, and the cached field is read separately from the same
    /// key. Off desktop the GPU toggle is left untouched and setGPUPriority stays false, since
    /// ToggleGPUPriority also returns early there.
    /// </summary>
    private void setToggleButtonsAccordingToConfig()
    {
        ConfigManager.SetToggle(logToFileToggle, ConfigManager.C_WRITE_TO_LOG_FILE);
        WriteLogToFile = ConfigManager.GetBool(ConfigManager.C_WRITE_TO_LOG_FILE);
        Logger.Instance.SkipWritingLogToFile = !WriteLogToFile;

        ConfigManager.SetToggle(saveSceneToggle, ConfigManager.C_REMEMBER_SCENE_SETUP);
        saveScene = ConfigManager.GetBool(ConfigManager.C_REMEMBER_SCENE_SETUP);

        ConfigManager.SetToggle(showControlsToggle, ConfigManager.C_SHOW_CONTROLS_WHEN_LOADING_MODEL);
        showControlsWhenLoadingModel = ConfigManager.GetBool(ConfigManager.C_SHOW_CONTROLS_WHEN_LOADING_MODEL);

        if (PlatformHelper.IsDesktop)
        {
            ConfigManager.SetToggle(gpuPriorityToggle, ConfigManager.C_GPU_SET_PRIORITY);
            setGPUPriority = ConfigManager.GetBool(ConfigManager.C_GPU_SET_PRIORITY);
        }
    }

    /// <summary>
    /// Returns the value cached by the last sync or toggle, without reading config again.
    /// </summary>
    public bool ShouldControlsBeShown()
    {
        return showControlsWhenLoadingModel;
    }

    /// <summary>
    /// Desktop drops the smartphone's network server item and smartphones drop the desktop's network
    /// client item; other platforms keep both.
    /// </summary>
    public override void SetPlatformLayout(RuntimePlatform platform)
    {
        if (PlatformHelper.IsDesktop)
        {
            Destroy(NetworkServerListItem);
        }
        else if (PlatformHelper.IsSmartphone)
        {
            Destroy(NetworkClientListItem);
        }
    }

    /// <summary>
    /// Application.Quit has no effect when running inside the Unity editor.
    /// </summary>
    public void QuitApp()
    {
        Debug.Log($"{LOG_TAG} Pressed button to quit app.");
        Application.Quit();
    }

    /// <summary>
    /// Pairs with the mouseInput.Activate call that Initialize makes for the selected tab.
    /// </summary>
    public override void ClosedConfig()
    {
        mouseInput.Deactivate();
    }
}
