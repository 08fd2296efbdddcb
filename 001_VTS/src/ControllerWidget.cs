/*
 * Widget body for the controller input viewer. It fills a dropdown from
 * ControllerSelectionManager's controller list, turns the setup and reset buttons on or off, and
 * forwards button clicks to the ControllerSetup, ControllerInputManager and
 * ControllerParamCalculator singletons. HoverUpdated and ForceVisibleFromSetup only set flags.
 * Update then runs a timed fade that shows the background and FadeObjects while the widget is
 * hovered or setup is active, and hides them a while after both stop. Loading the widget starts
 * that fade with a longer grace period, and the loader calls WidgetIsNowFullyOpen to refresh the
 * list once the widget is ready.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerWidget : IVTSWidgetMainScript {

    private const string LOG_TAG = "[VTSControllerInput]";
    
    private const string CONTROLLER_DROPDOWN_ID = "ControllerDropdown";

    /// <summary>
    /// Seconds the widget stays fully visible after hovering and setup both end, before it starts
    /// to fade out.
    /// </summary>
    private const float FADE_TIME = 1.9f;
    /// <summary>
    /// Alpha used for the setup and reset buttons while they cannot be used.
    /// </summary>
    private const float BUTTON_OFF_ALPHA = 0.653f;
    /// <summary>
    /// Counts down once the widget is no longer hovered or in setup; a negative value means the
    /// widget is fading out.
    /// </summary>
    private float hoveringCooldown = FADE_TIME;

    private Color controllerWidgetBackgroundColor = Color.white;

    private float backgroundAlpha = 1f;
    private bool currentlyHovering;
    private bool setupActive;
    /// <summary>
    /// While true, Update runs fadeBackgroundInOut each frame; it is cleared once the widget has
    /// fully faded out.
    /// </summary>
    private bool fadingBackgroundAlpha;

    //resources
    
    public Image ControllerWidgetWidgetBackground;
    
    public ControllerAnimator GameControllerAnimator;

    public GenericDropdown ControllerSelectionDropdown;
    public GameObject ControllerDisconnectedIndicator;
    
    public List<CanvasGroup> FadeObjects;
    
    //localization
    
    public TextMeshProUGUI SetupMainText;
    public TextMeshProUGUI SkipButtonText;
    public TextMeshProUGUI CancelButtonText;
    public TextMeshProUGUI SetupButtonConfigText;
    public TextMeshProUGUI ShowControllerParamsButtonText;
    public CanvasGroup SetupButton;
    public CanvasGroup ResetSetupButton;

    private void Awake()
    {
        
    }

    private void Start()
    {
        SkipButtonText.text = L.GetString("controller_setup_or_skip");
        CancelButtonText.text = L.GetString("controller_setup_cancel");
        SetupButtonConfigText.text = L.GetString("controller_setup_s_button");
        ShowControllerParamsButtonText.text = L.GetString("controller_show_params_button");
    }

    private void Update()
    {
        if (fadingBackgroundAlpha) { fadeBackgroundInOut(); }
    }

    /// <summary>
    /// Resets the fade so the widget is visible on load; a 4 s cooldown keeps it shown longer than
    /// the normal 1.9 s grace before the first fade-out.
    /// </summary>
    public override void WidgetLoadStarted(VTSWidgetStartOptions startOptions)
    { 
        Debug.Log(LOG_TAG + " Started loading VTS game controller input viewer.");
        backgroundAlpha = 1f;
        currentlyHovering = false;
        setupActive = false;
        fadingBackgroundAlpha = true;
        hoveringCooldown = 4f;
        
        PopulateControllerDropdown();
    }

    /// <summary>
    /// Cancels any setup still running so it does not go on after the widget is gone.
    /// </summary>
    public override void WidgetUnloadStarted()
    { 
        Debug.Log(LOG_TAG + " Started unloading VTS game controller input viewer.");
        SingletonMonoBehaviour<ControllerSetup>.Instance()?.CancelSetup();
    }

    public override void WidgetFadedOutWillDeleteWidgetNow() {  }

    /// <summary>
    /// Any hover change restarts the fade loop, which may have stopped after a full fade-out.
    /// </summary>
    public void HoverUpdated(bool hovering)
    {
        if (hovering)
        {
            currentlyHovering = true;
        }
        else
        {
            currentlyHovering = false;
        }

        fadingBackgroundAlpha = true;
    }

    /// <summary>
    /// Setup counts the same as hovering: while it is active the widget stays fully visible.
    /// </summary>
    public void ForceVisibleFromSetup(bool setupCurrentlyActive)
    {
        if (setupCurrentlyActive)
        {
            setupActive = true;
        }
        else
        {
            setupActive = false;
        }

        fadingBackgroundAlpha = true;
    }

    private void fadeBackgroundInOut()
    {
        if (!fadingBackgroundAlpha) { return; }

        // The cooldown is held at FADE_TIME while hovered or in setup, and runs down by deltaTime
        // otherwise.
        bool currentlyNotStale = currentlyHovering || setupActive;
        hoveringCooldown = currentlyNotStale ? FADE_TIME : hoveringCooldown - Time.deltaTime;
        
        // Alpha moves at 7 per second, so a full fade takes about 0.14 s; while the cooldown is
        // still 0 or more it moves back toward 1.
        if (hoveringCooldown < 0f)
        {
            backgroundAlpha -= (Time.deltaTime * 7f);
        }
        else
        {
            backgroundAlpha += (Time.deltaTime * 7f);
        }
        
        // The loop stops one second after the cooldown passes 0, which is 2.9 s after hovering
        // ends with FADE_TIME. By then alpha is already 0, and it is pinned there.
        if (fadingBackgroundAlpha && !currentlyNotStale && hoveringCooldown < -1f)
        {
            fadingBackgroundAlpha = false;
            hoveringCooldown = 0f;
            backgroundAlpha = 0f;
        }
        
        setBackgroundAlpha();
    }

    private void setBackgroundAlpha()
    {
        // Clamped here because fadeBackgroundInOut adds and subtracts with no bound.
        backgroundAlpha = MathExtensions.Clamp01(backgroundAlpha);
        controllerWidgetBackgroundColor.a = backgroundAlpha;
        
        ControllerWidgetWidgetBackground.color = controllerWidgetBackgroundColor;

        if (FadeObjects != null && FadeObjects.Count > 0)
        { 
            foreach (var fadeableObject in FadeObjects) { fadeableObject.alpha = backgroundAlpha; }
        }

        // A fully hidden widget should not leave its dropdown list open.
        if (backgroundAlpha == 0f) { closeDropdown(); }

    }

    /// <summary>
    /// Rebuilds all dropdown entries from the current controller list and updates the disconnected
    /// indicator and the button states to match.
    /// </summary>
    public void PopulateControllerDropdown()
    {
        var controllerList = ControllerSelectionManager.Instance().GetControllerList();

        GenericDropdownContent<ControllerListEntry> controllerListDropdownContent = new GenericDropdownContent<ControllerListEntry>();
        controllerListDropdownContent.DropdownID = CONTROLLER_DROPDOWN_ID;
        List<GenericDropdownEntry<ControllerListEntry>> newControllerDropdownEntries = new List<GenericDropdownEntry<ControllerListEntry>>();

        bool showReconnectIndicator = false;
        
        foreach (var controller in controllerList)
        {
            // Controllers that are not connected stay in the list but are shown in the invalid red
            // colour.
            Color textColor = controller.IsControllerConnected ? GenericDropdown.GetNormalColor() : GenericDropdown.GetRedInvalidColor();
            // A null controller name is shown as "NULL"; any other name only has surrounding
            // whitespace trimmed.
            string commaStrippedName = controller.ControllerName == null ? "NULL" : controller.ControllerName.Trim();

            GenericDropdownEntry<ControllerListEntry> newEntry = new GenericDropdownEntry<ControllerListEntry>(controller.ControllerID, commaStrippedName, controller.IsSelected, textColor, controller, controllerSelectedInList);
            newControllerDropdownEntries.Add(newEntry);
            
            // The indicator is shown only when the selected entry is a controller that is not
            // connected.
            if (controller.IsSelected && !controller.IsControllerConnected)
            { showReconnectIndicator = true; }
        }
        
        controllerListDropdownContent.DropdownEntries = newControllerDropdownEntries;
        controllerListDropdownContent.EntrySelectedCallback = anyItemSelected;

        ControllerDisconnectedIndicator.SetActive(showReconnectIndicator);
        
        updateButtons();
        
        ControllerSelectionDropdown.UpdateDropdownContent(controllerListDropdownContent, true);
    }

    public void closeDropdown()
    {
        if (ControllerSelectionDropdown.IsDropdownOpen())
        { ControllerSelectionDropdown.CloseDropdownNowIfOpen(); }
    }

    private void anyItemSelected(GenericDropdownEntry<ControllerListEntry> selectedControllerListEntry)
    {
    }
    
    /// <summary>
    /// A running setup is cancelled before the selection changes, so it does not go on with a
    /// different controller.
    /// </summary>
    private void controllerSelectedInList(GenericDropdownEntry<ControllerListEntry> selectedControllerListEntry)
    {
        SingletonMonoBehaviour<ControllerSetup>.Instance()?.CancelSetup();

        bool selectedControllerConnected = SingletonMonoBehaviour<ControllerSelectionManager>.Instance().UserSelectedControllerInDropdown(selectedControllerListEntry.Data);
        
        // The indicator is shown when the chosen controller is not connected.
        ControllerDisconnectedIndicator.SetActive(!selectedControllerConnected);
        updateButtons();
    }

    /// <summary>
    /// Both buttons share one rule: when setup cannot run they are dimmed, made non-interactive and
    /// stop blocking raycasts, so clicks pass through them.
    /// </summary>
    private void updateButtons()
    {
        bool controllerConnectedAndSelected = SingletonMonoBehaviour<ControllerSelectionManager>.Instance().CanRunControllerSetupRightNow();
        
        SetupButton.alpha = controllerConnectedAndSelected ? 1f : BUTTON_OFF_ALPHA;
        SetupButton.interactable = controllerConnectedAndSelected;
        SetupButton.blocksRaycasts = controllerConnectedAndSelected;
        
        ResetSetupButton.alpha = controllerConnectedAndSelected ? 1f : BUTTON_OFF_ALPHA;
        ResetSetupButton.interactable = controllerConnectedAndSelected;
        ResetSetupButton.blocksRaycasts = controllerConnectedAndSelected;
    }

    public ControllerAnimator GetControllerAnimator()
    {
        return GameControllerAnimator;
    }

    /// <summary>
    /// The click handlers below use ?. so a click does nothing when the target singleton has no
    /// instance.
    /// </summary>
    public void ClickedStartControllerSetup()
    {
        SingletonMonoBehaviour<ControllerSetup>.Instance()?.SetupButtonClicked();
    }
    
    public void ClickedSkipSetupStep()
    {
        SingletonMonoBehaviour<ControllerSetup>.Instance()?.SkipCurrentSetupStep();
    }
    
    public void ClickedCancelSetup()
    {
        SingletonMonoBehaviour<ControllerSetup>.Instance()?.CancelSetup();
    }

    public void ClickedResetOrientation()
    {
        SingletonMonoBehaviour<ControllerInputManager>.Instance()?.ResetDualSenseOrientationButtonClicked();
    }
    
    public void ResetSetupClicked() {
        SingletonMonoBehaviour<ControllerSetup>.Instance()?.ResetButtonClicked();
    }
    
    public void ShowParamsClicked() {
        SingletonMonoBehaviour<ControllerParamCalculator>.Instance()?.ShowParametersClicked();
    }

    /// <summary>
    /// Called by the loader once the widget is fully initialized, so the list reflects the
    /// controllers present at that moment.
    /// </summary>
    public void WidgetIsNowFullyOpen()
    {
        PopulateControllerDropdown();
    }

}
