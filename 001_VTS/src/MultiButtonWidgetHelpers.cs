/*
 * Builds a widget of numbered buttons from a MultiButtonWidgetData description.
 * InitializeMultiButtonWidget matches each PerButtonData entry to the scene button with the same
 * ButtonNumber, and that button copies its styling and state from the entry. When
 * OnlyOneSelectedAtATimeAndAutoSwitchWhenClicked is set, the widget keeps a single selection, and
 * it hides scene buttons that got no usable data. Each button writes its state changes back into
 * its entry and stores itself in UIElement, which links data and UI both ways. A click goes from
 * the button to the widget, which records the number and moves the selection, and then to the
 * entry's callback; every frame, Update asks MainTextCallback for text based on the last clicked
 * number.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiButtonWidget : IVTSWidgetMainScript
{
    private const string LOG_TAG = "[MultiButtonWidget]";

    public TextMeshProUGUI MainText;

    public List<MultiButtonWidgetButton> AllButtons;

    /// <summary>
    /// Set only at the end of a successful InitializeMultiButtonWidget and cleared on unload. It
    /// gates both the Update polling and the selection switching in ButtonClicked.
    /// </summary>
    bool isInitialized;
    MultiButtonWidgetData data;

    public bool InitializeMultiButtonWidget(MultiButtonWidgetData initData)
    {
        if(initData == null || initData.AllButtonData == null)
        {
            Debug.LogError(LOG_TAG + " Cannot initialize multi-button widget: init data is null.");
            return false;
        }

        data = initData;
        // Reset before the entries are checked, so an initialization that fails on a null entry
        // leaves the number at -1.
        lastClickedButtonNumber = -1;

        bool hasAlreadyHadOneSelected = false;
        MultiButtonWidgetButton firstUI = null;
        foreach(MultiButtonWidgetData.PerButtonData perButton in data.AllButtonData)
        {
            if(perButton == null)
            {
                Debug.LogError(LOG_TAG + " Cannot initialize multi-button widget: one of the button data entries is null.");
                return false;
            }

            bool isSelected = perButton.IsSelected;
            if(isSelected)
            {
                // Duplicate selections are cleared in the data itself. Example: with entries 2 and
                // 5 both marked selected and single-selection on, entry 5 is changed to unselected
                // before its button is set up.
                if(hasAlreadyHadOneSelected && data.OnlyOneSelectedAtATimeAndAutoSwitchWhenClicked)
                {
                    // This is a problem: they marked more than one button as selected, but also marked that only one should be selected at a time.
                    perButton.IsSelected = false;
                    isSelected = false;
                }
            }
            hasAlreadyHadOneSelected |= isSelected;

            MultiButtonWidgetButton matchedButtonUI = null;
            // A linear search by ButtonNumber, where the first scene button with that number takes
            // the data. Any other scene button with the same number stays uninitialized and is
            // hidden further down.
            foreach(MultiButtonWidgetButton buttonUI in AllButtons)
            {
                if(buttonUI.ButtonNumber == perButton.ButtonNumber)
                {
                    matchedButtonUI = buttonUI;
                    break;
                }
            }

            if(matchedButtonUI != null)
            {
                matchedButtonUI.SetData(this, data, perButton);

                // Only buttons that accepted their data count here. SetData rejects entries whose
                // IsShown is false, so such an entry can never become the default selection.
                if(firstUI == null && matchedButtonUI.IsInitialized())
                    firstUI = matchedButtonUI;
            }
            else
            {
                Debug.LogError(LOG_TAG + " Could not find button number "+ perButton.ButtonNumber + " to set its data.");
            }
        }

        // In case they didn't initialize properly:
        if(!hasAlreadyHadOneSelected && data.OnlyOneSelectedAtATimeAndAutoSwitchWhenClicked && firstUI != null)
        {
            // With single-selection on and no entry marked, the first successfully set-up button
            // in data order becomes selected.
            firstUI.SetSelected(true);
        }

        // In case they didn't initialize one of the buttons in their level (even though they should).
        foreach(MultiButtonWidgetButton buttonUI in AllButtons)
        {
            // Runs after all data has been applied, so any scene button with no matching entry, or
            // whose entry was rejected, ends up hidden.
            if(buttonUI != null && !buttonUI.IsInitialized())
            {
                // Hide this button completely.
                buttonUI.SetShown(false);
            }
        }

        // Seeds lastClickedButtonNumber from the first selected entry, so MainTextCallback gets a
        // real button number before any click. With nothing selected, the value stays -1.
        foreach(MultiButtonWidgetData.PerButtonData perButton in data.AllButtonData)
        {
            if(perButton == null)
                continue;

            if(perButton.IsSelected)
            {
                lastClickedButtonNumber = perButton.ButtonNumber;
                break;
            }
        }

        isInitialized = true;
        return true;
    }

    public void SetMainText(string newText)
    {
        if(newText == null)
            newText = string.Empty;

        MainText.text = newText;
    }

    public void SetButtonOnState(int buttonID, bool buttonOn)
    {
        // buttonID is a position in the AllButtons list, not a ButtonNumber. Out-of-range
        // positions and null slots are ignored. The button's SetActive changes its on/off
        // indicator, not whether its GameObject is active.
        if(AllButtons == null || AllButtons.Count == 0 ||
           buttonID < 0 || buttonID >= AllButtons.Count || AllButtons[buttonID] == null)
        {
            return;
        }

        AllButtons[buttonID].SetActive(buttonOn);
    }

    void Update()
    {
        // If they gave us the data that we need and they provided a callback for our text, get the current state of the main text.
        if(isInitialized && data != null && data.MainTextCallback != null)
        {
            // Polled every frame. The label is reassigned only when the result differs, so an
            // unchanged callback result leaves the TextMeshPro component untouched.
            string newText = data.MainTextCallback.Invoke(lastClickedButtonNumber);
            if(newText == null)
                newText = string.Empty;

            // If the main text changed, update it!
            if(MainText.text != newText)
                SetMainText(newText);
        }
    }

    public override void WidgetLoadStarted(VTSWidgetStartOptions startOptions)
    {
        Debug.Log(LOG_TAG + " Loading multi-button widget.");
    }

    public override void WidgetUnloadStarted()
    {
        // Stops Update polling and click-driven selection switching once unloading begins.
        isInitialized = false;
        Debug.Log(LOG_TAG + " Unloading multi-button widget.");
    }

    public override void WidgetFadedOutWillDeleteWidgetNow()
    {
    }

    /// <summary>
    /// Holds the number of the last clicked button, seeded from the first selected entry at init.
    /// It is -1 when neither exists.
    /// </summary>
    int lastClickedButtonNumber = -1;
    // Called by a button that was clicked.
    public void ButtonClicked(int buttonNumber)
    {
        lastClickedButtonNumber = buttonNumber;

        foreach(MultiButtonWidgetButton button in AllButtons)
        {
            // Switching happens only when the widget is initialized and in single-selection mode,
            // and only for initialized buttons. Example: clicking button 3 among buttons 1 to 4
            // selects 3 and deselects 1, 2 and 4.
            if(isInitialized && data != null && data.OnlyOneSelectedAtATimeAndAutoSwitchWhenClicked && button.IsInitialized())
            {
                bool newSelectedState = button.ButtonNumber == buttonNumber;
                button.SetSelected(newSelectedState);
            }
        }
    }
}

/// <summary>
/// The scene side of one button. After SetData, its on/off indicator, selection marker, label and
/// tooltips mirror one PerButtonData entry.
/// </summary>
public class MultiButtonWidgetButton : MonoBehaviour
{
    public int ButtonNumber;

    public Texture2D TextureOn;
    public Texture2D TextureOff;

    public Color ColorOn;
    public Color ColorOff;

    public RawImage OnOffIndicator;
    public GameObject SelectedIndicator;
    public TextMeshProUGUI ButtonText;
    public SimpleTooltip ButtonTooltip;
    public SimpleTooltip OnOffIndicatorTooltip;

    MultiButtonWidgetData.PerButtonData buttonData;
    MultiButtonWidget mainWidget;
    bool isInitialized = false;

    public void SetData(MultiButtonWidget initMainWidget, MultiButtonWidgetData initData, MultiButtonWidgetData.PerButtonData initPerButtonData)
    {
        // Rejected data hides the button and returns before isInitialized is set. buttonData is
        // not replaced in that case.
        if(initMainWidget == null || initData == null || initPerButtonData == null || !initPerButtonData.IsShown)
        {
            SetShown(false);
            return;
        }

        mainWidget = initMainWidget;
        buttonData = initPerButtonData;

        // Widget-wide overrides replace this component's own textures and colors, and only where
        // they are provided.
        if(initData.ButtonOnTextureOverride != null)
            TextureOn = initData.ButtonOnTextureOverride;
        if(initData.ButtonOffTextureOverride != null)
            TextureOff = initData.ButtonOffTextureOverride;

        if(initData.ButtonOnTextureColorOverride != null && initData.ButtonOnTextureColorOverride != null)
            ColorOn = initData.ButtonOnTextureColorOverride.Value;
        if(initData.ButtonOffTextureColorOverride != null && initData.ButtonOffTextureColorOverride != null)
            ColorOff = initData.ButtonOffTextureColorOverride.Value;

        // Gets a bit janky here since the tooltips require gameobjects enabled and disabled for them to reposition,
        // and we're also initializing a new button UI at this time. Just delete if the tooltip is missing.
        if(ButtonTooltip != null && OnOffIndicatorTooltip != null)
        {
            // Both tooltips share the entry's callback. Without a callback, both tooltip
            // components are destroyed and their references nulled, so this block is skipped on
            // any later SetData.
            if(initPerButtonData.TooltipCallback != null)
            {
                ButtonTooltip.SetTooltipDataSource(initPerButtonData.TooltipCallback);
                OnOffIndicatorTooltip.SetTooltipDataSource(initPerButtonData.TooltipCallback);
            }
            else
            {
                Destroy(ButtonTooltip);
                Destroy(OnOffIndicatorTooltip);
                ButtonTooltip = null;
                OnOffIndicatorTooltip = null;
            }
        }

        // These setters write into buttonData, so they must come after it is assigned above.
        SetShown(initPerButtonData.IsShown);
        SetSelected(initPerButtonData.IsSelected);
        SetActive(initPerButtonData.IsOn);
        // Without an override, the label is the ButtonNumber; for example, button 4 shows "4".
        SetButtonText((initPerButtonData.ButtonTextOverride != null) ? initPerButtonData.ButtonTextOverride : ButtonNumber.ToString());

        // The back-reference lets code holding the data entry reach this button.
        initPerButtonData.UIElement = this;

        isInitialized = true;
    }

    void SetButtonText(string newButtonText)
    {
        if(newButtonText == null)
        {
            ButtonText.text = ButtonNumber.ToString();
            return;
        }

        ButtonText.text = newButtonText;
    }

    public void SetActive(bool newActive)
    {
        // Writes through to the data entry, so it works only once a SetData call has assigned
        // buttonData.
        buttonData.IsOn = newActive;

        if(newActive)
        {
            OnOffIndicator.texture = TextureOn;
            OnOffIndicator.color = ColorOn;
        }
        else
        {
            OnOffIndicator.texture = TextureOff;
            OnOffIndicator.color = ColorOff;
        }
    }

    public void SetSelected(bool newSelected)
    {
        buttonData.IsSelected = newSelected;
        SelectedIndicator.SetActive(newSelected);
    }

    public void SetShown(bool newShown)
    {
        if(buttonData != null)
            buttonData.IsShown = newShown;
        // Deactivates the whole GameObject, which also stops it from taking clicks.
        this.gameObject.SetActive(newShown);
    }

    public void ButtonClicked()
    {
        // Clicks are ignored for unconfigured or hidden buttons and for a ButtonNumber of 0 or
        // below. The widget moves the selection before the entry's callback runs, so in
        // single-selection mode the callback already sees the new IsSelected.
        if(buttonData != null && buttonData.IsShown && ButtonNumber > 0)
        {
            if(mainWidget != null)
                mainWidget.ButtonClicked(this.ButtonNumber);

            if(buttonData != null && buttonData.ButtonCallback != null)
                buttonData.ButtonCallback.Invoke(buttonData);
        }
    }

    public bool IsInitialized()
    {
        return this.isInitialized;
    }
}

/// <summary>
/// A plain configuration object handed to InitializeMultiButtonWidget. Its PerButtonData entries
/// are changed in place as the buttons change state.
/// </summary>
public class MultiButtonWidgetData
{
    public string MainText;
    /// <summary>
    /// Receives the last clicked button number, or -1, and returns the main text. A null result is
    /// shown as empty.
    /// </summary>
    public Func<int, string> MainTextCallback;

    /// <summary>
    /// When set, at most one button is selected after init, one is selected by default if any
    /// button set up, and each click moves the selection to the clicked button.
    /// </summary>
    public bool OnlyOneSelectedAtATimeAndAutoSwitchWhenClicked;

    public Texture2D ButtonOffTextureOverride;
    public Texture2D ButtonOnTextureOverride;

    /// <summary>
    /// Nullable, so leaving these unset keeps each button's own colors.
    /// </summary>
    public Color? ButtonOffTextureColorOverride;
    public Color? ButtonOnTextureColorOverride;

    public List<PerButtonData> AllButtonData = new List<PerButtonData>();

    public class PerButtonData
    {
        public int ButtonNumber;
        public string ButtonTextOverride;

        public bool IsShown;
        public Action<PerButtonData> ButtonCallback;

        public bool IsSelected;
        public bool IsOn;

        public Func<string> TooltipCallback;

        /// <summary>
        /// Filled in by the matching button during SetData.
        /// </summary>
        public MultiButtonWidgetButton UIElement;
    }
}
