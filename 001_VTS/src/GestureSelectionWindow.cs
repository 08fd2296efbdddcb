/*
 * Edits the gesture settings of one hotkey in a window. ConfigureGesture binds a
 * GestureDetectionSettings object, its hotkey entry and its config item, copies the settings onto
 * the gesture entry buttons, toggles and slider, and then opens the window. User edits come in
 * through ClickedButtonInGestureEntryUI, the toggle callbacks and the slider callbacks, and each
 * of these ends in ModelConfigChanged. ModelConfigChanged writes the UI state back into the bound
 * settings object in place, then notifies the config item and the hotkey tab. The initialized flag
 * blocks that write-back while ConfigureGesture is still setting up the UI. While the window is
 * open, Update refreshes scaling, per-gesture activity and detection progress every frame.
 */
using VTS;
using System.Collections.Generic;
using System.Linq;

using Lean.Gui;
using UnityEngine;

/// <summary>
/// This is the menu in which a new gesture-hotkey can be defined 
/// </summary>
public class GestureSelectionWindow : AutoScaleWindow
{
    #region Unity_Inspector

    public RectTransform MainWindowPanel;
    /// <summary>
    /// Reference to the gesture tab, so changes can be forwarded to it
    /// </summary>
    public ConfigTab_Hotkeys HotkeyTab;
    
    /// <summary>
    /// Update reads its On state to decide whether any per-frame refresh happens.
    /// </summary>
    public LeanWindow GestureWindow;

    public GestureResultUI ResultUI;
    /// <summary>
    /// Its percentage is converted to seconds by multiplying by MAX_DETECTION_TIME in
    /// DetectionSliderValueChanged.
    /// </summary>
    public GenericSlider TimeToDetectionSlider;
    
    public LeanToggle MirrorToggle;
    public LeanToggle DeactivateWhenNotDetectedToggle;
    
    public TMPro.TextMeshProUGUI DetectionTimeText;
    public TMPro.TextMeshProUGUI DetectionTimeTextOnSlider;

    /// <summary>
    /// Told when the gesture of the current hotkey must be treated as inactive, see
    /// ToggleDeactivateWhenNotDetected.
    /// </summary>
    public HotkeyManager HotkeyController;

    #endregion

    #region Unity_Callbacks
    
    private void Awake()
    {
        if (PlatformHelper.IsSmartphone)
        {
            // Destroy takes effect only at the end of the frame, so the rest of Awake still runs;
            // Start therefore repeats the smartphone check.
            Destroy(gameObject);
        }

        TimeToDetectionSlider.Initialize("Slider_Time_To_Detection", ConfigManager.C_HAND_GESTURE_TIME_UNTIL_DETECTION, true);
        // Every loop in this class walks this list, ordered by instance ID, so an entry must exist
        // in the scene by Awake to take part.
        gestureEntries = FindObjectsByType<GestureEntryUI>(FindObjectsSortMode.InstanceID).ToList();
        
    }
    
    void Start()
    {
        if (PlatformHelper.IsSmartphone) return;
        initGestureSelectionWindow();
        SetAutoScaleWindow(MainWindowPanel, 70, 2480);
    }
    
    #endregion

    #region Initialization

    private void initGestureSelectionWindow()
    {
        // The window starts hidden through the CanvasGroup and turned off, and the rect is
        // stretched to zero left and right offsets.
        GetComponent<CanvasGroup>().alpha = 0;
        disableWindow();
        
        RectTransform rectTransform = (RectTransform)transform;
        rectTransform.SetLeft(0f);
        rectTransform.SetRight(0f);
    }

    private void disableWindow()
    {
        GestureWindow.TurnOff();
        SetWindowScalingActive(false);
    }

    private void enableWindow()
    {
        GestureWindow.TurnOn();
        SetWindowScalingActive(true);
    }

    #endregion

    #region UI_Interface
    
