/*
 * Shows a model's expressions as on/off rows in the shared multi-selection window, with "all
 * on"/"all off" buttons and a per-row button to record a keyboard hotkey.
 * ShowExpressionOnOffWindowForModel stores the model, its mixer and its expression dictionary,
 * builds the rows, and caches each expression's active flag and row by dictionary key. Each frame,
 * Update compares the live flags with that cache and moves the toggles to match. While it does so,
 * currentlyAutoSettingExpOnOff makes callback_expressionOnOff ignore those changes. Hotkey
 * recording runs from callback_hotkeyButtonClicked through RecordHotkeyWindow to recordHotkeyDone,
 * which edits or creates a ToggleExpression hotkey and saves the model JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using VTS;

/// <summary>
/// Registered as the singleton in Awake. Most per-model state lives in instance fields, but
/// windowActive is static, so IsWindowActive can be asked without an instance.
/// </summary>
public class ExpressionOnOffWindow : SingletonMonoBehaviour<ExpressionOnOffWindow>
{
    //
    // Const
    //

    private const string LOG_TAG = "[ExpressionStateManager]";
    /// <summary>
    /// Removed from the end of expression keys and names for display and for new hotkey names; the
    /// dictionary keys and hotkey File values keep it.
    /// </summary>
    private const string EXP_FILE_EXT = ".exp3.json";


    /// <summary>
    /// Used when the config has no stored fade time, and as the slider's default value.
    /// </summary>
    public const float DEFAULT_EXP_ON_OFF_FADE_TIME_SECS = 0.25f;
    
    public const float HOTKEY_RECORD_TIME_SECONDS = 2.9f;
    

    //
    // References
    //

    public MultiSelectionWindow SelectionWindow;

    /// <summary>
    /// Hidden while this window opens if it was visible, and shown again in callback_windowClosed.
    /// </summary>
    public ConfigWindowController ConfigWindowBase;

    /// <summary>
    /// Used to register or unregister hotkeys directly when the edited model is not the main loaded
    /// model.
    /// </summary>
    public HotkeyManager HotkeyManager;

    /// <summary>
    /// Used instead of HotkeyManager when the edited model is the main model, so the hotkey config
    /// tab's list is updated too.
    /// </summary>
    public ConfigTab_Hotkeys HotkeyTab;

    
    //
    // Current selection
    //

    // Model.
    private MultiSelectionWindowRequest expressionOnOffRequest;
    /// <summary>
    /// The section headline row whose title is rewritten with the active/total expression count.
    /// </summary>
    private MultiSelectionItemData headlineItem;

    // Values.
    private string modelName = string.Empty;
    /// <summary>
    /// Non-null only between a successful show and resetReferences; a leftover value blocks a new
    /// show.
    /// </summary>
    private VTubeStudioModel vtsModel;

    private string expressionFolderPath = string.Empty;
    /// <summary>
    /// Set together with the next field when a row's hotkey button is clicked, and cleared at the
    /// start of recordHotkeyDone.
    /// </summary>
    private Live2DExpression expressionToRecordHotkeyFor;
    private MultiSelectionItemData expressionUIItemThRecordHotkeyFor;
    private Live2DExpressionMixer expressionMixer;
    /// <summary>
    /// Refers to the model's own dictionary, or to a fresh empty one when the model has none.
    /// </summary>
    private Dictionary<string, Live2DExpression> expressions;
    /// <summary>
    /// Last active flag seen per expression key, compared against the live flag in Update.
    /// </summary>
    private Dictionary<string, bool> expressionsOnOffCache;
    /// <summary>
    /// The row created for each expression key, so Update can flip that row's toggle.
    /// </summary>
    private Dictionary<string, MultiSelectionItemData> expressionsOnOffUIItemCache;

    /// <summary>
    /// Static and filled in Start, after localization is available; it stays empty until then.
    /// </summary>
    private static string EXP_SECTION_TITLE = string.Empty;
    private static readonly bool SHOW_ALL_EXP_ON_BUTTON = true;
    private static readonly bool SHOW_FADE_TIME_SECS_SLIDER = false;

    /// <summary>
    /// The user-facing fade setting, kept between 0 and 2 seconds and stored in config.
    /// </summary>
    private float fadeTimeSeconds = DEFAULT_EXP_ON_OFF_FADE_TIME_SECS;
    /// <summary>
    /// The value actually written into each expression's fadeSpeed, derived from fadeTimeSeconds by
    /// updateFadeTime.
    /// </summary>
    private float fadeTimeSeconds_real = DEFAULT_EXP_ON_OFF_FADE_TIME_SECS;

    // State tracking.
    private static bool windowActive = false;

    // Callback.
    private Action doneCallback = null;


    //
    // Other
    //

    bool showConfigAfterClosingThis = false;
    /// <summary>
    /// True only while Update is moving toggles, so the toggle callback can tell its own changes
    /// from user clicks.
    /// </summary>
    bool currentlyAutoSettingExpOnOff = false;

    private void Awake()
    {
        // Must run before Instance-style access by other components.
        InitializeSingleton(this);
    }

    private void Start()
    {
        // Set text strings that need to be loaded with L first.
        EXP_SECTION_TITLE = L.GetString("expr_selection_expressions");
    }

    public void ShowExpressionOnOffWindowForModel(VTubeStudioModel vtsModelToUse, Action expressionOnOffWindowClosedCallback)
    {
        // A mixer or model left from a previous session means the window was not reset, so a
        // second show is refused.
        bool windowAlreadyOpen = (vtsModel != null) || (expressionMixer != null);

        bool invalidModel = (vtsModelToUse == null) || (vtsModelToUse.ExpressionMixer == null) || (vtsModelToUse.ModelJSON == null);

        bool selectionWindowNotReady = (SelectionWindow == null) || (!SelectionWindow.IsReady());

        // This does not block showing; it only selects "None" for the folder path that is logged.
        bool invalidArguments =
            (vtsModelToUse == null) ||
            (vtsModelToUse.ExpressionFolderPath == null) ||
            StringHelper.IsNullOrEmptyOrWhitespace(vtsModelToUse.ExpressionFolderPath) ||
            (vtsModelToUse.ExpressionFolderPath.Length <= 1);

        // Any of these ends the call before any state is changed, so a refused call leaves the
        // current session intact.
        bool cannotShow = windowActive || windowAlreadyOpen || invalidModel ||
                          selectionWindowNotReady;

        if (cannotShow)
        {
            Debug.Log($"{LOG_TAG} Cannot show Expression State Manager. Invalid model or window already open.");
            return;
        }

        vtsModel = vtsModelToUse;
        expressionMixer = vtsModelToUse.ExpressionMixer;
        doneCallback = expressionOnOffWindowClosedCallback;


        // Show Expression Stae Manager.
        expressions = vtsModel.Expressions == null ? 
                          new Dictionary<string, Live2DExpression>() : 
                          vtsModel.Expressions;

        // Null or whitespace names are logged as "<NO NAME>" and shown as an emphasized dash in
        // the title.
        bool noModelName = (vtsModel.ModelJSON.Name == null) || StringHelper.IsNullOrEmptyOrWhitespace(vtsModel.ModelJSON.Name);

        modelName = noModelName ? "<NO NAME>" : vtsModel.ModelJSON.Name.Trim();
        string modelNameForTitle = noModelName ?
                                       StringHelper.Emphasis("-") :
                                       StringHelper.EmphasisNonBold(vtsModel.ModelJSON.Name.Trim());

        expressionFolderPath = invalidArguments ? "None" : vtsModel.ExpressionFolderPath;

        int expressionCount = vtsModel.Expressions == null ? 0 : vtsModel.Expressions.Count;

        Debug.Log($"{LOG_TAG} Showing Expression State Manager for model \"{modelName}\". " +
                  $"Expressions: {expressionCount}. Expression folder path: \"{expressionFolderPath}\".");

        // No re-sorting keeps rows in the order they are added: the buttons, the headline, then
        // the expressions. The cancel button is hidden, so the window ends through
        // callback_windowClosed.
        expressionOnOffRequest = new MultiSelectionWindowRequest
        {
            AllowedItems = -1,
            ShowHelp = false,
            HideFilterField = false,
            HideCancelButton = true,
            ReSortMode = MultiSelectionRequestSortMode.DoNotReSort,
            WindowClosedCallback = callback_windowClosed,
            ExplanationString = string.Format(L.GetString("expr_selection_toggle_model"), $"\"{modelNameForTitle}\"")
        };

        if (SHOW_ALL_EXP_ON_BUTTON)
        {
            // Both bulk buttons change only the mixer; the rows catch up in the next Update.
            expressionOnOffRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
            .SetHideResetButtonForGenericButton(true)
            .SetFirstLine(L.GetString("g_turn_all_on"))
            .SetGenericButtonText(L.GetString("m_status_on"))
            .SetGenericButtonCallback(clicked_allOn);
        }

        expressionOnOffRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
            .SetHideResetButtonForGenericButton(true)
            .SetFirstLine(L.GetString("g_turn_all_off"))
            .SetGenericButtonText(L.GetString("m_status_off"))
            .SetGenericButtonCallback(clicked_allOff);

        // The stored value is clamped to 0–2 before use, and updateFadeTime must run before any
        // toggle so the derived fade matches the config.
        fadeTimeSeconds = ConfigManager.GetFloat(ConfigManager.C_EXP_FADE_SECS, DEFAULT_EXP_ON_OFF_FADE_TIME_SECS).ClampBetween(0f, 2f);
        updateFadeTime();

        // The slider row is added only when this flag is set; its callback saves the value back to
        // config.
        if (SHOW_FADE_TIME_SECS_SLIDER)
        {
            // Exp. on off fade time.
            expressionOnOffRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.Value)
                .SetFirstLine(L.GetString("ani_exp_fade_time"))
                .SetMinValue(0f)
                .SetMaxValue(2f)
                .SetCurrentValue(fadeTimeSeconds)
                .SetInitialValue(fadeTimeSeconds)
                .SetDefaultValue(DEFAULT_EXP_ON_OFF_FADE_TIME_SECS)
                .SetValueChangedCallback(toggled_fadeTime);
        }

        // Exp. headline.
        headlineItem = expressionOnOffRequest.AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Expressions")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetSectionDividerFilterType(MultiSelectionItemSectionDividerFilterMode.FilterWhenSectionEmpty)
            .SetFirstLine(getActiveExpressionCountString(addTitle: true));

        // New caches are built for every show, so counts and rows always reflect the model passed
        // in.
        expressionsOnOffCache = new Dictionary<string, bool>();
        expressionsOnOffUIItemCache = new Dictionary<string, MultiSelectionItemData>();
        // Sorting on the boolean in descending order puts model customization expressions (true)
        // first. OrderByDescending is stable, so ties keep dictionary order.
        foreach (KeyValuePair<string, Live2DExpression> expressionKeyValue in expressions.OrderByDescending(x => x.Value.isModelCustomizationExpression))
        {
            bool expressionStatus = expressionKeyValue.Value.active;

            // All names without the extension (even if displayed with file extensions).
            string name = expressionKeyValue.Key == null ?
                              "?" :
                              StringHelper.RemoveFromEndIfEndsWith(expressionKeyValue.Key, EXP_FILE_EXT);

            // Customization expressions get a translucent star before their name.
            string customStarSymbol = expressionKeyValue.Value.isModelCustomizationExpression ?
                StringHelper.EmphasisTranspA("★") + " " : string.Empty;

            // Looked up with the full key, extension included, because hotkeys store the
            // expression file name.
            string hotkeyInfoString = HotkeyStringHelper.GetHotkeyStringForExpression(
                expressionKeyValue.Key, vtsModelToUse, true);

            string parameterCountString = StringHelper.GetWithAlphaModified(
                L.GetString("parameters_b_general") + ": " + expressionKeyValue.Value.expressionData.Count.ToString(), 0.76f);

            // The expression object is stored as generic data so the toggle and hotkey callbacks
            // can get it back from the row.
            MultiSelectionItemData newEntry = expressionOnOffRequest.AddNewItemWithIDFromBuilder()
                .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                .SetInfoType(MultiSelectionRequestUIInfoType.Keyboard)
                .SetFirstLine(customStarSymbol + name)
                .SetSectionDividerFilterType(MultiSelectionItemSectionDividerFilterMode.NormalIfMatching)
                .SetSecondLine(parameterCountString + "     " + hotkeyInfoString)
                .SetGenericData(expressionKeyValue.Value)
                .SetOnOffCallback(callback_expressionOnOff)
                .SetInfoButtonTooltip(callback_infoButtonTooltip)
                .SetInfoButtonCallback(callback_hotkeyButtonClicked)
                .SetCurrentlyOn(expressionStatus)
                .SetInitiallyOn(expressionStatus);

            // Keys come from a dictionary, so these Add calls never meet a duplicate key.
            expressionsOnOffCache.Add(expressionKeyValue.Key, expressionStatus);
            expressionsOnOffUIItemCache.Add(expressionKeyValue.Key, newEntry);
        }

        // Make sure any active config is hidden.
        showConfigAfterClosingThis = ConfigWindowController.IsConfigWindowVisible();
        if (showConfigAfterClosingThis)
        {
            ConfigWindowBase.Hide();
        }

        // Set only after the caches are filled, so Update never reads a half-built cache.
        windowActive = true;

        // Show window.
        SelectionWindow.ShowForResult(expressionOnOffRequest);
    }

    private void updateFadeTime()
    {
        // Maps the 0–2 setting with MapAndClamp, from source range 0–2 to target range 0.01–1.83,
        // and stores the result as the fade written into expressions.
        fadeTimeSeconds_real = fadeTimeSeconds.MapAndClamp(0, 2, 0.01f, 1.83f);
    }

    private void Update()
    {
        // Covers the time before the first show and after a reset, when the caches are null.
        if (!windowActive || (expressions == null))
        {
            // Nothing to update.
            return;
        }

        bool changed = false;
        // Catches state changes made outside this window, such as hotkeys or the bulk buttons.
        foreach (KeyValuePair<string, Live2DExpression> expressionKeyValue in expressions)
        {
            string name = expressionKeyValue.Key;
                
            // Example: a hotkey turns on an expression whose cached flag is false. The cache
            // becomes true, its row is turned on, and the headline count is recalculated once
            // after the loop.
            if (expressionKeyValue.Value.active != expressionsOnOffCache[name])
            {
                // Change detected.
                expressionsOnOffCache[name] = expressionKeyValue.Value.active;

                // Update UI.
                currentlyAutoSettingExpOnOff = true;
                if (expressionKeyValue.Value.active)
                {
                    expressionsOnOffUIItemCache[name].UIEntryItem.OnOffToggle.TurnOn();
                }
                else
                {
                    expressionsOnOffUIItemCache[name].UIEntryItem.OnOffToggle.TurnOff();
                }
                
                changed = true;
            }
        }
        // Cleared after the loop, so user clicks made later are handled again.
        currentlyAutoSettingExpOnOff = false;


        // Update "Expression (x/y)" text.
        if (changed)
        {
            onOffExpressionsMayHaveChanged();
        }
    }

    /// <summary>
    /// Called both for user clicks and for TurnOn/TurnOff in Update; only user clicks should reach
    /// the mixer.
    /// </summary>
    private void callback_expressionOnOff(MultiSelectionItem selectionItem, bool expressionOn)
    {
        // Need to ignore changes triggered programatically.
        if (currentlyAutoSettingExpOnOff)
        {
            // Ignore.
            return;
        }

        // Set new state.
        Live2DExpression data = (Live2DExpression)selectionItem.GetData().GenericData;
        string expressionName = data.name;
        // The cache is updated first, so the next Update does not see a difference and flip the
        // toggle back.
        expressionsOnOffCache[expressionName] = expressionOn;

        // The fade is set on the expression before the mixer gets it, so the mixer uses the
        // current setting for this change.
        data.fadeSpeed = fadeTimeSeconds_real;

        if (expressionOn)
        {
            expressionMixer.AddExpression(data);
        }
        else
        {
            expressionMixer.RemoveExpression(data);
        }

        // Update UI.
        onOffExpressionsMayHaveChanged();
    }

    /// <summary>
    /// Only the slider value is used; the other parameters are ignored.
    /// </summary>
    private void toggled_fadeTime(MultiSelectionItem _1, GenericSlider _2, bool _3, bool _4, float fadeTime)
    {
        // Clamped again because the value comes from the UI, then mapped and saved, so later
        // toggles and the next show use it.
        fadeTimeSeconds = fadeTime.ClampBetween(0f, 2f);

        updateFadeTime();

        // Save.
        ConfigManager.SetFloat(ConfigManager.C_EXP_FADE_SECS, fadeTimeSeconds);
    }

    /// <summary>
    /// Every expression is passed to AddExpression with the current fade; the caches and rows are
    /// left for Update to sync.
    /// </summary>
    private void clicked_allOn(MultiSelectionItem selectionItem, MultiSelectionItemGenericButtonInteractionType buttonClickType)
    {
        foreach (Live2DExpression exp in expressions.Values)
        {
            exp.fadeSpeed = fadeTimeSeconds_real;
            expressionMixer.AddExpression(exp);
        }
    }

    /// <summary>
    /// Every expression gets the current fade first, so RemoveAllExpressions fades them out with
    /// it.
    /// </summary>
    private void clicked_allOff(MultiSelectionItem selectionItem, MultiSelectionItemGenericButtonInteractionType buttonClickType)
    {
        foreach (Live2DExpression exp in expressions.Values)
        {
            exp.fadeSpeed = fadeTimeSeconds_real;
        }
        expressionMixer.RemoveAllExpressions();
    }

    /// <summary>
    /// With addTitle, the result is the localized section title, a space, then "(active/total)";
    /// for example, 2 of 5 active gives "&lt;title&gt; (2/5)".
    /// </summary>
    private string getActiveExpressionCountString(bool addTitle)
    {
        string prefix = addTitle ? EXP_SECTION_TITLE + " " : string.Empty;

        // When no model is loaded or there are no expressions, this returns "(0/0)" instead of
        // counting.
        if ((vtsModel == null) || (expressions == null) || expressions.Count <= 0)
        {
            return prefix + "(0/0)";
        }

        int activeCountExpr = expressions.Count(x => x.Value.active);

        string result = prefix + "(" + activeCountExpr.ToString() + "/" +
            expressions.Count.ToString() + ")";

        return result;
    }

    /// <summary>
    /// Writes straight to the headline's title text, so it needs headlineItem and its UI entry to
    /// exist.
    /// </summary>
    private void onOffExpressionsMayHaveChanged()
    {
        // Update the "Expression (x/y)" title text.
        headlineItem.UISectionDividerEntry.MainTitleText.text =
            getActiveExpressionCountString(addTitle: true);
    }

    /// <summary>
    /// The guard makes a second close notification a no-op, including the one after
    /// CloseNow_DoNotCallCallbacks.
    /// </summary>
    private void callback_windowClosed(MultiSelectionWindowCloseType closeType)
    {
        if (!windowActive)
        {
            // Already closed.
            return;
        }

        // Restore config window if it was hidden.
        if (showConfigAfterClosingThis)
        {
            // The flag is cleared before Show, so a later close cannot show the config window
            // again.
            showConfigAfterClosingThis = false;
            ConfigWindowBase.Show();
        }

        // Copied because resetReferences nulls doneCallback before it is invoked.
        Action local = doneCallback;

        resetReferences();
        
        // Cleared before the callback runs, so the callback can open the window again without
        // being refused by the windowActive check.
        windowActive = false;

        if (local != null)
        {
            local();
        }
    }

    /// <summary>
    /// Closes without restoring the config window or running the done callback. windowActive is
    /// cleared before CancelFast, so any close notification returns early.
    /// </summary>
    public void CloseNow_DoNotCallCallbacks()
    {
        resetReferences();
        windowActive = false;
        SelectionWindow.CancelFast(0f);
    }

    /// <summary>
    /// Clears the per-model state that blocks a new show. The fade values and the hotkey recording
    /// fields are not cleared here; recordHotkeyDone clears the latter.
    /// </summary>
    private void resetReferences()
    {
        expressionsOnOffUIItemCache = null;
        expressionOnOffRequest = null;
        expressionsOnOffCache = null;
        expressionFolderPath = string.Empty;
        expressionMixer = null;
        doneCallback = null;
        headlineItem = null;
        expressions = null;
        modelName = string.Empty;
        vtsModel = null;
    }


    public static bool IsWindowActive()
    {
        return windowActive;
    }

    private string callback_infoButtonTooltip(MultiSelectionItem a)
    {
        return L.GetString("expr_set_hotkey_g");
    }

    private void callback_hotkeyButtonClicked(MultiSelectionItem selectionItem)
    {
        // The row and expression are kept in fields because the recording window reports back
        // later through recordHotkeyDone.
        expressionUIItemThRecordHotkeyFor = selectionItem.GetData();
        expressionToRecordHotkeyFor = (Live2DExpression)expressionUIItemThRecordHotkeyFor.GenericData;
        Debug.Log($"{LOG_TAG} Clicked hotkey button for expression \"{expressionUIItemThRecordHotkeyFor.FirstLine}\".");

        HotkeyEntry hotkey = null;
        string expressionName = expressionToRecordHotkeyFor.name;

        // Find correct hotkey to update.
        foreach (HotkeyEntry hotkeyEntry in vtsModel.ModelJSON.Hotkeys)
        {
            // A null File becomes "?" so the comparison can run. Only the first ToggleExpression
            // hotkey whose file matches the expression name is used.
            string hotkeyFile = hotkeyEntry.Hotkey.File == null ? "?" : hotkeyEntry.Hotkey.File;

            if ((hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleExpression) &&
                hotkeyFile.EQ(expressionName))
            {
                hotkey = hotkeyEntry;
                break;
            }
        }

        // This list is used to check uninitialized hotkeys, with the Hotkey in RecordHotkeyWindow being used only as a scratch space.
        List<RestrictedRawKey> existingTriggers = new List<RestrictedRawKey>();
        Hotkey dataHotkey = null;
        // Only trigger slots that differ from the default key are collected, so the list passed to
        // the recorder has 0 to 3 keys.
        if (hotkey != null && hotkey.Hotkey != null)
        {
            dataHotkey = hotkey.Hotkey;
            if (hotkey.Hotkey.Trigger1 != default(RestrictedRawKey))
            {
                existingTriggers.Add(hotkey.Hotkey.Trigger1);
            }
            if (hotkey.Hotkey.Trigger2 != default(RestrictedRawKey))
            {
                existingTriggers.Add(hotkey.Hotkey.Trigger2);
            }
            if (hotkey.Hotkey.Trigger3 != default(RestrictedRawKey))
            {
                existingTriggers.Add(hotkey.Hotkey.Trigger3);
            }
        }
        // Show hotkey record.
        RecordHotkeyWindow.Instance().GetKeyCombo(recordHotkeyDone, existingTriggers, vtsModel, dataHotkey);
    }

    private void recordHotkeyDone(RecordHotkeyWindow.HotkeyRecordResult recordResult, List<RestrictedRawKey> pressedKeys)
    {
        // Both fields are cleared before any return, so a canceled or failed recording leaves no
        // stale target for the next click.
        Live2DExpression exp = expressionToRecordHotkeyFor;
        expressionToRecordHotkeyFor = null;

        MultiSelectionItemData uiItem = expressionUIItemThRecordHotkeyFor;
        expressionUIItemThRecordHotkeyFor = null;

        if (exp == null)
        {
            return;
        }

        // All names without the file extension .
        string name = StringHelper.RemoveFromEndIfEndsWith(exp.name, EXP_FILE_EXT);

        // Possibly with extension.
        string expressionName = exp.name;

        // A cancel keeps the hotkey as it was; the row and model are not touched.
        if (recordResult == RecordHotkeyWindow.HotkeyRecordResult.Canceled)
        {
            // No changes.
            return;
        }
        // A finished recording with no keys pressed means "remove the shortcut".
        bool removeNoKeys = ((recordResult == RecordHotkeyWindow.HotkeyRecordResult.Done) && (pressedKeys.Count == 0));

        // Find correct hotkey.
        HotkeyEntry hotkey = null;
        // Becomes the hotkey's File, which later selects the hotkey text shown in the row.
        string hotkeyNameToUse = string.Empty;
        foreach (HotkeyEntry hotkeyEntry in vtsModel.ModelJSON.Hotkeys)
        {
            string hotkeyFile = hotkeyEntry.Hotkey.File == null ? "?" : hotkeyEntry.Hotkey.File;

            if ((hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleExpression) &&
                hotkeyFile.EQ(expressionName))
            {
                hotkey = hotkeyEntry;
                hotkeyNameToUse = hotkeyEntry.Hotkey.File;
                break;
            }
        }

        // When recording ends with no keys and no hotkey exists, there is nothing to clear.
        bool noExistingHotkeyFound = (hotkey == null);

        if (noExistingHotkeyFound && removeNoKeys)
        {
            // Stop here.
            return;
        }

        // Check if the model is selected.
        bool modelIsSelected = (VTubeStudioModelLoader.GetMainModel() != null) && (VTubeStudioModelLoader.GetMainModel() == vtsModel);

        // A new entry keeps the stripped name as its Name and the full key as its File, is marked
        // AutoCreated, and gets a fresh ID shared with its inner Hotkey.
        if ((hotkey == null))
        {
            HotkeyEntry newItem = new HotkeyEntry();
            newItem.Triggers = new Triggers();
            newItem.HandGestureSettings = new GestureDetectionSettings();
            newItem.LoadModelSettings = new LoadModelSettings();
            newItem.Name = name;
            newItem.File = expressionName;
            newItem.HotkeyID = VTubeStudioModelLoader.GenerateHotkeyID();
            newItem.Action = HotkeyAction.ToggleExpression.ToString();
            newItem.AutoCreated = true;
            newItem.Model = vtsModel;
            newItem.Hotkey = new Hotkey()
            {
                Action = HotkeyAction.ToggleExpression,
                HotkeyID = newItem.HotkeyID,
                HotkeyName = newItem.Name,
                File = newItem.File
            };
            hotkey = newItem;
            hotkeyNameToUse = newItem.File;
        }

        // Update New Triggers
        hotkey.Triggers.Trigger1 = removeNoKeys || (pressedKeys.Count < 1) ?
            string.Empty : pressedKeys[0].ToString();
        // Each slot i gets the string form of pressedKeys[i] in Triggers and the key itself in
        // Hotkey. Example: two keys [X, Y] fill slots 1 and 2 and reset slot 3, while removeNoKeys
        // resets all three.
        hotkey.Triggers.Trigger2 = removeNoKeys || (pressedKeys.Count < 2) ?
            string.Empty : pressedKeys[1].ToString();
        hotkey.Triggers.Trigger3 = removeNoKeys || (pressedKeys.Count < 3) ?
            string.Empty : pressedKeys[2].ToString();
        hotkey.Hotkey.Trigger1 = removeNoKeys || (pressedKeys.Count < 1) ?
            default(RestrictedRawKey) : pressedKeys[0];
        hotkey.Hotkey.Trigger2 = removeNoKeys || (pressedKeys.Count < 2) ?
            default(RestrictedRawKey) : pressedKeys[1];
        hotkey.Hotkey.Trigger3 = removeNoKeys || (pressedKeys.Count < 3) ?
            default(RestrictedRawKey) : pressedKeys[2];

        // A new hotkey goes through the hotkey tab for the main model, so its list refreshes.
        // Otherwise it is appended to the JSON list and registered with HotkeyManager.
        if (noExistingHotkeyFound)
        {
            // Add to model.
            if (modelIsSelected)
            {
                // Add though dedicated function that updates UI.
                HotkeyTab.AddExistingItem(hotkey, true);
                HotkeyTab.AutoSetupDone();
            }
            else
            {
                // Add manually.
                vtsModel.ModelJSON.Hotkeys.Add(hotkey);
                HotkeyManager.AddHotkey(hotkey);
            }

        }
        else // Existing hotkey found.
        {
            // An existing hotkey cleared on a model that is not the main model is deleted only
            // when it was auto-created and has no active Twitch triggers. In every other case it
            // stays with empty triggers.
            if (!modelIsSelected)
            {
                if (removeNoKeys && !noExistingHotkeyFound && hotkey.AutoCreated)
                {
                    // Remove this hotkey from list.
                    if (hotkey.TwitchTriggers == null || !hotkey.TwitchTriggers.Active)
                    {
                        vtsModel.ModelJSON.Hotkeys.RemoveIfContained(hotkey);
                        HotkeyManager.RemoveHotkey(hotkey, vtsModel);
                    }
                }
            }
        }

        // Update 2nd field in UI.
        string hotkeyString = HotkeyStringHelper.GetHotkeyStringForExpression(hotkeyNameToUse, vtsModel, true);

        string parameterCountString = StringHelper.GetWithAlphaModified(
            L.GetString("parameters_b_general") + ": " + exp.expressionData.Count.ToString(), 0.76f);

        string newSecondLine = parameterCountString + "     " + hotkeyString;

        // uiItem is the row from the hotkey click; only its second line changes, and the toggle
        // state is kept.
        uiItem.UIEntryItem.SecondTextLine.text = newSecondLine;

        // The model JSON is saved on every path that reaches this point, whether a hotkey was
        // added, changed or removed.
        VTubeStudioModelLoader.Instance().SaveItemModel(vtsModel.ModelJSON);
    }
}
