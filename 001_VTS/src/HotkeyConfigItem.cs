/*
 * Drives the UI for editing one HotkeyEntry of the current VTubeStudioModel. It lets the user
 * change the entry's action, target, key combo, on-screen button, color, timings and option
 * toggles, and writes each change back into the entry. Most edits write both the entry's string
 * fields and its typed Hotkey mirror, then end in ModelConfigChanged, which refreshes the key
 * combo text and hands the change to the hotkeys tab. Choices that need a list go through
 * ItemSelectionWindow.ShowForResult with an event ID unique to this instance; the result comes
 * back through OnItemSelectionEventOver, which routes it to HotkeyTypeSelected or
 * HotkeyFileSelected. SetFromHotkeyEntry has to run first, because nearly every other method reads
 * vtsModel or hotkeyEntry, and the toggle handlers only save once it has set initialized.
 */
using Lean.Gui;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;

public class HotkeyConfigItem : MonoBehaviour
{
    /// <summary>
    /// Tag passed to Logger.Log for every log line this class writes.
    /// </summary>
    private string DEBUG_TAG = "HotkeyManager";

    public HotkeyManager hotkeyManager;
    public RecordHotkeyWindow recordHotkeyWindow;
    public GestureSelectionWindow gestureWindow;
    public VTubeStudioModelLoader vtsModelLoader;
    public ItemSceneWindow itemSceneWindow;
    public ItemController itemController;

    public Camera UICamera;
    public GameObject MainContent;
    public GameObject MainContentShadow;
    public GameObject HotkeyComboTakenIndicator;
    public ConfigTab_Hotkeys hotkeyTab;
    public TransformController transformController;
    public ScreenColorOverlay colorOverlay;
    public TextMeshProUGUI hotkeyItemName;
    public TMP_InputField hotkeyItemNameInputField;
    public TextMeshProUGUI fileSelectButtonText;
    public Animator hotkeyItemAnimator;
    public BackgroundLoader backgroundLoader;
    public ItemSelectionWindow itemSelectionWindow;

    // Indicators to tell the user what kind of entry this is, firing which hotkey of what key combo would do what
    public TextMeshProUGUI hotkeyTypeText;
    public TextMeshProUGUI hotkeyAnimationText;
    public TextMeshProUGUI hotkeyKeyComboText;

    // Container for the hotkey settings for animations and expressions
    public GameObject hotkeyActivationSettings;

    // Blocker for when firing the hotkey does not have a selectable file attached
    public GameObject fileSelectBlocker;

    // Button to toggle the hotkey activation
    public GameObject hotkeyOnOffButton;

    // Button to toggle the hotkey global state
    public RawImage hotkeyGlobalButton;

    // On-Screen-Hotkey color indicator sprite
    public Image hsvSlider;
    public Image hsvIndicator;

    // Fade in/out time for animations and expressions
    public TMP_InputField fadeSecondsInput;

    // Auto deactivation time for animations and expressions
    public TMP_InputField deactivateAfterSecondsInput;
    public LeanToggle deactivateAfterSecondsToggle;

    // Stop on last frame
    public LeanToggle stopOnLastFrameToggle;

    // Ability to toggle Hotkey deactivation on key up instead of at a timer (only for some exps?)
    public LeanToggle deactivateAfterKeyUpToggle;

    // Ability to toggle loading the model of a saved hotkey at its former position
    public LeanToggle loadAtCurrentModelPositionToggle;

    // Ability to load (or unload) only one, randomly selected item when a scene is toggled (can save performance)
    public LeanToggle randomItemInSceneToggle;

    // Gesture image indicator
    public RawImage leftGestureImage;
    public RawImage rightGestureImage;
    public RawImage gestureActiveImage;
    public GameObject handGestureConfig;

    public InfoWindowNamespace.InfoWindow infoWindow;

    public UIFolderCheckmark folderCheck;

    /// <summary>
    /// Indexed by on-screen button ID minus one. UpdateScreenButtonUI marks the selector at index
    /// ScreenButtonID - 1 as selected, so the selector for ID 1 has to sit at index 0, the one for
    /// ID 2 at index 1, and so on.
    /// </summary>
    public List<OnScreenHotkeySelectionButton> hotkeyButtonSelectors;

    public PostProcessingUICard PostProcessingUI;

    public RectTransform NameInputRectTransform;

    public VerticalLayoutGroup verticalLayoutGroup;

    public RectTransform TwitchButtonRectTransform;
    public RectTransform SoundButtonRectTransform;

    public CanvasGroup TwitchButtonVisibility;
    public CanvasGroup SoundButtonVisibility;

    /// <summary>
    /// Alpha pairs for the Twitch and sound buttons. UpdateTwitchIndicator and UpdateSoundIndicator
    /// use Max when the entry has an active Twitch trigger or active sound, and Min otherwise, so
    /// the button dims instead of disappearing when its feature is off.
    /// </summary>
    private static MinMax TwitchIconOffOnAlpha = new MinMax(0.236681f, 0.873549f);
    private static MinMax SoundIconOffOnAlpha = new MinMax(0.257692f, 0.869846f);

    public TwitchHotkeyTriggerConfig TwitchHotkeyTriggers;

    public SoundHotkeyConfig SoundHotkeyConfigWindow;

    /// <summary>
    /// Set to true only at the end of SetFromHotkeyEntry. The toggle handlers check it, so a toggle
    /// changed while a saved entry is being restored writes into the entry without calling
    /// ModelConfigChanged.
    /// </summary>
    private bool initialized;
    private RectTransform rectTransform;
    /// <summary>
    /// Starts false and is changed only by HideIfOffScreen, so Update does no work until that
    /// method has found the card inside UICamera's view.
    /// </summary>
    private bool isVisible;
    private VTubeStudioModel vtsModel;
    private HotkeyEntry hotkeyEntry;

    /// <summary>
    /// True while the pointer is held on the color slider, from InteractionWithHSVSlider(true)
    /// until InteractionWithHSVSlider(false). Update samples the pointer position each frame only
    /// during that time.
    /// </summary>
    private bool interactingWithHSVSlider;

    /// <summary>
    /// Each list holds the backing values for the rows shown in the last selection window of its
    /// kind, in row order after the leading 'nothing' row. HotkeyFileSelected reads index
    /// selectedID - 1, so a list must not be rebuilt between opening its window and handling that
    /// window's result.
    /// </summary>
    private List<ItemScene> cachedItemScenesForSelection;
    public List<Live2DItemAction> cachedLive2DItemActionsForSelection;
    private List<string> cachedItemSceneGroupsForSelection;

    /// <summary>
    /// Every picker this card can open has its own event ID, built from a prefix plus a fresh Guid
    /// per instance. When several cards exist, OnItemSelectionEventOver therefore reacts only to
    /// results from windows that this card opened.
    /// </summary>
    private string HotkeyTypeSelectionEventID = ItemSelectionWindow.EventID("HotkeyType_" + Guid.NewGuid().ToString());
    private string HotkeyAnimationSelectionEventID = ItemSelectionWindow.EventID("HotkeyAnimation_" + Guid.NewGuid().ToString());
    private string BackgroundHotkeySelectionEventID = ItemSelectionWindow.EventID("HotkeyBackgroundSelection_" + Guid.NewGuid().ToString());
    private string ModelChangeHotkeySelectionEventID = ItemSelectionWindow.EventID("HotkeyVTSModelSelection_" + Guid.NewGuid().ToString());
    private string PostProcessingHotkeySelectionEventID = ItemSelectionWindow.EventID("HotkeyPostProcessingSelection_" + Guid.NewGuid().ToString());
    private string ItemSceneHotkeySelectionEventID = ItemSelectionWindow.EventID("HotkeyItemSceneSelection_" + Guid.NewGuid().ToString());
    private string RemoveAllItemsHotkeySelectionEventID = ItemSelectionWindow.EventID("HotkeyRemoveAllItemsSelection_" + Guid.NewGuid().ToString());
    private string ReloadMicTypeSelectionEventID = ItemSelectionWindow.EventID("ReloadMicTypeSelection_" + Guid.NewGuid().ToString());
    private string ToggleTrackerTypeSelectionEventID = ItemSelectionWindow.EventID("ToggleTrackerTypeSelection_" + Guid.NewGuid().ToString());
    private string ToggleTwitchFeatureTypeSelectionEventID = ItemSelectionWindow.EventID("ToggleTwitchFeatureTypeSelection_" + Guid.NewGuid().ToString());
    private string WebItemActionTypeSelectionEventID = ItemSelectionWindow.EventID("WebItemActionTypeSelection_" + Guid.NewGuid().ToString());
    private string Live2DItemActionSelectionEventID = ItemSelectionWindow.EventID("Live2DItemActionSelection_" + Guid.NewGuid().ToString());

    /// <summary>
    /// Filled by UpdateHotkeyTakenIndicator with the other entries whose key triggers match this
    /// one. WarnHotkeyComboTaken reads it later to list their names.
    /// </summary>
    private List<HotkeyEntry> otherEntriesWithSameTriggers = new List<HotkeyEntry>();

    private void Start()
    {
        // Cached for HideIfOffScreen, which tests this RectTransform against UICamera.
        rectTransform = transform as RectTransform;

        // Hand gestures are not configured on smartphones. The config block is hidden here,
        // SetFromHotkeyEntry skips gesture sanitizing, and HotkeyGestureConfigButtonClicked shows
        // a notice instead of opening the gesture window.
        if (PlatformHelper.IsSmartphone) {
            handGestureConfig.SetActive(false);
        }
    }

    private void Update()
    {
        if (!isVisible) {
            return;
        }

        // Only a drag on the color slider needs per-frame work. Without one, Update returns after
        // this check.
        if (interactingWithHSVSlider) {
            Vector2 positionOnImage01 = default;
            ImageClickPositionHelper.GetPositionOnImage01(hsvSlider, Input.mousePosition, out positionOnImage01);
            // Maps the pointer's horizontal position on the slider image (0 to 1) to a hue,
            // shifted left by 0.04 and clamped to 0..1. Example: x = 0.54 gives hue 0.5, which
            // HSVToRGB turns into full-saturation cyan (0, 1, 1). Any x below 0.052 gives a hue
            // under 0.012 and is replaced by white just below, so the far left of the slider
            // selects white.
            float percent = Mathf.Clamp01(positionOnImage01.x - 0.04f);
            var color = Color.HSVToRGB(percent, 1, 1);
            if (percent < 0.012f) {
                color = Color.white;
            }
            // The color is written to the indicator and the entry every frame while dragging. The
            // save happens only once, on release, in InteractionWithHSVSlider.
            hsvIndicator.color = color;
            hotkeyEntry.OnScreenHotkeyColor = color;
        }
    }

    private void Awake()
    {
        // Buttons for features this platform lacks are destroyed before the init calls below.
        // Those init calls return early in the same cases, so they never touch a destroyed object.
        if (!PlatformHelper.SupportsTwitch && TwitchButtonRectTransform != null) {
            Destroy(TwitchButtonRectTransform.gameObject);
        }
        if (!PlatformHelper.SupportsSound && SoundButtonRectTransform!= null) {
            Destroy(SoundButtonRectTransform.gameObject);
        }

        // Each supported feature's init shrinks the name field by 120 units to make room for its
        // button. With both Twitch and sound supported, the field loses 240 units in total.
        initTwitchHotkeyInteraction();
        initSoundSettings();
    }