    /// <summary>
    /// Called to configure this tab and UI to modify a certain existing hand settings model
    /// </summary>
    /// <param name="handSettings">The hand settings model that is currently shown on UI. 
    /// May be null to show only the led model of the hotkeyEntry.</param>
    /// <param name="hotkeyEntry">Hotkey entry</param>
    /// <param name="hotkeyConfigItem"></param>
    public void ConfigureGesture(GestureDetectionSettings handSettings, HotkeyEntry hotkeyEntry,
        HotkeyConfigItem hotkeyConfigItem)
    {
        // Cleared first so that resetUI does not call ModelConfigChanged and write reset defaults
        // into the previously bound settings object.
        initialized = false;
        resetUI();
        currentHandSettings = handSettings;
        currentHotkeyEntry = hotkeyEntry;
        currentHotkeyConfigItem = hotkeyConfigItem;
        // setFromSettings reads fields of the settings directly, so handSettings must be non-null
        // by this point.
        setFromSettings(currentHandSettings);

        gestureEntries.ForEach(entry => entry.SetAnimationsInstant());
        ResultUI.SetAnimationsInstant();
        
        enableWindow();
        // Set only after the UI mirrors the new settings; from here on, every UI callback writes
        // back into currentHandSettings.
        initialized = true;
    }

    /// <summary>
    /// Configures the UI going from the settings that should be shown.
    /// </summary>
    /// <param name="handSettingsToSetOnUI">The model for the hand gesture that should be shown on UI. May not be null</param>
    private void setFromSettings(GestureDetectionSettings handSettingsToSetOnUI)
    {
        // Finds the entries whose gesture ID matches the stored left and right names, ignoring
        // case; if several match, the last one in the list wins. If the same entry matches both
        // names (for example left and right both set to the same ID), it is set to Both; two
        // different matches are set to Left and Right; a single match sets only its side; no match
        // leaves every entry reset.
        GestureEntryUI leftGestureEntry = null;
        GestureEntryUI rightGestureEntry = null;
        foreach (var entry in gestureEntries)
        {
            var gestureNameID = entry.GetGesture().GetGestureID();
            var isLeft = gestureNameID.Equals(handSettingsToSetOnUI.GestureLeft, System.StringComparison.InvariantCultureIgnoreCase);
            var isRight = gestureNameID.Equals(handSettingsToSetOnUI.GestureRight, System.StringComparison.InvariantCultureIgnoreCase);
            
            if (isLeft)
                leftGestureEntry = entry;
            if (isRight) 
                rightGestureEntry = entry;
        }

        // if same gesture selected for left/right hand update as both
        if (leftGestureEntry != null && rightGestureEntry != null && leftGestureEntry == rightGestureEntry)
            leftGestureEntry.gestureButtonsClicked(GestureEntryUI.GestureEntryUIButtonID.Both);
        
        // otherwise update left and right independently
        else if (leftGestureEntry != null && rightGestureEntry != null && leftGestureEntry != rightGestureEntry)
        {
            leftGestureEntry.gestureButtonsClicked(GestureEntryUI.GestureEntryUIButtonID.Left);
            rightGestureEntry.gestureButtonsClicked(GestureEntryUI.GestureEntryUIButtonID.Right);
        }
        // if only left gesture defined for left hand
        else if (leftGestureEntry != null && rightGestureEntry == null)
            leftGestureEntry.gestureButtonsClicked(GestureEntryUI.GestureEntryUIButtonID.Left);
        
        // if only right gesture exists right hand
        else if (leftGestureEntry == null && rightGestureEntry != null)
            rightGestureEntry.gestureButtonsClicked(GestureEntryUI.GestureEntryUIButtonID.Right);

        // Only "OR", in any case, selects OR; any other combinator string, including an empty one,
        // is shown as AND.
        var isOr = handSettingsToSetOnUI.GestureCombinator.Equals("OR", System.StringComparison.InvariantCultureIgnoreCase);
        ResultUI.AndOrSelected(!isOr);
        deactivateWhenGestureNotDetected = handSettingsToSetOnUI.DeactivateExpWhenGestureNotDetected;
        mirrorGesture = handSettingsToSetOnUI.AllowMirroredGesture;
        DeactivateWhenNotDetectedToggle.On = deactivateWhenGestureNotDetected;
        MirrorToggle.On = mirrorGesture;
        // Converts seconds to slider units as 1000 * seconds / 4, truncated to an integer, so 1.5
        // s gives 375 and 4 s gives 1000.
        TimeToDetectionSlider.SetValueManual((int)(1000f * (handSettingsToSetOnUI.SecondsUntilDetection / MAX_DETECTION_TIME)));
    }

