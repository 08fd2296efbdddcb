/*
 * Drives the camera tab of the configuration window. At Start it restores three choices from
 * ConfigManager into radio groups: the camera image, the face mask, and behaviour when tracking is
 * lost. Each change handler writes the chosen index back to config and caches it as an enum; the
 * first two also raise cameraConfigChanged so listeners can re-read the getters. When the tab is
 * shown, Initialize toggles preview windows and fills a label from the AR camera manager's current
 * configuration. Picking a camera configuration takes two steps with itemSelectionWindow:
 * ClickedCameraSelectionButton opens the list, and OnItemSelectionEventOver applies the chosen
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using UnityEngine.Events;
using Unity.Collections;
using OpenSee;
using static ConfigManager;

public class ConfigTab_Camera : ConfigWindowTab
{
    /// <summary>
    /// Values are cast straight from stored ints and radio child indices, so the declaration order
    /// (0, 1, 2) must match the order of the buttons in CameraImageShowSettingsGroup.
    /// </summary>
    public enum CameraImageShowSetting
    {
        AlwaysShow,
        NeverShow,
        ShowWhenFaceFound
    }

    /// <summary>
    /// Same index contract as above, for the children of FaceMaskShowSettingsGroup.
    /// </summary>
    public enum FaceMaskShowSetting
    {
        AlwaysShow,
        NeverShow
    }

    public Camera FrontUICamera;
    public ScrollRect scrollRect;
    public Slider slider;
    public Animator ScrollDownAnimator, ScrollUpAnimator;
    public TextMeshProUGUI cameraConfigText;
    public ARCoreSceneController arCoreSceneController;
    public WebcamTrackingConfigItem webcamTrackingConfigItem;
    public ItemSelectionWindow itemSelectionWindow;
    public UnityEvent cameraConfigChanged;
    /// <summary>
    /// Tags this tab's requests to the selection window so OnItemSelectionEventOver can ignore
    /// results that belong to other requests.
    /// </summary>
    readonly string CameraConfigEventID = ItemSelectionWindow.EventID("CameraConfig");

    private CameraImageShowSetting cameraImageShowSetting = CameraImageShowSetting.AlwaysShow;
    public GameObject CameraSettingsCard;
    private FaceMaskShowSetting faceMaskShowSetting = FaceMaskShowSetting.AlwaysShow;
    /// <summary>
    /// Static so GetTrackingLostBehaviour works without an instance; it is shared by all instances
    /// and holds the enum's zero value until ModelTrackingLostBehaviour first runs.
    /// </summary>
    private static TrackingLostBehaviour trackingLostBehaviour;

    public ARCameraManager CameraManager;

    public GameObject CameraImageShowSettingsGroup, FaceMaskShowSettingsGroup, ModelTrackingLostBehaviourSettingsGroup;
    public WebcamShowPoints webcamShowPoints;

    public TobiiControllerUI tobiiUI;

    public GameObject bottomItem, topItem;

    /// <summary>
    /// Each setting is restored in three steps: read the stored index with a default, check the
    /// matching radio child, then run the handler so the cached field and listeners agree with
    /// config.
    /// </summary>
    private void Start()
    {
        int faceMaskShowSetting = ConfigManager.GetInt(ConfigManager.C_SHOW_FACE_MASK, (int)FaceMaskShowSetting.AlwaysShow);
        FaceMaskShowSettingsGroup.ActivateRadioButtonChild(faceMaskShowSetting);
        FaceMaskSettingChanged(faceMaskShowSetting);

        int cameraImageShowSetting = ConfigManager.GetInt(ConfigManager.C_SHOW_CAMERA_IMAGE, (int)CameraImageShowSetting.AlwaysShow);
        CameraImageShowSettingsGroup.ActivateRadioButtonChild(cameraImageShowSetting);
        CameraImageShowSettingChanged(cameraImageShowSetting);

        int trackingLostBehaviour = ConfigManager.GetInt(ConfigManager.C_TRACKING_LOST_BEHAVIOUR, (int)TrackingLostBehaviour.StayAtPoseUntilFaceFoundAgain);
        ModelTrackingLostBehaviourSettingsGroup.ActivateRadioButtonChild(trackingLostBehaviour);
        ModelTrackingLostBehaviour(trackingLostBehaviour);
    }

    public override void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        UpdateScrollUpDownButtons();
        UpdateSliderPosition(newScrollRectPos.y);
    }

    /// <summary>
    /// Desktop only: each arrow is shown while the item at its end of the list is not visible to
    /// FrontUICamera, so both hide once the whole list fits.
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
    /// settingID is the radio child index; it is persisted, cast, and then announced so listeners
    /// can call GetFaceMaskShowSetting.
    /// </summary>
    public void FaceMaskSettingChanged(int settingID)
    {
        ConfigManager.SetInt(ConfigManager.C_SHOW_FACE_MASK, settingID);
        faceMaskShowSetting = (FaceMaskShowSetting)settingID;
        cameraConfigChanged.Invoke();
    }

    public void CameraImageShowSettingChanged(int settingID)
    {
        ConfigManager.SetInt(ConfigManager.C_SHOW_CAMERA_IMAGE, settingID);
        cameraImageShowSetting = (CameraImageShowSetting)settingID;
        cameraConfigChanged.Invoke();
    }

    /// <summary>
    /// Unlike the two display handlers this raises no event; readers use the static getter.
    /// </summary>
    public void ModelTrackingLostBehaviour(int settingID)
    {
        ConfigManager.SetInt(ConfigManager.C_TRACKING_LOST_BEHAVIOUR, settingID);
        trackingLostBehaviour = (TrackingLostBehaviour)settingID;
    }

    public static TrackingLostBehaviour GetTrackingLostBehaviour()
    {
        return trackingLostBehaviour;
    }

    public CameraImageShowSetting GetCameraImageShowSetting()
    {
        return cameraImageShowSetting;
    }

    public FaceMaskShowSetting GetFaceMaskShowSetting()
    {
        return faceMaskShowSetting;
    }

    /// <summary>
    /// Preview windows hear about visibility on every call, selected or not; everything after the
    /// early return runs only for the selected tab.
    /// </summary>
    public override void Initialize(int selectedTab)
    {
        setIsSelected(selectedTab);
        hideOrShowDependingOnIfSelected();

        UpdateScrollUpDownButtons();

        if (tobiiUI != null)
        {
            tobiiUI.SetUIVisible(isSelected);
        }

        if (webcamTrackingConfigItem != null)
        {   
            webcamTrackingConfigItem.TrackingPreviewWindowBecameVisible(isSelected);
            webcamTrackingConfigItem.HandPreviewWindowBecameVisible(isSelected);
        }

        if(!isSelected)
        {
            return;
        }

        webcamShowPoints.MenuOpenedForFirstTime(isSelected);

        // Empty when the AR camera has no active configuration, which setCameraConfigUIText shows
        // as a localized error text.
        XRCameraConfiguration? currentCameraConfig = CameraManager.currentConfiguration;
        setCameraConfigUIText(currentCameraConfig);
    }

    private void setCameraConfigUIText(XRCameraConfiguration? newCameraConfig)
    {
        if(newCameraConfig.HasValue)
        {
            cameraConfigText.text = newCameraConfig.Value.Describe();
        }
        else
        {
            cameraConfigText.text = L.GetString("error_reading_camera_config");
        }
    }

    /// <summary>
    /// Returns without opening anything unless the AR camera subsystem exists and is running.
    /// </summary>
    public void ClickedCameraSelectionButton()
    {
        if(CameraManager == null 
            || CameraManager.subsystem == null 
            || !CameraManager.subsystem.running) 
        {
            return;
        }

        List<ItemSelectionWindowEntry> cameraConfigItems = new();
        string title;
        // The TempJob array is released when the using block ends, so all needed data is copied
        // into entries inside it.
        using(NativeArray<XRCameraConfiguration> cameraConfigurations = CameraManager.GetConfigurations(Allocator.TempJob))
        {
            if(!cameraConfigurations.IsCreated || cameraConfigurations.Length <= 0)
            {
                return;
            }

            // Entries are added in configuration order, so entry i stands for configurations[i];
            // OnItemSelectionEventOver relies on this to map the selected ID back.
            foreach(var cameraConfig in cameraConfigurations)
            {
                ItemSelectionWindowEntry cameraConfigItem = new();
                cameraConfigItem.title = cameraConfig.Describe();
                cameraConfigItem.selectable = true;
                cameraConfigItem.preSelected = false;
                cameraConfigItems.Add(cameraConfigItem);
            }

            var currentCameraConfig = CameraManager.currentConfiguration;
            // Highlights the entry equal to the active configuration; if none matches, the window
            // opens with nothing preselected.
            for(int i = 0; i < cameraConfigurations.Length; i++)
            {
                if(currentCameraConfig.HasValue && currentCameraConfig.Value == cameraConfigurations[i])
                {
                    cameraConfigItems[i].preSelected = true;
                }
            }
        }

        title = L.GetString("select_camera_config");
        itemSelectionWindow.ShowForResult(
            CameraConfigEventID,
            title,
            cameraConfigItems,
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
                true,
                false);
    }

    /// <summary>
    /// Fetches the configuration list again and indexes it with selectedID, e.g. choosing the third
    /// entry gives selectedID 2 and applies configurations[2].
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if(!CameraConfigEventID.Equals(eventID))
        {
            return;
        }

        if(success)
        {
            if(CameraManager == null || CameraManager.subsystem == null || !CameraManager.subsystem.running)
            {
                return;
            }

            using(NativeArray<XRCameraConfiguration> cameraConfigurations = CameraManager.GetConfigurations(Allocator.TempJob))
            {
                // Skips IDs past the end of the freshly fetched list.
                if(selectedID >= cameraConfigurations.Length)
                {
                    return;
                }

                var selectedConfig = cameraConfigurations[selectedID];
                CameraManager.currentConfiguration = selectedConfig;
                setCameraConfigUIText(selectedConfig);
            }
        }
    }

    /// <summary>
    /// The camera settings card is removed on desktop and Android and kept elsewhere.
    /// </summary>
    public override void SetPlatformLayout(RuntimePlatform platform)
    {
        if(PlatformHelper.IsDesktop || PlatformHelper.IsAndroid)
        {
            Destroy(CameraSettingsCard);
        }
    }

    public override void ClosedConfig() {}
}