    internal bool HideIfOffScreen()
    {
        // Shows or hides the card's main content and shadow depending on whether this
        // RectTransform is inside UICamera's view. The result is stored for Update and also
        // returned to the caller.
        isVisible = rectTransform.IsVisibleFrom(UICamera);
        SetEnabled(isVisible);
        return isVisible;
    }

    private void SetEnabled(bool setEnabled)
    {
        MainContent.SetActive(setEnabled);
        MainContentShadow.SetActive(setEnabled);
    }

    /// <summary>
    /// Binds this card to a model and an entry, then builds the UI. With newHotkey the entry gets a
    /// fresh Hotkey and ID, is registered with the HotkeyManager and is saved through
    /// ModelConfigChanged. Otherwise every field shown is read back from the stored entry and
    /// ModelConfigChanged is not called. Both paths end by setting initialized.
    /// </summary>
    internal void SetFromHotkeyEntry(VTubeStudioModel vtsModel, HotkeyEntry hotkeyEntry, bool newHotkey)
    {
        this.vtsModel = vtsModel;
        this.hotkeyEntry = hotkeyEntry;
        if (newHotkey) {
            this.hotkeyTypeText.text = string.Empty;
            this.hotkeyAnimationText.text = string.Empty;
            this.hotkeyKeyComboText.text = string.Empty;
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
            // The typed Hotkey and the entry get the same generated ID, keeping the two in step
            // like every other mirrored field in this class.
            hotkeyEntry.Hotkey = new Hotkey();
            hotkeyEntry.HotkeyID = VTubeStudioModelLoader.GenerateHotkeyID();
            hotkeyEntry.Hotkey.HotkeyID = hotkeyEntry.HotkeyID;
            hotkeyEntry.Minimized = false;
            leftGestureImage.enabled = false;
            rightGestureImage.enabled = false;
            gestureActiveImage.enabled = false;

            this.hotkeyManager.AddHotkey(hotkeyEntry);
            UpdateScreenButtonUI();
            UpdateFolderState();
            ModelConfigChanged();
            notifyAllThatHotkeyTriggerHadChanged();
            this.initialized = true;
        }
        else {
            // Copies Hotkey.ScreenButtonID over Triggers.ScreenButton, so both hold the same
            // number before the selector UI is built from them.
            SetScreenButtonId(hotkeyEntry.Hotkey.ScreenButtonID);
            UpdateScreenButtonUI();
            
            this.hotkeyItemNameInputField.text = hotkeyEntry.Name;
            this.hotkeyItemName.text = hotkeyEntry.Name;

            // The indicator shows the stored color through ColorHelper.GetFullAlphaColor. The
            // entry's own stored color is left as it is.
            this.hsvIndicator.color = ColorHelper.GetFullAlphaColor(hotkeyEntry.OnScreenHotkeyColor);

            // fromUI is false, so these two calls only sanitize and display the stored seconds
            // values without logging or saving. An out-of-range stored value is still clamped and
            // written back into the entry; for example, a stored fade of 5 becomes 2.
            ChangedDeactivateAfterSecondsValue(hotkeyEntry.DeactivateAfterSecondsAmount.ToString(), false);
            ChangedFadeInOutValue(hotkeyEntry.FadeSecondsAmount.ToString(), false);
            // If LeanToggle.Set runs the toggle handlers, they only write into the entry, because
            // on the first bind initialized is still false and their ModelConfigChanged calls are
            // skipped.
            deactivateAfterKeyUpToggle.Set(hotkeyEntry.DeactivateAfterKeyUp);
            loadAtCurrentModelPositionToggle.Set(hotkeyEntry.LoadModelSettings.LoadAtCurrentPosition);
            deactivateAfterSecondsToggle.Set(hotkeyEntry.DeactivateAfterSeconds);
            stopOnLastFrameToggle.Set(hotkeyEntry.StopsOnLastFrame);
            randomItemInSceneToggle.Set(hotkeyEntry.OnlyLoadOneRandomItem);
            // Only a minimized entry sets the animator flag. A non-minimized entry leaves the
            // animator as it is.
            if (hotkeyEntry.Minimized) {
                hotkeyItemAnimator.SetBool("minimize", true);
            }

            // Each branch matches the stored Action string against an enum name. It sets the type
            // label, the target button label, whether the target button is blocked, the displayed
            // target, and which option toggles are visible. HotkeyTypeSelected applies its own
            // layouts for the same actions when the user picks a type, so a layout change here has
            // a counterpart there.
            if (hotkeyEntry.Action.Equals(HotkeyAction.TriggerAnimation.ToString())) {
                this.hotkeyTypeText.text = L.GetString("play_one_time_animation");
                this.fileSelectButtonText.text = L.GetString("hotkey_anim_b");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(true);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(true);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(true);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ChangeIdleAnimation.ToString())) {
                this.hotkeyTypeText.text = L.GetString("change_idle_motion");
                this.fileSelectButtonText.text = L.GetString("hotkey_anim_b");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ToggleExpression.ToString())) {
                this.hotkeyTypeText.text = L.GetString("change_expression");
                 this.fileSelectButtonText.text = L.GetString("hotkey_expression_b");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(true);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(true);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(true);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ToggleItemScene.ToString())) {
                this.hotkeyTypeText.text = L.GetString("change_item_scene");
                this.fileSelectButtonText.text = L.GetString("item_scene_b");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(true);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(true);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(true);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.RemoveAllExpressions.ToString())) {
                this.hotkeyTypeText.text = L.GetString("remove_all_expressions");
                 this.fileSelectButtonText.text = "";
                // Actions without a target (remove all expressions, reload textures, random
                // workshop item, calibrate cam, screenshot, Live2D editor API) turn on
                // fileSelectBlocker and clear the button label.
                this.fileSelectBlocker.SetActive(true);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.RemoveAllItems.ToString())) {
                this.hotkeyTypeText.text = L.GetString("remove_all_items_from_scene");
                this.fileSelectButtonText.text = L.GetString("item_group_name");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                // An empty group name means the hotkey clears every group, so the localized
                // 'remove all groups' label is shown instead of a blank. HotkeyFileSelected stores
                // an empty File when the 'nothing' row is chosen for this action.
                this.hotkeyAnimationText.text = hotkeyEntry.File == null || hotkeyEntry.File.IsNullOrEmptyOrWhitespace() ? L.GetString("remove_all_groups") : hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ReloadTextures.ToString())) {
                this.hotkeyTypeText.text = L.GetString("reload_textures");
                 this.fileSelectButtonText.text = "";
                this.fileSelectBlocker.SetActive(true);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.DownloadRandomWorkshopItem.ToString())) {
                this.hotkeyTypeText.text = L.GetString("load_random_workshop_item_hotkey_b");
                 this.fileSelectButtonText.text = "";
                this.fileSelectBlocker.SetActive(true);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.MoveModel.ToString())) {
                this.hotkeyTypeText.text = L.GetString("move_model_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("record_current_position_for_hotkey");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(true);
                // Move-model hotkeys display the stored Position rather than File. Their target
                // button records the current model position in HotkeyAnimationButtonClicked.
                this.hotkeyAnimationText.text = hotkeyEntry.Position.ToString();
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.LoadEffectPreset.ToString())) {
                this.hotkeyTypeText.text = L.GetString("load_effect_preset_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("record_curr_post_processing_for_hotkey");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(true);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(true);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ScreenColorOverlay.ToString())) {
                this.hotkeyTypeText.text = L.GetString("screen_overlay_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("record_current_overlay_setting");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                // Displays the stored ColorOverlay rather than File.
                this.hotkeyAnimationText.text = hotkeyEntry.ColorOverlay.ToString();
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ChangeBackground.ToString())) {
                this.hotkeyTypeText.text = L.GetString("change_background_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("choose_background_hotkey_button");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ReloadMicrophone.ToString())) {
                this.hotkeyTypeText.text = L.GetString("reload_microphone_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                // File holds 'RELOAD' or 'ONOFF' as written by HotkeyFileSelected, and
                // LipsyncHelper.IsReloadMicHotkey decides which of the two labels is shown.
                this.hotkeyAnimationText.text = LipsyncHelper.IsReloadMicHotkey(hotkeyEntry.File) ? L.GetString("reload_mic") : L.GetString("generic_toggle_on_off");
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ChangeVTSModel.ToString())) {
                this.hotkeyTypeText.text = L.GetString("change_vts_model_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("choose_model_hotkey_button");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                // ChangeVTSModel is the only action in this chain that shows the
                // load-at-current-position toggle.
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(true);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.CalibrateCam.ToString())) {
                this.hotkeyTypeText.text = L.GetString("calibrate_cam_hotkey_action");
                 this.fileSelectButtonText.text = "";
                this.fileSelectBlocker.SetActive(true);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = "";
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.TakeScreenshot.ToString())) {
                this.hotkeyTypeText.text = L.GetString("take_screenshot_hotkey_action");
                 this.fileSelectButtonText.text = "";
                this.fileSelectBlocker.SetActive(true);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = "";
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ToggleLive2DEditorAPI.ToString())) {
                this.hotkeyTypeText.text = L.GetString("live2d_editor_api_hotkey_action");
                this.fileSelectButtonText.text = "";
                this.fileSelectBlocker.SetActive(true);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = "";
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ExecuteItemAction.ToString())) {
                this.hotkeyTypeText.text = L.GetString("live2d_item_action_long");
                this.fileSelectButtonText.text = L.GetString("live2d_item_action_short");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                // File holds the raw entry that HotkeyFileSelected stored from
                // Live2DItemAction.GetRawEntry. Here it is parsed back only to get its display
                // text.
                this.hotkeyAnimationText.text = new Live2DItemAction(hotkeyEntry.File).GetTextToShowOnUI();
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ArtMeshColorPreset.ToString())) {
                this.hotkeyTypeText.text = L.GetString("model_color_preset_mult_screen");
                this.fileSelectButtonText.text = L.GetString("record_current_overlay_setting");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(true);
                // The label is built from the stored screen/multiply preset rather than from File.
                this.hotkeyAnimationText.text = Live2DModelColorController.GetUITextForScreenMultiplyOverlayPresetHotkey(hotkeyEntry.ColorScreenMultiplyPreset);
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ToggleTracker.ToString())) {
                this.hotkeyTypeText.text = L.GetString("toggle_camera_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);

                // File is trimmed and lowercased, then compared with the enum names ignoring case,
                // so ' TOGGLEUSB ' matches ToggleUSB. Null, empty, 'ToggleWebcam' and any unknown
                // value all show the PC webcam label.
                var filePath = hotkeyEntry.File == null ? "" : hotkeyEntry.File.TrimAndLower();
                if (filePath.Equals(TrackerToggleType.ToggleUSB.ToString(), StringComparison.OrdinalIgnoreCase)) {
                    this.hotkeyAnimationText.text = "USB";
                }
                else if (filePath.Equals(TrackerToggleType.ToggleWiFi.ToString(), StringComparison.OrdinalIgnoreCase)) {
                    this.hotkeyAnimationText.text = "WiFi";
                }
                else {
                    this.hotkeyAnimationText.text = L.GetString("pc_webcam_settings");
                }

                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ToggleTwitchFeature.ToString())) {
                this.hotkeyTypeText.text = L.GetString("toggle_twitch_feature_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                // File is parsed into a TwitchFeatureToggleType and shown by its localized name.
                this.hotkeyAnimationText.text = HotkeyStringHelper.GetLocalizedTwitchToggleType(HotkeyStringHelper.ParseTwitchToggleType(hotkeyEntry.File));
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.WebItemAction.ToString())) {
                this.hotkeyTypeText.text = L.GetString("web_item_action_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(HotkeyStringHelper.ParseWebItemHotkeyActionType(hotkeyEntry.File));
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else if (hotkeyEntry.Action.Equals(HotkeyAction.ToggleModelSound.ToString())) {
                this.hotkeyTypeText.text = L.GetString("toggle_model_sound_hotkey_action");
                this.fileSelectButtonText.text = L.GetString("toggle_model_sound_record_volume");
                this.fileSelectBlocker.SetActive(false);
                this.hotkeyActivationSettings.SetActive(false);
                // File stores the model volume recorded by HotkeyAnimationButtonClicked as a
                // number string, and it is parsed back here to build the label.
                var volume = HotkeyStringHelper.ParseSoundVolumeFromFile(hotkeyEntry.File);
                this.hotkeyAnimationText.text = HotkeyStringHelper.GetLocalizedSoundVolumeText(volume);
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }
            else {
                this.hotkeyTypeText.text = "";
                this.hotkeyActivationSettings.SetActive(false);
                this.hotkeyAnimationText.text = hotkeyEntry.File;
                this.stopOnLastFrameToggle.gameObject.SetActive(false);
                this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
                this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
                this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
                this.randomItemInSceneToggle.gameObject.SetActive(false);
            }

            // With the layout set, the key combo text and the ON/OFF and global buttons are
            // rebuilt from the entry. SetHotkeyActiveOnUI and SetHotkeyGlobalOnUI also write their
            // value into the entry, which here is the value just read from it.
            updateShownHotkeyKeyComboStringOnUI();
            SetHotkeyActiveOnUI(hotkeyEntry.IsActive);
            SetHotkeyGlobalOnUI(hotkeyEntry.IsGlobal);

            if (!PlatformHelper.IsSmartphone) {
                // The gesture settings are sanitized before UpdateGestureImages reads
                // GestureLeftImpl and GestureRightImpl from them.
                HandGestureDetector.SanitizeGesture(hotkeyEntry.HandGestureSettings);
                UpdateGestureImages();
            }

            // Colors the target text as valid or invalid according to whether the stored target
            // still exists. The tab is then told about the triggers without ModelConfigChanged
            // being called.
            IndicateMissingFile();
            notifyAllThatHotkeyTriggerHadChanged();
            UpdateFolderState();
            this.initialized = true;
        }
    }

    /// <summary>
    /// Shows a gesture icon for a side only when that side has a gesture with an icon, and shows
    /// the active marker according to the gesture settings.
    /// </summary>
    public void UpdateGestureImages()
    {
        var gestureLeftImpl = hotkeyEntry.HandGestureSettings.GestureLeftImpl;
        var gestureRightImpl = hotkeyEntry.HandGestureSettings.GestureRightImpl;
        var gestureLeft = gestureLeftImpl == null ? null : gestureLeftImpl.GetGestureIcon();
        var gestureRight = gestureRightImpl == null ? null : gestureRightImpl.GetGestureIcon();

        leftGestureImage.enabled = gestureLeft != null;
        rightGestureImage.enabled = gestureRight != null;
        gestureActiveImage.enabled = hotkeyEntry.HandGestureSettings.Active;

        if (gestureLeft != null) {
            leftGestureImage.texture = gestureLeft;
        }
        if (gestureRight != null) {
            rightGestureImage.texture = gestureRight;
        }
        // When both sides hold gestures that compare equal and that gesture is BothHandsOnly, the
        // right icon is hidden, so a two-handed gesture appears once, on the left.
        if (gestureLeftImpl == gestureRightImpl && gestureLeftImpl != null && gestureLeftImpl.GetGestureType() == HandGestureType.BothHandsOnly) {
            rightGestureImage.enabled = false;
        }
    }

    /// <summary>
    /// Rebuilds the on-screen button picker. Each selector whose ButtonID appears as
    /// Triggers.ScreenButton on any hotkey of the model is marked not selectable, the others are
    /// deselected, and this entry's own button, if it has one, is finally marked selected.
    /// </summary>
    public void UpdateScreenButtonUI()
    {
        var screenButtonIDsAlreadyTaken = new List<int>();
        foreach (var entry in vtsModel.ModelJSON.Hotkeys) {
            // Entries without a button contribute -1, which matches no selector unless a
            // selector's ButtonID is -1.
            screenButtonIDsAlreadyTaken.Add(entry.Triggers.ScreenButton);
        }

        for (int i = 0; i < hotkeyButtonSelectors.Count; i++) {
            var curr = hotkeyButtonSelectors[i];
            var isFree = !screenButtonIDsAlreadyTaken.Contains(curr.ButtonID);
            curr.SetState(isFree ? OnScreenHotkeySelectionButton.OnScreenHotkeySelectionButtonState.Deselected : OnScreenHotkeySelectionButton.OnScreenHotkeySelectionButtonState.NotSelectable);
        }

        // -1 means no button. IDs are 1-based, so ID 3 selects hotkeyButtonSelectors[2]. If this
        // entry's own ID was in the taken list above, this line overrides the not-selectable state
        // the loop gave it.
        if (hotkeyEntry.Hotkey.ScreenButtonID != -1) {
            hotkeyButtonSelectors[hotkeyEntry.Hotkey.ScreenButtonID - 1].SetState(OnScreenHotkeySelectionButton.OnScreenHotkeySelectionButtonState.Selected);
        }

        UpdateHeightBasedOnOnScreenButtonOnOffState();
    }

    /// <summary>
    /// Every button change goes through here, so Hotkey.ScreenButtonID and Triggers.ScreenButton
    /// always change together.
    /// </summary>
    private void SetScreenButtonId(int id)
    {
        hotkeyEntry.Hotkey.ScreenButtonID = id;
        hotkeyEntry.Triggers.ScreenButton = id;
    }

    /// <summary>
    /// Clicking the entry's current number clears it to -1. Clicking a number that no hotkey in the
    /// model uses assigns it. Clicking a number already used by any hotkey leaves the entry
    /// unchanged. Example: with this entry on 2 and another on 5, clicking 2 gives -1, clicking 4
    /// gives 4, and clicking 5 keeps 2. Every card's button UI is refreshed in all three cases.
    /// </summary>
    public void SelectedNumberForOnScreenButton(int number)
    {
        var wasSelected = hotkeyEntry.Hotkey.ScreenButtonID == number;

        var screenButtonIDsUsedByOthers = new List<int>();
        foreach (var entry in vtsModel.ModelJSON.Hotkeys) {
            screenButtonIDsUsedByOthers.Add(entry.Triggers.ScreenButton);
        }

        if (wasSelected) {
            SetScreenButtonId(-1);
        }
        else if (!screenButtonIDsUsedByOthers.Contains(number)) {
            SetScreenButtonId(number);
        }

        hotkeyTab.UpdateAllHotkeyButtonUIs();
    }

    public HotkeyEntry GetHotkeyEntry()
    {
        return hotkeyEntry;
    }

    /// <summary>
    /// Starts the hide animation and removes the entry from the manager for this model. Passing
    /// notifyDeleted as false skips ModelConfigChanged and leaves any follow-up to the caller.
    /// </summary>
    internal void DeleteHotkeyConfigItem(bool notifyDeleted = true)
    {
        this.hotkeyItemAnimator.SetBool("show", false);
        this.hotkeyManager.RemoveHotkey(hotkeyEntry, vtsModel);

        if (notifyDeleted) {
            ModelConfigChanged();
        }
    }

    /// <summary>
    /// Common end of edits. It refreshes the shown key combo and tells the tab the trigger changed,
    /// cancels any Twitch cooldown for this entry through the TwitchHotkeyTriggerConfig singleton
    /// when Twitch is supported, and finally calls the tab's ModelConfigChanged.
    /// </summary>
    private void ModelConfigChanged()
    {
        notifyAllThatHotkeyTriggerHadChanged();
        if (PlatformHelper.SupportsTwitch) {
            SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance().HotkeyChanged_CancelCooldown(hotkeyEntry);
        }
        this.hotkeyTab.ModelConfigChanged();
    }

    /// <summary>
    /// Routes a finished selection window back into this card. Cancelled or failed selections are
    /// dropped. IDs that belong to other cards fall through to the final return without any change.
    /// </summary>
    internal void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (!success) {
            return;
        }

        if (eventID.Equals(HotkeyTypeSelectionEventID)) {
            HotkeyTypeSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(HotkeyAnimationSelectionEventID)) {
            // Every target picker ends in HotkeyFileSelected, which reads the row index according
            // to the entry's current action, not according to which event ID arrived.
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(BackgroundHotkeySelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(ModelChangeHotkeySelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(PostProcessingHotkeySelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(ItemSceneHotkeySelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(RemoveAllItemsHotkeySelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(ReloadMicTypeSelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(ToggleTrackerTypeSelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(ToggleTwitchFeatureTypeSelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(WebItemActionTypeSelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else if (eventID.Equals(Live2DItemActionSelectionEventID)) {
            HotkeyFileSelected(selectedID, selectedString);
        }
        else 
        {
            return;
        }
        
        // Runs after the handler's own ModelConfigChanged, so for an accepted selection the tab's
        // ModelConfigChanged is called twice.
        this.hotkeyTab.ModelConfigChanged();
    }

    /// <summary>
    /// Callback from RecordHotkeyWindow.GetKeyCombo. On Done, the first three recorded keys go into
    /// slots 1 to 3 of both Triggers (as strings) and Hotkey (typed). Slots without a key are
    /// cleared to an empty string and 0, and keys past the third are ignored. Example: recording
    /// two keys fills slots 1 and 2 and clears slot 3. Other results leave the triggers as they
    /// were, but ModelConfigChanged still runs.
    /// </summary>
    private void doneRecordingHotkey(RecordHotkeyWindow.HotkeyRecordResult result, List<RestrictedRawKey> keys)
    {
        if (result == RecordHotkeyWindow.HotkeyRecordResult.Done) {
            if (keys.Count >= 1) {
                var key = keys[0];
                hotkeyEntry.Triggers.Trigger1 = key.ToString();
                hotkeyEntry.Hotkey.Trigger1 = key;
            }
            else {
                hotkeyEntry.Triggers.Trigger1 = string.Empty;
                hotkeyEntry.Hotkey.Trigger1 = 0;
            }
            if (keys.Count >= 2) {
                var key = keys[1];
                hotkeyEntry.Triggers.Trigger2 = key.ToString();
                hotkeyEntry.Hotkey.Trigger2 = key;
            }
            else {
                hotkeyEntry.Triggers.Trigger2 = string.Empty;
                hotkeyEntry.Hotkey.Trigger2 = 0;
            }
            if (keys.Count >= 3) {
                var key = keys[2];
                hotkeyEntry.Triggers.Trigger3 = key.ToString();
                hotkeyEntry.Hotkey.Trigger3 = key;
            }
            else {
                hotkeyEntry.Triggers.Trigger3 = string.Empty;
                hotkeyEntry.Hotkey.Trigger3 = 0;
            }
        }

        ModelConfigChanged();
    }

    /// <summary>
    /// Turns a row index and title from a selection window into the File value for the entry's
    /// current action, shows a label for it, then saves and revalidates. selectedID counts list
    /// rows, so its meaning depends on what HotkeyAnimationButtonClicked put into the list for this
    /// action.
    /// </summary>
    private void HotkeyFileSelected(int selectedID, string selectedAnimationName)
    {
        bool isAnimationSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ChangeIdleAnimation || this.hotkeyEntry.Hotkey.Action == HotkeyAction.TriggerAnimation;
        bool isExpressionSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleExpression;
        bool isItemSceneSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleItemScene;
        bool isReloadMicSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ReloadMicrophone;
        bool isToggleTrackerSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleTracker;
        bool isTwitchSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleTwitchFeature;
        bool isWebItemSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.WebItemAction;
        bool isRemoveAllItemsSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.RemoveAllItems;
        bool isBackgroundChangeSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ChangeBackground;
        bool isModelLoadSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ChangeVTSModel;
        bool isLive2DItemAction = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ExecuteItemAction;
        bool isPostProcessingSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.LoadEffectPreset;
        string newValue = "";
        string optionalModifiedName = null;

        // The tracker list has no leading 'nothing' row: index 0 is the webcam, 1 is WiFi, and any
        // other index is USB.
        if (isToggleTrackerSelection) {
            if (selectedID == 0) {
                newValue = TrackerToggleType.ToggleWebcam.ToString();
                optionalModifiedName = L.GetString("pc_webcam_settings");
            }
            else if (selectedID == 1) {
                newValue = TrackerToggleType.ToggleWiFi.ToString();
                optionalModifiedName = "WiFi";
            }
            else {
                newValue = TrackerToggleType.ToggleUSB.ToString();
                optionalModifiedName = "USB";
            }
        }
        else if (isWebItemSelection) {
            // The row index is cast straight to WebItemActionType. Its string form is stored and
            // its localized name is shown.
            var actionTypeSelection = (WebItemActionType)selectedID;
            newValue = HotkeyStringHelper.WebItemHotkeyActionTypeToString(actionTypeSelection);
            optionalModifiedName = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(actionTypeSelection);
        }
        else if (isTwitchSelection) {
            // The row index is cast straight to TwitchFeatureToggleType, stored in string form and
            // shown by its localized name.
            var toggleTypeSelection = (TwitchFeatureToggleType)selectedID;
            newValue = HotkeyStringHelper.TwitchFeatureToggleTypeToString(toggleTypeSelection);
            optionalModifiedName = HotkeyStringHelper.GetLocalizedTwitchToggleType(toggleTypeSelection);
        }
        else if (isReloadMicSelection) {
            // The mic list has no 'nothing' row either. Index 0 stores 'RELOAD' and any other
            // index stores 'ONOFF'; SetFromHotkeyEntry reads the value back through
            // LipsyncHelper.IsReloadMicHotkey.
            if (selectedID == 0) {
                newValue = "RELOAD";
                optionalModifiedName = L.GetString("reload_mic");
            }
            else {
                newValue = "ONOFF";
                optionalModifiedName = L.GetString("generic_toggle_on_off");
            }
        }
        else if (isLive2DItemAction) {
            // Row 0 is the 'nothing' row and clears the action. Row n maps to
            // cachedLive2DItemActionsForSelection[n - 1], which was filled in the same order as
            // the rows after 'nothing'. The action's raw entry is stored and its UI text is shown.
            if (selectedID == 0) {
                newValue = string.Empty;
                optionalModifiedName = string.Empty;
            }
            else {
                var actionFromSelection = this.cachedLive2DItemActionsForSelection[selectedID - 1];
                newValue = actionFromSelection.GetRawEntry();
                optionalModifiedName = actionFromSelection.GetTextToShowOnUI();
            }
        }
        else {
            if (selectedID == 0) { // "None" selection
                // Choosing 'nothing' leaves newValue empty, and with optionalModifiedName still
                // null the target shows blank. RemoveAllItems is the exception: empty means every
                // group, and it gets that label.
                if (isRemoveAllItemsSelection) {
                    optionalModifiedName = L.GetString("remove_all_groups");
                }
            }
            else {
                if (isAnimationSelection) {
                    // The list showed names without extensions, so the extension is added back.
                    // Picking 'Idle' for an animation stores 'Idle.motion3.json', and picking
                    // 'Smile' for an expression stores 'Smile.exp3.json'.
                    newValue = selectedAnimationName + ".motion3.json";
                }
                else if (isExpressionSelection) {
                    newValue = selectedAnimationName + ".exp3.json";
                }
                else if (isBackgroundChangeSelection) {
                    newValue = selectedAnimationName;
                }
                else if (isModelLoadSelection) {
                    newValue = selectedAnimationName;
                }
                else if (isItemSceneSelection) {
                    // Scenes and groups come from the caches filled when the list was opened, so
                    // the stored value is the scene name or group name, not the formatted row
                    // title.
                    newValue = this.cachedItemScenesForSelection[selectedID - 1].SceneName;
                }
                else if (isRemoveAllItemsSelection) {
                    newValue = this.cachedItemSceneGroupsForSelection[selectedID - 1];
                }
                else if (isPostProcessingSelection) {
                    newValue = selectedAnimationName;
                }
            }
        }

        // The label uses the friendly name when one was set and the raw stored value otherwise.
        // File is then written to both the entry and its Hotkey mirror.
        this.hotkeyAnimationText.text = optionalModifiedName == null ? newValue : optionalModifiedName;

        hotkeyEntry.File = newValue;
        hotkeyEntry.Hotkey.File = newValue;

        UpdateFolderState();

        ModelConfigChanged();
        IndicateMissingFile();
    }

    /// <summary>
    /// Applies an action type chosen in the list from HotkeyTypeButtonClicked. The row index is
    /// cast directly to HotkeyAction, so row N stores action value N. Picking a different type
    /// clears File and Position in the entry and its mirror, while picking the same type again
    /// keeps them.
    /// </summary>
    private void HotkeyTypeSelected(int selectedHotkeyTypeOffsetID, string selectedHotkeyTypeName)
    {
        var hotkeyEntrySelected = (HotkeyAction)selectedHotkeyTypeOffsetID;

        this.hotkeyTypeText.text = selectedHotkeyTypeName;
        if (hotkeyEntrySelected != this.hotkeyEntry.Hotkey.Action) {
            this.hotkeyEntry.File = "";
            this.hotkeyEntry.Hotkey.File = "";
            this.hotkeyAnimationText.text = "";
            this.hotkeyEntry.Position = new ModelPosition();
            this.hotkeyEntry.Hotkey.Position = hotkeyEntry.Position;
        }
        hotkeyEntry.Action = hotkeyEntrySelected.ToString();
        hotkeyEntry.Hotkey.Action = hotkeyEntrySelected;

        // Each branch sets the target button and the option toggles that apply to the new type,
        // using the HotkeyAction extension checks. Idle animations hide the activation settings,
        // stop-on-last-frame and timer toggles that one-shot animations show.
        if (hotkeyEntrySelected.IsAnyAnim())
        {
            this.fileSelectButtonText.text = L.GetString("hotkey_anim_b");
            this.fileSelectBlocker.SetActive(false);
            var idleAnim = hotkeyEntrySelected.IsIdleAnim();
            this.hotkeyActivationSettings.SetActive(!idleAnim);
            this.stopOnLastFrameToggle.gameObject.SetActive(!idleAnim);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(!idleAnim);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsExp())
        {
            this.fileSelectButtonText.text = L.GetString("hotkey_expression_b");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(true);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(true);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(true);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsPositionChange())
        {
            this.fileSelectButtonText.text = L.GetString("record_current_position_for_hotkey");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(true);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsScreenOverlayChange())
        {
            this.fileSelectButtonText.text = L.GetString("record_current_overlay_setting");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        } else if (hotkeyEntrySelected.IsArtMeshColorPreset()) {
            this.fileSelectButtonText.text = L.GetString("record_current_overlay_setting");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(true);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsBackgroundChange()) {
            this.fileSelectButtonText.text = L.GetString("choose_background_hotkey_button");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsModelLoadHotkey()) {
            this.fileSelectButtonText.text = L.GetString("choose_model_hotkey_button");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(true);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsItemScene()) {
            this.fileSelectButtonText.text = L.GetString("item_scene_b");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(true);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(true);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(true);
        } else if (hotkeyEntrySelected.IsPostProcessingEffectPreset()) {
            this.fileSelectButtonText.text = L.GetString("record_curr_post_processing_for_hotkey");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(true);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(true);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsRemoveAllItemsFromScene()) {
            this.fileSelectButtonText.text = L.GetString("item_group_name");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            // If the type just changed, File was cleared above, so this shows the 'remove all
            // groups' label.
            this.hotkeyAnimationText.text = hotkeyEntry.File == null || hotkeyEntry.File.IsNullOrEmptyOrWhitespace() ? L.GetString("remove_all_groups") : hotkeyEntry.File;
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsReloadMicrophone()) {
            this.hotkeyTypeText.text = L.GetString("reload_microphone_hotkey_action");
            this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.hotkeyAnimationText.text = LipsyncHelper.IsReloadMicHotkey(hotkeyEntry.File) ? L.GetString("reload_mic") : L.GetString("generic_toggle_on_off");
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsToggleTracker()) {
            this.hotkeyTypeText.text = L.GetString("toggle_camera_hotkey_action");
            this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            // Same label rules as in SetFromHotkeyEntry. After a type change File is empty, so the
            // webcam label is shown.
            var filePath = hotkeyEntry.File == null ? "" : hotkeyEntry.File.TrimAndLower();
            if (filePath.Equals(TrackerToggleType.ToggleUSB.ToString(), StringComparison.OrdinalIgnoreCase)) {
                this.hotkeyAnimationText.text = "USB";
            }
            else if (filePath.Equals(TrackerToggleType.ToggleWiFi.ToString(), StringComparison.OrdinalIgnoreCase)) {
                this.hotkeyAnimationText.text = "WiFi";
            }
            else {
                this.hotkeyAnimationText.text = L.GetString("pc_webcam_settings");
            }

            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsToggleTwitchFeature()) {
            this.hotkeyTypeText.text = L.GetString("toggle_twitch_feature_hotkey_action");
            this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.hotkeyAnimationText.text = HotkeyStringHelper.GetLocalizedTwitchToggleType(HotkeyStringHelper.ParseTwitchToggleType(hotkeyEntry.File));
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsWebItemAction()) {
            this.hotkeyTypeText.text = L.GetString("web_item_action_hotkey_action");
            this.fileSelectButtonText.text = L.GetString("hotkey_action_simple");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.hotkeyAnimationText.text = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(HotkeyStringHelper.ParseWebItemHotkeyActionType(hotkeyEntry.File));
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsToggleModelSound()) {
            this.hotkeyTypeText.text = L.GetString("toggle_model_sound_hotkey_action");
            this.fileSelectButtonText.text = L.GetString("toggle_model_sound_record_volume");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else if (hotkeyEntrySelected.IsLive2DItemAction()) {
            this.fileSelectButtonText.text = L.GetString("live2d_item_action_short");
            this.fileSelectBlocker.SetActive(false);
            this.hotkeyActivationSettings.SetActive(false);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }
        else
        {
            // Types without a selectable target block the target button and hide every option
            // toggle.
            this.fileSelectButtonText.text = "";
            this.fileSelectBlocker.SetActive(true);
            this.hotkeyActivationSettings.SetActive(false);
            this.stopOnLastFrameToggle.gameObject.SetActive(false);
            this.deactivateAfterKeyUpToggle.gameObject.SetActive(false);
            this.deactivateAfterSecondsToggle.gameObject.SetActive(false);
            this.loadAtCurrentModelPositionToggle.gameObject.SetActive(false);
            this.randomItemInSceneToggle.gameObject.SetActive(false);
        }

        // Folder state, saving and missing-file coloring follow every type pick, whether or not
        // the type actually changed.
        UpdateFolderState();

        ModelConfigChanged();
        IndicateMissingFile();
    }

    /// <summary>
    /// Opens the action type picker, and only does so once a model is bound. The row order below is
    /// the numbering that HotkeyTypeSelected casts to HotkeyAction, so adding, removing or
    /// reordering rows changes which action each row stores.
    /// </summary>
    public void HotkeyTypeButtonClicked()
    {
        if (this.vtsModel == null) {
            return;
        }

        var listItems = new List<ItemSelectionWindowEntry>();
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("play_one_time_animation"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("change_idle_motion"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("change_expression"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("remove_all_expressions"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("move_model_to_position_hotkey"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("change_background_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("reload_microphone_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("reload_textures"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("calibrate_cam_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("change_vts_model_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("take_screenshot_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("screen_overlay_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("remove_all_items_from_scene"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("change_item_scene"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("load_random_workshop_item_hotkey_b"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("live2d_item_action_long"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("model_color_preset_mult_screen"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("toggle_camera_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("toggle_twitch_feature_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("load_effect_preset_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("live2d_editor_api_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("web_item_action_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        listItems.Add(new ItemSelectionWindowEntry() {
            title = L.GetString("toggle_model_sound_hotkey_action"),
            selectable = true,
            preSelected = false
        });
        
        // The result arrives later in OnItemSelectionEventOver under HotkeyTypeSelectionEventID.
        // Nothing in the entry changes here.
        var explanation = L.GetString("select_hotkey_action_explanation_text");

        itemSelectionWindow.ShowForResult(HotkeyTypeSelectionEventID, 
            explanation, 
            listItems, 
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
            true, 
            true);
    }

    /// <summary>
    /// Handles the target button for the entry's current action. Some actions open a list whose
    /// result comes back through OnItemSelectionEventOver. Others (move model, screen overlay, art
    /// mesh colors, model sound) record the current state right away and save it without a list.
    /// </summary>
    public void HotkeyAnimationButtonClicked()
    {
        if (this.vtsModel == null) {
            return;
        }

        var listItems = new List<ItemSelectionWindowEntry>();

        // For remove-all-items the 'nothing' row is labeled 'remove all groups', matching how an
        // empty File is shown for that action.
        var nothingTitle = MiscExtensions.IsRemoveAllItemsFromScene(this.hotkeyEntry.Hotkey.Action) ? L.GetString("remove_all_groups") : L.GetString("no_list_entry");
        var nothingSelectionItem = new ItemSelectionWindowEntry() {
            title = nothingTitle,
            selectable = true,
            preSelected = false
        };

        // Every list except the mic and tracker lists starts with the 'nothing' row. That is why
        // HotkeyFileSelected treats index 0 as 'nothing' for these lists but as a real choice for
        // the mic and tracker lists.
        if (!MiscExtensions.IsReloadMicrophone(hotkeyEntry.Hotkey.Action) && !MiscExtensions.IsToggleTracker(hotkeyEntry.Hotkey.Action)) {
            listItems.Add(nothingSelectionItem);
        }

        if (MiscExtensions.IsAnyAnim(hotkeyEntry.Hotkey.Action)) {

            // The model's animation list is refreshed through VTubeStudioModelLoader before it is
            // read.
            VTubeStudioModelLoader.UpdateAnimationsForModel(vtsModel);

            foreach (var animationEntry in vtsModel.Animations) {
                // The extension is stripped twice because the names carry a double extension:
                // 'Idle.motion3.json' becomes 'Idle.motion3' and then 'Idle'. Any folder part of
                // the key is dropped as well.
                string fileWithExtension = System.IO.Path.GetFileNameWithoutExtension(animationEntry.Key);
                string fileName = System.IO.Path.GetFileNameWithoutExtension(fileWithExtension);
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = fileName,
                    selectable = true,
                    preSelected = false
                };
                listItems.Add(selectionItem);
            }

            var explanation = L.GetString("select_hotkey_animation_explanation_text");
            
            itemSelectionWindow.ShowForResult(HotkeyAnimationSelectionEventID, explanation, listItems, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, true, true);
        }
        else if (MiscExtensions.IsExp(hotkeyEntry.Hotkey.Action)) {

            // Same two-step stripping for expressions: 'Smile.exp3.json' becomes 'Smile'.
            VTubeStudioModelLoader.UpdateExpressionsForModel(vtsModel);

            foreach (var animationEntry in vtsModel.Expressions) {
                string fileWithExtension = System.IO.Path.GetFileNameWithoutExtension(animationEntry.Key);
                string fileName = System.IO.Path.GetFileNameWithoutExtension(fileWithExtension);
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = fileName,
                    selectable = true,
                    preSelected = false
                };
                listItems.Add(selectionItem);
            }

            var explanation = L.GetString("select_hotkey_expression_explanation_text");
            
            itemSelectionWindow.ShowForResult(
                HotkeyAnimationSelectionEventID, 
                explanation, 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true, 
                true);
        }
        else if (MiscExtensions.IsPositionChange(hotkeyEntry.Hotkey.Action)) {
            // The position is recorded immediately from the TransformController, written to both
            // the entry and its mirror, and saved.
            var currentPosition = transformController.GetCurrentModelPosition();
            hotkeyAnimationText.text = currentPosition.ToString();
            hotkeyEntry.Position = currentPosition;
            hotkeyEntry.Hotkey.Position = currentPosition;
            ModelConfigChanged();
        }
        else if (MiscExtensions.IsScreenOverlayChange(hotkeyEntry.Hotkey.Action)) {
            // Takes a snapshot of the current screen overlay config into the entry and saves it.
            var currentOverlaySetting = colorOverlay.GetCurrentConfig();
            hotkeyAnimationText.text = currentOverlaySetting.ToString();
            hotkeyEntry.ColorOverlay = currentOverlaySetting;
            ModelConfigChanged();
        } else if (MiscExtensions.IsArtMeshColorPreset(hotkeyEntry.Hotkey.Action)) {
            // A missing preset object is created first. The model's current art mesh colors are
            // stored through StringStringTuple.DeepCopy rather than as the model's own list. With
            // no color details on the model, an empty list is stored.
            if (hotkeyEntry.ColorScreenMultiplyPreset == null) {
                hotkeyEntry.ColorScreenMultiplyPreset = new ColorScreenMultiplySetting();
            }

            if (vtsModel.ModelJSON.ArtMeshDetails != null && vtsModel.ModelJSON.ArtMeshDetails.ArtMeshMultiplyAndScreenColors != null) {
                var arts = vtsModel.ModelJSON.ArtMeshDetails.ArtMeshMultiplyAndScreenColors;
                hotkeyEntry.ColorScreenMultiplyPreset.ArtMeshMultiplyAndScreenColors = StringStringTuple.DeepCopy(arts);
            }
            else {
                hotkeyEntry.ColorScreenMultiplyPreset.ArtMeshMultiplyAndScreenColors = new List<StringStringTuple>();
            }

            hotkeyAnimationText.text = Live2DModelColorController.GetUITextForScreenMultiplyOverlayPresetHotkey(hotkeyEntry.ColorScreenMultiplyPreset);
            ModelConfigChanged();
        }
        else if (MiscExtensions.IsBackgroundChange(hotkeyEntry.Hotkey.Action)) {

            // Rows list every background by name; HotkeyFileSelected stores the chosen title as
            // File.
            foreach (var background in backgroundLoader.GetAllBackgrounds()) {
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = background.BackgroundName,
                    selectable = true,
                    preSelected = false
                };
                listItems.Add(selectionItem);
            }
            
            itemSelectionWindow.ShowForResult(BackgroundHotkeySelectionEventID, 
                L.GetString("please_select_bg_from_list"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true, 
                true);
        }
        else if (MiscExtensions.IsModelLoadHotkey(hotkeyEntry.Hotkey.Action)) {
            
            // Rows list every known model name; the chosen title becomes File.
            foreach (var modelName in vtsModelLoader.GetAllModelNames()) {
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = modelName,
                    selectable = true,
                    preSelected = false
                };
                listItems.Add(selectionItem);
            }

            itemSelectionWindow.ShowForResult(ModelChangeHotkeySelectionEventID, 
                L.GetString("please_select_model_for_hotkey_from_list"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true, 
                true);
        }
        else if (MiscExtensions.IsPostProcessingEffectPreset(hotkeyEntry.Hotkey.Action)) {

            foreach (var background in PostProcessingUI.GetAllPresets()) {
                // Each preset row gets a subtitle at 124% size, built from whether the preset is
                // active and how many effects it has.
                var postfix = PostProcessingUICard.GetOnOffStringForPreset(background.PresetActive, background.PresetNumberOfEffects);
                var subTitle = postfix.SizePercent(124);
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = background.PresetName,
                    subTitle = subTitle,
                    selectable = true,
                };
                listItems.Add(selectionItem);
            }

            itemSelectionWindow.ShowForResult(PostProcessingHotkeySelectionEventID, 
                L.GetString("m_presets_choose_g"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true, 
                true);
        }
        else if (MiscExtensions.IsItemScene(hotkeyEntry.Hotkey.Action)) {
            // The scene cache is refreshed each time this list opens and matches the row order,
            // since HotkeyFileSelected reads cachedItemScenesForSelection[selectedID - 1].
            cachedItemScenesForSelection = itemSceneWindow.GetAllValidItemScenes();
            foreach (var itemScene in cachedItemScenesForSelection) {
                // The bracketed number counts the items marked Selected in the scene. Example: a
                // scene 'Desk' with 3 selected items gets the first line '<size=90%> <b>[3]</b>
                // Desk</size>', followed by two smaller lines for its group and model.
                var itemsInSceneEnabled = itemScene.Items.Count(x => x.Selected);

                var hasSceneGroup = itemScene.SceneGroupName != null && itemScene.SceneGroupName.IsNotNullOrEmpty();
                // A missing group or model name becomes a single space, so the format string still
                // receives an argument.
                var groupName = hasSceneGroup ? (" " + itemScene.SceneGroupName.Trim()) : " ";
                var groupNameText = string.Format(L.GetString("item_group_name_short"), groupName);

                var hasSceneModel = itemScene.SceneModel != null && itemScene.SceneModel.IsNotNullOrEmpty();
                var modelName = hasSceneModel ? (" " + itemScene.SceneModel.Trim()) : " ";
                var modelNameText = string.Format(L.GetString("item_in_scene_model"), modelName);

                var sceneTitle = string.Format("<size=90%> <b>[{0}]</b> {1}</size>", itemsInSceneEnabled, itemScene.SceneName);
                var sceneGroup = "<size=77%>\n" + "   " + groupNameText + "</size>";
                var sceneModel = "<size=77%>\n" + "   " + modelNameText + "</size>";
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = sceneTitle + sceneGroup + sceneModel,
                    selectable = true
                };

                listItems.Add(selectionItem);
            }

            // Non-desktop platforms get the explanation at 65% size.
            var explanation = PlatformHelper.IsDesktop ? L.GetString("please_select_scene_for_hotkey_from_list") : $"<size=65%>{L.GetString("please_select_scene_for_hotkey_from_list")}</size>";

            itemSelectionWindow.ShowForResult(ItemSceneHotkeySelectionEventID, 
                explanation, 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true, 
                true);
        }
        else if (MiscExtensions.IsRemoveAllItemsFromScene(hotkeyEntry.Hotkey.Action)) {
            // The scene cache is updated before the unique group names are read. Those names back
            // the rows after 'nothing' and are read back with selectedID - 1.
            itemSceneWindow.UpdateSceneCache();
            cachedItemSceneGroupsForSelection = itemSceneWindow.GetAllUniqueSceneGroups();
            foreach (var sceneGroup in cachedItemSceneGroupsForSelection) {
                var groupNameText = string.Format(L.GetString("item_group_name_short"), ("\"" + sceneGroup + "\""));
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = groupNameText,
                    selectable = true,
                    preSelected = false
                };

                listItems.Add(selectionItem);
            }

            itemSelectionWindow.ShowForResult(RemoveAllItemsHotkeySelectionEventID, 
                L.GetString("please_select_group_for_remove_hotkey"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true, 
                true);
        }
        else if (MiscExtensions.IsReloadMicrophone(hotkeyEntry.Hotkey.Action)) {
            // Row 0 is reload and row 1 is on/off, the order HotkeyFileSelected expects for the
            // mic list.
            var reloadButtonSelection = new ItemSelectionWindowEntry() {
                title = L.GetString("reload_mic"),
                selectable = true,
                preSelected = false
            };
            var onOffToggleSelection = new ItemSelectionWindowEntry() {
                title = L.GetString("generic_toggle_on_off"),
                selectable = true,
                preSelected = false
            };

            listItems.Add(reloadButtonSelection);
            listItems.Add(onOffToggleSelection);
            
            itemSelectionWindow.ShowForResult(ReloadMicTypeSelectionEventID, 
                L.GetString("select_hotkey_action_explanation_text"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true, 
                true);
        }
        else if (MiscExtensions.IsToggleTracker(hotkeyEntry.Hotkey.Action)) {
            // Rows are webcam, WiFi, USB, matching indices 0, 1 and anything else in
            // HotkeyFileSelected.
            var webcamSelection = new ItemSelectionWindowEntry() {
                title = L.GetString("pc_webcam_settings"),
                selectable = true,
                preSelected = false
            };
            var wifiSelection = new ItemSelectionWindowEntry() {
                title = "WiFi",
                selectable = true,
                preSelected = false
            };
            var usbSelection = new ItemSelectionWindowEntry() {
                title = "USB",
                selectable = true,
                preSelected = false
            };

            listItems.Add(webcamSelection);
            listItems.Add(wifiSelection);
            listItems.Add(usbSelection);

            itemSelectionWindow.ShowForResult(ToggleTrackerTypeSelectionEventID, L.GetString("generic_selection_e_select_one"), listItems, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, true, true);
        }
        else if (MiscExtensions.IsToggleTwitchFeature(hotkeyEntry.Hotkey.Action)) {
            
            // Each Twitch row is the localized feature name at 103%, a small spacer line at 23%,
            // and an indented explanation at 73%.
            var title1 = HotkeyStringHelper.GetLocalizedTwitchToggleType(TwitchFeatureToggleType.TwitchEmoteDropper).SizePercent(103) + "\n" + StringHelper.SizePercent("\n", 23) + StringHelper.SizePercent("   " + HotkeyStringHelper.GetLocalizedTwitchToggleTypeExplanation(TwitchFeatureToggleType.TwitchEmoteDropper), 73);
            var title2 = HotkeyStringHelper.GetLocalizedTwitchToggleType(TwitchFeatureToggleType.TwitchChatScroll).SizePercent(103) + "\n" + StringHelper.SizePercent("\n", 23) + StringHelper.SizePercent("   " + HotkeyStringHelper.GetLocalizedTwitchToggleTypeExplanation(TwitchFeatureToggleType.TwitchChatScroll), 73);
            var title3 = HotkeyStringHelper.GetLocalizedTwitchToggleType(TwitchFeatureToggleType.TwitchHotkeyTriggers).SizePercent(103) + "\n" + StringHelper.SizePercent("\n", 23) + StringHelper.SizePercent("   " + HotkeyStringHelper.GetLocalizedTwitchToggleTypeExplanation(TwitchFeatureToggleType.TwitchHotkeyTriggers), 73);
            var twitchEmoteDropperSelection = new ItemSelectionWindowEntry() {
                title = title1,
                selectable = true,
                preSelected = false
            };
            var twitchChatScrollSelection = new ItemSelectionWindowEntry() {
                title = title2,
                selectable = true,
                preSelected = false
            };
            var twitchHotkeyTriggers = new ItemSelectionWindowEntry() {
                title = title3,
                selectable = true,
                preSelected = false
            };

            listItems.Add(twitchEmoteDropperSelection);
            listItems.Add(twitchChatScrollSelection);
            listItems.Add(twitchHotkeyTriggers);
            
            itemSelectionWindow.ShowForResult(ToggleTwitchFeatureTypeSelectionEventID, 
                L.GetString("generic_selection_e_select_one"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true,
                true);
        }
        else if (MiscExtensions.IsWebItemAction(hotkeyEntry.Hotkey.Action)) {
            // Seven web item actions follow the 'nothing' row, in the order added below.
            var spawnItemSelection = new ItemSelectionWindowEntry() {
                title = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(WebItemActionType.SpawnNew),
                selectable = true,
                preSelected = false
            };
            var deleteItemsSelection = new ItemSelectionWindowEntry() {
                title = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(WebItemActionType.DeleteAll),
                selectable = true,
                preSelected = false
            };
            var lockUnlockItemsSelection = new ItemSelectionWindowEntry() {
                title = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(WebItemActionType.LockUnlockAll),
                selectable = true,
                preSelected = false
            };
            var findItemsSelection = new ItemSelectionWindowEntry() {
                title = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(WebItemActionType.FindAll),
                selectable = true,
                preSelected = false
            };
            var reloadItemsSelection = new ItemSelectionWindowEntry() {
                title = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(WebItemActionType.ReloadAll),
                selectable = true,
                preSelected = false
            };
            var toggleInteractionForAllItemsSelection = new ItemSelectionWindowEntry() {
                title = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(WebItemActionType.ToggleInteractionForAll),
                selectable = true,
                preSelected = false
            };
            var toggleAudioForAllItemsSelection = new ItemSelectionWindowEntry() {
                title = HotkeyStringHelper.GetLocalizedWebItemHotkeyType(WebItemActionType.ToggleAudioForAll),
                selectable = true,
                preSelected = false
            };

            listItems.Add(spawnItemSelection);
            listItems.Add(deleteItemsSelection);
            listItems.Add(lockUnlockItemsSelection);
            listItems.Add(findItemsSelection);
            listItems.Add(reloadItemsSelection);
            listItems.Add(toggleInteractionForAllItemsSelection);
            listItems.Add(toggleAudioForAllItemsSelection);
            
            itemSelectionWindow.ShowForResult(WebItemActionTypeSelectionEventID, 
                L.GetString("generic_selection_e_select_one"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
                true,
                true);
        }
        else if (MiscExtensions.IsToggleModelSound(hotkeyEntry.Hotkey.Action)) {
            // Stores the model's current volume as a string in File for both the entry and its
            // mirror. SetFromHotkeyEntry parses it back to build the label.
            int volume = vtsModel.ModelVolume;
            var volumeStr = volume.ToString();
            hotkeyAnimationText.text = HotkeyStringHelper.GetLocalizedSoundVolumeText(volume);
            hotkeyEntry.File = volumeStr;
            hotkeyEntry.Hotkey.File = volumeStr;
            ModelConfigChanged();
        }
        else if (MiscExtensions.IsLive2DItemAction(hotkeyEntry.Hotkey.Action)) {
            
            // The action cache is rebuilt together with the rows: first four preset special
            // actions numbered 1 to 4, then every supported hotkey of each loaded Live2D item
            // model, in the same order as their rows.
            this.cachedLive2DItemActionsForSelection = new List<Live2DItemAction>();

            var presetSpecialActionNumbers = new List<int>() {
                1,
                2,
                3,
                4
            };

            foreach (var specialButtonNumber in presetSpecialActionNumbers) {
                var title = string.Format(L.GetString("hotkey_live2d_item_special"), StringHelper.EmphasisNonBold(specialButtonNumber.ToString()));
                var specialButtonSelection = new ItemSelectionWindowEntry() {
                    title = title,
                    selectable = true,
                    preSelected = false
                };
                listItems.Add(specialButtonSelection);

                this.cachedLive2DItemActionsForSelection.Add(new Live2DItemAction(specialButtonNumber));
            }

            // Item hotkeys come from the deserialized model JSON of every Live2D item the
            // Live2DItemManager singleton reports.
            var itemModels = SingletonMonoBehaviour<Live2DItemManager>.Instance().GetAllLive2DItemModelsDeserializedJSON();

            foreach (var itemModel in itemModels) {
                addAllSupportedItemHotkeysToList(itemModel, listItems);
            }

            itemSelectionWindow.ShowForResult(Live2DItemActionSelectionEventID, 
                L.GetString("please_select_item_action"), 
                listItems, 
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
                true,
                true,
                L.GetString("hotkey_live2d_item_help"));
        }
    }

    /// <summary>
    /// Adds a row and a matching Live2DItemAction for each hotkey of one item model whose action is
    /// ToggleExpression, ChangeIdleAnimation, TriggerAnimation or RemoveAllExpressions. Nothing is
    /// added when the model, its path or its hotkey list is missing or empty, or when the last
    /// folder name of its path is blank. Null hotkeys and hotkeys with a blank name or action are
    /// skipped one by one.
    /// </summary>
    private void addAllSupportedItemHotkeysToList(ModelDefinitionJSON itemModelJSON, List<ItemSelectionWindowEntry> selectionItems)
    {
        if (selectionItems == null || itemModelJSON == null || itemModelJSON.FilePath == null || itemModelJSON.Hotkeys == null || itemModelJSON.Hotkeys.Count == 0) {
            return;
        }

        // The item is identified by the last folder name of its file path and the hotkey by its
        // name. Both go into the Live2DItemAction and into the row text.
        var folderPath = IOHelper.GetLastFolderNameInPath(itemModelJSON.FilePath);
        var itemHotkeys = itemModelJSON.Hotkeys;

        if (folderPath == null || folderPath.IsNullOrEmptyOrWhitespace()) {
            return;
        }

        foreach (var hotkeyEntry in itemHotkeys) {
            if (hotkeyEntry == null) {
                continue;
            }
            var hotkeyName = hotkeyEntry.Name;
            var hotkeyAction = hotkeyEntry.Action;
            if (hotkeyName == null || hotkeyName.IsNullOrEmptyOrWhitespace() || hotkeyAction == null || hotkeyAction.IsNullOrEmptyOrWhitespace()) {
                continue;
            }

            var supportedType = hotkeyEntry.Action.Equals(HotkeyAction.ToggleExpression.ToString()) 
                || hotkeyEntry.Action.Equals(HotkeyAction.ChangeIdleAnimation.ToString()) 
                || hotkeyEntry.Action.Equals(HotkeyAction.TriggerAnimation.ToString())
                || hotkeyEntry.Action.Equals(HotkeyAction.RemoveAllExpressions.ToString());

            if (supportedType) {
                var text1 = L.GetString("hotkey_live2d_item_list_item") + " " + StringHelper.EmphasisNonBold(folderPath);
                var text2 = L.GetString("hotkey_live2d_item_list_item_hotkey_id") + " " + StringHelper.EmphasisNonBold(hotkeyName);
                var combined = text1.SizePercent(102) + "\n" + text2.SizePercent(95);
                var selectionItem = new ItemSelectionWindowEntry() {
                    title = combined,
                    selectable = true,
                    preSelected = false
                };
                selectionItems.Add(selectionItem);
                // A row and an action are always added together, which keeps every cache index
                // equal to its row index minus one.
                this.cachedLive2DItemActionsForSelection.Add(new Live2DItemAction(folderPath, hotkeyName));
            }
        }
    }

    /// <summary>
    /// Passes the keys currently set to the recorder window, leaving out slots that hold 0. The
    /// window reports back through doneRecordingHotkey.
    /// </summary>
    public void RecordKeyComboButtonClicked()
    {
        if (this.vtsModel == null) {
            return;
        }

        var existingKeys = new List<RestrictedRawKey>();
        if (hotkeyEntry.Hotkey.Trigger1 != 0) { existingKeys.Add(hotkeyEntry.Hotkey.Trigger1); };
        if (hotkeyEntry.Hotkey.Trigger2 != 0) { existingKeys.Add(hotkeyEntry.Hotkey.Trigger2); };
        if (hotkeyEntry.Hotkey.Trigger3 != 0) { existingKeys.Add(hotkeyEntry.Hotkey.Trigger3); };
        

        recordHotkeyWindow.GetKeyCombo(doneRecordingHotkey, existingKeys, vtsModel, hotkeyEntry.Hotkey);
    }

    public void HotkeyGestureConfigButtonClicked()
    {
        if (this.vtsModel == null) {
            return;
        }

        if (PlatformHelper.IsSmartphone) {
            Logger.Log(DEBUG_TAG, "Can't open hotkey gesture config on smartphone.");
            infoWindow.ShowInfo(L.GetString("no_gesture_on_smartphone"), null, false, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
            return;
        }

        // The gesture window receives the entry's gesture settings, the entry itself and this
        // card.
        gestureWindow.ConfigureGesture(hotkeyEntry.HandGestureSettings, hotkeyEntry, this);
    }

    private void StartKeySelectionEvent(string selectionEventID)
    {
        var listItems = new List<ItemSelectionWindowEntry>();

        var nothingSelectionItem = new ItemSelectionWindowEntry() {
            title = L.GetString("no_list_entry"),
            selectable = true,
            preSelected = false
        };
        listItems.Add(nothingSelectionItem);

        foreach (var key in HotkeyManager.AvailableKeys) {
            var selectionItem = new ItemSelectionWindowEntry() {
                title = key.ToString(),
                selectable = true,
                preSelected = false
            };
            listItems.Add(selectionItem);
        }
                
        var explanation = L.GetString("select_hotkey_explanation_text");
        itemSelectionWindow.ShowForResult(selectionEventID, 
            explanation, 
            listItems, 
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, 
            true, 
            true);
    }

    /// <summary>
    /// Sets the name in both text fields and in both the entry and its mirror, then saves.
    /// </summary>
    public void SetName(string newName)
    {
        this.hotkeyItemNameInputField.text = newName;
        this.hotkeyItemName.text = newName;

        this.hotkeyEntry.Name = newName;
        this.hotkeyEntry.Hotkey.HotkeyName = newName;
        ModelConfigChanged();
    }

    #region UI-Interactions

    /// <summary>
    /// Flips the active state, updates the button, logs the change and saves.
    /// </summary>
    public void ToggleActiveClicked()
    {
        bool activeToSet = !hotkeyEntry.IsActive;
        SetHotkeyActiveOnUI(activeToSet);
        Logger.Log(DEBUG_TAG, "Set hotkey \"" + hotkeyEntry.Name + "\" " + (activeToSet ? "active" : "inactive") + ".");
        ModelConfigChanged();
    }

    private void SetHotkeyActiveOnUI(bool active)
    {
        hotkeyEntry.IsActive = active;
        // The on/off button gets its color from the on/off palette and its text set to ON or OFF.
        hotkeyOnOffButton.GetComponent<RawImage>().color = active ? Colors.Color.HotkeyOnColor : Colors.Color.HotkeyOffColor;
        hotkeyOnOffButton.GetComponentInChildren<TextMeshProUGUI>().text = active ? "ON" : "OFF";
    }

    public void ToggleGlobalClicked()
    {
        bool globalToSet = !hotkeyEntry.IsGlobal;
        SetHotkeyGlobalOnUI(globalToSet);
        var stateStr = globalToSet ? "\"global\" (also works when window is not in focus, windows only)" : "\"local\" (only works when window is in focus)";
        Logger.Log(DEBUG_TAG, "Set global state for hotkey \"" + hotkeyEntry.Name + "\" to " + stateStr + ".");
        ModelConfigChanged();
    }

    private void SetHotkeyGlobalOnUI(bool global)
    {
        hotkeyEntry.IsGlobal = global;
        // A global hotkey shows its button at full alpha, a local one at 0.3.
        hotkeyGlobalButton.SetRawImageAlpha(global ? 1.0f : 0.3f);
    }

    /// <summary>
    /// Pressing starts the per-frame color sampling in Update. Releasing stops it, refreshes every
    /// card's button UI and saves once, so a drag costs a single save.
    /// </summary>
    public void InteractionWithHSVSlider(bool down)
    {
        Logger.Log(DEBUG_TAG, "Interaction with On-Screen-Hotkey color slider: " + (down ? "press" : "release"));

        this.interactingWithHSVSlider = down;
        if (!down) { // just released
            this.hotkeyTab.UpdateAllHotkeyButtonUIs();
            ModelConfigChanged();
        }
    }

    /// <summary>
    /// Turning the timer off also cancels any deactivation countdown the manager is running for
    /// this entry.
    /// </summary>
    public void ToggledDeactivateHotkeyAfterSeconds(bool newState)
    {
        hotkeyEntry.DeactivateAfterSeconds = newState;

        if (!newState) {
            this.hotkeyManager.CancelHotkeyDeactivationCountdown(hotkeyEntry);
        }

        if (this.initialized) {
            ModelConfigChanged();
        }
    }

    public void ChangedDeactivateAfterSecondsValueFromUI(string newSecondsValueString)
    {
        ChangedDeactivateAfterSecondsValue(newSecondsValueString, fromUI : true);
    }

    /// <summary>
    /// Empty or unparseable input falls back to the stored amount, and the result is clamped to
    /// 0.1..3600 seconds. Examples: '' or 'abc' keep the old value, '0' becomes 0.1, '7200' becomes
    /// 3600. The clamped value is written to the entry and back into the input field, and only
    /// calls from the UI log and save.
    /// </summary>
    public void ChangedDeactivateAfterSecondsValue(string newSecondsValueString, bool fromUI)
    {
        if (newSecondsValueString.IsNullOrEmpty()) {
            newSecondsValueString = hotkeyEntry.DeactivateAfterSecondsAmount.ToString();
        }

        float parsedValue = -1;
        if (!float.TryParse(newSecondsValueString, out parsedValue)) {
            parsedValue = hotkeyEntry.DeactivateAfterSecondsAmount;
        }
        // Don't allow e.g. extremely short time like 0.0000001 seconds, also as one hour is probably fine as max value
        parsedValue = Mathf.Clamp(parsedValue, 0.1f, 3600f);

        hotkeyEntry.DeactivateAfterSecondsAmount = parsedValue;

        // Update on-screen text to show potentially sanitized input.
        deactivateAfterSecondsInput.text = parsedValue.ToString();
        (deactivateAfterSecondsInput.GetComponent<TextMeshProUGUI>()).text = parsedValue.ToString();

        if (fromUI) {
            Logger.Log(DEBUG_TAG, "Set hotkey auto deactivation time to " + parsedValue + " seconds.");
            ModelConfigChanged();
        }
    }

    public void ChangedFadeInOutValueFromUI(string newSecondsValueString)
    {
        ChangedFadeInOutValue(newSecondsValueString, fromUI: true);
    }

    /// <summary>
    /// Same flow as the deactivation time, with a 0.01..2 second range: '5' becomes 2, '0' becomes
    /// 0.01, and unparseable text keeps the stored fade.
    /// </summary>
    public void ChangedFadeInOutValue(string newSecondsValueString, bool fromUI)
    {
        if (newSecondsValueString.IsNullOrEmpty()) {
            newSecondsValueString = hotkeyEntry.FadeSecondsAmount.ToString();
        }

        float parsedValue = -1;
        if (!float.TryParse(newSecondsValueString, out parsedValue)) {
            parsedValue = hotkeyEntry.FadeSecondsAmount;
        }
        parsedValue = Mathf.Clamp(parsedValue, 0.01f, 2f);

        hotkeyEntry.FadeSecondsAmount = parsedValue;

        // Update on-screen text to show potentially sanitized input.
        fadeSecondsInput.text = parsedValue.ToString();
        (fadeSecondsInput.GetComponent<TextMeshProUGUI>()).text = parsedValue.ToString();

        if (fromUI) {
            Logger.Log(DEBUG_TAG, "Set expression/animation fade time to " + parsedValue + " seconds.");
            ModelConfigChanged();
        }
    }

    /// <summary>
    /// This handler and the three below write the toggle state into the entry and only save once
    /// initialized is set.
    /// </summary>
    public void ToggledDeactivateHotkeyOnKeyUp(bool newState)
    {
        hotkeyEntry.DeactivateAfterKeyUp = newState;
        if (this.initialized) {
            ModelConfigChanged();
        }
    }

    public void ToggledStopOnLastFrame(bool newState)
    {
        hotkeyEntry.StopsOnLastFrame = newState;
        if (this.initialized) {
            ModelConfigChanged();
        }
    }

    public void ToggleLoadAtLastPosition(bool newState)
    {
        // Writes into LoadModelSettings, which is read here without a null check.
        hotkeyEntry.LoadModelSettings.LoadAtCurrentPosition = newState;
        if (this.initialized) {
            ModelConfigChanged();
        }
    }

    public void ToggledRandomItemInScene(bool newState)
    {
        hotkeyEntry.OnlyLoadOneRandomItem = newState;
        if (this.initialized) {
            ModelConfigChanged();
        }
    }

    /// <summary>
    /// Only the active marker is refreshed. The gesture icons are left to UpdateGestureImages.
    /// </summary>
    public void GestureActiveStateMayHaveChanged()
    {
        if (hotkeyEntry != null) {
            gestureActiveImage.enabled = hotkeyEntry.HandGestureSettings.Active;
        }
    }

    public void UpdateHeightBasedOnOnScreenButtonOnOffState()
    {
    }

    #endregion

    #region MinimizeRegion

    /// <summary>
    /// With Ctrl or Alt held, this card's current minimized state is passed to the tab, unflipped,
    /// to apply to all cards. Otherwise only this card flips its state and saves. Example:
    /// Ctrl-clicking a minimized card passes true.
    /// </summary>
    public void ToggleMinimizeItem()
    {
        bool minimized = hotkeyItemAnimator.GetBool("minimize");
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) {
            hotkeyTab.SetMinimizedForAll(this, minimized);
        }
        else {
            minimized = !minimized;
            hotkeyItemAnimator.SetBool("minimize", minimized);
            hotkeyEntry.Minimized = minimized;
            ModelConfigChanged();
        }
    }

    /// <summary>
    /// Sets the animator flag and the entry's state without saving.
    /// </summary>
    public void SetMinimizedState(bool minimizedStateToSet)
    {
        hotkeyItemAnimator.SetBool("minimize", minimizedStateToSet);
        hotkeyEntry.Minimized = minimizedStateToSet;
    }

    #endregion

    #region IndicateProblems

    /// <summary>
    /// Colors the target text by whether the stored target still exists. Without a model, or with
    /// an empty File, the text is shown as valid.
    /// </summary>
    public void IndicateMissingFile()
    {
        if (vtsModel == null) {
            hotkeyAnimationText.color = Colors.Color.TextValid;
            return;
        }

        string fileName = hotkeyEntry.File;
        bool noFileSetPart1 = fileName == null;
        bool noFileSetPart2 = noFileSetPart1 || fileName.IsNullOrEmptyOrWhitespace();

        bool isAnimationSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ChangeIdleAnimation || this.hotkeyEntry.Hotkey.Action == HotkeyAction.TriggerAnimation;
        bool isExpressionSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleExpression;
        bool isItemSceneSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleItemScene;
        bool isBackgroundChangeSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ChangeBackground;
        bool isModelLoadSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.ChangeVTSModel;
        bool isPostProcessingSelection = this.hotkeyEntry.Hotkey.Action == HotkeyAction.LoadEffectPreset;

        if (noFileSetPart2) {
            // No file name was set yet, maybe we are interacting with the on-off reload-mic type thing, so the whole thing is valid.
            hotkeyAnimationText.color = Colors.Color.TextValid;
        }
        else if (isAnimationSelection) {
            // Animations and expressions are looked up by the full stored name, for example
            // 'Idle.motion3.json', in the model's dictionaries.
            if (vtsModel.Animations.TryGetValue(fileName, out var animation)) {
                hotkeyAnimationText.color = Colors.Color.TextValid;
            }
            else {
                hotkeyAnimationText.color = Colors.Color.TextInvalid;
            }
        }
        else if (isExpressionSelection) {

            if (vtsModel.Expressions.TryGetValue(fileName, out var expression)) {
                hotkeyAnimationText.color = Colors.Color.TextValid;
            }
            else {
                hotkeyAnimationText.color = Colors.Color.TextInvalid;
            }
        }
        else if (isBackgroundChangeSelection) {

            // Backgrounds, models, item scenes and effect presets are checked by name against
            // their own owners.
            if (backgroundLoader.HasBackgroundWithName(fileName)) {
                hotkeyAnimationText.color = Colors.Color.TextValid;
            }
            else {
                hotkeyAnimationText.color = Colors.Color.TextInvalid;
            }
        }
        else if (isModelLoadSelection) {

            if (vtsModelLoader.HasModelWithFileName(fileName)) {
                hotkeyAnimationText.color = Colors.Color.TextValid;
            }
            else {
                hotkeyAnimationText.color = Colors.Color.TextInvalid;
            }
        }
        else if (isItemSceneSelection) {

            if (itemController.HasItemSceneWithName(fileName)) {
                hotkeyAnimationText.color = Colors.Color.TextValid;
            }
            else {
                hotkeyAnimationText.color = Colors.Color.TextInvalid;
            }
        }
        else if (isPostProcessingSelection) {

            if (PostProcessingUI.HasPresetWithName(fileName)) {
                hotkeyAnimationText.color = Colors.Color.TextValid;
            }
            else {
                hotkeyAnimationText.color = Colors.Color.TextInvalid;
            }
        }
        else {
            // Other actions have no stored file to check and are always shown as valid.
            hotkeyAnimationText.color = Colors.Color.TextValid;
        }
    }

    /// <summary>
    /// The folder checkmark is set when the entry has a non-blank Folder. A null entry or null
    /// Folder counts as blank.
    /// </summary>
    public void UpdateFolderState()
    {
        var folder = hotkeyEntry == null || hotkeyEntry.Folder == null ? "" : hotkeyEntry.Folder;
        this.folderCheck.SetCheckmark(!folder.IsNullOrEmptyOrWhitespace());
    }

    #endregion IndicateProblems

    #region KeyCombos

    /// <summary>
    /// A slot holding 0 is empty and is left out. The remaining keys go to
    /// HotkeyStringHelper.GetKeyString with a ' + ' separator at 53% alpha and 81% size.
    /// </summary>
    private void updateShownHotkeyKeyComboStringOnUI()
    {
        var keys = new List<RestrictedRawKey>();
        if (hotkeyEntry.Hotkey.Trigger1 != 0) {
            keys.Add(hotkeyEntry.Hotkey.Trigger1);
        }
        if (hotkeyEntry.Hotkey.Trigger2 != 0) {
            keys.Add(hotkeyEntry.Hotkey.Trigger2);
        }
        if (hotkeyEntry.Hotkey.Trigger3 != 0) {
            keys.Add(hotkeyEntry.Hotkey.Trigger3);
        }

        
        var plus = StringHelper.GetWithAlphaModified("  +  ", 0.53f).SizePercent(81);
        hotkeyKeyComboText.text = HotkeyStringHelper.GetKeyString(keys, plus);
    }

    /// <summary>
    /// Refreshes this card's combo text, then tells the tab the triggers were updated.
    /// ModelConfigChanged and both paths of SetFromHotkeyEntry go through here.
    /// </summary>
    private void notifyAllThatHotkeyTriggerHadChanged()
    {
        updateShownHotkeyKeyComboStringOnUI();
        hotkeyTab.HotkeyTriggerWasUpdated();
    }

    /// <summary>
    /// Asks the manager which other hotkeys share this entry's triggers, keeps the list for
    /// WarnHotkeyComboTaken, and shows the taken indicator when there is at least one.
    /// </summary>
    public void UpdateHotkeyTakenIndicator()
    {
        var entriesOther = hotkeyManager.GetHotkeysWithSameTriggers(hotkeyEntry);
        otherEntriesWithSameTriggers = entriesOther;

        int numberOtherEntries = entriesOther.Count;
        var takenIndicatorActive = numberOtherEntries > 0;

        HotkeyComboTakenIndicator.SetActive(takenIndicatorActive);
    }

    /// <summary>
    /// Lists up to 16 of the clashing entries by name, quoted, and adds '...' when there are more.
    /// Example: 20 clashes show 16 names plus '...'. Null entries or names show as empty quotes.
    /// Nothing is shown when there are no clashes.
    /// </summary>
    public void WarnHotkeyComboTaken()
    {
        if (otherEntriesWithSameTriggers == null || otherEntriesWithSameTriggers.Count <= 0) {
            return;
        }

        var maxEntriesToShow = 16;
        var takenButShownEntries = otherEntriesWithSameTriggers.Take(maxEntriesToShow).ToList();
        var takenButMayNotBeShownAll = takenButShownEntries.Count != otherEntriesWithSameTriggers.Count;

        var infoText = L.GetString("hotkey_warn_trigger_taken") + "\n\n";
        foreach (var takenEntry in takenButShownEntries) {
            var name = takenEntry == null || takenEntry.Name == null ? string.Empty : takenEntry.Name;
            infoText += "\"" + StringHelper.EmphasisNonBold(name) + "\"\n";
        }

        if (takenButMayNotBeShownAll) {
            infoText += "...";
        }
        
        infoWindow.ShowInfo(infoText, null, false, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    #endregion KeyCombos

    #region TwitchHotkeyPartialClassInteraction

    /// <summary>
    /// Shrinks the name field's right edge by 120 units and shows the Twitch button. This only runs
    /// where Twitch is supported.
    /// </summary>
    private void initTwitchHotkeyInteraction()
    {
        if (!PlatformHelper.SupportsTwitch) {
            return;
        }

        var widthOfTwitchButton = 120f;
        this.NameInputRectTransform.offsetMax = new Vector2(NameInputRectTransform.offsetMax.x - widthOfTwitchButton, NameInputRectTransform.offsetMax.y);

        this.TwitchButtonRectTransform.gameObject.SetActive(true);
    }

    public void TwitchButtonClicked()
    {
        if (!PlatformHelper.SupportsTwitch) {
            return;
        }

        // A null ID is logged as NO_ID, and a blank name is logged as a nameless hotkey.
        var hotkeyID = hotkeyEntry.HotkeyID != null ? hotkeyEntry.HotkeyID : "NO_ID";
        var hotkeyIdentifierText = hotkeyEntry.Name != null && !hotkeyEntry.Name.IsNullOrEmptyOrWhitespace() ? ("hotkey with name \"" + hotkeyEntry.Name + "\"") : "nameless hotkey";
        Debug.Log($"[TwitchInteraction] Opening Twitch trigger settings for {hotkeyIdentifierText}. Hotkey ID is {hotkeyID}.");
        this.openTwitchTriggerWindow();
    }

    private void openTwitchTriggerWindow()
    {
        if (!PlatformHelper.SupportsTwitch) {
            return;
        }
        this.TwitchHotkeyTriggers.ShowConfigForHotkey(hotkeyEntry);
    }

    /// <summary>
    /// Sets the Twitch button to its 'on' alpha when the entry has active Twitch triggers, and to
    /// its 'off' alpha otherwise.
    /// </summary>
    public void UpdateTwitchIndicator()
    {
        if (!PlatformHelper.SupportsTwitch) {
            return;
        }

        var exists = this.hotkeyEntry != null && this.hotkeyEntry.TwitchTriggers != null && this.hotkeyEntry.TwitchTriggers.Active;
        var toSet = exists ? TwitchIconOffOnAlpha.Max : TwitchIconOffOnAlpha.Min;

        this.TwitchButtonVisibility.alpha = toSet;
    }

    /// <summary>
    /// Twitch trigger edits are saved through the same ModelConfigChanged path as every other edit.
    /// </summary>
    public void TwitchHotkeyTriggerUpdated_SaveModel(bool saveAfterUpdating)
    {
        this.ModelConfigChanged();
    }

    #endregion TwitchHotkeyPartialClassInteraction

    #region SoundHotkeyPartialClassInteraction

    /// <summary>
    /// Shrinks the name field by another 120 units and shows the sound button. This only runs where
    /// sound is supported.
    /// </summary>
    private void initSoundSettings()
    {
        if (!PlatformHelper.SupportsSound) {
            return;
        }

        var widthOfTwitchButton = 120f;
        this.NameInputRectTransform.offsetMax = new Vector2(NameInputRectTransform.offsetMax.x - widthOfTwitchButton, NameInputRectTransform.offsetMax.y);

        this.SoundButtonRectTransform.gameObject.SetActive(true);
    }

    public void SoundButtonClicked()
    {
        if (!PlatformHelper.SupportsSound) {
            return;
        }

        var hotkeyID = hotkeyEntry.HotkeyID != null ? hotkeyEntry.HotkeyID : "NO_ID";
        var hotkeyIdentifierText = hotkeyEntry.Name != null && !hotkeyEntry.Name.IsNullOrEmptyOrWhitespace() ? ("hotkey with name \"" + hotkeyEntry.Name + "\"") : "nameless hotkey";
        Debug.Log($"[TwitchInteraction] Opening sound settings for {hotkeyIdentifierText}. Hotkey ID is {hotkeyID}.");
        this.openHotkeySoundWindow();
    }

    private void openHotkeySoundWindow()
    {
        if (!PlatformHelper.SupportsSound) {
            return;
        }
        // The sound window gets both the model and the entry.
        this.SoundHotkeyConfigWindow.ShowSoundConfigForHotkey(vtsModel, hotkeyEntry);
    }

    /// <summary>
    /// Sets the sound button to its 'on' alpha when the entry's sound config is active, and to its
    /// 'off' alpha otherwise.
    /// </summary>
    public void UpdateSoundIndicator()
    {
        if (!PlatformHelper.SupportsSound) {
            return;
        }

        var exists = this.hotkeyEntry != null && this.hotkeyEntry.SoundConfig != null && this.hotkeyEntry.SoundConfig.SoundActive;
        var toSet = exists ? SoundIconOffOnAlpha.Max : SoundIconOffOnAlpha.Min;

        this.SoundButtonVisibility.alpha = toSet;
    }

    #endregion SoundHotkeyPartialClassInteraction
}
