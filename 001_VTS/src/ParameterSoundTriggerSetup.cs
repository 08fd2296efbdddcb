/*
 * Lets the user list, create, edit and delete the sound triggers kept in a model's
 * ModelJSON.ParameterCustomization.SoundTriggers, from a Unity singleton component.
 * OpenParameterSoundTriggerListWindowFor shows a list whose first row starts a new trigger;
 * picking a row leads to editOrCreateParamSoundTrigger, which builds one long
 * MultiSelectionWindowRequest. The callbacks of that request write each change straight into
 * currentSoundTrigger, and those that affect triggering also call updateTriggerChecker. Closing
 * the editor runs closeTriggerSetupWindow, which saves on OK or drops an unsaved new trigger on
 * cancel, clears the per-edit state and reopens the list. The editor's state sits in instance
 * fields plus static UI item handles, and LateUpdate refreshes live labels while
 * soundTriggerEditorOpen is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using InfoWindowNamespace;
using Live2D.Cubism.Core;
using UnityEngine;
using Lean.Gui;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using VTS;

public class ParameterSoundTriggerSetup : SingletonMonoBehaviour<ParameterSoundTriggerSetup>
{
    
    //
    // Constants:
    //
    
    private const string LOG_TAG = "[ParameterSoundTriggers]";
    
    //
    // Private Variables:
    //
    
    // Trigger setup:
    
    private VTubeStudioModel currentlyConfiguringVTSModel;
    /// <summary>
    /// Cached in Start. The editor is shown through ShowForResult, and the delete and item-removed
    /// paths close it with CancelFast.
    /// </summary>
    private MultiSelectionWindow multiSelectionWindow;
    /// <summary>
    /// Static and assigned in Start. Used to stop all sounds, stop one preview and play preview
    /// sounds, so it must be set before any editor callback runs.
    /// </summary>
    private static SoundPlaybackManager soundManager;
    private static SoundGeneralSettings soundSettings;
    
    // UI setup:
    
    private static string SEL_SOUND_FILES_STRING = string.Empty;
    /// <summary>
    /// Starts out holding the lookup key itself. Awake replaces it with the result of L.GetString
    /// for that key, and LateUpdate shows it on the condition range item while no condition
    /// parameter is chosen.
    /// </summary>
    private static string PLAY_IF_PARAM_IN_RANGE = "sfx_pcon_play_if_range";
    /// <summary>
    /// Filled in Start and returned by callback_ParamSelectionTopText as the top text of both
    /// parameter pickers.
    /// </summary>
    private static string PLEASE_SELECT_PARAM = string.Empty;
    
    // Id editing:
    
    private static string soundFolderPath = string.Empty;
    /// <summary>
    /// Created once, when the static fields are initialised. Every preview played from
    /// rebuildSoundListFromSelection passes this same value as its playback source.
    /// </summary>
    private static Guid soundTriggerSetupExamplePlaybackSourceUUID = Guid.NewGuid();
    
    // Trigger editing:
    
    private bool isEditingExistingSoundTrigger = false;
    /// <summary>
    /// The trigger being edited. A new trigger is already added to the model's list and registered
    /// with the trigger manager while the editor is open. closeTriggerSetupWindow sets this back to
    /// null, and most callbacks dereference it without a check, so they rely on the editor being
    /// open.
    /// </summary>
    private ParameterSoundTrigger currentSoundTrigger = null;
    /// <summary>
    /// Current name text. textChanged_TriggerName keeps it trimmed, and it is what gets validated,
    /// checked for collisions and written on OK.
    /// </summary>
    private string triggerName = string.Empty;
    /// <summary>
    /// Name as it was when the editor was built. The delete prompt, the delete log and the rename
    /// log use it.
    /// </summary>
    private string initialTriggerName = string.Empty;
    /// <summary>
    /// Parameter the value and value-pass bounds follow. While it is null, getCurrentParamMinMax
    /// falls back to SoundConstants.DEFAULT_PARAM_MIN_MAX.
    /// </summary>
    private CubismParameter currentLive2DParameter = null;
    /// <summary>
    /// Same role as currentLive2DParameter, but for the condition range, read through
    /// getCurrentParamMinMax_Condition. LateUpdate also shows its live value.
    /// </summary>
    private CubismParameter currentLive2DParameter_Condition = null;
    /// <summary>
    /// Component of the widget loaded in openVelocityWidget. The parameter-selection callback calls
    /// NewParameterSelected on it, and the editor hands it the trigger's Checker after the window
    /// is shown.
    /// </summary>
    private ParameterVelocityWidget loadedParameterWidget = null;
    private bool paramVelocityWidgetReady = false;

    // ID editing:
    
    private static MultiSelectionItemData valueTrigger1Item = null;
    /// <summary>
    /// These static handles are taken from the request builder in editOrCreateParamSoundTrigger, so
    /// callbacks can change an item's bounds, text or toggle after the window exists.
    /// closeTriggerSetupWindow nulls the value, value-pass and spatial handles, but leaves the
    /// velocity and condition handles set.
    /// </summary>
    private static MultiSelectionItemData valueTrigger2Item = null;
    private static MultiSelectionItemData velocityTrigger1Item = null;
    private static MultiSelectionItemData velocityTrigger2Item = null;
    private static MultiSelectionItemData valuePassRightToLeftItem = null;
    private static MultiSelectionItemData valuePassLeftToRightItem = null;
    /// <summary>
    /// The condition button and the condition range each carry an on/off toggle. Their callbacks
    /// set the other toggle so that both show the same Use_Condition state.
    /// </summary>
    private static MultiSelectionItemData conditionButtonItem = null;
    private static MultiSelectionItemData conditionValueRangeItem = null;
    
    // UI editing:
    private static MultiSelectionItemData spatialVolumeByDistanceItem = null;
    /// <summary>
    /// Both spatial handles are passed every frame to
    /// SoundGeneralSettings.UpdateSpatialAudioRealtimeText from LateUpdate, and both are cleared on
    /// close.
    /// </summary>
    private static MultiSelectionItemData spatialPanByPositionItem = null;

    // Status:
    private static bool soundTriggerEditorOpen = false;
    
    // Example sound player settings:
    
    private static bool previewSoundInHotkeys = false;

    
    // Serialized trigger managers:
    
    [SerializeField]
    private List<ModelParameterSoundManager> triggerManagers =
        new List<ModelParameterSoundManager>();
    

    //
    // Serialized Public Fields:
    //
    
    public ArtMeshDataAdder ArtMeshDataAdderWindow;

    /// <summary>
    /// Right-hand icon of the "new trigger" row at the top of the list window.
    /// </summary>
    public Texture2D AddNewSoundTriggerIconTexture;

    /// <summary>
    /// Prefab that openVelocityWidget hands to WidgetController; the loaded instance is expected to
    /// carry a ParameterVelocityWidget component.
    /// </summary>
    public VTSWidget ParamVeloWidgetPrefab;
    
    //
    // UI Constants:
    //

    private const string PARAMETER_VELOCITY_WIDGET_ID = "ParamVelocityWidgetID";
    /// <summary>
    /// Both the trigger parameter picker and the condition parameter picker are built with this
    /// same widget ID.
    /// </summary>
    private const string PARAMETER_SELECTION_WIDGET_ID = "ParamSelectionWidgetID";
    private const string SELECT_SOUND_EFFECT_FILES_WIDGET_ID = "SelectSoundEffectFileWidgetID";
    
    /// <summary>
    /// Trigger names in the list are cut at 29 characters on desktop and at 16 on every other
    /// platform before display.
    /// </summary>
    private const int MAX_CHARS_SHOW_ITEM_NAME_DESKTOP = 29;
    private const int MAX_CHARS_SHOW_ITEM_NAME_MOBILE = 16;

    
    //
    // UI Setup:
    //
    
    /* -------------------------------------------------------------- */
    private void Awake() {
        // Registers this instance as the singleton before the localized strings are set, so later
        // Instance lookups reach it.
        SingletonMonoBehaviour<ParameterSoundTriggerSetup>.InitializeSingleton(this);
        
        // Localization:
        SEL_SOUND_FILES_STRING = L.GetString($"g_general_click_select") + " " + L.GetString("sfx_selected_sound_files");
        // Awake overwrites the key with its looked-up text. The static then holds display text for
        // the rest of the run.
        PLAY_IF_PARAM_IN_RANGE = L.GetString(PLAY_IF_PARAM_IN_RANGE);
    }

    /* -------------------------------------------------------------- */
    // Start is called before the first frame update
    void Start()
    {
        // Init vars:
        multiSelectionWindow = MultiSelectionWindow.GetInstance();
        // Static references are refreshed in Start. soundManager is used by the preview, stop and
        // list-closed callbacks.
        soundSettings = SoundGeneralSettings.Instance();
        soundManager = SoundPlaybackManager.Instance();
        
        // Localization:
        PLEASE_SELECT_PARAM = L.GetString("g_please_sel_param");
    }
   
    //
    // MAIN UI:
    //
    
    /* -------------------------------------------------------------- */
    /// <summary>Opens the selection window for parameter sound triggers.</summary>
    public void OpenParameterSoundTriggerListWindowFor(VTubeStudioModel model) {
        
        // Stored for the whole editing flow. The editor, the delete path, the close path and
        // ItemLoadedUnloaded all read it, and closeTriggerSetupWindow uses it to reopen this list.
        currentlyConfiguringVTSModel = model;
        List<GenericSelectionItemMetadata<ParameterSoundTrigger>> selectionItems
                = new List<GenericSelectionItemMetadata<ParameterSoundTrigger>>();
        
        // Add on top:
        GenericSelectionItemMetadata<ParameterSoundTrigger> onTop = new GenericSelectionItemMetadata<ParameterSoundTrigger>()
        {
            ItemID = "AddNewSoundTrigger",
            ItemText = L.GetString("sfx_new_param_sound_trigger"),
            ItemSubText = string.Empty,
            ItemGenericObject = null,
            IconRight = AddNewSoundTriggerIconTexture,
            BackgroundColor = Colors.Color.SpecialSelectionListItemColor
        };
        // The add row sits at index 0 with a null ItemGenericObject. newOrEditSelected needs both
        // conditions to treat a click as "create new".
        selectionItems.Add(onTop);

        string itemPrefix = L.GetString("sfx_p_trigger_edit") + " ";
        // Appends one row per stored trigger after the add row and returns how many were added,
        // for the log message below.
        int numberAdded = addSoundTriggersFromModel(selectionItems, currentlyConfiguringVTSModel, itemPrefix);
        
        string infoStringTop = L.GetString("sfx_p_trigger_expl");
        string helpBtn = L.GetString("help_general_more_info_o");
        string helpUrl = "https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers";
        // The list is opened without a cancel button. A failed or dismissed selection still
        // reaches newOrEditSelected with success false.
        bool hideCancel = true;
        // Shows up only in the log below. With numberAdded 3 it reads "Model currently has 3 sound
        // trigger" followed by whatever StringHelper.Plural returns for 3.
        string message = $"Model currently has {numberAdded} sound trigger" + $"{StringHelper.Plural(numberAdded)}.";
        
        // Only the log text differs between an item model and a main model: the name comes from
        // GetItemInfo().ItemName or from ModelJSON.Name, with "NO-NAME" for null.
        if (currentlyConfiguringVTSModel.IsItem()) {
            Debug.Log(LOG_TAG + " " +
                $"Loading parameter sound trigger list for item Live2D model " +
                $"\"{(currentlyConfiguringVTSModel.GetItemInfo().ItemName ?? "NO-NAME")}\". " +
                message); 
        } else {
            Debug.Log(LOG_TAG + " " +
                $"Loading parameter sound trigger list for Live2D model " +
                $"\"{(currentlyConfiguringVTSModel.ModelJSON.Name ?? "NO-NAME")}\". " +
                message); 
        }

        // Open selection window:
        ItemSelectionProxy.Instance().StartGenericListSelection<ParameterSoundTrigger>(
            newOrEditSelected, selectionItems,
            infoStringTop, helpBtn, helpUrl, hideCancel);
    }

    /* -------------------------------------------------------------- */
    /// <summary>Handles when an item is clicked in the actions list.</summary>
    private void newOrEditSelected(
        bool success, int selectedItemOffsetInList,
        GenericSelectionItemMetadata<ParameterSoundTrigger> selectedItemMetadata
    ) {
        // A failed or cancelled selection ends the flow. soundSetupStuffAllDone reopens the menu
        // the user came from and drops the stored model.
        if (!success) {
            soundSetupStuffAllDone();
            return;
        }
        
        // Clicked on top
        if (selectedItemOffsetInList == 0 && selectedItemMetadata.ItemGenericObject == null) {
            
            // Index 0 with no attached trigger opens the editor with null, which creates a new
            // trigger.
            editOrCreateParamSoundTrigger(null);
            
        // Clicked on a sound config:
        } else if (selectedItemOffsetInList > 0 && selectedItemMetadata.ItemGenericObject != null) {
            
            // Any later row carries its trigger, so that exact object is edited in place. A click
            // matching neither pattern, such as index 0 with a trigger attached, does nothing.
            editOrCreateParamSoundTrigger(selectedItemMetadata.ItemGenericObject);
            
        }
    }
    
    /* -------------------------------------------------------------- */
    /// <summary>Adds the sound triggers from a certain model.</summary>
    /// <param name="selectionItems">The selection items.</param>
    /// <param name="modelToGetItemsFrom">Model to get items from.</param>
    /// <param name="itemPrefix">Optional prefix to be added before the list items.</param>
    /// <returns></returns>
    private int addSoundTriggersFromModel(List<GenericSelectionItemMetadata<ParameterSoundTrigger>> selectionItems, 
        VTubeStudioModel modelToGetItemsFrom, string itemPrefix) {

        // The chain short-circuits, so the first null link stops the evaluation. A null model,
        // JSON, customization, trigger list or target list, or an empty trigger list, yields 0 and
        // adds no rows.
        bool hasNoTriggers = modelToGetItemsFrom == null
                             || modelToGetItemsFrom.ModelJSON == null
                             || modelToGetItemsFrom.ModelJSON.ParameterCustomization == null
                             || (modelToGetItemsFrom.ModelJSON.ParameterCustomization == null)
                             || modelToGetItemsFrom.ModelJSON.ParameterCustomization.SoundTriggers == null
                             || modelToGetItemsFrom.ModelJSON.ParameterCustomization.SoundTriggers.Count <= 0
                             || selectionItems == null
                             || modelToGetItemsFrom == null;
        
        if (hasNoTriggers) {
            return 0;
        }
        
        List<ParameterSoundTrigger> allSoundTriggers = modelToGetItemsFrom.ModelJSON.ParameterCustomization.SoundTriggers;

        // A null prefix is treated as empty, so no "null" text ends up in the rows.
        if (itemPrefix == null) {
            itemPrefix = string.Empty;
        }
        
        // Add every configured sound trigger:
        int numberAdded = 0;
        foreach (ParameterSoundTrigger soundTrigger in allSoundTriggers) {
            
            // Dim factor applied to the prefix and to the "parameter" label, so the trigger and
            // parameter names stand out.
            float alpha = 0.73f;
            // Chooses 29 or 16 as the length limit handed to EllipsisIfLongerThan.
            int maxChars = (PlatformHelper.IsDesktop) ? MAX_CHARS_SHOW_ITEM_NAME_DESKTOP : MAX_CHARS_SHOW_ITEM_NAME_MOBILE;
            
            // A null, empty or whitespace parameter name is shown as " -"; otherwise the trimmed
            // ID is shown.
            string parameterName = (soundTrigger.ParameterName == null 
                                    || StringHelper.IsNullOrEmptyOrWhitespace(soundTrigger.ParameterName)) 
                ? " -"
                : soundTrigger.ParameterName.Trim();
            
            // Second row text: the dimmed text from key g_general_param, a space, then the
            // emphasised parameter name.
            string bottomString = StringHelper.GetWithAlphaModified(L.GetString("g_general_param"), alpha) +  " "
                                  + StringHelper.EmphasisNonBold(parameterName);
            // Active triggers get no tag. Inactive ones get the text for key m_status_off, passed
            // through GetWithAlphaModified with 96 and SizePercent with 97.
            string tagString = (soundTrigger.Active) ? null :
                StringHelper.SizePercent(StringHelper.GetWithAlphaModified(L.GetString("m_status_off"), 96), 97);
            
            // A null name is shown as "?". Otherwise the name is trimmed, truncated to maxChars,
            // and prefixed with the dimmed itemPrefix.
            string displayName = ((soundTrigger.Name == null) ? "?" : soundTrigger.Name.Trim());
            displayName = StringHelper.EllipsisIfLongerThan(displayName, maxChars);
            displayName = StringHelper.GetWithAlphaModified(itemPrefix, alpha) + " " + StringHelper.EmphasisNonBold(displayName);
            // Adds two small line breaks, sized 42 and 26, then the parameter row at size 78, so
            // each list entry shows two lines.
            displayName = displayName + StringHelper.SizePercent("\n", 42) + StringHelper.SizePercent("\n", 26)
                                      + StringHelper.SizePercent(bottomString, 78);

            // The row keeps the trigger object itself as ItemGenericObject. That is how
            // newOrEditSelected gets the exact instance to edit.
            GenericSelectionItemMetadata <ParameterSoundTrigger> item = new GenericSelectionItemMetadata<ParameterSoundTrigger>()
            {
                ItemID = soundTrigger.ID,
                ItemText = displayName, ItemSubText = string.Empty,
                ItemTag = tagString,
                ItemGenericObject = soundTrigger
            };
            selectionItems.Add(item);
            
            // Counts every trigger added. The early return above is the only way this returns 0.
            numberAdded++;
        }

        return numberAdded;
    }

    /* -------------------------------------------------------------- */
    /// <summary>Opens the page for editing a parameter sound trigger.
    /// Can also be a new trigger if triggerToEdit is null.</summary>
    private void editOrCreateParamSoundTrigger(ParameterSoundTrigger triggerToEdit) {
        
        //
        // Check if trigger setup can be done:
        //
        
        bool modelParametersInvalid = currentlyConfiguringVTSModel == null
                                      || currentlyConfiguringVTSModel.IndexedParameters == null
                                      || currentlyConfiguringVTSModel.IndexedParameters.Count <= 0;
        
        // Refuses to edit a model that has no indexed parameters or no JSON. The user gets an info
        // window and the editor is closed shortly after by a coroutine.
        if (modelParametersInvalid || currentlyConfiguringVTSModel.ModelJSON == null) {
            
            Debug.LogError(LOG_TAG + " " + $"Could not open parameter sound trigger editor " +
                                           $"because the model is invalid or does not have any parameters.");
            
            // Shows the text for key g_general_no_params_model in a single-button window.
            InfoWindow.Instance().ShowInfo(L.GetString("g_general_no_params_model"), null, false, true, -1, "m_inf_b_1",
                null, false, false, false, null, null, null, null, false, "ok_b_1");
            
            // The close is not run right away: the coroutine first waits 0.1 seconds and two
            // end-of-frame points.
            StartCoroutine(waitThenCloseParameterSoundTriggerEditorWindow());
            return;
        }

        // Note that the trigger editor is open now.
        previewSoundInHotkeys = ConfigManager.GetBool(ConfigManager.C_AUDIO_PREVIEW_HOTKEYS, false);
        // Set before the request is built. LateUpdate and SoundTriggerSetupWindowOpen report the
        // editor as open from here until closeTriggerSetupWindow clears it.
        soundTriggerEditorOpen = true;
        
        //
        // Setup model storage:
        //
        
        currentSoundTrigger = (isEditingExistingSoundTrigger = (triggerToEdit != null))
            ? triggerToEdit
            : null;
        
        // We are using a new sound trigger:
        
        if (isEditingExistingSoundTrigger == false) {
            
            // The new ID is drawn until it matches no ID already in this model's list.
            string newID = getNewParameterSoundTriggerIDForModel(currentlyConfiguringVTSModel);

            // The new trigger is added to the model and registered with its
            // ParamSoundTriggerManager right away. That lets the checker and widget work with it
            // while editing, and the cancel path in closeTriggerSetupWindow removes it again.
            currentSoundTrigger = new ParameterSoundTrigger() { ID = newID };

            // Add to list (edits happen later):
            currentlyConfiguringVTSModel.ModelJSON.ParameterCustomization.SoundTriggers.Add(currentSoundTrigger);
            
            // Add trigger manager:
            currentlyConfiguringVTSModel.ParamSoundTriggerManager.AddedByUserOrAtStartup(currentSoundTrigger);
        }
        
        // A new trigger, or an existing one with a null name, starts with an empty name and is
        // given a generated one below.
        triggerName = ((!isEditingExistingSoundTrigger || triggerToEdit.Name == null)
            ? string.Empty : triggerToEdit.Name);
        
        // Make sure we do not use invalid names:
        if (triggerName == null || StringHelper.IsNullOrEmptyOrWhitespace(triggerName)) {
            
            // With triggers named "Sound Trigger 1" and "sound trigger 2" already present, this
            // yields "Sound Trigger 3", since names are compared ignoring case. The new trigger's
            // own null name is skipped.
            triggerName = getNextAvailableTriggerName(
                currentlyConfiguringVTSModel.ModelJSON.ParameterCustomization.SoundTriggers, "Sound Trigger");

            // The generated name is written to the trigger at once, so the list and the collision
            // checks see it even before OK.
            currentSoundTrigger.Name = triggerName;
        }
        
        //
        // Add other trigger setup:
        //

        MultiSelectionWindowRequest multiSelectionRequest = new MultiSelectionWindowRequest();

        // An existing trigger is edited without a cancel button; a new one shows cancel, whose
        // path discards it.
        bool hideCancel = isEditingExistingSoundTrigger;

        // Parameter picker:
        MultiSelectionLongListGenericSelectionData parameterPicker =
            new MultiSelectionLongListGenericSelectionData(
                PARAMETER_SELECTION_WIDGET_ID, false, false, true,
                null, null, null,
                "https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers",
                1,
                new Vector2(1350f, 1900f),
                new Vector2(60f, 650f),
                false, false, 0, true, true, true,
                null, false,
                null, null, null, null, null,
                MultiSelectionItem.DefaultButtonTextUpdateFunction,
                callback_ParamSelectionTopText);

        // Parameter condition picker:
        MultiSelectionLongListGenericSelectionData conditionParameterPicker =
                    new MultiSelectionLongListGenericSelectionData(
                        PARAMETER_SELECTION_WIDGET_ID, false, false, true,
                        null, null, null,
                        "https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers",
                        1,
                        new Vector2(1350f, 1900f),
                        new Vector2(60f, 650f),
                        false, false, 0, true, true, true,
                        null, false,
                        null, null, null, null, null,
                        MultiSelectionItem.DefaultButtonTextUpdateFunction,
                        callback_ParamSelectionTopText);

        // Sound file selection data:
        MultiSelectionLongListGenericSelectionData soundFilePicker =
                    new MultiSelectionLongListGenericSelectionData(
                        SELECT_SOUND_EFFECT_FILES_WIDGET_ID, false, false, true,
                        null, null, null,
                        "https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers",
                        1000,
                        new Vector2(1350f, 1900f),
                        new Vector2(60f, 650f),
                        false, false, 0, true, true, true,
                        L.GetString("sfx_preview_sound"),
                        previewSoundInHotkeys,
                        callback_List_TopToggleToggled,
                        callback_List_JustBeforeCreatingList,
                        callback_List_Opened,
                        callback_List_Closed,
                        callback_List_HelpClicked,
                        MultiSelectionItem.DefaultButtonTextUpdateFunction,
                        callback_List_UpdateMainTextEachFrame);
        
        // Fills the sound list once now. callback_List_JustBeforeCreatingList runs the same refill
        // each time the list is about to be built, so files added on disk show up.
        updateDataWithMostRecentSoundFiles(soundFilePicker);

        // Get the live parameter:
        string paramInfo = StringHelper.EmphasisNonBold(L.GetString("g_phys_param"));
        // A blank stored name is swapped for a placeholder, so the lookup always gets a non-empty
        // key. The placeholder matches nothing unless a parameter has exactly that ID.
        string buttonText = ((currentSoundTrigger.ParameterName == null
                          || StringHelper.IsNullOrEmptyOrWhitespace(currentSoundTrigger.ParameterName))
            ? "<INVALID-LIVE2D-PARAM-NAME-VTS>"
            : currentSoundTrigger.ParameterName);
        // A match counts only if the stored value is non-null. Without a match, the button shows
        // "-" and no parameter bounds the sliders.
        bool containsParameter = currentlyConfiguringVTSModel.NamedParams.TryGetValue(buttonText,
            out CubismParameter outParam) && outParam != null;
        // The trimmed stored name is shown, while the raw name was the lookup key, so surrounding
        // spaces can make the lookup miss.
        string paramToShow = containsParameter ? currentSoundTrigger.ParameterName.Trim() : "-";
        currentLive2DParameter = containsParameter ? outParam : null;

        // Get the condition parameter:
        string conditionParameter = ((currentSoundTrigger.ParameterName_Condition == null
                          || StringHelper.IsNullOrEmptyOrWhitespace(currentSoundTrigger.ParameterName_Condition))
            ? "<INVALID-LIVE2D-PARAM-NAME-VTS>"
            : currentSoundTrigger.ParameterName_Condition);
        
        // Same lookup as above for the condition parameter. Its result sets the condition button
        // text and currentLive2DParameter_Condition.
        bool containsConditionParameter = currentlyConfiguringVTSModel.NamedParams.TryGetValue(conditionParameter,
            out CubismParameter outParam2) && outParam2 != null;
        string paramToShowC = containsConditionParameter ? currentSoundTrigger.ParameterName_Condition.Trim() : "-";
        currentLive2DParameter_Condition = containsConditionParameter ? outParam2 : null;
        
        // Add parameter selection items:
        foreach (CubismParameter param in currentlyConfiguringVTSModel.Live2DModel.Parameters) {
            
            // Parameters in PhysicsOutputParameters get the extra dimmed label from key
            // g_phys_param on their top line.
            bool isPhysicsParameter = currentlyConfiguringVTSModel.PhysicsOutputParameters != null
                                    && currentlyConfiguringVTSModel.PhysicsOutputParameters.Contains(param);
            
            string physInfo = (isPhysicsParameter) ? paramInfo : string.Empty;
            
            // Top line shows the range to two decimals; a parameter from -30 to 30 shows "[-30.00,
            // 30.00]" at 0.8 alpha.
            string topLine = StringHelper.GetWithAlphaModified(
                $"[{param.MinimumValue:0.00}, {param.MaximumValue:0.00}]", 0.8f);
            // Main row text comes from ParameterNameAndGroupInfo.TryGetParamName for the parameter
            // ID.
            string bottomLine = currentlyConfiguringVTSModel
                                .ParameterNameAndGroupInfo.TryGetParamName(param.Id, true);

            string extendedTopLine = topLine + "    " + physInfo;
            
            bool defaultSelected = false;
            // The row is pre-selected only when it is the same CubismParameter object that the
            // lookup above found.
            bool selectionIsSelected = (containsParameter && param != null && outParam != null && outParam == param);
            bool selectionIsSelected2 = (containsConditionParameter && param != null && outParam2 != null && outParam2 == param);
            
            // Evaluate item:
            
            MultiSelectionLongListGenericSelectionDataItem itemPar = new
                MultiSelectionLongListGenericSelectionDataItem
                (
                    0,
                    bottomLine,
                    extendedTopLine,
                    param.Id,
                    param,
                    selectionIsSelected,
                    defaultSelected,
                    (clickedItem, selectedOrDeselected)
                        => {
                        
                        // extract parameter:
                        CubismParameter parameter = (selectedOrDeselected)
                                                  ? (CubismParameter) clickedItem.GenericData
                                                  : null;
                        
                        // store parameter:
                        currentSoundTrigger.ParameterName = (selectedOrDeselected)
                            ? parameter.Id : string.Empty;

                        // Deselecting stores an empty name and a null parameter, so the value
                        // bounds fall back to the defaults.
                        currentLive2DParameter = parameter;
                        
                        // Tells the velocity widget about the change. This expects
                        // openVelocityWidget to have loaded it, otherwise the call fails on null.
                        loadedParameterWidget.NewParameterSelected();

                        // Re-applies the stored trigger ranges to the sliders within the new
                        // parameter bounds before the item limits are set below.
                        paramSelectedFixMultiSelectionItemRange();
                        
                        // Every value-based item gets the new parameter's bounds. The velocity and
                        // direction-change items keep their fixed -1 to 1 scale.
                        valueTrigger1Item.SetMinValue(getCurrentParamMinMax(false));
                        valueTrigger1Item.SetMaxValue(getCurrentParamMinMax(true));
                        
                        valueTrigger2Item.SetMinValue(getCurrentParamMinMax(false));
                        valueTrigger2Item.SetMaxValue(getCurrentParamMinMax(true));
                        
                        valuePassRightToLeftItem.SetMinValue(getCurrentParamMinMax(false));
                        valuePassRightToLeftItem.SetMaxValue(getCurrentParamMinMax(true));
                        
                        valuePassLeftToRightItem.SetMinValue(getCurrentParamMinMax(false));
                        valuePassLeftToRightItem.SetMaxValue(getCurrentParamMinMax(true));
                        
                        // Lets the trigger's Checker pick up the new parameter.
                        updateTriggerChecker();
                    },
                    0, 0f, 1f, 0f, null, null, 0, null,
                    0f, 1f, 0f, null, null, 0, null);
            
            MultiSelectionLongListGenericSelectionDataItem itemCondPar = new
                MultiSelectionLongListGenericSelectionDataItem
                (
                    0,
                    bottomLine,
                    extendedTopLine,
                    param.Id,
                    param,
                    selectionIsSelected2,
                    defaultSelected,
                    (clickedItem, selectedOrDeselected) =>
                    {
                        // extract parameter:
                        CubismParameter parameter = (selectedOrDeselected)
                                                  ? (CubismParameter) clickedItem.GenericData
                                                  : null;
                        
                        // store parameter:
                        currentSoundTrigger.ParameterName_Condition = (selectedOrDeselected)
                            ? parameter.Id : string.Empty;

                        // Only the condition range follows this parameter; the trigger value items
                        // are left as they are.
                        currentLive2DParameter_Condition = parameter;

                        // This shared helper also re-applies the trigger value sliders, though
                        // only the condition bounds changed.
                        paramSelectedFixMultiSelectionItemRange();
                
                        // A parameter from 0 to 1 gives the condition range the bounds 0 and 1; a
                        // deselect falls back to DEFAULT_PARAM_MIN_MAX.
                        conditionValueRangeItem.SetMinValue(getCurrentParamMinMax_Condition(false));
                        conditionValueRangeItem.SetMaxValue(getCurrentParamMinMax_Condition(true));
                        
                        updateTriggerChecker();
                    },
                    0, 0f, 1f, 0f, null, null, 0, null,
                    0f, 1f, 0f, null, null, 0, null);
            
            // Each parameter becomes one row in both pickers. The two rows share the texts but
            // differ in pre-selection and in which trigger field their callback writes.
            parameterPicker.Add(itemPar, false);
            conditionParameterPicker.Add(itemCondPar, false);
        }

        //
        // Multi selection window stuff:
        //
        
        multiSelectionRequest.AllowedItems = -1;
        // Rows are kept in the order they are added below, so the section dividers stay above
        // their items.
        multiSelectionRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        multiSelectionRequest.ShowHelp = true;
        // Together with AskBeforSubmitFunction, a save whose name collides with another trigger
        // asks for confirmation first, using the text for key g_general_already_exists.
        multiSelectionRequest.ShowAreYouSureOnSubmit = true;
        multiSelectionRequest.HelpString = L.GetString("sfx_p_trigger_expl");
        multiSelectionRequest.AreYouSureOnSubmitText = L.GetString("g_general_already_exists");
        multiSelectionRequest.HelpURL = "https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers";
        multiSelectionRequest.ExplanationString = L.GetString("sfx_p_trigger_list");
        // Runs on any close, OK or not. It saves or discards, resets the editor state and reopens
        // the list.
        multiSelectionRequest.WindowClosedCallback = closeTriggerSetupWindow;
        // The save button is enabled only while enableSaveButton accepts the current name;
        // otherwise the blocked tooltip explains why.
        multiSelectionRequest.OkCheckFunction = enableSaveButton;
        multiSelectionRequest.HideCancelButton = hideCancel;
        multiSelectionRequest.OkButtonBlockedTooltip = saveButtonBlockedTooltip;
        multiSelectionRequest.OkButtonTextOverride = L.GetString("general_save");
        multiSelectionRequest.ShowFreezeModelButton = true;
        // A delete button appears only for an existing trigger. A new trigger is thrown away by
        // cancelling instead.
        multiSelectionRequest.DeleteButtonCallback = (isEditingExistingSoundTrigger)
            ? deleteCurrentlyEditingTrigger
            : (Action) null;
        // Returns true when another trigger already has the same name, which triggers the
        // confirmation. On OK, closeTriggerSetupWindow removes those other triggers.
        multiSelectionRequest.AskBeforSubmitFunction = shouldShowOverwriteWarning;

        // .................................................................
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("General Trigger Info")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetFirstLine(L.GetString("general_configuration"));
        
        // Active sound:
        bool soundOn = currentSoundTrigger.Active;
        // The active switch writes Active straight into the trigger and refreshes the checker.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_p_trigger_active"))
            .SetOnOffCallback(toggled_TriggerOnOff)
            .SetCurrentlyOn(soundOn)
            .SetInitiallyOn(soundOn);
        
        // Name:
        initialTriggerName = triggerName;
        // The name text box starts with the resolved name, which may be freshly generated. Each
        // edit goes through textChanged_TriggerName.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_p_trigger_name"))
            .SetSecondLine(string.Empty)
            .SetTextChangedCallback(textChanged_TriggerName)
            .SetInitialText(initialTriggerName)
            .SetCurrentText(initialTriggerName)
            .SetDefaultText(initialTriggerName);
        
        // Parameter to trigger on:
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
            .SetGenericButtonPressSelectionList(parameterPicker)
            .SetResetButtonCallback(callback_ClickedResetParameter)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("g_live_parameter"))
            .SetSecondLine(string.Empty)
            .SetGenericButtonText(paramToShow);

        // List of sounds that can be picked:
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
            .SetGenericButtonPressSelectionList(soundFilePicker)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_files"))
            .SetSecondLine(L.GetString("sfx_random_from_list"))
            .SetResetButtonCallback(callback_MainItem_ClickedResetSounds);
        
        // Cooldown value:
        float valueCdVal = currentSoundTrigger.Cooldown;
        // The slider spans SOUND_TRIGGER_COOLDOWN_MIN_MAX with reset value 0, and
        // valueChanged_Cooldown clamps to the same bounds again.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("cooldown_general_m") + " " + L.GetString("coll_data_seconds_par"))
            .SetSecondLine(string.Empty)
            .SetValueChangedCallback(valueChanged_Cooldown)
            .SetMinValue(SoundConstants.SOUND_TRIGGER_COOLDOWN_MIN_MAX.Min)
            .SetMaxValue(SoundConstants.SOUND_TRIGGER_COOLDOWN_MIN_MAX.Max)
            .SetInitialValue(valueCdVal)
            .SetCurrentValue(valueCdVal)
            .SetDefaultValue(0f);
        
        // Velocity multiplier:
        float valueVelMultVal = currentSoundTrigger.VelocityMultiplier;
        // Velocity multiplier slider over SOUND_TRIGGER_VELOCITY_MULTIPLIER_MIN_MAX, reset value
        // 1, clamped again in its callback.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_p_velo_mult_a"))
            .SetSecondLine(string.Empty)
            .SetHelpLine(L.GetString("sfx_p_velo_mult_b"))
            .SetValueChangedCallback(valueChanged_VelocityMultiplier)
            .SetMinValue(SoundConstants.SOUND_TRIGGER_VELOCITY_MULTIPLIER_MIN_MAX.Min)
            .SetMaxValue(SoundConstants.SOUND_TRIGGER_VELOCITY_MULTIPLIER_MIN_MAX.Max)
            .SetInitialValue(valueVelMultVal)
            .SetCurrentValue(valueVelMultVal)
            .SetDefaultValue(1f);
        
        //
        // Add triggers:
        //
        
        multiSelectionRequest
                .AddNewItemWithIDFromBuilder()
                .SectionDivider_______________________________________________________________________________________("Triggers")
                .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                .SetFirstLine(L.GetString("sfx_p_triggers"));
        
        // Value 1
        MinMaxValues valueTrigger1 = currentSoundTrigger.ValueTrigger1;
        bool valueTrigger1On = currentSoundTrigger.ValueTrigger1On;
        // The handle is kept so later parameter changes can move the slider bounds. The bounds
        // follow the chosen parameter, or the defaults when none is chosen.
        valueTrigger1Item = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_p_tr_value") + "  " + StringHelper.EmphasisNonBold(1))
            .SetSecondLine(L.GetString("sfx_p_tr_range"))
            .SetHelpLine(L.GetString("sfx_p_tr_help_value"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetOnlyIntegers(false)
            .SetMinValue(getCurrentParamMinMax(false))
            .SetMaxValue(getCurrentParamMinMax(true))
            .SetCurrentRange(valueTrigger1.Min, valueTrigger1.Max)
            .SetInitialRange(valueTrigger1.Min, valueTrigger1.Max)
            .SetInitiallyOn(valueTrigger1On)
            .SetCurrentlyOn(valueTrigger1On)
            .SetRangeMaxConsideredInfinite(false)
            .SetDefaultRange(SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Min, SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Max)
            .SetRequiredRangeMinimum(0f)
            .SetDoNotResetWhenResetButtonClicked(true)
            .SetDeleteResetButton(true)
            .SetRangeChangedCallback(triggerModified_Value1);
        
        // Value 2
        MinMaxValues valueTrigger2 = currentSoundTrigger.ValueTrigger2;
        bool valueTrigger2On = currentSoundTrigger.ValueTrigger2On;
        // Second value range; its default is the first default range mirrored around zero, from
        // -Max to -Min of DEFAULT_PARAM_RANGE_MIN_MAX.
        valueTrigger2Item = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_p_tr_value") + "  " + StringHelper.EmphasisNonBold(2))
            .SetSecondLine(L.GetString("sfx_p_tr_range"))
            .SetOnlyIntegers(false)
            .SetMinValue(getCurrentParamMinMax(false))
            .SetMaxValue(getCurrentParamMinMax(true))
            .SetCurrentRange(valueTrigger2.Min, valueTrigger2.Max)
            .SetInitialRange(valueTrigger2.Min, valueTrigger2.Max)
            .SetInitiallyOn(valueTrigger2On)
            .SetCurrentlyOn(valueTrigger2On)
            .SetRangeMaxConsideredInfinite(false)
            .SetDefaultRange(-SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Max, -SoundConstants.DEFAULT_PARAM_RANGE_MIN_MAX.Min)
            .SetRequiredRangeMinimum(0f)
            .SetDoNotResetWhenResetButtonClicked(true)
            .SetDeleteResetButton(true)
            .SetRangeChangedCallback(triggerModified_Value2);
        
        // Velocity 1
        MinMaxValues velocityTrigger1 = currentSoundTrigger.VelocityTrigger1;
        bool velocityTrigger1On = currentSoundTrigger.VelocityTrigger1On;
        // Velocity triggers work on a fixed -1 to 1 scale. Their defaults are the extremes: -1 to
        // -0.7 for the first and 0.7 to 1 for the second.
        velocityTrigger1Item = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_p_tr_velocity") + "  " + StringHelper.EmphasisNonBold(1))
            .SetSecondLine(L.GetString("sfx_p_tr_range"))
            .SetHelpLine(L.GetString("sfx_p_tr_help_velocity"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetOnlyIntegers(false)
            .SetMinValue(-1f)
            .SetMaxValue(1f)
            .SetCurrentRange(velocityTrigger1.Min, velocityTrigger1.Max)
            .SetInitialRange(velocityTrigger1.Min, velocityTrigger1.Max)
            .SetInitiallyOn(velocityTrigger1On)
            .SetCurrentlyOn(velocityTrigger1On)
            .SetRangeMaxConsideredInfinite(false)
            .SetDefaultRange(-1f, -0.7f)
            .SetRequiredRangeMinimum(0f)
            .SetDoNotResetWhenResetButtonClicked(true)
            .SetDeleteResetButton(true)
            .SetRangeChangedCallback(triggerModified_Velocity1);
        
        // Velocity 2
        MinMaxValues velocityTrigger2 = currentSoundTrigger.VelocityTrigger2;
        bool velocityTrigger2On = currentSoundTrigger.VelocityTrigger2On;
        velocityTrigger2Item = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_p_tr_velocity") + "  " + StringHelper.EmphasisNonBold(2))
            .SetSecondLine(L.GetString("sfx_p_tr_range"))
            .SetOnlyIntegers(false)
            .SetMinValue(-1f)
            .SetMaxValue(1f)
            .SetCurrentRange(velocityTrigger2.Min, velocityTrigger2.Max)
            .SetInitialRange(velocityTrigger2.Min, velocityTrigger2.Max)
            .SetInitiallyOn(velocityTrigger2On)
            .SetCurrentlyOn(velocityTrigger2On)
            .SetRangeMaxConsideredInfinite(false)
            .SetDefaultRange(0.7f, 1f)
            .SetRequiredRangeMinimum(0f)
            .SetDoNotResetWhenResetButtonClicked(true)
            .SetDeleteResetButton(true)
            .SetRangeChangedCallback(triggerModified_Velocity2);
        
        // Dir change 1
        MinMaxValues dirChangeTrigger1 = currentSoundTrigger.DirChangeTrigger1;
        // Direction-change triggers use the same fixed -1 to 1 bounds and the same pair of
        // mirrored default ranges as the velocity triggers.
        bool dirChangeTrigger1On = currentSoundTrigger.DirChangeTrigger1On;
        velocityTrigger1Item = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_p_tr_change") + "  " + StringHelper.EmphasisNonBold(1))
            .SetSecondLine(L.GetString("sfx_p_tr_range"))
            .SetHelpLine(L.GetString("sfx_p_tr_help_change"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetOnlyIntegers(false)
            .SetMinValue(-1f)
            .SetMaxValue(1f)
            .SetCurrentRange(dirChangeTrigger1.Min, dirChangeTrigger1.Max)
            .SetInitialRange(dirChangeTrigger1.Min, dirChangeTrigger1.Max)
            .SetInitiallyOn(dirChangeTrigger1On)
            .SetCurrentlyOn(dirChangeTrigger1On)
            .SetRangeMaxConsideredInfinite(false)
            .SetDefaultRange(-1f, -0.7f)
            .SetRequiredRangeMinimum(0f)
            .SetDoNotResetWhenResetButtonClicked(true)
            .SetDeleteResetButton(true)
            .SetRangeChangedCallback(triggerModified_DirChange1);
        
        // Dir change 2
        MinMaxValues dirChangeTrigger2 = currentSoundTrigger.DirChangeTrigger2;
        bool dirChangeTrigger2On = currentSoundTrigger.DirChangeTrigger2On;
        velocityTrigger2Item = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_p_tr_change") + "  " + StringHelper.EmphasisNonBold(2))
            .SetSecondLine(L.GetString("sfx_p_tr_range"))
            .SetOnlyIntegers(false)
            .SetMinValue(-1f)
            .SetMaxValue(1f)
            .SetCurrentRange(dirChangeTrigger2.Min, dirChangeTrigger2.Max)
            .SetInitialRange(dirChangeTrigger2.Min, dirChangeTrigger2.Max)
            .SetInitiallyOn(dirChangeTrigger2On)
            .SetCurrentlyOn(dirChangeTrigger2On)
            .SetRangeMaxConsideredInfinite(false)
            .SetDefaultRange(0.7f, 1f)
            .SetRequiredRangeMinimum(0f)
            .SetDoNotResetWhenResetButtonClicked(true)
            .SetDeleteResetButton(true)
            .SetRangeChangedCallback(triggerModified_DirChange2);
        
        // Value passthrough
        bool vpRightLeftOn = currentSoundTrigger.ValuePassRightToLeftTriggerOn;
        float vpRightLeft = currentSoundTrigger.ValuePassRightToLeftTrigger;
        // A single value within the parameter's bounds with an on/off switch, reset value 0.
        // paramSelectedFixMultiSelectionItemRange rewrites its limits and text when the parameter
        // changes.
        valuePassRightToLeftItem = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_p_tr_value_pass_lr") + "  (" + StringHelper.Emphasis("←") + ")")
            .SetSecondLine(L.GetString("sfx_p_tr_val_pass"))
            .SetHelpLine(L.GetString("sfx_p_tr_help_val_pass"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetOnlyIntegers(false)
            .SetMinValue(getCurrentParamMinMax(false))
            .SetMaxValue(getCurrentParamMinMax(true))
            .SetDefaultValue(0f)
            .SetCurrentValue(vpRightLeft)
            .SetInitialValue(vpRightLeft)
            .SetCurrentlyOn(vpRightLeftOn)
            .SetInitiallyOn(vpRightLeftOn)
            .SetDeleteResetButton(true)
            .SetValueChangedCallback(triggerModified_ValuePassRTL);
        
        bool vpLeftRightOn = currentSoundTrigger.ValuePassLeftToRightTriggerOn;
        float vpLeftRight = currentSoundTrigger.ValuePassLeftToRightTrigger;
        valuePassLeftToRightItem = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_p_tr_value_pass_lr") + "  (" + StringHelper.Emphasis("→") + ")")
            .SetSecondLine(L.GetString("sfx_p_tr_val_pass"))
            .SetOnlyIntegers(false)
            .SetMinValue(getCurrentParamMinMax(false))
            .SetMaxValue(getCurrentParamMinMax(true))
            .SetDefaultValue(0f)
            .SetCurrentValue(vpLeftRight)
            .SetInitialValue(vpLeftRight)
            .SetCurrentlyOn(vpLeftRightOn)
            .SetInitiallyOn(vpLeftRightOn)
            .SetDeleteResetButton(true)
            .SetValueChangedCallback(triggerModified_ValuePassLTR);

        //
        // Sound setup:
        //
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Sound Parameters")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetFirstLine(L.GetString("sfx_sound_params"));
        
        // Sound delay:
        MinMaxValues delay = currentSoundTrigger.Delay;
        // Delay range from 0 to 10 with fractions allowed. Its callback stores min and max without
        // refreshing the checker.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Range)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_delay"))
            .SetSecondLine(L.GetString("sfx_random_min_max"))
            .SetOnlyIntegers(false)
            .SetMinValue(0f)
            .SetMaxValue(10f)
            .SetInitialRange(delay.Min, delay.Max)
            .SetCurrentRange(delay.Min, delay.Max)
            .SetDefaultRange(0f, 0f)
            .SetRequiredRangeMinimum(0f)
            .SetRangeChangedCallback(callback_ChangedDelayRange);
        
        // Volume:
        MinMaxValues sfxVolume = currentSoundTrigger.Volume;
        // Volume is chosen in whole steps from 0 to 100, defaulting to 80 for both ends, and
        // stored as given.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Range)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_base_volume"))
            .SetSecondLine(L.GetString("sfx_random_min_max"))
            .SetOnlyIntegers(true)
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetInitialRange(sfxVolume.Min, sfxVolume.Max)
            .SetCurrentRange(sfxVolume.Min, sfxVolume.Max)
            .SetDefaultRange(80f, 80f)
            .SetRequiredRangeMinimum(0f)
            .SetRangeChangedCallback(callback_ChangeVolumeRange);
        
        // Pan:
        MinMaxValues pan = currentSoundTrigger.Pan;
        // Pan runs from -1 to 1, and the ends are labelled "Left" and "Right" instead of numbers.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Range)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_pan"))
            .SetSecondLine(L.GetString("sfx_random_min_max"))
            .SetOnlyIntegers(false)
            .SetMinValue(-1f)
            .SetMaxValue(1f)
            .SetInitialRange(pan.Min, pan.Max)
            .SetCurrentRange(pan.Min, pan.Max)
            .SetRangeMinMaxTextOverride("Left", "Right")
            .SetDefaultRange(0f, 0f)
            .SetRequiredRangeMinimum(0f)
            .SetRangeChangedCallback(callback_ChangePanRange);
        
        // Pitch:
        MinMaxValues pitch = currentSoundTrigger.Pitch;
        // Pitch range from 0.1 to 3, defaulting to 1 to 1.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Range)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_base_pitch"))
            .SetSecondLine(L.GetString("sfx_random_min_max"))
            .SetOnlyIntegers(false)
            .SetMinValue(0.1f)
            .SetMaxValue(3f)
            .SetInitialRange(pitch.Min, pitch.Max)
            .SetCurrentRange(pitch.Min, pitch.Max)
            .SetDefaultRange(1f, 1f)
            .SetRequiredRangeMinimum(0f)
            .SetRangeChangedCallback(callback_ChangePitchRange);
        
        // Reverse:
        bool rev = currentSoundTrigger.Reverse;
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_m_reverse_a"))
            .SetSecondLine(L.GetString("sfx_m_reverse_b"))
            .SetOnOffCallback(callback_ToggledReversePlayback)
            .SetCurrentlyOn(rev)
            .SetInitiallyOn(rev);
        
        //
        // Playback Conditions:
        //
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Sound Playback Conditions")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetFirstLine(L.GetString("sfx_pcon_main"));

        // Play every X:
        MinMaxInt playEveryX = currentSoundTrigger.PlayEveryX;
        // Whole numbers from 1 to 20. Its callback rounds both ends and refreshes the checker.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Range)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_pcon_every_x"))
            .SetSecondLine(L.GetString("sfx_random_min_max"))
            .SetOnlyIntegers(true)
            .SetMinValue(1f)
            .SetMaxValue(20f)
            .SetInitialRange(playEveryX.Min, playEveryX.Max)
            .SetCurrentRange(playEveryX.Min, playEveryX.Max)
            .SetDefaultRange(1f, 1f)
            .SetRequiredRangeMinimum(0f)
            .SetRangeChangedCallback(callback_ChangePlayEveryX);
        
        // Play chance:
        int playChance = (currentSoundTrigger.PlaybackChance).ClampInt_0_100();
        // The stored chance is clamped to 0 to 100 before display. A stored 140 therefore shows as
        // 100, and 100 is written back only once the slider is moved.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Value)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_pcon_play_chance"))
            .SetSecondLine(string.Empty)
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetDefaultValue(100f)
            .SetOnlyIntegers(true)
            .SetCurrentValue(playChance)
            .SetInitialValue(playChance)
            .SetValueChangedCallback(callback_ChangedPlaybackChance);

        // Play if parameter in range?
        bool useConditional = currentSoundTrigger.Use_Condition;
        // Button and toggle for the condition parameter. Its on/off state is Use_Condition, shared
        // with the range item below, and each one's callback mirrors the other.
        conditionButtonItem = multiSelectionRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
            .SetGenericButtonPressSelectionList(conditionParameterPicker)
            .SetResetButtonCallback(callback_ClickedResetParameter_Condition)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetCurrentlyOn(useConditional)
            .SetInitiallyOn(useConditional)
            .SetOnOffCallback(conditionModified_ConditionOnOff)
            .SetFirstLine(L.GetString("sfx_pcon_play_if_a"))
            .SetSecondLine(L.GetString("sfx_pcon_play_if_range"))
            .SetHelpLine(L.GetString("sfx_pcon_play_if_help"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetGenericButtonText(paramToShowC);
            
        // What to set to?
        MinMaxValues condRange = currentSoundTrigger.ValueRange_Condition;
        // Bounds follow the condition parameter, or DEFAULT_PARAM_MIN_MAX when none is chosen;
        // defaults come from DEFAULT_PLAYBACK_CONDITION_VALUE_MIN_MAX.
        conditionValueRangeItem = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_pcon_play_if_b"))
            .SetSecondLine(L.GetString("sfx_pcon_play_if_range"))
            .SetHelpLine(L.GetString("sfx_pcon_play_if_help"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetOnlyIntegers(false)
            .SetMinValue(getCurrentParamMinMax_Condition(false))
            .SetMaxValue(getCurrentParamMinMax_Condition(true))
            .SetCurrentRange(condRange.Min, condRange.Max)
            .SetInitialRange(condRange.Min, condRange.Max)
            .SetInitiallyOn(useConditional)
            .SetCurrentlyOn(useConditional)
            .SetRangeMaxConsideredInfinite(false)
            .SetDefaultRange(SoundConstants.DEFAULT_PLAYBACK_CONDITION_VALUE_MIN_MAX.Min,
                SoundConstants.DEFAULT_PLAYBACK_CONDITION_VALUE_MIN_MAX.Max)
            .SetRequiredRangeMinimum(0f)
            .SetDoNotResetWhenResetButtonClicked(true)
            .SetDeleteResetButton(true)
            .SetRangeChangedCallback(conditionModified_ConditionValueRange);
        
        //
        // Playback Limitations:
        //
        
        // Overlap:
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Sound Playback Restrictions")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetFirstLine(L.GetString("sfx_sound_restrictions"));
        
        bool allowOverlap = currentSoundTrigger.AllowOverlap;
        // Overlap switch writes AllowOverlap only; the checker is not notified.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_pb_overlap_a"))
            .SetSecondLine(L.GetString("sfx_sound_pb_overlap_b"))
            .SetOnOffCallback(callback_AllowOverlap)
            .SetCurrentlyOn(allowOverlap)
            .SetInitiallyOn(allowOverlap);
        
        // Play Above Volume
        bool vCutOff = currentSoundTrigger.VolumeCutoffOn;
        int vCutOffVal = currentSoundTrigger.VolumeCutoff;
        // Whole-number cutoff from 0 to 100 with its own on/off switch; the callback rounds the
        // slider value.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("volume_cutoff_slider"))
            .SetSecondLine(L.GetString("sfx_sound_play_above_vol"))
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetDefaultValue(0f)
            .SetOnlyIntegers(true)
            .SetCurrentValue(vCutOffVal)
            .SetInitialValue(vCutOffVal)
            .SetCurrentlyOn(vCutOff)
            .SetInitiallyOn(vCutOff)
            .SetValueChangedCallback(callback_ChangedVolumeCutoff);
        
        //
        // Parameter modifications:
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Volume Modifiers")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetFirstLine(L.GetString("sfx_mult_volume_a"));
        
        bool modifierOnVol = currentSoundTrigger.ModifierVelocityVolumeOn;
        float modifierVelocityToVolume = currentSoundTrigger.ModifierVelocityVolume;
        // Velocity-to-volume modifier from -3 to 3 with an on/off switch. The pitch modifier below
        // uses the same scale.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_mult_volume_b"))
            .SetSecondLine(string.Empty)
            .SetHelpLine(L.GetString("sfx_mult_explanation"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetMinValue(-3f)
            .SetMaxValue(3f)
            .SetDefaultValue(0f)
            .SetCurrentValue(modifierVelocityToVolume)
            .SetInitialValue(modifierVelocityToVolume)
            .SetCurrentlyOn(modifierOnVol)
            .SetInitiallyOn(modifierOnVol)
            .SetValueChangedCallback(callback_ChangedModifierVelocityToVolume);
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Pitch Modifiers")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetFirstLine(L.GetString("sfx_mult_pitch_a"));
        
        bool modifierOnPitch = currentSoundTrigger.ModifierVelocityPitchOn;
        float modifierVelocityToPitch = currentSoundTrigger.ModifierVelocityPitch;
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_mult_pitch_b"))
            .SetSecondLine(string.Empty)
            .SetHelpLine(L.GetString("sfx_mult_explanation"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#parameter-sound-triggers")
            .SetMinValue(-3f)
            .SetMaxValue(3f)
            .SetDefaultValue(0f)
            .SetCurrentValue(modifierVelocityToPitch)
            .SetInitialValue(modifierVelocityToPitch)
            .SetCurrentlyOn(modifierOnPitch)
            .SetInitiallyOn(modifierOnPitch)
            .SetValueChangedCallback(callback_ChangedModifierVelocityToPitch);
            
        //
        // Spatial Audio:
        //
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Spatial Audio")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetFirstLine(L.GetString("sfx_spatial_audio_section"));
        
        bool spatialVolOn = currentSoundTrigger.ModifierVolumeByDistanceOn;
        int spVolMin = (currentSoundTrigger.ModifierVolumeByDistanceMin).ClampBetween(0, 100);
        int spVolMax = (currentSoundTrigger.ModifierVolumeByDistanceMax).ClampBetween(0, 100);
        // Distance-to-volume range in whole numbers from 0 to 100, default 20 to 80. Stored values
        // are clamped into the same span both before display and in the callback.
        spatialVolumeByDistanceItem = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_spatial_vol_by_dist"))
            .SetSecondLine("?")
            .SetHelpLine(L.GetString("sfx_spatial_vol_by_dist_help"))
            .SetOnlyIntegers(true)
            .SetMinValue(0)
            .SetMaxValue(100)
            .SetCurrentRange(spVolMin, spVolMax)
            .SetInitialRange(spVolMin, spVolMax)
            .SetDefaultRange(20, 80)
            .SetRequiredRangeMinimum(0)
            .SetCurrentlyOn(spatialVolOn)
            .SetInitiallyOn(spatialVolOn)
            .SetRangeChangedCallback(callback_ChangedModifierVolumeByDistance);
        
        bool spatialPanOn = currentSoundTrigger.ModifierPanByPositionOn;
        int spPanMin = (currentSoundTrigger.ModifierPanByPositionMin).ClampBetween(-150, 150);
        int spPnaMax = (currentSoundTrigger.ModifierPanByPositionMax).ClampBetween(-150, 150);
        // Position-to-pan range from -150 to 150, default -90 to 90. A required minimum of 10 is
        // passed here, while every other range passes 0.
        spatialPanByPositionItem = multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_spatial_pan_by_pos"))
            .SetSecondLine("?")
            .SetHelpLine(L.GetString("sfx_spatial_pan_by_pos_help"))
            .SetOnlyIntegers(true)
            .SetMinValue(-150)
            .SetMaxValue(150)
            .SetCurrentRange(spPanMin, spPnaMax)
            .SetInitialRange(spPanMin, spPnaMax)
            .SetDefaultRange(-90, 90)
            .SetRequiredRangeMinimum(10)
            .SetCurrentlyOn(spatialPanOn)
            .SetInitiallyOn(spatialPanOn)
            .SetRangeChangedCallback(callback_ChangedModifierPanByPosition);

        //
        // Echos:
        //
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Echo/Reverb")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetFirstLine(L.GetString("sfx_sound_echo_m"));
        
        bool echoOn = currentSoundTrigger.Echo;
        MinMaxInt echos = currentSoundTrigger.EchoCount;
        // Echo count from 1 to 10, default 3 to 3. The switch on this row is the Echo flag itself,
        // so turning it off turns echo off.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_echo_count"))
            .SetSecondLine(L.GetString("sfx_random_min_max"))
            .SetOnlyIntegers(false)
            .SetMinValue(1f)
            .SetMaxValue(10f)
            .SetInitialRange(echos.Min, echos.Max)
            .SetCurrentRange(echos.Min, echos.Max)
            .SetDefaultRange(3f, 3f)
            .SetRequiredRangeMinimum(0f)
            .SetOnlyIntegers(true)
            .SetCurrentlyOn(echoOn)
            .SetInitiallyOn(echoOn)
            .SetRangeChangedCallback(callback_ChangedEcho);

        
        MinMaxValues echoDelay = currentSoundTrigger.EchoDelay;
        // Echo delay from 0 to 1 with fractions, default 0.3 to 0.3.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Range)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_echo_delay"))
            .SetSecondLine(L.GetString("sfx_random_min_max"))
            .SetOnlyIntegers(false)
            .SetMinValue(0f)
            .SetMaxValue(1f)
            .SetInitialRange(echoDelay.Min, echoDelay.Max)
            .SetCurrentRange(echoDelay.Min, echoDelay.Max)
            .SetDefaultRange(0.3f, 0.3f)
            .SetRequiredRangeMinimum(0f)
            .SetRangeChangedCallback(callback_ChangedEchoDelay);

        MinMaxInt echoFalloff = currentSoundTrigger.EchoFalloff;
        // Falloff in whole numbers from 0 to 100, default 30 to 30, rounded in the callback.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.Range)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_echo_falloff_a"))
            .SetSecondLine(L.GetString("sfx_sound_echo_falloff_b"))
            .SetOnlyIntegers(true)
            .SetMinValue(0f)
            .SetMaxValue(100f)
            .SetInitialRange(echoFalloff.Min, echoFalloff.Max)
            .SetCurrentRange(echoFalloff.Min, echoFalloff.Max)
            .SetDefaultRange(30f, 30f)
            .SetRequiredRangeMinimum(0f)
            .SetRangeChangedCallback(callback_ChangedEchoFalloff);

        bool randomizeEchoFile = currentSoundTrigger.RandomizeEchoFile;
        // Toggle stored as RandomizeEchoFile.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("sfx_sound_echo_randomize_f"))
            .SetSecondLine(string.Empty)
            .SetOnOffCallback(callback_ToggledRandomizeEchoFile)
            .SetCurrentlyOn(randomizeEchoFile)
            .SetInitiallyOn(randomizeEchoFile);
        
        //
        // Item sound:
        //
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Item Sound Settings")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetFirstLine(L.GetString("sfx_item_m_main"));
        
        // Load sound:
        bool spawnSoundOn = currentSoundTrigger.ItemSpawnSound;
                    
        // Item spawn and removal sounds are plain flags on the trigger. ItemLoadedUnloaded plays
        // the unload sounds through the model's manager.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_item_m_spawn_a"))
            .SetSecondLine(L.GetString("sfx_item_m_spawn_b"))
            .SetHelpLine(L.GetString("sfx_item_m_sd_help"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#item-loadunload-sound-effects")
            .SetOnOffCallback(callback_ToggledSpawnSound)
            .SetCurrentlyOn(spawnSoundOn)
            .SetInitiallyOn(spawnSoundOn);
        
        // Delete sound:
        bool deleteSoundOn = currentSoundTrigger.ItemDeleteSound;
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("sfx_item_m_despawn_a"))
            .SetSecondLine(L.GetString("sfx_item_m_despawn_b"))
            .SetHelpLine(L.GetString("sfx_item_m_sd_help"))
            .SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/Sound#item-loadunload-sound-effects")
            .SetOnOffCallback(callback_ToggledDeleteSound)
            .SetCurrentlyOn(deleteSoundOn)
            .SetInitiallyOn(deleteSoundOn);
        
        //
        // Other settings:
        //
        
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Other Settings")
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetFirstLine(L.GetString("g_other_settings"));


        // The stop button calls StopAllSounds on the playback manager, with no effect on the
        // trigger's settings.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetHideResetButtonForGenericButton(true)
            .SetFirstLine(L.GetString("sfx_stop_sound"))
            .SetGenericButtonText(L.GetString("sfx_g_stop"))
            .SetGenericButtonCallback(callback_MainItem_ClickedStopAllSounds);
        
        // Opens the sound folder for the model being edited, through
        // SoundConstants.OpenSoundFolder.
        multiSelectionRequest
            .AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetHideResetButtonForGenericButton(true)
            .SetFirstLine(L.GetString("sfx_model_sound_folder_m"))
            .SetGenericButtonText(L.GetString("g_general_open_a"))
            .SetGenericButtonCallback(callback_MainItem_ClickedOpenSoundFolder);

        // --
        
        multiSelectionWindow.ShowForResult(multiSelectionRequest);
        
        // Open velocity widget:
        openVelocityWidget();
        // The checker is handed over only after openVelocityWidget has run, since the widget field
        // is set there.
        loadedParameterWidget.SetTriggerChecker(currentSoundTrigger.Checker);
    }

    /* -------------------------------------------------------------- */
    /// <summary>Called when we decide to delete the current sound trigger</summary>
    private void deleteCurrentlyEditingTrigger() {
        // The prompt uses the name from when the editor opened, trimmed, emphasised and quoted,
        // even if the text box was edited since.
        string nameToDisplay = StringHelper.GetInQuotes(StringHelper.EmphasisNonBold(
            initialTriggerName == null ? string.Empty : initialTriggerName.Trim()));
        
        // Deletion only goes ahead after the answer reaches
        // userDecidedDeleteParameterSoundTrigger.
        YesNo.Instance().Ask(userDecidedDeleteParameterSoundTrigger,
            string.Format(L.GetString("ask_item_delete_general_s"), nameToDisplay));
    }

    /* -------------------------------------------------------------- */
    private void userDecidedDeleteParameterSoundTrigger(YesNoResult deleteRequestResult) {
        
        //
        // User decided yes:
        //
        
        if (deleteRequestResult == YesNoResult.Yes) {

            // Deletes only for an existing trigger with a model and JSON present. The window is
            // closed by CancelFast in either case, and its close callback then logs a cancel,
            // resets the state and reopens the list.
            bool deletedCurrentSoundTrigger = isEditingExistingSoundTrigger
                                              && currentlyConfiguringVTSModel != null
                                              && currentlyConfiguringVTSModel.ModelJSON != null
                                              && currentSoundTrigger != null;
            
            //
            // Delete trigger:
            //

            if (deletedCurrentSoundTrigger) {
                string originalTriggerName = initialTriggerName ?? "<NO-TRIGGER-NAME>";
                
                // After logging, the trigger is removed from the list, its manager entry is
                // dropped, and the JSON is saved at once, so the delete does not depend on the
                // later close.
                Debug.Log(LOG_TAG + " " +
                    $"User decided to delete parameter sound trigger " +
                    $"\"{originalTriggerName}\" ({currentSoundTrigger.ID}).");

                // Delete sound trigger from list:
                currentlyConfiguringVTSModel.ModelJSON.ParameterCustomization.SoundTriggers
                    .RemoveIfContained(currentSoundTrigger, true);

                // Remove trigger manager:
                currentlyConfiguringVTSModel.ParamSoundTriggerManager.RemovedByUser(currentSoundTrigger);

                // Save model:
                VTubeStudioModelLoader.Instance().SaveModel(currentlyConfiguringVTSModel.ModelJSON);
                
            }
            
            // Close the selection window:
            multiSelectionWindow.CancelFast(0f);
            
        //
        // User decided no:
        //
            
        } else {

            // A "no" answer leaves the editor open and the trigger untouched.
            Debug.Log(LOG_TAG + " " +
                $"User decided not to delete parameter sound trigger.");
                
        }
    }
    
    /* -------------------------------------------------------------- */
    private bool shouldShowOverwriteWarning(string _1, int _2, int _3) {

        // Counts triggers other than the current one whose trimmed name equals the current name,
        // ignoring case. With "Boom" stored and "boom " typed, the count is 1 and a warning is
        // shown.
        int sameNameTriggerCount  = currentlyConfiguringVTSModel.ModelJSON.ParameterCustomization.SoundTriggers
            .Where(g  =>  !(currentSoundTrigger != null && g == currentSoundTrigger)
                          && string.Equals(g.Name?.Trim(), triggerName.Trim(), StringComparison.InvariantCultureIgnoreCase))
            .ToList()
            .Count;

        // The three parameters are required by the request's callback shape and are not used.
        return sameNameTriggerCount > 0;
    }

    /* -------------------------------------------------------------- */
    private bool enableSaveButton(string _1, int _2, int _3) {
        
        // Invalid name:
        bool invalidTriggerName = triggerName == null
                            || StringHelper.IsNullOrEmptyOrWhitespace(triggerName)
                            || (triggerName.Trim().Length <= 0);

        // Empty or whitespace-only names block saving.
        if (invalidTriggerName) {
            return false;
        }
        
        // Names containing a backslash, a forward slash or a double quote are rejected as well;
        // "Hit/Boom" cannot be saved.
        return triggerName.Contains("\\") == false
               && triggerName.Contains("/") == false
               && triggerName.Contains("\"") == false;
    }
    /* -------------------------------------------------------------- */
    private string saveButtonBlockedTooltip()
        => L.GetString("g_name_invalid_empty");
    
    /* -------------------------------------------------------------- */
    /// <summary>Called when sound trigger setup is done (or all windows are closed).</summary>
    private void soundSetupStuffAllDone() {

        // The item check and the scene item are read before the model reference is cleared, since
        // both come from it.
        bool wasInItemSettings = currentlyConfiguringVTSModel.IsItem();
        SceneItem itemToReShow = (wasInItemSettings) ? currentlyConfiguringVTSModel.GetItemInfo().SceneItemComponent : null;
        
        // Ends the flow: nothing here refers to the model after this point.
        currentlyConfiguringVTSModel = null;
        
        // A model that came from an item goes back to that item's pin settings instead of the main
        // config window.
        if (wasInItemSettings) {
            ItemPinSettings.Instance().ShowConfigForItem(itemToReShow);
            return;
        }

        //
        // Re-show the other menu:
        //
        
        ConfigWindowController.Instance().Show();
        // Otherwise the main config window and the art mesh action list are shown again.
        ArtMeshDataAdderWindow.ShowArtMeshDataAdderActionList();
    }
    
    /* -------------------------------------------------------------- */
    private void closeTriggerSetupWindow(MultiSelectionWindowCloseType closeType) {

        // Cleared first, so LateUpdate stops touching the editor's items on the next frame.
        soundTriggerEditorOpen = false;
        
        // OK path: the trimmed name is stored, same-named triggers are removed, and the model is
        // saved.
        if (closeType == MultiSelectionWindowCloseType.ClosedOK) {

            // Clean up trigger name:
            currentSoundTrigger.Name = triggerName.Trim();
            
            //
            // Check name collision:
            //
            
            var nameCollisionTriggers =
                currentlyConfiguringVTSModel.ModelJSON.ParameterCustomization.SoundTriggers
                    .Where(g
                        => g != currentSoundTrigger && string.Equals(
                            g.Name?.Trim(),
                            currentSoundTrigger.Name,
                            StringComparison.InvariantCultureIgnoreCase)
                    ).ToList();

            // Each other trigger whose trimmed name matches the saved name, ignoring case, is
            // removed from the list and from the manager. The new trigger replaces it.
            foreach (ParameterSoundTrigger collT in nameCollisionTriggers) {

                // remove trigger:
                currentlyConfiguringVTSModel.ModelJSON.ParameterCustomization.SoundTriggers.Remove(collT);

                // Remove trigger manager:
                currentlyConfiguringVTSModel.ParamSoundTriggerManager.RemovedByUser(collT);
                
                Debug.Log(LOG_TAG + " " +
                    $"Removed existing parameter sound trigger with name " +
                    $"\"{collT.Name}\" ({collT.ID}) because a new trigger " +
                    $"with the same name was created ({currentSoundTrigger.ID}).");
                
            }

            // Logs a rename only for an existing trigger whose trimmed name changed, compared
            // case-sensitively.
            if (isEditingExistingSoundTrigger
                && !initialTriggerName.Trim().Equals(triggerName.Trim(), StringComparison.InvariantCulture)) {
                
                Debug.Log(LOG_TAG + " " +
                    $"Changed parameter sound trigger name from " +
                    $"\"{initialTriggerName.Trim()}\" to \"{triggerName.Trim()}\" " +
                    $"({currentSoundTrigger.ID}).");

            }
            
            // Save trigger:
            Debug.Log(LOG_TAG + " " +
                $"Saving parameter sound trigger \"{triggerName.Trim()}\". " +
                $"Parameter sound trigger ID is {currentSoundTrigger.ID}.");
            
            // One save writes the edited trigger and any removals above into the model JSON.
            VTubeStudioModelLoader.Instance().SaveModel(currentlyConfiguringVTSModel.ModelJSON);
            
        } else {
            
            // Cancelling an existing trigger only logs here. Its changes were already written into
            // the object by the callbacks, and this path does not save the model.
            if (isEditingExistingSoundTrigger) {

                Debug.Log(LOG_TAG + " " +
                    $"Canceled editing for parameter sound trigger " +
                    $"\"{currentSoundTrigger.Name}\" ({currentSoundTrigger.ID}).");
                
            } else {
                
                // A cancelled new trigger is taken out of the list and out of the manager, undoing
                // what editOrCreateParamSoundTrigger added.
                Debug.Log(LOG_TAG + " " +
                          $"Canceled editing for new parameter sound trigger. No new trigger will be created."
                );
                
                // remove trigger we added for new stuff:
                currentlyConfiguringVTSModel.ModelJSON.ParameterCustomization.SoundTriggers
                    .RemoveIfContained(currentSoundTrigger, true);

                // Remove trigger manager:
                currentlyConfiguringVTSModel.ParamSoundTriggerManager.RemovedByUser(currentSoundTrigger);
                
            }
        }
        
        // Per-edit state is reset on every close path, so the next editor starts clean.
        isEditingExistingSoundTrigger = false;
        currentSoundTrigger = null;
        triggerName = initialTriggerName = string.Empty;
        
        currentLive2DParameter = null;
        currentLive2DParameter_Condition = null;

        // These handles are nulled. The velocity and condition handles keep their old values until
        // the next editor assigns them.
        valueTrigger1Item = null;
        valueTrigger2Item = null;
        valuePassRightToLeftItem = null;
        valuePassLeftToRightItem = null;
        spatialVolumeByDistanceItem = null;
        spatialPanByPositionItem = null;
        
        // The velocity widget is removed on every close.
        closeVelocityWidget();

        // When the close came from deleting the item being edited, the flow ends without reopening
        // the list.
        if (itemWasJustDeleted) {
            currentlyConfiguringVTSModel = null;
            return;
        }
        
        // Otherwise the list reopens for the same model, so a save, cancel or delete lands back in
        // the trigger list.
        OpenParameterSoundTriggerListWindowFor(currentlyConfiguringVTSModel);
    }
    
    /* -------------------------------------------------------------- */
    private IEnumerator waitThenCloseParameterSoundTriggerEditorWindow() {
        // Waits 0.1 seconds and two end-of-frame points before closing.
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Closes through the cancel path, as if the user had cancelled.
        closeTriggerSetupWindow(MultiSelectionWindowCloseType.ClosedCancel);
    }

    /* -------------------------------------------------------------- */
    private void textChanged_TriggerName(MultiSelectionItem item, string newTriggerName)
        => triggerName = newTriggerName == null ? string.Empty : newTriggerName.Trim();

    /* -------------------------------------------------------------- */
    private void toggled_TriggerOnOff(MultiSelectionItem item, bool newToggleState) {
        // Turning the trigger off or on is passed to the checker right away.
        currentSoundTrigger.Active = newToggleState;
        updateTriggerChecker();
    }

    /* -------------------------------------------------------------- */
    // Setup:
    
    private void valueChanged_Cooldown(MultiSelectionItem item, GenericSlider itemSlider, bool a, bool b, float newValue) {
        // Clamped to SOUND_TRIGGER_COOLDOWN_MIN_MAX, the same bounds the slider shows.
        currentSoundTrigger.Cooldown = newValue.ClampBetween(SoundConstants.SOUND_TRIGGER_COOLDOWN_MIN_MAX);
        updateTriggerChecker();
    }

    private void valueChanged_VelocityMultiplier(MultiSelectionItem item, GenericSlider itemSlider, bool a, bool b, float newValue) {
        // Clamped to SOUND_TRIGGER_VELOCITY_MULTIPLIER_MIN_MAX before being stored.
        currentSoundTrigger.VelocityMultiplier = newValue.ClampBetween(SoundConstants.SOUND_TRIGGER_VELOCITY_MULTIPLIER_MIN_MAX);
        updateTriggerChecker();
    }

    /// <summary>
    /// Resetting the parameter clears the stored name and the live reference. The four value items
    /// then fall back to DEFAULT_PARAM_MIN_MAX bounds.
    /// </summary>
    private void callback_ClickedResetParameter(MultiSelectionItem item) {
        
        // Remove first live2d param:
        currentSoundTrigger.ParameterName = string.Empty;
        currentLive2DParameter = null;
        
        // Update range:
        valueTrigger1Item.SetMinValue(getCurrentParamMinMax(false));
        valueTrigger1Item.SetMaxValue(getCurrentParamMinMax(true));
        
        valueTrigger2Item.SetMinValue(getCurrentParamMinMax(false));
        valueTrigger2Item.SetMaxValue(getCurrentParamMinMax(true));
        
        valuePassRightToLeftItem.SetMinValue(getCurrentParamMinMax(false));
        valuePassRightToLeftItem.SetMaxValue(getCurrentParamMinMax(true));
        
        valuePassLeftToRightItem.SetMinValue(getCurrentParamMinMax(false));
        valuePassLeftToRightItem.SetMaxValue(getCurrentParamMinMax(true));
        
        // Puts the stored ranges back onto the sliders using the default bounds.
        paramSelectedFixMultiSelectionItemRange();
        
        updateTriggerChecker();
    }

    private void callback_MainItem_ClickedResetSounds(MultiSelectionItem item) {
        
        // Clearing Sounds removes every chosen file, including ones missing from disk.
        currentSoundTrigger.Sounds.Clear();
        updateTriggerChecker();
    }
    
    //
    // Soundzzz:
    //
    
    private void callback_List_JustBeforeCreatingList(MultiSelectionLongListGenericSelectionData data)
        => updateDataWithMostRecentSoundFiles(data);
    
    /// <summary>
    /// An empty list means no sound files were found for this model.
    /// </summary>
    private void callback_List_Opened(MultiSelectionLongListGenericSelectionData data) {
        
        if (data.GetItems().Count == 0) {

            // If that warning is already on screen, the new one is queued after 0.13 seconds
            // instead of 0.71.
            bool infoAlreadyOnScreen = InfoPushdown.Instance().HasCurrentlyShownMessageWithID("info_pushdown_no_sound_files_found");
            
            // Another label is just on screen, do not show this right away or overlap:
            Invoke(nameof(warnNoSoundFilesFound), infoAlreadyOnScreen ? 0.13f : 0.71f);
        }
    }

    private void warnNoSoundFilesFound()
        => SoundConstants.WarnNoSoundFilesFound();
    
    /// <summary>
    /// Closing the file list stops every playing sound, which ends any preview started from it.
    /// </summary>
    private void callback_List_Closed(MultiSelectionLongListGenericSelectionData data, 
                                          MultiSelectionLongListGenericSelectionDataResult result) {
        
        soundManager.StopAllSounds();
    }
    
    /// <summary>
    /// The preview toggle is saved to config right away, so later editors start with the same
    /// choice, and any running sound is stopped.
    /// </summary>
    private void callback_List_TopToggleToggled(MultiSelectionLongListGenericSelectionData data, bool newToggleState) {
        
        previewSoundInHotkeys = newToggleState;
        ConfigManager.SetBool(ConfigManager.C_AUDIO_PREVIEW_HOTKEYS, previewSoundInHotkeys);
        
        soundManager.StopAllSounds();
    }

    private void callback_List_HelpClicked(MultiSelectionLongListGenericSelectionData widgetData) {
    }
    
    /* -------------------------------------------------------------- */
    private string callback_List_UpdateMainTextEachFrame(MultiSelectionLongListGenericSelectionData data) {

        // Counts the selected rows; with 3 rows checked, SEL_SOUND_FILES_STRING is formatted with
        // 3 as its only argument.
        int count = data.GetItems().Count(item => item != null && item.IsSelected);
        return string.Format(SEL_SOUND_FILES_STRING, count);
    }
    /* -------------------------------------------------------------- */
    private void callback_MainItem_ClickedStopAllSounds(MultiSelectionItem item,
        MultiSelectionItemGenericButtonInteractionType type) {
        
        // Uses a null-conditional call, so nothing happens if Start has not set the manager yet.
        soundManager?.StopAllSounds();
    }
    /* -------------------------------------------------------------- */
    private void callback_MainItem_ClickedOpenSoundFolder(MultiSelectionItem item,
        MultiSelectionItemGenericButtonInteractionType type) {

        // Opens the folder for the model currently being edited.
        SoundConstants.OpenSoundFolder(currentlyConfiguringVTSModel);
    }
    
    
    /* -------------------------------------------------------------- */
    private void triggerModified_Value1(MultiSelectionItem item, MinMaxSlider slider,
                bool stillDragging, bool onOff, float newMin, float newMax) {
        
        // Each trigger range callback stores the on/off state and both ends as given, then
        // refreshes the checker. The other five trigger callbacks below work the same way.
        currentSoundTrigger.ValueTrigger1On = onOff;
        currentSoundTrigger.ValueTrigger1.Min = newMin;
        currentSoundTrigger.ValueTrigger1.Max = newMax;
        updateTriggerChecker();
    }
    
    /* -------------------------------------------------------------- */
    private void triggerModified_Value2(MultiSelectionItem item, MinMaxSlider slider,
                bool stillDragging, bool onOff, float newMin, float newMax) {
        
        currentSoundTrigger.ValueTrigger2On = onOff;
        currentSoundTrigger.ValueTrigger2.Min = newMin;
        currentSoundTrigger.ValueTrigger2.Max = newMax;
        updateTriggerChecker();
    }
    
    /* -------------------------------------------------------------- */
    private void triggerModified_Velocity1(MultiSelectionItem item, MinMaxSlider slider,
                bool stillDragging, bool onOff, float newMin, float newMax) {
        
        currentSoundTrigger.VelocityTrigger1On = onOff;
        currentSoundTrigger.VelocityTrigger1.Min = newMin;
        currentSoundTrigger.VelocityTrigger1.Max = newMax;
        updateTriggerChecker();
    }
    
    /* -------------------------------------------------------------- */
    private void triggerModified_Velocity2(MultiSelectionItem item, MinMaxSlider slider,
                bool stillDragging, bool onOff, float newMin, float newMax) {
        
        currentSoundTrigger.VelocityTrigger2On = onOff;
        currentSoundTrigger.VelocityTrigger2.Min = newMin;
        currentSoundTrigger.VelocityTrigger2.Max = newMax;
        updateTriggerChecker();
    }
    
    /* -------------------------------------------------------------- */
    private void triggerModified_DirChange1(MultiSelectionItem item, MinMaxSlider slider,
                bool stillDragging, bool onOff, float newMin, float newMax) {
        
        currentSoundTrigger.DirChangeTrigger1On = onOff;
        currentSoundTrigger.DirChangeTrigger1.Min = newMin;
        currentSoundTrigger.DirChangeTrigger1.Max = newMax;
        updateTriggerChecker();
    }
    
    /* -------------------------------------------------------------- */
    private void triggerModified_DirChange2(MultiSelectionItem item, MinMaxSlider slider,
                bool stillDragging, bool onOff, float newMin, float newMax) {
        
        currentSoundTrigger.DirChangeTrigger2On = onOff;
        currentSoundTrigger.DirChangeTrigger2.Min = newMin;
        currentSoundTrigger.DirChangeTrigger2.Max = newMax;
        updateTriggerChecker();
    }
    
    /* -------------------------------------------------------------- */
    private void triggerModified_ValuePassRTL(MultiSelectionItem item, GenericSlider slider,
                bool stillDragging, bool onOff, float newValue) {
        
        currentSoundTrigger.ValuePassRightToLeftTriggerOn = onOff;
        currentSoundTrigger.ValuePassRightToLeftTrigger = newValue;
        updateTriggerChecker();
    }
    
    /* -------------------------------------------------------------- */
    private void triggerModified_ValuePassLTR(MultiSelectionItem item, GenericSlider slider,
                bool stillDragging, bool onOff, float newValue) {
        
        currentSoundTrigger.ValuePassLeftToRightTriggerOn = onOff;
        currentSoundTrigger.ValuePassLeftToRightTrigger = newValue;
        updateTriggerChecker();
    }

    /* -------------------------------------------------------------- */
    private void callback_ChangedDelayRange(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, bool onOff,
        float newMin, float newMax) {
        
        // The sound-shape callbacks that follow (delay, volume, pan, pitch, echo, modifiers) only
        // store values and do not notify the checker.
        currentSoundTrigger.Delay.Min = newMin;
        currentSoundTrigger.Delay.Max = newMax;
    }

    private void callback_ChangeVolumeRange(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, bool onOff,
        float newMin, float newMax) {

        currentSoundTrigger.Volume.Min = newMin;
        currentSoundTrigger.Volume.Max = newMax;
    }

    private void callback_ChangePanRange(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, bool onOff,
        float newMin, float newMax) {
        
        currentSoundTrigger.Pan.Min = newMin;
        currentSoundTrigger.Pan.Max = newMax;
    }

    private void callback_ChangePitchRange(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, bool onOff,
        float newMin, float newMax) {
        
        currentSoundTrigger.Pitch.Min = newMin;
        currentSoundTrigger.Pitch.Max = newMax;
    }

    /* -------------------------------------------------------------- */
    private void callback_ToggledReversePlayback(MultiSelectionItem item, bool newReverseState)
        => currentSoundTrigger.Reverse = newReverseState;
    
    private void callback_AllowOverlap(MultiSelectionItem item, bool newAllowOverlapState)
        => currentSoundTrigger.AllowOverlap = newAllowOverlapState;

    private void callback_ChangedVolumeCutoff(MultiSelectionItem item, GenericSlider slider, bool dragging, bool isOn, float value) {
        currentSoundTrigger.VolumeCutoffOn = isOn;
        // The cutoff is rounded to the nearest whole number; 42.6 is stored as 43.
        currentSoundTrigger.VolumeCutoff = (int) MathF.Round(value);
    }

    /* -------------------------------------------------------------- */
    private void callback_ChangedEcho(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, bool onOff,
        float newMin, float newMax) {
        
        currentSoundTrigger.Echo = onOff;
        // Both echo counts are rounded, so a slider at 2.5 to 4.4 stores 2 to 4 (MathF.Round
        // rounds halves to even).
        currentSoundTrigger.EchoCount.Min = (int) MathF.Round(newMin);
        currentSoundTrigger.EchoCount.Max = (int) MathF.Round(newMax);
    }

    private void callback_ChangedEchoDelay(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, bool onOff,
        float newMin, float newMax) {
        
        currentSoundTrigger.EchoDelay.Min = newMin;
        currentSoundTrigger.EchoDelay.Max = newMax;
    }

    private void callback_ChangedEchoFalloff(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging,
        bool onOff, float newMin, float newMax) {

        currentSoundTrigger.EchoFalloff.Min = (int) MathF.Round(newMin);
        currentSoundTrigger.EchoFalloff.Max = (int) MathF.Round(newMax);
    }

    private void callback_ToggledRandomizeEchoFile(MultiSelectionItem item, bool newRandomizeEchoFile)
        => currentSoundTrigger.RandomizeEchoFile = newRandomizeEchoFile;

    /* -------------------------------------------------------------- */
    private void callback_ChangedModifierVelocityToVolume(MultiSelectionItem item, GenericSlider slider,
        bool dragging, bool isOn, float value) {
        
        currentSoundTrigger.ModifierVelocityVolumeOn = isOn;
        currentSoundTrigger.ModifierVelocityVolume = value;
    }
    
    private void callback_ChangedModifierVelocityToPitch(MultiSelectionItem item, GenericSlider slider,
        bool dragging, bool isOn, float value) {
        
        currentSoundTrigger.ModifierVelocityPitchOn = isOn;
        currentSoundTrigger.ModifierVelocityPitch = value;
    }

    /* -------------------------------------------------------------- */
    private void callback_ChangedModifierVolumeByDistance(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, 
        bool isOn, float newMin, float newMax) {

        currentSoundTrigger.ModifierVolumeByDistanceOn = isOn;
        // Rounded, then clamped to 0 to 100, matching the clamp applied when the editor loads the
        // values.
        currentSoundTrigger.ModifierVolumeByDistanceMin = ((int) MathF.Round(newMin)).ClampBetween(0, 100);
        currentSoundTrigger.ModifierVolumeByDistanceMax = ((int)MathF.Round(newMax)).ClampBetween(0, 100);
    }

    private void callback_ChangedModifierPanByPosition(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, 
        bool isOn, float newMin, float newMax) {
        
        currentSoundTrigger.ModifierPanByPositionOn = isOn;
        // Rounded, then clamped to -150 to 150; a slider at -151.2 stores -150.
        currentSoundTrigger.ModifierPanByPositionMin = ((int)MathF.Round(newMin)).ClampBetween(-150, 150);
        currentSoundTrigger.ModifierPanByPositionMax = ((int)MathF.Round(newMax)).ClampBetween(-150, 150);
    }

    private void callback_ChangePlayEveryX(MultiSelectionItem item, MinMaxSlider slider, bool stillDragging, bool onOff,
        float newMin, float newMax) {

        // Rounded to whole counts, and the checker is refreshed because this affects when sounds
        // play.
        currentSoundTrigger.PlayEveryX.Min = (int) MathF.Round(newMin);
        currentSoundTrigger.PlayEveryX.Max = (int) MathF.Round(newMax);
        updateTriggerChecker();
    }

    /// <summary>
    /// The chance is rounded to a whole percent and stored without clamping; the slider bounds keep
    /// it within 0 to 100.
    /// </summary>
    private void callback_ChangedPlaybackChance(MultiSelectionItem item, GenericSlider slider, bool dragging, bool isOn,
        float value)
        => currentSoundTrigger.PlaybackChance = (int) MathF.Round(value);

    /* -------------------------------------------------------------- */
    private void callback_ClickedResetParameter_Condition(MultiSelectionItem item) {
        
        // Clearing the condition parameter resets the condition range bounds to
        // DEFAULT_PARAM_MIN_MAX.
        currentSoundTrigger.ParameterName_Condition = string.Empty;
        currentLive2DParameter_Condition = null;
        
        // Update range:
        conditionValueRangeItem.SetMinValue(getCurrentParamMinMax_Condition(false));
        conditionValueRangeItem.SetMaxValue(getCurrentParamMinMax_Condition(true));
        paramSelectedFixMultiSelectionItemRange();
        updateTriggerChecker();
    }

    /// <summary>
    /// Writes Use_Condition, then pushes the same state onto the range item's toggle.
    /// </summary>
    private void conditionModified_ConditionOnOff(MultiSelectionItem item, bool conditionOn) {
        currentSoundTrigger.Use_Condition = conditionOn;
        updateTriggerChecker();
        
        // Also toggle the range:
        
        LeanToggle rangeToggle = conditionValueRangeItem.UIEntryItem.OnOffToggle;

        // The toggle is set only when it differs. When its own callback then writes the state back
        // to this item, it already matches, so the round trip stops there.
        if (rangeToggle.On != conditionOn) {
            rangeToggle.Set(conditionOn);
        }
    }
    
    /* -------------------------------------------------------------- */
    private void conditionModified_ConditionValueRange(MultiSelectionItem item, MinMaxSlider slider,
        bool stillDragging, bool conditionOn, float newMin, float newMax) {
        
        // The range toggle also sets Use_Condition, then mirrors onto the button toggle with the
        // same guard against re-setting.
        currentSoundTrigger.Use_Condition = conditionOn;
        currentSoundTrigger.ValueRange_Condition.Min = newMin;
        currentSoundTrigger.ValueRange_Condition.Max = newMax;
        updateTriggerChecker();
        
        // Also toggle the param button:
        LeanToggle btnToggle = conditionButtonItem.UIEntryItem.OnOffToggle;
        
        if (btnToggle.On != conditionOn) {
            btnToggle.Set(conditionOn);
        }
    }

    /* -------------------------------------------------------------- */
    private string callback_ParamSelectionTopText(MultiSelectionLongListGenericSelectionData data) {
        // Both parameter pickers show this text at the top.
        return PLEASE_SELECT_PARAM;
    }
    
    /* -------------------------------------------------------------- */
    private void callback_ToggledSpawnSound(MultiSelectionItem item, bool newSpawnSoundOn)
        => currentSoundTrigger.ItemSpawnSound = newSpawnSoundOn;
    
    private void callback_ToggledDeleteSound(MultiSelectionItem item, bool newDespawnSoundOn)
        => currentSoundTrigger.ItemDeleteSound = newDespawnSoundOn;
    
    /* -------------------------------------------------------------- */
    public static string getNextAvailableTriggerName(IEnumerable<ParameterSoundTrigger> soundTriggers,
                                                             string prefix) {
        
        // A null prefix becomes empty, so candidates then look like " 1", " 2" and so on.
        if (prefix == null)
            prefix = string.Empty;

        string trimmedPrefix = prefix.Trim();

        // Create names:
        
        if (soundTriggers == null)
            soundTriggers = Enumerable.Empty<ParameterSoundTrigger>();

        // Existing names are trimmed and compared ignoring case; null or blank names are skipped.
        HashSet<string> existingNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        foreach (ParameterSoundTrigger st in soundTriggers) {
            string name = st?.Name?.Trim();
            if (!string.IsNullOrWhiteSpace(name)) existingNames.Add(name);
        }

        const int MAX_TRIES = 1000;
        // Tries "prefix 1" up to "prefix 1000" and returns the first unused one; with "A 1" and "A
        // 3" taken, it returns "A 2".
        for (int n = 1; n <= MAX_TRIES; n++) {
            string cand = $"{trimmedPrefix} {n}";
            if (!existingNames.Contains(cand)) return cand;
        }
        
        // If all 1000 candidates are taken, an empty string is returned.
        return string.Empty;
    }

    /* -------------------------------------------------------------- */
    private void paramSelectedFixMultiSelectionItemRange() {

        // Passed as the last SetValues argument for all three sliders.
        bool emitEvent = true;

        // Fix shown ranges to actual parameter:
        
        MinMaxSlider valueTr1      = valueTrigger1Item.UIEntryItem.GenericRangeSelector.GetComponentInChildren<MinMaxSlider>();
        // The sliders are found under each item's GenericRangeSelector, so the items must already
        // be built.
        MinMaxSlider valueTr2      = valueTrigger2Item.UIEntryItem.GenericRangeSelector.GetComponentInChildren<MinMaxSlider>();
        MinMaxSlider conditionalTr = conditionValueRangeItem.UIEntryItem.GenericRangeSelector.GetComponentInChildren<MinMaxSlider>();

        float paramMin = getCurrentParamMinMax(false);
        float paramMax = 	getCurrentParamMinMax(true);
        float paramMinC = getCurrentParamMinMax_Condition(false);
        float paramMaxC = getCurrentParamMinMax_Condition(true);
        
        // Re-applies the stored min and max within the current parameter bounds.
        valueTr1.SetValues(
            currentSoundTrigger.ValueTrigger1.Min, currentSoundTrigger.ValueTrigger1.Max,
            																				paramMin, paramMax, emitEvent
        																					);
        
        valueTr2.SetValues(
            currentSoundTrigger.ValueTrigger2.Min, currentSoundTrigger.ValueTrigger2.Max, 
            																				paramMin, paramMax, emitEvent
        																					);
        
        conditionalTr.SetValues(
            currentSoundTrigger.ValueRange_Condition.Min, currentSoundTrigger.ValueRange_Condition.Max, 
            																				paramMinC, paramMaxC, emitEvent
				        																	);

        // Value / passthrough items don't have a slider, so this is a weird custom slider bar thing:

        valuePassRightToLeftItem.SetMinValue(paramMin);
        valuePassRightToLeftItem.SetMaxValue(paramMax);
        
        // The value-pass items have no MinMaxSlider here, so their end labels are set directly
        // with up to four decimals, as in 0.5 and 1.
        MultiSelectionItem item7o = valuePassRightToLeftItem.UIEntryItem;
        item7o.Value_Min.text = paramMin.ToString("0.####");
        item7o.Value_Max.text = paramMax.ToString("0.####");
		// The stored value is fed back in as text, and the item's resulting CurrentValue is copied
		// back into the trigger. The trigger thus holds whatever value the item kept under its new
		// limits.
		item7o.SetValueFromTextField(currentSoundTrigger.ValuePassRightToLeftTrigger.ToString());
        currentSoundTrigger.ValuePassRightToLeftTrigger = valuePassRightToLeftItem.CurrentValue;
        
        valuePassLeftToRightItem.SetMinValue(paramMin);
        valuePassLeftToRightItem.SetMaxValue(paramMax);
        
        MultiSelectionItem item8o = valuePassLeftToRightItem.UIEntryItem;
        item8o.Value_Min.text = paramMin.ToString("0.####");
        item8o.Value_Max.text = paramMax.ToString("0.####");
		item8o.SetValueFromTextField(currentSoundTrigger.ValuePassLeftToRightTrigger.ToString());
        currentSoundTrigger.ValuePassLeftToRightTrigger = valuePassLeftToRightItem.CurrentValue;
    }

    /* -------------------------------------------------------------- */
    private float getCurrentParamMinMax(bool max) {

        // Returns the chosen parameter's maximum or minimum, or the matching end of
        // DEFAULT_PARAM_MIN_MAX when no parameter is chosen.
        if (max) {
            return (currentLive2DParameter == null)
                ? SoundConstants.DEFAULT_PARAM_MIN_MAX.Max
                : currentLive2DParameter.MaximumValue;
        }
                
        return (currentLive2DParameter == null)
            ? SoundConstants.DEFAULT_PARAM_MIN_MAX.Min
            : currentLive2DParameter.MinimumValue;
    }
    
    private float getCurrentParamMinMax_Condition(bool max) {

        // Same fallback rule as getCurrentParamMinMax, but for the condition parameter.
        if (max) {
            return (currentLive2DParameter_Condition == null)
                ? SoundConstants.DEFAULT_PARAM_MIN_MAX.Max
                : currentLive2DParameter_Condition.MaximumValue;
        }
                
        return (currentLive2DParameter_Condition == null)
            ? SoundConstants.DEFAULT_PARAM_MIN_MAX.Min
            : currentLive2DParameter_Condition.MinimumValue;
    }
    
    /* -------------------------------------------------------------- */
    // Misc. functions:
    
    private void updateTriggerChecker()
        => currentSoundTrigger?.Checker?.ConfigUpdated();

    /* -------------------------------------------------------------- */
    private void updateDataWithMostRecentSoundFiles(MultiSelectionLongListGenericSelectionData data) {

        // Label text placed before each file's extension on the second line.
        string TYPE = L.GetString($"g_general_type");
        
        // Rebuilds from scratch each time, so rows never pile up across openings.
        data.GetItems().Clear();
        
        // Base path and "currently disk-present" files
        List<string> fullPaths = SoundDatabase.GetAllSoundFileNamesInFolder(currentlyConfiguringVTSModel, true);
        
        // Keys are each sound's FileName. These must be distinct and non-null, since ToDictionary
        // throws on a repeated or null key.
        Dictionary<string, SoundFile> soundFilesLeft = currentSoundTrigger.Sounds.ToDictionary(x => x.FileName, x => x);
        // Relative paths are taken against this base, both here and in
        // rebuildSoundListFromSelection, so the two stay in step.
        string basePath = SoundConstants.GetSoundFileBasePathForModel(currentlyConfiguringVTSModel);
        
        // Build a list of entries: one per on-disk file + one per missing file
        List<MultiSelectionLongListGenericSelectionData.FileInfoEntryHelper> entries = new List<MultiSelectionLongListGenericSelectionData.FileInfoEntryHelper>();

        // 1) On-disk files
        foreach (string path in fullPaths) {
            // The relative path uses forward slashes, so a file at base\hits\a.wav becomes
            // hits/a.wav and matches the stored FileName.
            string rel = PathExtensions.GetRelativePath(basePath, path).Replace(Path.DirectorySeparatorChar, '/');
            // Removing the match both marks the row pre-selected and leaves in the dictionary only
            // stored files that are not on disk.
            bool preSel = soundFilesLeft.Remove(rel, out SoundFile sf); // selected if present in current settings
            entries.Add(new MultiSelectionLongListGenericSelectionData.FileInfoEntryHelper {
                FullPath      = path,
                RelativePath  = rel,
                Exists        = true,
                Selected      = preSel,
                SliderAValue  = (preSel && sf != null) ? sf.Pitch  : 1f,
                SliderBValue  = (preSel && sf != null) ? sf.Volume * 100f : 100f
            });
        }

        // 2) Missing files: keys left in soundFilesLeft
        foreach (var kv in soundFilesLeft) {
            // Stored files missing from disk stay selected and keep their settings. If they were
            // dropped, the next rebuild of Sounds would lose them.
            entries.Add(new MultiSelectionLongListGenericSelectionData.FileInfoEntryHelper {
                FullPath      = null,            // no disk path
                RelativePath  = kv.Key,          // preserved relative path
                Exists        = false,
                Selected      = true,            // must remain selected so it persists
                SliderAValue  = kv.Value != null ? kv.Value.Pitch : 1f,
                SliderBValue  = kv.Value != null ? kv.Value.Volume * 100f : 100f
            });
        }

        // --- Create UI items for both kinds ---
        foreach (var e in entries) {
            
            // Existing files carry their full path, missing ones their relative path. This string
            // becomes the row's GenericData, which rebuildSoundListFromSelection reads back.
            string actualFullPath     = e.Exists ? e.FullPath : e.RelativePath; // keep relative as "display path"
            bool fileExists           = e.Exists;
            bool preSelected          = e.Selected;
            bool hasIssue             = !fileExists;
            
            string extendedText     = actualFullPath;
            string bottomPathString = Path.GetExtension(actualFullPath);
            string topPathString    = Path.GetFileNameWithoutExtension(actualFullPath);
            // Missing files are marked through WarnMaybe and flagged with hasIssue.
            string topString        = StringHelper.WarnMaybe(topPathString, hasIssue, true);
            
            string belowText        = StringHelper.GetWithAlphaModified(TYPE + "  " + bottomPathString, 0.65f);

            int itemIndex                 = 0;
            int maxBottomLines            = 2;
            int volumeDecimals            = 0;
            int pitchDecimals             = 2;

            // Each row carries a pitch slider from 0.3 to 2 with two decimals and reset value 1,
            // and a volume slider from 0 to 100 with no decimals and reset value 100.
            MultiSelectionLongListGenericSelectionDataItem newItem =
                new MultiSelectionLongListGenericSelectionDataItem(
                    itemIndex,
                    topString,
                    belowText,
                    topPathString,
                    extendedText,
                    preSelected,
                    hasIssue,
                    (clickedItem, selectedOrDeselected) => {
                        // A check or uncheck rebuilds the whole sound list from all selected rows
                        // and previews or stops the clicked file.
                        rebuildSoundListFromSelection(data, clickedItem, selectedOrDeselected);
                    },
                    maxBottomLines,
                    0.3f, 2f,
                    e.SliderAValue,
                    (item, newPitch) => {
                        // A pitch or volume change rebuilds the list, and passes the row as the
                        // clicked item only while it is selected, so unselected rows never
                        // preview.
                        bool userSelectedThisItem = item.IsSelected;
                        rebuildSoundListFromSelection(data, userSelectedThisItem ? item : null, true);
                    },
                    L.GetString("sfx_sound_pitch"), pitchDecimals,
                    1f,
                    0f, 100f,
                    e.SliderBValue,
                    (item, newVolume) => {
                        bool userSelectedThisItem = item.IsSelected;
                        rebuildSoundListFromSelection(data, userSelectedThisItem ? item : null, true);
                    },
                    L.GetString("sfx_sound_volume"), volumeDecimals,
                    100f
                );

            // Rows with a missing file are added with the flag set, the same value as hasIssue.
            bool deleteTop = hasIssue;
            data.Add(newItem, deleteTop);
        }
    }

    /* -------------------------------------------------------------- */
    private void rebuildSoundListFromSelection(MultiSelectionLongListGenericSelectionData data,
                                                MultiSelectionLongListGenericSelectionDataItem clickedItem,
                                                bool selectedOrDeselected) {
        // Sounds is rebuilt completely from the selected rows, so the selection is the only thing
        // that decides it.
        currentSoundTrigger.Sounds.Clear();

        string basePath = SoundConstants.GetSoundFileBasePathForModel(currentlyConfiguringVTSModel);

        // Order follows the rows, existing files first, then missing ones.
        foreach (MultiSelectionLongListGenericSelectionDataItem entry in data.GetItems().Where(x => x.IsSelected)) {
            
            SoundFile newSoundFile  = new SoundFile();
            string    pathToUse     = (string) entry.GenericData;

            string relativePath; // Get relative path
            // Missing files already hold their relative path. Existing files are converted from
            // their full path with forward slashes.
            if (entry.HasIssue) {
                // File could not be found and was for whatever reason set to this:
                relativePath = pathToUse;
                
            } else {
                // Normal file:
                relativePath = PathExtensions.GetRelativePath(basePath, pathToUse)
                                               .Replace(Path.DirectorySeparatorChar, '/');
            }

            newSoundFile.FileName = relativePath;
            // The slider's 0 to 100 is stored as 0 to 1; a slider at 80 stores 0.8, which
            // updateDataWithMostRecentSoundFiles turns back into 80.
            newSoundFile.Volume   = entry.SliderBValue / 100f;
            newSoundFile.Pitch    = entry.SliderAValue;
            
            currentSoundTrigger.Sounds.Add(newSoundFile);
        }

        // play/preview behavior just for the newly changed item
        if (clickedItem != null
            && clickedItem.HasIssue == false
            ) {
            
            // Preview only applies to a clicked row whose file exists; missing files and null rows
            // skip it.
            string changedPath = (string) clickedItem.GenericData;
            if (selectedOrDeselected) {
                
                // only play preview when the user actually checked it AND the file exists
                if (previewSoundInHotkeys) {
                    // The preview uses the row's own volume and pitch, centre pan, no delay and a
                    // loop count of -1.
                    float vol   = clickedItem.SliderBValue / 100f;
                    float pitch = clickedItem.SliderAValue;
                    float pan = 0f;
                    float delay = 0f;
                    int loopCount = -1;
                    
                    // Stop current sound:
                    soundManager.StopPreviewSound(changedPath);
                    
                    // Any running preview of the same file is stopped first, so repeated clicks or
                    // slider moves restart it.
                    soundManager.PlaySoundOnce(soundTriggerSetupExamplePlaybackSourceUUID,
                        changedPath, delay, vol, pitch, pan,
                        SoundPlaybackType.Preview, SoundPlaybackStarter.System, loopCount);
                    
                } else {
                    
                    // Preview should not play, so just preload here whatever has
                    // been sent to this function to start playback of system sound
                    // and sfx in parameter sound trigger settings:
                    SoundDatabase.Instance().PreloadSound(changedPath);
                    
                }
                
            } else {
                
                // Stop current sound:
                soundManager.StopPreviewSound(changedPath);
                
            }
        }
    }

    /* -------------------------------------------------------------- */
    private static string getNewParameterSoundTriggerIDForModel(VTubeStudioModel vtsModelToGenerateIDFor) {
        
        // Any missing link in the chain gives a null list, and then a random UUID is returned
        // unchecked.
        List<ParameterSoundTrigger> triggerList = vtsModelToGenerateIDFor?.ModelJSON?.ParameterCustomization
                                                      ?.SoundTriggers;
        
        if (triggerList == null) {
            // Default UUID generation:
            return HashHelper.GetRandomUUID(true);
        }

        string newID;

        // Draws again while any trigger's ID matches by StringHelper.EQ.
        do {
            newID = HashHelper.GetRandomUUID(true);
        } while (triggerList.Any(soundTrigger => StringHelper.EQ(soundTrigger.ID, newID)));

        // No match found, so new ID is unique.
        return newID;
    } 

    /* -------------------------------------------------------------- */
    private void openVelocityWidget() {
        
        // Does nothing outside play mode.
        if (!Application.isPlaying) {
            return;
        }
        
        // Already visible:
        if (loadedParameterWidget != null) {
            // Returns while a widget reference is held, so a second editor opening keeps the
            // existing widget.
            return;
        }
        
        // The widget sits at 60,60 without close, help or drag controls, and its two callbacks
        // flip paramVelocityWidgetReady.
        VTSWidgetStartOptions startOptions = new VTSWidgetStartOptions() {
            WidgetID = PARAMETER_VELOCITY_WIDGET_ID,
            WidgetPrefab = ParamVeloWidgetPrefab,
            InitialPosition = new Vector2(60f, 60f),
            Callback_WidgetInitialized = paramVelocityWidgetInit,
            Callback_WidgetClosed = paramVelocityWidgetClose,
            Show_CloseButton = false,
            Show_HelpButton = false,
            AllowDragging = false,
            Show_DragIndicator = false
        };

        VTSWidget loaded = WidgetController.Instance().LoadWidget(startOptions);
        // Stays null if loading fails or the loaded widget lacks a ParameterVelocityWidget.
        loadedParameterWidget = (loaded == null) ? null : loaded.GetComponent<ParameterVelocityWidget>();
        
    }
    
    /* -------------------------------------------------------------- */
    private void closeVelocityWidget() {
        
        // Deletes by widget ID only while a reference is held. The field itself is left as it is.
        if (loadedParameterWidget != null) {
            WidgetController.Instance().DeleteWidget(PARAMETER_VELOCITY_WIDGET_ID);
        }
    }
    
    /* -------------------------------------------------------------- */
    private void paramVelocityWidgetInit(VTSWidget widget)
        => paramVelocityWidgetReady = true;
    
    /* -------------------------------------------------------------- */
    private void paramVelocityWidgetClose(VTSWidget widget, Vector2 vector)
        => paramVelocityWidgetReady = false;
    
    /* -------------------------------------------------------------- */
    /// <summary>True if the parameter sound editor window is open.</summary>
    public static bool SoundTriggerSetupWindowOpen() {
        // Reads the static flag that editOrCreateParamSoundTrigger sets and
        // closeTriggerSetupWindow clears.
        return soundTriggerEditorOpen;
    }
    
    /* -------------------------------------------------------------- */
    void LateUpdate() {
        
        // Runs only while the editor is open, after the frame's updates, so it shows the latest
        // parameter values.
        if (soundTriggerEditorOpen) {

            if (conditionValueRangeItem != null) {
                
                // Update title:
                TextMeshProUGUI string2_Label = conditionValueRangeItem.UIEntryItem.SecondTextLine;
                
                // With no condition parameter, the second line shows the localized hint; otherwise
                // it shows the ID cut at 24 characters and the live value, for example
                // "ParamAngleX: 12.34".
                if (currentLive2DParameter_Condition == null) {
                    string2_Label.text = PLAY_IF_PARAM_IN_RANGE;
                } else {
                    string2_Label.text = StringHelper.EllipsisIfLongerThan(
                                             currentLive2DParameter_Condition.Id, 24, $"...")
                                         + ": " + StringHelper.EmphasisNonBold(
                                             currentLive2DParameter_Condition.Value.ToString("0.00"));
                }
            }
            
            // Refreshes the spatial items' live text from the model. The handles may be null once
            // the editor has closed.
            SoundGeneralSettings.UpdateSpatialAudioRealtimeText(currentlyConfiguringVTSModel,
                spatialVolumeByDistanceItem, spatialPanByPositionItem);
        }
    }

    /// <summary>
    /// Managers are added once and never as null.
    /// </summary>
    internal void AddTriggerManager(ModelParameterSoundManager triggerManager)
        => triggerManagers.AddIfNotContainedAndNotNull(triggerManager);

    /// <summary>
    /// Removes the manager if it is present.
    /// </summary>
    internal void RemoveTriggerManager(ModelParameterSoundManager triggerManager)
        => triggerManagers.RemoveIfContained(triggerManager, true);
    
    /// <summary>
    /// True only while ItemLoadedUnloaded is inside its CancelFast call. A close callback running
    /// during that call skips reopening the list.
    /// </summary>
    private bool itemWasJustDeleted = false;

    public void ItemLoadedUnloaded(SceneItem deletedItem, ItemController.ItemAction action) {

        // Only removals of items with metadata are handled; loads and other actions return at
        // once.
        if (action != ItemController.ItemAction.Removed || deletedItem == null || deletedItem.ItemInfo == null) {
            return;
        }

        // Items for which IsAnyVNet returns true are ignored.
        if (deletedItem.IsAnyVNet()) {
            return;
        }

        // Nothing is played or closed on platforms without sound support.
        if (!PlatformHelper.SupportsSound) {
            return;
        }
        
        // Live2D items still present in the scene play their unload sounds through their own
        // trigger manager.
        if (deletedItem.ItemInfo.AssetType == ItemAssetType.Live2D
            && deletedItem.ItemInfo.ItemObjectInScene != null) {
            
            VTubeStudioModel modelInItem = deletedItem.GetVTubeStudioModel();
            
            if (modelInItem != null && modelInItem.ParamSoundTriggerManager != null) {
                modelInItem.ParamSoundTriggerManager.PlayUnloadSounds();
            }
        }

        //
        // If we are currently configuring the sound triggers for this item, close the
        // sound trigger config window because the item may have just been deleted:
        //
        
        if (currentlyConfiguringVTSModel != null && currentlyConfiguringVTSModel.IsItem()) {
            
            ItemMetadata modelItemData = currentlyConfiguringVTSModel.GetItemInfo();
            SceneItem itemComponent = modelItemData == null ? null : modelItemData.SceneItemComponent;

            // Closes the editor only when it is open for this exact scene item.
            if (modelItemData != null && (itemComponent == deletedItem)) {
                
                try {
                    string itemName = modelItemData.ItemName ?? "NO-NAME";
                    
                    Debug.Log($"{LOG_TAG} Closing parameter sound trigger editor for Live2D item " +
                              $"\"{itemName}\" because the item was deleted.");

                    // The flag is set before CancelFast and cleared in finally, so it is reset
                    // even if the close throws.
                    itemWasJustDeleted = true;
                    multiSelectionWindow.CancelFast(0f);
                } finally {
                    itemWasJustDeleted = false;
                }
            }
        }
    }
}