    /// <summary>
    /// Called by HotkeyConfigItem when window closed
    /// </summary>
    public void ConfigureGestureDone()
    {
        // Clearing the settings stops Update from touching them after the window closes.
        currentHandSettings = null;
        disableWindow();
    }

    #endregion

    #region UI_Callbacks

    /// <summary>
    /// Called buttons are clicked in a Hand Pose Entry UI
    /// </summary>
    /// <param name="clickedGestureEntryUI"></param>
    /// <param name="newButtonState"></param>
    public void ClickedButtonInGestureEntryUI(GestureEntryUI clickedGestureEntryUI,
        GestureEntryUI.GestureEntryUIButtonID newButtonState)
    {
        // A Cancel click skips the exclusivity pass, because it frees its own slot and cannot
        // clash with other entries.
        if (newButtonState != GestureEntryUI.GestureEntryUIButtonID.Cancel)
        {
            foreach (var gestureEntry in gestureEntries)
            {
                if(clickedGestureEntryUI == gestureEntry)
                    continue;
                
                var entryButtonState = gestureEntry.GetCurrentButtonState();

                // Resets another entry if it holds the side that was just chosen, if it holds
                // Both, or if Both was just chosen and it holds anything. For example, A on Left
                // and B clicked Left resets A, while B clicked Right keeps A. This leaves at most
                // one Left and one Right, or a single Both.
                if ((newButtonState == GestureEntryUI.GestureEntryUIButtonID.Left && entryButtonState == GestureEntryUI.GestureEntryUIButtonID.Left)
                        || (newButtonState == GestureEntryUI.GestureEntryUIButtonID.Right && entryButtonState == GestureEntryUI.GestureEntryUIButtonID.Right)
                        || (entryButtonState == GestureEntryUI.GestureEntryUIButtonID.Both)
                        || (newButtonState == GestureEntryUI.GestureEntryUIButtonID.Both && entryButtonState != GestureEntryUI.GestureEntryUIButtonID.Cancel)) // on clicked both the others can not be selected anymore
                    gestureEntry.ResetButtonState();
            }
        }
        updateStaticUI();
        ModelConfigChanged();
    }

    /// <summary>
    /// Updates the static combination UI (i.e. RIGHT/LEFT/OFF + Gestures)
    /// based on what other UI looks like
    /// </summary>
    private void updateStaticUI()
    {
        // Collects which gesture holds Left, Right and Both, then picks exactly one ResultUI view:
        // off, a both-hands-only gesture, the same gesture on both hands, two different gestures,
        // or a single side.
        HandGestureImplementation leftGesture = null;
        HandGestureImplementation rightGesture = null;
        HandGestureImplementation bothHandsGesture = null;
        
        foreach (var gestureEntry in gestureEntries)
        {
            var entrybuttonState = gestureEntry.GetCurrentButtonState();
            var gestureType = gestureEntry.GetGestureType();

            if (entrybuttonState == GestureEntryUI.GestureEntryUIButtonID.Left) leftGesture = gestureEntry.GetGesture();
            else if (entrybuttonState == GestureEntryUI.GestureEntryUIButtonID.Right) rightGesture = gestureEntry.GetGesture();
            else if (entrybuttonState == GestureEntryUI.GestureEntryUIButtonID.Both) bothHandsGesture = gestureEntry.GetGesture();
        }
        
        bool leftSelected = leftGesture != null;
        bool rightSelected = rightGesture != null;
        // Two separate entries on Left and Right also count as both hands, which leads to the
        // UpdateBothDifferent case below.
        var bothSelected = bothHandsGesture != null || (leftSelected && rightSelected);
        var specialSelected = bothSelected && bothHandsGesture != null && bothHandsGesture.GetGestureType() == HandGestureType.BothHandsOnly;
        bool leftOnlySelected = leftSelected && !rightSelected;
        bool rightOnlySelected = rightSelected && !leftSelected;
        
        if (!leftSelected && !rightSelected && !bothSelected && !specialSelected)
        {
            ResultUI.UpdateOff();
            return;
        }

        // A Both gesture whose type is BothHandsOnly gets its own view before the generic
        // same-gesture case is tested.
        if (bothSelected && specialSelected)
        {
            ResultUI.UpdateBothSpecial(bothHandsGesture);
            return;
        }

        if (bothSelected && !specialSelected && bothHandsGesture != null)
        {
            ResultUI.UpdateBothSame(bothHandsGesture);
            return;
        }

        if (bothSelected && !specialSelected && bothHandsGesture == null)
        {
            ResultUI.UpdateBothDifferent(leftGesture, rightGesture);
            return;
        }

        if (leftOnlySelected)
        {
            ResultUI.UpdateLeft(leftGesture);
            return;
        }

        if (rightOnlySelected)
        {
            ResultUI.UpdateRight(rightGesture);
            return;
        }
    }

