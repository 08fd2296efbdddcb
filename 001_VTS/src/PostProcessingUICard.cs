/*
 * Runs the post-processing (visual effects) card: the on/off toggle, the list for picking an
 * effect to configure, and named presets stored as ".effects.json" files in the post-processing
 * folder. Each button opens an ItemSelectionWindow, YesNo or TextInputRequest dialog, and the
 * results come back through OnItemSelectionEventOver, which routes them by this instance's event
 * IDs. The static flags in PPUIActiveState record which dialog is open; every flow sets its flag
 * before opening a dialog and clears it in the callback. Awake schedules a delayed restore of the
 * state that OnDestroy saves under a reserved file name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using InfoWindowNamespace;
using Lean.Gui;
using System.Text;
using System;
using System.IO;
using TMPro;

/// <summary>
/// Singleton card that both PPUIActiveState and Awake register, so other code can reach it through
/// SingletonMonoBehaviour and the state check can update it.
/// </summary>
public class PostProcessingUICard : SingletonMonoBehaviour<PostProcessingUICard>
{
    /// <summary>
    /// Copy of the last result of PPUIActiveState.PostProcessingUIActiveCheck, serialized so it
    /// shows in the inspector; it is only written by that check.
    /// </summary>
    [SerializeField]
    private bool postProcessingWindowOpen = false;

    /// <summary>
    /// Name of the preset that is currently active, without its extension, or null when there is
    /// none. It is set after a successful non-initial load or after saving with a nonzero strength.
    /// PresetNoLongerActive clears it.
    /// </summary>
    [SerializeField]
    private string currentPreset;

    /// <summary>
    /// Static flags for the dialogs the card can have open. They are shared by every instance and
    /// last as long as the app domain.
    /// </summary>
    private class PPUIActiveState
    {
        /// <summary>
        /// Set in Awake, so the check below can update the card's serialized copy.
        /// </summary>
        public static PostProcessingUICard _uiInstance;

        /// <summary>
        /// Each flag is set before its dialog opens and cleared when that dialog's result arrives.
        /// </summary>
        public static bool Active_NameInput = false;
        public static bool Active_SelectDeleteYesNo = false;
        public static bool Active_SelectEffectForConfig = false;
        public static bool Active_SelectPresetForActivation = false;
        public static bool Active_SelectPresetForOverwrite = false;
        public static bool Active_SelectPresetForDelete = false;
        public static bool Active_NewOrOverwriteChoice = false;

        /// <summary>
        /// Returns true while any tracked dialog or the general config window is open. It also
        /// copies that result into the card's field, so it has to be called again after each flag
        /// change or the copy goes stale.
        /// </summary>
        public static bool PostProcessingUIActiveCheck()
        {
            bool active = Active_NameInput
            || Active_SelectEffectForConfig
            || Active_SelectPresetForActivation
            || Active_SelectPresetForOverwrite
            || Active_SelectPresetForDelete
            || Active_NewOrOverwriteChoice
            || Active_SelectDeleteYesNo
            || GeneralPostProcessingConfig.GeneralPostProcessingWindowShown();

            // Allows the check to run before Awake has set the back-reference.
            if (_uiInstance != null)
            {
                _uiInstance.postProcessingWindowOpen = active;
            }

            return active;
        }
    }

    /// <summary>
    /// The GUID suffix gives each instance its own event ID, so OnItemSelectionEventOver only acts
    /// on results from windows this card opened.
    /// </summary>
    string PostProcessingEventID = ItemSelectionWindow.EventID("PostProcessingEffectSelection_" + Guid.NewGuid());

    public PostProcessingCatAnimator PostProcessingStrengthAnimator;

    public TextMeshProUGUI SelectEffectButtonText;

    public TextMeshProUGUI ActiveEffectText;

    public LeanToggle PostProcessingActiveToggle;

    public Texture2D DeactivateAllIcon;

    public ConfigWindowController ConfigWindow;

    public GameObject MainPostProcessingCard;

    public Handler_PostProcessingEvent PostProcessingEventHandler;

    /// <summary>
    /// Both controllers are fetched in Start and are used by nearly every method below.
    /// </summary>
    private PostProcessingController postProcessing;
    private PostProcessingEffects postProcessingEffects;

    string PostProcessingPresetSelectionEventID = ItemSelectionWindow.EventID("PostProcessingPreset_" + Guid.NewGuid());
    string PostProcessingNewOrOldSelectionEventID = ItemSelectionWindow.EventID("PostProcessingPresetNewOrOld_" + Guid.NewGuid());
    string PostProcessingPresetDeletionEventID = ItemSelectionWindow.EventID("PostProcessingPresetDelete_" + Guid.NewGuid());
    string OverwritePresetSelectionEventID = ItemSelectionWindow.EventID("OverwritePresetSelection_" + Guid.NewGuid());

    /// <summary>
    /// Holds the preset name between the deletion list pick and the yes/no answer.
    /// deletePresetWithName adds ".effects.json" to it, so it must be a bare name. It goes back to
    /// empty once the answer is handled.
    /// </summary>
    private string fileToDeleteIfUserClicksYes = string.Empty;

    void Awake()
    {
        // Registration happens before the platform check, so the singleton and the static
        // back-reference exist even when the card is hidden.
        SingletonMonoBehaviour<PostProcessingUICard>.InitializeSingleton(this);
        PPUIActiveState._uiInstance = this;

        // On platforms without post-processing the card is hidden and Awake stops here, so no
        // folder is created and no restore is scheduled. OnDestroy uses the same check before it
        // saves.
        if (!PlatformHelper.SupportsPostProcessing)
        {
            MainPostProcessingCard.SetActive(false);
            return;
        }
        else
        {
            MainPostProcessingCard.SetActive(true);
        }

        // Creates the preset folder before any list, read or write call that depends on it.
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetPostProcessingFolderPath());

        // The delay lets Start fetch the controllers before setInitialPostProcessingUIValues uses
        // them. Invoke finds the method by its name string, so renaming the method breaks this
        // call without a compile error.
        Invoke("setInitialPostProcessingUIValues", 3.832f);
    }

    // Start is called before the first frame update
    void Start()
    {
        postProcessing = SingletonMonoBehaviour<PostProcessingController>.Instance();
        postProcessingEffects = SingletonMonoBehaviour<PostProcessingEffects>.Instance();
        // The active-preset label starts empty until presetMayHaveChanged fills it.
        ActiveEffectText.text = string.Empty;
    }

    void setInitialPostProcessingUIValues()
    {
        // Post-processing starts switched off. The restored file below is loaded as an initial
        // file, which applies effect configs but never calls SetValuesOnUI, so the toggle stays as
        // set here.
        bool postProcessingOnOrOff = false;
        postProcessing.SetActive(postProcessingOnOrOff);

        if (postProcessingOnOrOff == true)
        {
            PostProcessingActiveToggle.TurnOn();
        }

        PostProcessingStrengthAnimator.DataChanged();

        // The "pp_selected_effects_m" format receives the number of effects that are on, for
        // example 3.
        SelectEffectButtonText.text = string.Format(L.GetString("pp_selected_effects_m"), postProcessing.GetNumEffectsOn());

        loadLastSavedState();

        // Leaves the card with no named preset and fires the preset-changed event, whether or not
        // a saved state was found.
        PresetNoLongerActive();
    }

    /// <summary>
    /// Called with the toggle's new state. It applies the state, refreshes the strength display,
    /// schedules the config write and drops any active preset, because the live state no longer
    /// matches a saved one.
    /// </summary>
    public void PostProcessingToggled(bool postProcessingToggleState)
    {
        if(postProcessingToggleState == true)
        {
            Debug.Log("[VisualEffects] Visual effects turned on.");
        } else
        {
            Debug.Log("[VisualEffects] Visual effects turned off.");
        }

        postProcessing.SetActive(postProcessingToggleState);
        PostProcessingStrengthAnimator.DataChanged();

        // Debounce: each toggle cancels the pending write and restarts the 2.35 s timer, so a
        // burst of toggles writes the config only once.
        CancelInvoke("savePostProcessingToggleState");
        Invoke("savePostProcessingToggleState", 2.35f);

        PresetNoLongerActive();
    }

    void savePostProcessingToggleState()
    {
        // Reads the toggle's state when the timer fires, not the argument of the toggle that
        // scheduled it, so the last state wins.
        bool toggleState = PostProcessingActiveToggle.On;
        ConfigManager.SetBool(ConfigManager.C_POST_PROCESSING_ON, toggleState);
    }

    /// <summary>
    /// Pushes an on/off state from code into the toggle and the controller, then raises the
    /// state-changed event. It clears the active preset first, so callers that want a preset shown,
    /// such as LoadPresetWithName, must set currentPreset after calling it.
    /// </summary>
    public void SetValuesOnUI(bool newOnState)
    {
        PresetNoLongerActive();

        bool newToggleState = newOnState;
        // The toggle is only switched when its state differs from the requested one.
        if (PostProcessingActiveToggle.On != newToggleState)
        {
            if (newToggleState)
            {
                PostProcessingActiveToggle.TurnOn();
            }
            else
            {
                PostProcessingActiveToggle.TurnOff();
            }
        }

        postProcessing.SetActive(newOnState);

        PostProcessingStrengthAnimator.DataChanged();

        PostProcessingEventHandler.Trigger_OnStateChanged();
    }

    /// <summary>
    /// Refreshes the effect count label and then the preset label, raising the preset-changed event
    /// each time.
    /// </summary>
    public void NumberOfActiveEffectMayHaveChanged()
    {
        SelectEffectButtonText.text = string.Format(L.GetString("pp_selected_effects_m"), postProcessing.GetNumEffectsOn());
        presetMayHaveChanged();
    }

    private void presetMayHaveChanged()
    {
        // Shows the preset name in quotes, or nothing when currentPreset is null or blank. The
        // event below fires even when the name is unchanged.
        ActiveEffectText.text = (currentPreset == null || StringHelper.IsNullOrEmptyOrWhitespace(currentPreset)) ? string.Empty : StringHelper.GetInQuotes(currentPreset);
        PostProcessingEventHandler.Trigger_PresetChanged();
    }

    /// <summary>
    /// Opens the list for choosing an effect to configure. Entry 0 is "deactivate all", and the
    /// filtered effects follow in CurrentConfigs order. The config window is hidden while the list
    /// is open and is shown again on cancel or on "deactivate all".
    /// </summary>
    public void SelectPostProcessingEffectsButtonClicked()
    {
        ConfigWindow.Hide();

        float glitchStrength = postProcessing.GetTargetStrength();
        string addendum = string.Empty;

        // A target strength below full, for example 0.5, adds a note to the list title and opens
        // an info window, so configured effects may be faint or invisible.
        if (glitchStrength < 1.0f)
        {
            addendum = L.GetString("pp_select_effect_warn_off");
            InfoWindow.Instance().ShowInfo(string.Format(L.GetString("post_processing_effect_setup_low")),null,true,false,-1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
        }

        List<ItemSelectionWindowEntry> items = new List<ItemSelectionWindowEntry>();

        items.Add(new ItemSelectionWindowEntry
        {
            title = "             " + L.GetString("deactivate_all_general"),
            selectable = true,
            cachedIcon = DeactivateAllIcon,
            cachedIconRemoveBackground = true,
            colorOverride = Colors.Color.SpecialSelectionListItemColor
        });

        foreach (ConfigItemList effect in postProcessingEffects.EffectState.CurrentConfigs)
        {
            string effectName = effect.Name;
            // An effect gets the "on" tag when its entity's active value is above zero.
            string tag = (effect.EntityConfiguredByThisConfigList.GetActive() > 0.0f) ? PostProcessingCatAnimator.onString : null;

            // Must use the same filter as getConfigIndexForListIndex, or selections would map to
            // the wrong effect.
            if (isListedForConfiguration(effect))
            {
                items.Add(new ItemSelectionWindowEntry
                {
                    title = effectName,
                    tag = tag,
                    selectable = true
                });
            }
        }

        string title = L.GetString("pp_select_effect_list") + "\n" + addendum;

        // The flag is set before the window opens, so AnyPostProcessingWindowOpen reports true for
        // the whole time the list is shown.
        PPUIActiveState.Active_SelectEffectForConfig = true;
        PPUIActiveState.PostProcessingUIActiveCheck();

        ItemSelectionWindow.Instance().ShowForResult(PostProcessingEventID, title, items, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, true, true, null, null, false, null, "done_b_1");

        // The two warnings open shortly after the list, and their different delays queue warning 1
        // before warning 2.
        Invoke("showPostProcessingWarningDelayed_1", 0.1362f);
        Invoke("showPostProcessingWarningDelayed_2", 0.2162f);
    }

    /// <summary>
    /// Builds the first warning: a large headline, the general warning, then four bulleted points.
    /// Each point is followed by newlines shrunk to 27% size to make a small gap.
    /// </summary>
    private void showPostProcessingWarningDelayed_1()
    {
        string bullet = StringHelper.Bold("•");
        string bodyExplenation = string.Empty;
        bodyExplenation += "    " + bullet + " " + L.GetString("c_vfx_effect_warning_1") + "\n" + StringHelper.SizePercent("\n\n\n", 27);
        bodyExplenation += "    " + bullet + " " + L.GetString("c_vfx_effect_warning_2") + "\n" + StringHelper.SizePercent("\n\n\n", 27);
        bodyExplenation += "    " + bullet + " " + L.GetString("c_vfx_effect_warning_3") + "\n" + StringHelper.SizePercent("\n\n\n", 27);
        bodyExplenation += "    " + bullet + " " + L.GetString("c_vfx_effect_warning_4") + "\n" + StringHelper.SizePercent("\n\n\n", 27);
        string linksReminder = "\n";

        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(
            StringHelper.SizePercent(StringHelper.EmphasisNonBold(L.GetString("c_warning_g")), 154) + "\n\n"                          // warning headline
              + StringHelper.SizePercent(L.GetString("c_vfx_effect_general_warning"), 114) + StringHelper.SizePercent("\n\n\n\n", 30) // epilepsy warning
              + "\n"
              + bodyExplenation
              + linksReminder,
            null, true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    /// <summary>
    /// Builds the second warning from the shared headline and two filter-warning paragraphs.
    /// </summary>
    private void showPostProcessingWarningDelayed_2()
    {
        string basicFilterWarning = StringHelper.SizePercent(StringHelper.EmphasisNonBold(L.GetString("c_warning_g")), 164) + "\n\n";
        basicFilterWarning += StringHelper.SizePercent(L.GetString("basic_filter_warning_a"), 117) + "\n\n";
        basicFilterWarning += StringHelper.SizePercent(L.GetString("basic_filter_warning_b"), 117) + "\n";

        InfoWindow.Instance().ShowInfo(basicFilterWarning, null, true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    /// <summary>
    /// Receives every ItemSelectionWindow result and handles it by event ID. Results for IDs that
    /// this instance did not create match no branch and are ignored.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (eventID.Equals(PostProcessingEventID))
        {
            if (success)
            {
                // Entry 0 is the "deactivate all" item. Effect entries therefore start at 1, hence
                // selectedID - 1 below. Filtered-out effects shift the indices, so the list index
                // is mapped back to its position in CurrentConfigs.
                if (selectedID == 0)
                {
                    // "Deactivate all" resets every effect's target to its default, tells the
                    // effects component the config changed, closes this flow and shows the config
                    // window again.
                    PresetNoLongerActive();
                    resetAllEffectsToDefault();
                    postProcessingEffects.PostProcessingConfigUpdated();

                    PPUIActiveState.Active_SelectEffectForConfig = false;
                    PPUIActiveState.PostProcessingUIActiveCheck();

                    ConfigWindow.Show(); 
                    return;
                }

                // Example: with CurrentConfigs [A, model_glitch, C] and experimental effects off,
                // the list is [deactivate all, A, C]. Picking C gives selectedID 2, so listIndex
                // 1, which maps to config index 2.
                postProcessingEffects.SelectedEffectToConfigure(getConfigIndexForListIndex(selectedID - 1));
            }
            else
            {
                // On cancel, the flow closes and the config window hidden at the start comes back.
                PPUIActiveState.Active_SelectEffectForConfig = false;
                PPUIActiveState.PostProcessingUIActiveCheck();

                ConfigWindow.Show();
            }
        }
        else if (eventID.Equals(PostProcessingPresetSelectionEventID))
        {
            if (success)
            {
                // The list titles are preset names without extension, which is the form
                // LoadPresetWithName expects. A load that fails or finds effects off is handled
                // inside that method.
                LoadPresetWithName(selectedString, false);
            }

            PPUIActiveState.Active_SelectPresetForActivation = false;
            PPUIActiveState.PostProcessingUIActiveCheck();
        }
        else if (eventID.Equals(PostProcessingPresetDeletionEventID))
        {
            if (success)
            {
                // Kept for deleteDecisionDone, which runs only after the yes/no answer.
                fileToDeleteIfUserClicksYes = selectedString;

                // Set before the list flag is cleared below, so the overall check stays true
                // between the two dialogs.
                PPUIActiveState.Active_SelectDeleteYesNo = true;
                PPUIActiveState.PostProcessingUIActiveCheck();

                // The question shows the preset name in quotes at 124% size above the localized
                // delete prompt.
                YesNo.Instance().Ask(delegate (YesNoResult selection) { deleteDecisionDone(selection); }, 
                    StringHelper.SizePercent("\"" + StringHelper.EmphasisNonBold(fileToDeleteIfUserClicksYes) + "\"", 124) + "\n\n" + L.GetString("ask_item_delete_general_s"));
            }
            else
            {
                fileToDeleteIfUserClicksYes = string.Empty;
            }

            PPUIActiveState.Active_SelectPresetForDelete = false;
            PPUIActiveState.PostProcessingUIActiveCheck();
        }
        else if (eventID.Equals(PostProcessingNewOrOldSelectionEventID))
        {
            if (success)
            {
                // Entry 0 creates a new preset. Entry 1 overwrites one and can only be picked when
                // a preset exists (see Clicked_SavePreset).
                if (selectedID == 0)
                {
                    // save as new 

                    PPUIActiveState.Active_NameInput = true;
                    PPUIActiveState.PostProcessingUIActiveCheck();
                    // The name prompt checks each input with nameValidCheck and passes the current
                    // on/off summary. nameInputDone does the saving.
                    TextInputRequest.Instance().AskForText(
                            "choose_name_pp_preset",
                            delegate (TextInputResult textInput) { nameInputDone(textInput); },
                            delegate (string newInput) { return nameValidCheck(newInput); },
                            true,
                            L.GetString("choose_a_name_g"), false, 1, 1, -1f, null,
                            getCurrentStateString(), null, L.GetString("preset_name_g")
                        );
                }
                else if (selectedID == 1)
                {
                    // overwrite old 
                    List<ItemSelectionWindowEntry> items = getSelectionItemsForEffectPresetSelection();

                    PPUIActiveState.Active_SelectPresetForOverwrite = true;
                    PPUIActiveState.PostProcessingUIActiveCheck();

                    // Reuses the same preset entries as the load list, so the picked string is a
                    // bare preset name.
                    ItemSelectionWindow.Instance().ShowForResult(OverwritePresetSelectionEventID, L.GetString("m_presets_choose_overwrite_g"), items);
                }
            }

            // The next dialog's flag is set before this one is cleared, so
            // AnyPostProcessingWindowOpen never reports false between the two dialogs.
            PPUIActiveState.Active_NewOrOverwriteChoice = false;
            PPUIActiveState.PostProcessingUIActiveCheck();
        }
        else if (eventID.Equals(OverwritePresetSelectionEventID))
        {
            // A blank or cancelled pick ends the overwrite flow without asking for a name.
            if(success && selectedString != null && selectedString.Length > 0 && !StringHelper.IsNullOrEmptyOrWhitespace(selectedString))
            {
                string presetToOverwrite = selectedString;

                // Same prompt as the new-preset branch, except the chosen preset name is passed
                // where that call passes null.
                TextInputRequest.Instance().AskForText(
                    "choose_name_pp_preset",
                    delegate (TextInputResult textInput) { nameInputDone(textInput); },
                    delegate (string newInput) { return nameValidCheck(newInput); },
                    true,
                    L.GetString("choose_a_name_g"), false, 1, 1, -1f, null,
                    getCurrentStateString(), presetToOverwrite, L.GetString("preset_name_g")
                );
            }

            PPUIActiveState.Active_SelectPresetForOverwrite = false;
            PPUIActiveState.PostProcessingUIActiveCheck();
        }
    }

    /// <summary>
    /// An effect is listed only when it has a non-null ID. "model_glitch" is also left out unless
    /// GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS is set.
    /// </summary>
    private static bool isListedForConfiguration(ConfigItemList effect)
    {
        bool glitchModelEffect =
            effect.ID != null
            && "model_glitch".Equals(effect.ID);

        return
            effect.ID != null
            &&
                (GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS
                || (!GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS && !glitchModelEffect));
    }

    /// <summary>
    /// Maps a position in the filtered effect list back to an index in CurrentConfigs by counting
    /// only the listed entries. If listIndex is past the last listed entry, it is returned
    /// unchanged.
    /// </summary>
    private int getConfigIndexForListIndex(int listIndex)
    {
        int configIndex = 0;
        int shown = 0;
        foreach (ConfigItemList effect in postProcessingEffects.EffectState.CurrentConfigs)
        {
            if (isListedForConfiguration(effect))
            {
                if (shown == listIndex)
                {
                    return configIndex;
                }
                shown++;
            }
            configIndex++;
        }
        return listIndex;
    }

    /// <summary>
    /// Clears the active preset, refreshes the label and raises the preset-changed event. On
    /// Twitch-capable platforms it also tells the hotkey trigger config that the visual effects
    /// changed.
    /// </summary>
    public void PresetNoLongerActive()
    {
        currentPreset = null;
        presetMayHaveChanged();
        if (PlatformHelper.SupportsTwitch)
        {
            SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance().CooldownRelevant_VFXChanged();
        }
    }

    /// <summary>
    /// Resets the target of every effect in CurrentConfigs, including the main "post_processing"
    /// entry, to its default.
    /// </summary>
    private void resetAllEffectsToDefault()
    {
        foreach (ConfigItemList effect in postProcessingEffects.EffectState.CurrentConfigs)
        {
            effect.EntityConfiguredByThisConfigList.ResetTargetToDefault();
        }
    }

    private string getCurrentStateString()
    {
        float mainStrength = postProcessing.GetTargetStrength();
        int numEffects = postProcessing.GetNumEffectsOn();
        return GetOnOffStringForPreset(mainStrength, numEffects);
    }

    /// <summary>
    /// A strength of zero or less gives the "off" text followed by a space. Anything above zero,
    /// for example 0.8 with 3 effects, gives the "on" text, a comma and the formatted count of 3.
    /// </summary>
    public static string GetOnOffStringForPreset(float mainStrength, int numEffects)
    {
        return (mainStrength <= 0.0f ? (L.GetString("m_status_off") + " ") : (L.GetString("m_status_on") + ",  " + string.Format(L.GetString("pp_selected_effects_m"), numEffects)));
    }

    /// <summary>
    /// Clears the yes/no flag first. It deletes only when the answer is Yes and a name is stored,
    /// logs the outcome, and always empties the stored name afterwards.
    /// </summary>
    private void deleteDecisionDone(YesNoResult deleteSelectionResult)
    {
        PPUIActiveState.Active_SelectDeleteYesNo = false;
        PPUIActiveState.PostProcessingUIActiveCheck();

        if (deleteSelectionResult == YesNoResult.Yes && fileToDeleteIfUserClicksYes != null && fileToDeleteIfUserClicksYes.Length > 0)
        {
            if (deletePresetWithName(fileToDeleteIfUserClicksYes))
            {
                Debug.Log($"[VisualEffects] Deleted VFX preset file: \"{fileToDeleteIfUserClicksYes}.effects.json\".");
            }
            else
            {
                Debug.LogError($"[VisualEffects] Failed to delete VFX preset file: \"{fileToDeleteIfUserClicksYes}.effects.json\".");
            }
        }
        fileToDeleteIfUserClicksYes = string.Empty;
    }

    public void Clicked_SavePreset()
    {
        List<ItemSelectionWindowEntry> itemsA = new List<ItemSelectionWindowEntry>();
        // GetAllPresetNames leaves out the reserved autosave file, so that file alone does not
        // make the overwrite option selectable.
        bool oldIsAlsoAnOption = GetAllPresetNames(false).Count >= 1;
        itemsA.Add(new ItemSelectionWindowEntry { title = L.GetString("preset_create_new"), selectable = true });
        itemsA.Add(new ItemSelectionWindowEntry { title = L.GetString("preset_overwrite_old"), selectable = oldIsAlsoAnOption });

        // Set before the window opens. The branch for PostProcessingNewOrOldSelectionEventID
        // clears it when the choice returns.
        PPUIActiveState.Active_NewOrOverwriteChoice = true;
        PPUIActiveState.PostProcessingUIActiveCheck();

        ItemSelectionWindow.Instance().ShowForResult(PostProcessingNewOrOldSelectionEventID, L.GetString("preset_new_info") + "  " + L.GetString("select_what_to_do_general"), itemsA);
    }

    /// <summary>
    /// Validates a typed preset name. Returns the text color, a message, whether the name is taken
    /// and whether it is valid. A blank name is red and invalid with no message. A name that is not
    /// a valid file name, or that contains the reserved autosave name in any case, is red with a
    /// message. An existing name in any case, for example "warm" when "Warm" exists, gets a warning
    /// but stays valid, which allows overwriting.
    /// </summary>
    private Tuple<Color, string, bool, bool> nameValidCheck(string newInput)
    {
        newInput = newInput.Trim();

        bool inputValid = true;
        bool inputAlreadyTaken = false;
        string freeTextResult = string.Empty;
        Color inputColor = Colors.Color.TextValidGreen; ;

        if (StringHelper.IsNullOrEmptyOrWhitespace(newInput))
        {
            inputColor = Colors.Color.TextInvalidRed;
            inputValid = false;
        }
        else if (!IOHelper.CheckIfValidFileName(newInput) || newInput.Contains("vts_saved_visual_effects", StringComparison.InvariantCultureIgnoreCase))
        {
            inputColor = Colors.Color.TextInvalidRed;
            inputValid = false;
            freeTextResult = StringHelper.GetInColor(L.GetString("name_g_invalid_chars"), inputColor);
        }
        else if (GetAllPresetNames(true).Contains(newInput, StringComparer.OrdinalIgnoreCase))
        {
            inputColor = Colors.Color.TextWarning;
            inputValid = true;
            inputAlreadyTaken = true;
            freeTextResult = StringHelper.GetInColor(L.GetString("name_g_already_taken"), inputColor);
        }

        return new Tuple<Color, string, bool, bool>(inputColor, freeTextResult, inputAlreadyTaken, inputValid);
    }

    /// <summary>
    /// Shows the "no presets" info instead of an empty list when the folder holds no user presets.
    /// </summary>
    public void Clicked_LoadPreset()
    {
        List<string> allPresets = GetAllPresetNames(false);
        if (allPresets == null || allPresets.Count == 0)
        {
            warnNoPresets();
            return;
        }

        List<ItemSelectionWindowEntry> items = getSelectionItemsForEffectPresetSelection();

        PPUIActiveState.Active_SelectPresetForActivation = true;
        PPUIActiveState.PostProcessingUIActiveCheck();

        ItemSelectionWindow.Instance().ShowForResult(PostProcessingPresetSelectionEventID, L.GetString("m_presets_choose_load_g"), items);
    }

    /// <summary>
    /// One entry per readable preset, titled with its bare name, with the on/off summary as
    /// subtitle at 124% size.
    /// </summary>
    private List<ItemSelectionWindowEntry> getSelectionItemsForEffectPresetSelection()
    {
        List<PostProcessingPresetInfo> allPresets = GetAllPresets();
        List<ItemSelectionWindowEntry> items = new List<ItemSelectionWindowEntry>();

        foreach (PostProcessingPresetInfo preset in allPresets)
        {
            items.Add(new ItemSelectionWindowEntry { title = preset.PresetName, subTitle = StringHelper.SizePercent(GetOnOffStringForPreset(preset.PresetActive, preset.PresetNumberOfEffects), 124), selectable = true });
        }

        return items;
    }

    private void warnNoPresets()
    {
        InfoWindow.Instance().ShowInfo(L.GetString("preset_you_have_none_x"), null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    /// <summary>
    /// Builds the same entries as the load list, but its result goes to the deletion branch of
    /// OnItemSelectionEventOver.
    /// </summary>
    public void Clicked_DeletePreset()
    {
        List<PostProcessingPresetInfo> allPresets = GetAllPresets();
        if (allPresets == null || allPresets.Count == 0)
        {
            warnNoPresets();
            return;
        }

        List<ItemSelectionWindowEntry> items = new List<ItemSelectionWindowEntry>();

        foreach (PostProcessingPresetInfo preset in allPresets)
        {
            items.Add(new ItemSelectionWindowEntry { title = preset.PresetName, subTitle = StringHelper.SizePercent(GetOnOffStringForPreset(preset.PresetActive, preset.PresetNumberOfEffects), 124), selectable = true });
        }

        PPUIActiveState.Active_SelectPresetForDelete = true;
        PPUIActiveState.PostProcessingUIActiveCheck();

        ItemSelectionWindow.Instance().ShowForResult(PostProcessingPresetDeletionEventID, L.GetString("m_presets_choose_delete_g"), items);
    }

    /// <summary>
    /// Despite the name, returns trimmed file names with their extension, not full paths, and
    /// leaves out the reserved autosave file. Any exception is logged and turns into an empty list.
    /// </summary>
    private List<string> getAllPresetFullPaths()
    {
        try
        {
            return IOHelper.GetFilesWithExtensionInFolder(IOHelper.GetPostProcessingFolderPath(), ".effects.json").Where(fileName => Path.GetFileName(fileName).Contains("vts_saved_visual_effects") == false).Select(fileName => Path.GetFileName(fileName).Trim()).ToList();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[VisualEffects] Failed to get all post processing presets. Reason: {(e.Message ?? "?")}");
            return new List<string>();
        }
    }

    public List<string> GetAllPresetNames(bool removeFileExtension)
    {
        // Removing the extension twice turns "Warm.effects.json" into "Warm.effects" and then into
        // "Warm". Dots earlier in the name are kept.
        return getAllPresetFullPaths().Select(fileName => removeFileExtension ? Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fileName)) : fileName).ToList();
    }

    /// <summary>
    /// Resets all effects, then reads one preset file and applies each config list whose ID the
    /// effect state knows; unknown IDs are skipped. For a non-initial load, a
    /// "post_processing-strength" above zero switches effects on and marks the preset active. If it
    /// is not above zero, effects are switched off and reset. A file that cannot be read switches
    /// effects off and returns FailedToLoadFileSoUnloaded.
    /// </summary>
    public PostProcessingPresetLoadResult LoadPresetWithName(string presetToLoad, bool loadingInitialFile)
    {
        resetAllEffectsToDefault();
        List<PostProcessingPresetInfo> presetInfo = GetAllPresets(presetToLoad);
        if (presetInfo == null || presetInfo.Count != 1 || presetInfo[0] == null || presetInfo[0].ListOfEffectConfigs == null)
        {
            Debug.LogError($"[VisualEffects] Failed to read VFX preset file in effects folder: \"{presetToLoad}.effects.json\"");
            SetValuesOnUI(false);
            return PostProcessingPresetLoadResult.FailedToLoadFileSoUnloaded;
        }

        PostProcessingPresetInfo pInfo = presetInfo[0];

        // Starts true and becomes false only when a non-initial load finds strength above zero.
        // For an initial load it stays true, so the result is UnloadedBecausePresetWasOff even
        // though the configs remain applied.
        bool shouldEffectsBeOnAfterLoading = true;

        foreach (MultipleSerializedConfigLists.NamedConfigList configList in pInfo.ListOfEffectConfigs)
        {
            ConfigItemList ci = postProcessingEffects.EffectState.GetConfigItemListByID(configList.ID);
            if (ci != null)
            {
                ci.ApplyLoadedConfig(configList);

                if (!loadingInitialFile && ci.ID.Equals("post_processing"))
                {
                    bool onDueToConfigList = (float.Parse(configList.Configs["post_processing-strength"]) > 0.0f);

                    // Syncs the toggle to the preset's strength. SetValuesOnUI clears
                    // currentPreset, which is why it is set again further down.
                    SetValuesOnUI(onDueToConfigList);

                    if (onDueToConfigList)
                    {
                        shouldEffectsBeOnAfterLoading = false;
                    }
                }
            }
        }

        if (!loadingInitialFile)
        {
            if (shouldEffectsBeOnAfterLoading)
            {
                SetValuesOnUI(false);
                PresetNoLongerActive();
                resetAllEffectsToDefault();
            }

            if (!shouldEffectsBeOnAfterLoading)
            {
                // Set after SetValuesOnUI has cleared it, so the label shows the loaded preset.
                currentPreset = presetToLoad;
                presetMayHaveChanged();
            }
        }
        else
        {
            // The initial restore is never shown as a named preset.
            PresetNoLongerActive();
        }

        return !shouldEffectsBeOnAfterLoading ? PostProcessingPresetLoadResult.Loaded : PostProcessingPresetLoadResult.UnloadedBecausePresetWasOff;
    }

    /// <summary>
    /// Reads either every preset in the folder or only the named one. Files that are missing,
    /// unreadable or not valid JSON are skipped without a message. The strength comes from the
    /// "post_processing" list. Every other list with a known ID adds one to the effect count, for
    /// example a file with post_processing, bloom and blur lists gives a count of 2.
    /// </summary>
    public List<PostProcessingPresetInfo> GetAllPresets(string onlyReadThisPreset = null)
    {
        List<PostProcessingPresetInfo> allPresets = new List<PostProcessingPresetInfo>();
        List<string> allPresetNames = (onlyReadThisPreset != null) ? (new List<string> { Path.Combine(IOHelper.GetPostProcessingFolderPath(), onlyReadThisPreset) + ".effects.json" }) : GetAllPresetNames(false);
        foreach (string fileName in allPresetNames)
        {
            int numberOfEffects = 0;
            float strength = 0.0f;

            string fullPathFile = Path.Combine(IOHelper.GetPostProcessingFolderPath(), fileName);

            string currentJsonData = string.Empty;
            MultipleSerializedConfigLists allConfigListsToParseLater = null;

            if (fullPathFile != null && fullPathFile.Length > 1 && !StringHelper.IsNullOrEmptyOrWhitespace(fullPathFile) && File.Exists(fullPathFile))
            {
                try
                {
                    currentJsonData = IOHelper.ReadTextFile(fullPathFile);
                    allConfigListsToParseLater = JsonConvert.DeserializeObject<MultipleSerializedConfigLists>(currentJsonData);
                }
                catch 
                { 
                    currentJsonData = string.Empty;
                    allConfigListsToParseLater = null;
                } 
            }

            // Skips files that could not be read or parsed, so the returned list can be shorter
            // than the file list, or empty.
            if(currentJsonData == null || allConfigListsToParseLater == null)
            {
                continue;
            }

            foreach (MultipleSerializedConfigLists.NamedConfigList configList in allConfigListsToParseLater.ConfigLists)
            {
                ConfigItemList ci = postProcessingEffects.EffectState.GetConfigItemListByID(configList.ID);
                if (ci != null)
                {
                    if (ci.ID.Equals("post_processing"))
                    {
                        strength = float.Parse(configList.Configs["post_processing-strength"]);
                    }
                    else
                    {
                        numberOfEffects++;
                    }
                }
            }

            PostProcessingPresetInfo pInfo =
                new PostProcessingPresetInfo(
                    Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fileName)),
                    fullPathFile,
                    strength,
                    strength > 0.0f,
                    numberOfEffects,
                    currentJsonData,
                    allConfigListsToParseLater.ConfigLists);

            allPresets.Add(pInfo);
        }

        return allPresets;
    }

    /// <summary>
    /// Deletion counts as successful when DeleteIfExists returns non-null. If the deleted preset
    /// was the active one, it stops being active. The preset list is flagged for an update even
    /// when nothing was deleted.
    /// </summary>
    private bool deletePresetWithName(string presetToDelete)
    {
        bool success = false;
        if (presetToDelete != null && !StringHelper.IsNullOrEmptyOrWhitespace(presetToDelete))
        {
            success = (IOHelper.DeleteIfExists(Path.Combine(IOHelper.GetPostProcessingFolderPath(), presetToDelete) + ".effects.json") != null);

            if(success && IsPresetActive(presetToDelete))
            {
                PresetNoLongerActive();
            }
        }

        Executor_PostProcessingListRequest.PostProcessingPresetUpdateRequired = true;

        return success;
    }

    public bool HasPresetWithName(string presetName)
    {
        List<string> allPresetNames = GetAllPresetNames(true);
        if (allPresetNames == null || allPresetNames.Count <= 0 || presetName == null)
        {
            return false;
        }

        // Case-sensitive exact match on names without extension, unlike nameValidCheck, which
        // ignores case.
        return allPresetNames.Contains(presetName);
    }

    public string GetCurrentPreset()
    {
        return currentPreset;
    }

    public bool IsPresetActive(string presetToCheck)
    {
        // Case-sensitive comparison with the stored name. False whenever either side is null.
        return presetToCheck != null && currentPreset != null && presetToCheck.Equals(currentPreset, StringComparison.InvariantCulture);
    }

    /// <summary>
    /// Halves the shared fade time, with 0.7 as the lowest result. 2.0 becomes 1.0, then 0.7, and
    /// stays at 0.7. Any value up to 1.4, including values below 0.7, ends at 0.7.
    /// </summary>
    public void PostProcessingToggleClickedByUserManually()
    {
        float fadeChange = PostProcessingConstants.FADE_TIME;
        fadeChange *= 0.5f;
        float limit = 0.7f;
        fadeChange = (fadeChange <= limit) ? limit : fadeChange;
        PostProcessingConstants.FADE_TIME = fadeChange;
    }

    /// <summary>
    /// Clears the name-input flag first, so a cancelled or null result still closes the flow.
    /// </summary>
    private void nameInputDone(TextInputResult textInput)
    {
        PPUIActiveState.Active_NameInput = false;
        PPUIActiveState.PostProcessingUIActiveCheck();

        if (textInput == null)
        {
            return;
        }

        if (textInput.Success && textInput.TextResultTrimmed.Length > 0 && !StringHelper.IsNullOrEmptyOrWhitespace(textInput.TextResultTrimmed))
        {
            string presetName = textInput.TextResultTrimmed;

            // Saves only the live state (the flag is false), unlike the autosave in OnDestroy.
            saveAsPreset(presetName, false);

            // Only a nonzero strength makes the new preset the active one. With effects off it is
            // saved but not shown as active.
            if (postProcessing.GetTargetStrength() != 0.0f)
            {
                currentPreset = textInput.TextResultTrimmed;
            }
            else
            {
                PresetNoLongerActive();
            }

            // saveAsPreset already refreshed the labels before currentPreset changed, so this
            // second refresh shows the new name.
            NumberOfActiveEffectMayHaveChanged();
        }
    }

    /// <summary>
    /// Writes the current effect state as indented JSON under the trimmed name plus ".effects.json"
    /// in the preset folder. It then flags the preset list for an update and refreshes the labels.
    /// </summary>
    private void saveAsPreset(string presetName, bool includeEffectsEvenIfPostProcessingIsOff)
    {
        PostProcessingEffectState state = SingletonMonoBehaviour<PostProcessingEffects>.Instance().EffectState;
        string fileName = presetName.Trim() + ".effects.json";
        string text = JsonConvert.SerializeObject(state.Serialize(includeEffectsEvenIfPostProcessingIsOff), Formatting.Indented);
        IOHelper.WriteTextFile(Path.Combine(IOHelper.GetPostProcessingFolderPath(), fileName), text);
        Debug.Log($"[VisualEffects] Saved VFX preset file: \"{fileName}\"");

        Executor_PostProcessingListRequest.PostProcessingPresetUpdateRequired = true;

        NumberOfActiveEffectMayHaveChanged();
    }

    /// <summary>
    /// Saves the full state to the reserved autosave name, including effects while post-processing
    /// is off. loadLastSavedState reads this file back on the next start.
    /// </summary>
    private void OnDestroy()
    {
        if (PlatformHelper.SupportsPostProcessing)
        {
            Debug.Log("[VisualEffects] Saving current visual effects state.");
            saveAsPreset("vts_saved_visual_effects", true);
        }
    }

    /// <summary>
    /// Restores the autosave as an initial file, which applies the configs without changing the
    /// toggle or the active preset. If the file is missing, this is logged and nothing changes.
    /// </summary>
    private void loadLastSavedState()
    {
        string fileName = "vts_saved_visual_effects" + ".effects.json";
        if (IOHelper.CheckIfFileExists(Path.Combine(IOHelper.GetPostProcessingFolderPath(), fileName)))
        {
            Debug.Log($"[VisualEffects] Loading previous visual effects state: \"{fileName}\"");
            LoadPresetWithName("vts_saved_visual_effects", true);
        }
        else
        {
            Debug.Log($"[VisualEffects] No previous visual effects state found. Expected file: \"{fileName}\"");
        }
    }

    public bool AnyPostProcessingWindowOpen()
    {
        // Recomputes from the flags instead of reading postProcessingWindowOpen, so it also
        // refreshes that field.
        return PPUIActiveState.PostProcessingUIActiveCheck();
    }

    public void Clicked_GeneralConfig()
    {
        GeneralPostProcessingConfig.Instance().ShowGeneralPostProcessingConfig();
        // Runs after the general window opens, so its visibility is counted in the flags check.
        PPUIActiveState.PostProcessingUIActiveCheck();
    }

    public void DoneWith_GeneralConfig()
    {
        // Called after the general config window closes, so the open-state check drops it.
        PPUIActiveState.PostProcessingUIActiveCheck();
    }
}