    #endregion

    #region UpdatedBasedOnOtherUI
    
    /// <summary>
    /// Called every frame gestures are updated throug this class
    /// </summary>
    private void Update()
    {
        // Nothing is refreshed while the window is off or no settings are bound.
        if (!GestureWindow.On || currentHandSettings == null)
            return;

        UpdateScale();
        updateActiveGesture();
        updateGestureResult();
    }

    /// <summary>
    /// Called to pipe the current activeState of all hotkeys to the hand UI.
    /// </summary>
    private void updateActiveGesture()
    {
        gestureEntries.ForEach(entry => entry.UpdateGesturesActive());
    }

    /// <summary>
    /// Called to make the green indicator on Result UI 
    /// </summary>
    private void updateGestureResult()
    {
        // The progress and active state come from the bound settings object itself, so they
        // reflect live detection, not UI state.
        ResultUI.UpdateGestureProgress(currentHandSettings.PercentDetected);
        ResultUI.TurnOn(currentHandSettings.Active);
    }

    #endregion

    #region UI_Updates

    public void ResetButtonClicked()
    {
        // While resetting is true, the ModelConfigChanged call inside resetUI skips HotkeyTab; the
        // call that follows runs with the flag cleared and notifies the tab once.
        resetting = true;
        resetUI();
        resetting = false;
        ModelConfigChanged();
    }

    public void resetUI()
    {
        gestureEntries.ForEach(entry => entry.ResetButtonState());
        ResultUI.ResetButtonClicked();
        
        // Puts the slider at one eighth of its range.
        TimeToDetectionSlider.SetValueManual(TimeToDetectionSlider.SliderRange / MAX_DETECTION_TIME / 2);
        
        if (initialized)
            ModelConfigChanged();
    }

    public void ToggleDeactivateWhenNotDetected(bool deactivateWhenNotDetected)
    {
        deactivateWhenGestureNotDetected = deactivateWhenNotDetected;
        ModelConfigChanged();

        // The check comes after ModelConfigChanged, which has its own initialized guard, so only
        // the hotkey notification below depends on it.
        if (!initialized)
            return;

        // Turning the option on while the gesture is not detected tells HotkeyController right
        // away that this hotkey's gesture is inactive.
        if (!currentHandSettings.Active && deactivateWhenNotDetected)
        {
            if (currentHotkeyEntry != null)
                HotkeyController.GestureActiveStateForHotkeyChanged(currentHotkeyEntry, false);
        }
    }

    public void ToggleMirrorGestureAllowed(bool mirrorPoseAllowed)
    {
        mirrorGesture = mirrorPoseAllowed;
        ModelConfigChanged();
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    #endregion

    #region Slider_Callbacks

    /// <summary>
    /// The detection time in seconds when the slider is at 100 percent.
    /// </summary>
    private const int MAX_DETECTION_TIME = 4;
    
    /// <summary>
    /// Called when values are changed on slider (typic while sliding or keyboard control)
    /// </summary>
    public void DetectionSliderValueChanged(string sliderName, int newValue, float percentage)
    {
        // Only updates the two labels and the cached time, for example 0.5 becomes "2.00"; the
        // settings object is not changed here.
        detectionTime = percentage * MAX_DETECTION_TIME;
        string newText = detectionTime.ToString("0.00");
        DetectionTimeText.text = newText;
        DetectionTimeTextOnSlider.text = newText;
    }

    /// <summary>
    /// Called either when sliding started or when if finished after sliding     
    /// </summary>
    public void DetectionSliderDragStartedOrEnded(string sliderName, bool dragStarted, int newValue, float percentage)
    {
        DetectionSliderValueChanged(sliderName, newValue, percentage);

        // The value is committed only when a drag ends, so dragging does not rewrite the settings
        // on every step.
        if (!dragStarted)
            ModelConfigChanged();
    }
    
    #endregion

    /// <summary>
    /// Stays at the 4 second maximum until the first slider callback arrives.
    /// </summary>
    private float detectionTime = (float) MAX_DETECTION_TIME;
    
    /// <summary>
    /// To be called if any value changes in the currently displayed settings. Basically checks with UI elements if something changed
    /// </summary>
    public void ModelConfigChanged()
    {
        // Rebuilds the left and right gesture fields from the entry button states. A Both entry
        // fills both sides. The loop stops as soon as both sides are filled. A side that no entry
        // claims is cleared to an empty string and a null implementation, so with only a Left
        // entry GestureRight becomes empty.
        if (!initialized)
            return;

        bool pipeLeftHandGesture = false;
        bool pipeRightHandGesture = false;
        foreach (var entry in gestureEntries)
        {
            HandGestureImplementation gesture = entry.GetGesture();
            var gestureNameID = gesture.GetGestureID();
            var buttoState = entry.GetCurrentButtonState();
            
            if (buttoState == GestureEntryUI.GestureEntryUIButtonID.Left)
            {
                currentHandSettings.GestureLeft = gestureNameID;
                currentHandSettings.GestureLeftImpl = gesture;
                pipeLeftHandGesture = true;
            }
            else if (buttoState == GestureEntryUI.GestureEntryUIButtonID.Right)
            {
                currentHandSettings.GestureRight = gestureNameID;
                currentHandSettings.GestureRightImpl = gesture;
                pipeRightHandGesture = true;
            }
            else if (buttoState == GestureEntryUI.GestureEntryUIButtonID.Both)
            {
                currentHandSettings.GestureLeft = gestureNameID;
                currentHandSettings.GestureRight = gestureNameID;
                currentHandSettings.GestureLeftImpl = gesture;
                currentHandSettings.GestureRightImpl = gesture;
                pipeLeftHandGesture = true;
                pipeRightHandGesture = true;
            }
            if (pipeRightHandGesture && pipeLeftHandGesture) // done with all iterations
                break;
        }
        
        if (!pipeLeftHandGesture)
        {
            currentHandSettings.GestureLeftImpl = null;
            currentHandSettings.GestureLeft = string.Empty;
        }

        if (!pipeRightHandGesture)
        {
            currentHandSettings.GestureRightImpl = null;
            currentHandSettings.GestureRight = string.Empty;
        }

        currentHandSettings.DeactivateExpWhenGestureNotDetected = deactivateWhenGestureNotDetected;
        currentHandSettings.AllowMirroredGesture = mirrorGesture;
        // The string and the boolean forms of the combinator are both kept in sync from the same
        // ResultUI state.
        currentHandSettings.GestureCombinator = ResultUI.CombinatorIsAnd() ? "AND" : "OR";
        currentHandSettings.GestureCombinatorIsAnd = ResultUI.CombinatorIsAnd();
        currentHandSettings.SecondsUntilDetection = detectionTime;

        // The config item is expected to be non-null by this point, since it is used without a
        // check.
        currentHotkeyConfigItem.UpdateGestureImages();
        
        if (!resetting) 
            HotkeyTab.ModelConfigChanged();
    }


    #region local_variables

    private List<GestureEntryUI> gestureEntries;
    
    /// <summary>
    /// Edited in place: the write-back changes the object passed to ConfigureGesture, not a copy.
    /// </summary>
    private GestureDetectionSettings currentHandSettings;
    private HotkeyEntry currentHotkeyEntry;
    private HotkeyConfigItem currentHotkeyConfigItem;
    
    private bool initialized;
    private bool mirrorGesture;
    private bool deactivateWhenGestureNotDetected;
    private bool resetting;
    
    #endregion
}
