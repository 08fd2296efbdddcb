/*
 * Copies a chosen set of setup data from another model definition onto the currently loaded model,
 * then saves and reloads that model. AutoSetupCopyFromModelClicked lists the other models found by
 * the loader, OnItemSelectionEventOver takes the pick, and askUserForCopyConfig opens a window of
 * on/off parts backed by a fresh ModelSetupCopyConfig. Toggles update that config through
 * MultiSelectWindowEvent. On confirm, copyModelSetup changes the destination ModelJSON in place
 * and copies expression, motion, icon, folder icon and sound files between the two model folders,
 * after which saveModel writes it and a coroutine reloads it. The fields vtsModel,
 * modelToCopyFrom, currentCopyConfig and setupCopyComponentsRequest carry state between these
 * callbacks, so ModelLoaded must have run before a copy can start.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Physics;
using Live2D.Cubism.Rendering;
using InfoWindowNamespace;

public class ModelSetupCopy : MonoBehaviour, IMultiSelectionWindowResultReceiver
{   
    private const string DEBUG_TAG = "[ModelSetupCopy]";

    /// <summary>
    /// Together with the next constant this wraps a parameter ID the way it appears in JSON text,
    /// so a rename such as PARAM_ANGLE_X to ParamAngleX becomes the pair "Id": "PARAM_ANGLE_X" and
    /// "Id": "ParamAngleX". Each pair then names the whole quoted value after an Id key, not a bare
    /// substring.
    /// </summary>
    private const string PARAM_REPLACEMENT_BEFORE = "\"Id\": \"";
    private const string PARAM_REPLACEMENT_AFTER = "\"";

    private VTubeStudioModel vtsModel;

    /// <summary>
    /// Lets OnItemSelectionEventOver tell the result of the model picker apart from other item
    /// selection events.
    /// </summary>
    private string SelectModelToCopyFromEventID = ItemSelectionWindow.EventID("SelectVTSModelToCopySetupFromEvent");
    
    /// <summary>
    /// Index i of this list is the source model for entry i of the picker, so selectedID can index
    /// it directly. It is rebuilt on each click and cleared after each result.
    /// </summary>
    private List<ModelDefinitionJSON> cachedModels = new List<ModelDefinitionJSON>();
    
    private string modelSourceName = string.Empty;
    private string modelDestinationName = string.Empty;
    private ModelSetupCopyConfig currentCopyConfig = new ModelSetupCopyConfig();
    private MultiSelectionWindowRequest setupCopyComponentsRequest;
    private MultiSelectionWindow multiSelectionWindow;
    private ModelDefinitionJSON modelToCopyFrom;
    /// <summary>
    /// Reset at the start of each copyAndFixParameterMappingsFromTo call and raised by
    /// tryToFindLive2DParam for each output parameter that has no match in the destination model.
    /// </summary>
    private int live2DParametersWithNoEquivalentInNewModel = 0;

#pragma warning disable 0649
    // These are assigned through Unity's inspector.
    public VTubeStudioModelLoader VTSModelLoader;
    public ItemSelectionWindow SelectionWindow;
    public InfoWindow InformationWindow;
    public ConfigWindowController ConfigWindowBase;
#pragma warning restore 0649

    /// <summary>
    /// Caches the multi-selection window that askUserForCopyConfig later shows, so that window must
    /// exist before this component starts.
    /// </summary>
    void Start()
    {
        multiSelectionWindow = MultiSelectionWindow.GetInstance();
    }

    /// <summary>
    /// Without a loaded destination model there is nothing to copy onto, so the click does nothing.
    /// </summary>
    public void AutoSetupCopyFromModelClicked()
    {
        if (vtsModel == null)
        {
            return;
        }

        List<ItemSelectionWindowEntry> entryList = new List<ItemSelectionWindowEntry>();

        cachedModels.Clear();

        foreach (ModelDefinitionJSON mdj in VTSModelLoader.FindAllVTSModelFiles())
        {
            // The current model is left out both by reference and by ModelID, so a separately
            // loaded definition with the same ID is not offered as a source.
            if (mdj == vtsModel.ModelJSON || mdj.ModelID.Equals(vtsModel.ModelJSON.ModelID))
            {
                continue;
            }

            string modelTitleRaw = mdj.Name;
            // Models without a usable name or path get "-" so every entry still has text in both
            // lines.
            if (modelTitleRaw == null || modelTitleRaw.IsNullOrEmptyOrWhitespace())
            {
                modelTitleRaw = "-";
            }

            string modelFileNameRaw = mdj.FilePath;
            string modelFileName;
            if (modelFileNameRaw == null || modelFileNameRaw.IsNullOrEmptyOrWhitespace())
            {
                modelFileName = "-";
            }
            else
            {
                modelFileName = Path.GetFileName(mdj.FilePath);
            }

            // The file name is appended to the title at 0% size, so it is part of the title string
            // but not visible there. The subtitle shows it visibly.
            entryList.Add(new ItemSelectionWindowEntry
            {
                title = "<size=104%>" + modelTitleRaw + "</size> <size=0%>" + modelFileName + "</size>",
                subTitle = "<size=123%>" + modelFileName + "</size>",
                selectable = true
            });

            // Added in the same order as its entry, which keeps picker indexes and cache indexes
            // aligned.
            cachedModels.Add(mdj);
        }
        
        string question = L.GetString("which_model_copy_from_select");

        SelectionWindow.ShowForResult(
            SelectModelToCopyFromEventID,
            question,
            entryList,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION
        );
    }

    /// <summary>
    /// On success, selectedID indexes cachedModels, which was filled in step with the entries. The
    /// cache is cleared whether or not the user picked something, so an old index can never reach a
    /// later list.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {   
        if (eventID.Equals(SelectModelToCopyFromEventID))
        {
            if (success)
            {
                askUserForCopyConfig(cachedModels[selectedID]);
            }
            cachedModels.Clear();
        }
    }

    /// <summary>
    /// Sets the copy destination. Until this is called, the click handler and the parts-window
    /// handler return at once.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    /// <summary>
    /// Handles interactions from the parts window. TryGetData only succeeds for IDs that belong to
    /// the current request, so events from other multi-selection requests are ignored.
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        if (vtsModel == null)
        {
            return;
        }

        MultiSelectionItemData data;
        if (setupCopyComponentsRequest != null && setupCopyComponentsRequest.TryGetData(id, out data))
        {
            switch (interaction.InteractionType)
            {
                // The order matters: the copy changes ModelJSON, the save writes that changed
                // definition, and only then does the delayed reload re-read the model.
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                {
                    setupCopyComponentsRequest.Dispose();

                    copyModelSetup(vtsModel, modelToCopyFrom, currentCopyConfig);
                    saveModel(currentCopyConfig);

                    StartCoroutine(
                        reloadModelDelayed(currentCopyConfig)
                    );

                } break;
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                {
                    setupCopyComponentsRequest.Dispose();
                } break;
                // GenericData holds the ModelSetupCopyPart attached to each item in
                // askUserForCopyConfig, which Set maps to its config flag.
                case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
                {
                    ModelSetupCopyPart part = (ModelSetupCopyPart) data.GenericData;
                    currentCopyConfig.Set(part, data.CurrentlyOn);
                } break;
            }
        }
    }

    /// <summary>
    /// A null pick is ignored. Otherwise the source and a fresh config are stored before the window
    /// opens, because the toggle, OK-check and done handlers all read these fields later.
    /// </summary>
    private void askUserForCopyConfig(ModelDefinitionJSON modelDefinitionJSON)
    {
        if (modelDefinitionJSON == null)
        {
            return;
        }

        ConfigWindowBase.Hide();

        modelToCopyFrom = modelDefinitionJSON;
        VTubeStudioModel currentModel = vtsModel;
        
        // A new config starts with every copy flag off and renaming on, so earlier choices never
        // carry over. The initial item states below mirror these defaults.
        currentCopyConfig = new ModelSetupCopyConfig();

        modelSourceName = Path.GetFileName(modelToCopyFrom.FilePath);
        modelDestinationName = Path.GetFileName(currentModel.ModelJSON.FilePath);

        setupCopyComponentsRequest = new MultiSelectionWindowRequest();
        setupCopyComponentsRequest.AllowedItems = -1;
        setupCopyComponentsRequest.ShowHelp = true;
        setupCopyComponentsRequest.ShowFreezeModelButton = false;
        setupCopyComponentsRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        setupCopyComponentsRequest.ExplanationString = string.Format(L.GetString("copy_setup_choose_parts"), modelSourceName);
        setupCopyComponentsRequest.HelpString = L.GetString("copy_setup_choose_parts_help");
        // Blocks submitting while no copy part is on. Renaming alone does not count, because
        // AreAllOff ignores tryToRenameParams.
        setupCopyComponentsRequest.OkCheckFunction = MakeSureAtLeastOneIsOn;
        setupCopyComponentsRequest.ShowAreYouSureOnSubmit = true;
        // The format receives the destination name twice, once for each place the text refers to
        // it.
        setupCopyComponentsRequest.AreYouSureOnSubmitText = string.Format(L.GetString("copy_setup_are_you_sure"), modelSourceName, modelDestinationName, modelDestinationName);

        // Each item carries its ModelSetupCopyPart as generic data, which MultiSelectWindowEvent
        // casts back when that item is toggled.
        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_0_BasicSettings)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_settings"))
            .SetHelpLine(L.GetString("copy_setup_x_settings_help"))
            .SetInitiallyOn(currentCopyConfig.copyBasicSettings);

        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_1_PhysicsAndWind)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_physics_wind"))
            .SetHelpLine(L.GetString("copy_setup_x_physics_wind_help"))
            .SetInitiallyOn(currentCopyConfig.copyPhysicsSettings);

        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_2_ModelParameters)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_parameters"))
            .SetHelpLine(L.GetString("copy_setup_x_parameters_help"))
            .SetInitiallyOn(currentCopyConfig.copyParameters);

        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_3_Hotkeys)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_hotkeys"))
            .SetHelpLine(L.GetString("copy_setup_x_hotkeys_help"))
            .SetInitiallyOn(currentCopyConfig.copyHotkeys);

        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_4_ExpressionFiles)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_exp_files"))
            .SetHelpLine(L.GetString("copy_setup_x_exp_files_help"))
            .SetInitiallyOn(currentCopyConfig.copyExpressionsFiles);

        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_5_AnimationFiles)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_anim_files"))
            .SetHelpLine(L.GetString("copy_setup_x_anim_files_help"))
            .SetInitiallyOn(currentCopyConfig.copyAnimationFiles);

        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_6_IconFile)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_icon_file"))
            .SetHelpLine(L.GetString("copy_setup_x_icon_file_help"))
            .SetInitiallyOn(currentCopyConfig.copyModelIconFile);

        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_7_ArtMeshData)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_artmesh_data"))
            .SetHelpLine(L.GetString("copy_setup_x_artmesh_data_help"))
            .SetInitiallyOn(currentCopyConfig.copyArtMeshSettings);

        // This item starts switched on because tryToRenameParams defaults to true.
        setupCopyComponentsRequest.AddNewItemWithIDFromBuilder()
            .SetGenericData(ModelSetupCopyPart.M_8_RenameParams)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("copy_setup_x_rename_id"))
            .SetHelpLine(L.GetString("copy_setup_x_rename_id_help"))
            .SetInitiallyOn(currentCopyConfig.tryToRenameParams);
        
        // The window reports back through MultiSelectWindowEvent, which this class implements as
        // IMultiSelectionWindowResultReceiver.
        multiSelectionWindow.ShowForResult(setupCopyComponentsRequest);
    }

    /// <summary>
    /// The three arguments are ignored; the result depends only on the shared currentCopyConfig.
    /// </summary>
    private bool MakeSureAtLeastOneIsOn(string a, int b, int c)
    {
        return currentCopyConfig != null && (!currentCopyConfig.AreAllOff());
    }

    /// <summary>
    /// Applies each selected part in a fixed order: basic settings, physics, parameters, hotkeys,
    /// expressions, animations, icon, ArtMesh data, then sounds. Parameters run before the
    /// expression and animation file copies because those copies use the rename pairs the parameter
    /// step produces. Nothing is copied if any input is missing or every part is off.
    /// </summary>
    private void copyModelSetup(VTubeStudioModel copyToModel, ModelDefinitionJSON copyFrom, ModelSetupCopyConfig config)
    {
        Debug.Log(DEBUG_TAG + " Triggered model setup copy system.");

        bool hasConfig = config != null;
        bool configIsAllOff = hasConfig && config.AreAllOff();
        if (copyToModel != null && copyToModel.ModelJSON != null && copyFrom != null && hasConfig && !configIsAllOff)
        {
            // Stays an empty list unless the parameter step replaces it, so the file copies below
            // can always receive a non-null list.
            List<Tuple<string, string>> fileNameParamIDReplacements = new List<Tuple<string, string>>();
            
            ModelDefinitionJSON copyTo = copyToModel.ModelJSON;
            bool tryToRenameParams = config.tryToRenameParams;
            if (tryToRenameParams)
            {
                Debug.Log(DEBUG_TAG + " \"Rename missing parameters\" is active. " + 
                    "If the destination model doesn't have some of the Live2D parameter IDs used in the source model, " +
                    "it will attempt to find the correct ones by trying out different capitalizations and different Live2D"+
                    " default parameter spellings (for example ParamAngleX instead of PARAM_ANGLE_X). This will be done for the model" + 
                    " parameter settings and (if copied) also the animation and expression files.");
            }
            else
            {
                Debug.Log(DEBUG_TAG + " \"Rename missing parameters\" is inactive. Will not try to find alternatives" +
                    " for Live2D output parameters that are used in the source model but can't be found in the destination model.");
            }
            // All file copies resolve paths relative to these two model folders.
            string srcBaseDir = Path.GetDirectoryName(copyFrom.FilePath);
            string dstBaseDir = Path.GetDirectoryName(copyTo.FilePath);

            if (config.copyBasicSettings)
            {
                Debug.Log(DEBUG_TAG + " Copying basic model settings.");

                copyTo.FileReferences.IdleAnimation = copyFrom.FileReferences.IdleAnimation;
                copyTo.FileReferences.IdleAnimationWhenTrackingLost = copyFrom.FileReferences.IdleAnimationWhenTrackingLost;
                copyTo.ModelPositionMovement = copyFrom.ModelPositionMovement;
                copyTo.GeneralSettings = copyFrom.GeneralSettings;
                copyTo.FolderInfo = copyFrom.FolderInfo;
                copyTo.UserCustomization = copyFrom.UserCustomization;
                // Copies the folder icon files that the just-copied UserCustomization refers to,
                // so those icons can be found in the destination folder.
                copyUserCustomizationFolderIcons(copyFrom.UserCustomization, srcBaseDir, dstBaseDir);
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying basic model settings.");
            }

            if (config.copyPhysicsSettings)
            {
                Debug.Log(DEBUG_TAG + " Copying physics settings.");

                copyTo.PhysicsSettings = copyFrom.PhysicsSettings;
                copyTo.PhysicsCustomizationSettings = copyFrom.PhysicsCustomizationSettings;
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying physics settings.");
            }

            // Renaming alone also enters this branch. Example: parameters off and renaming on
            // gives doNotActuallyCopy = true, so rename pairs are still worked out for the
            // expression and motion files, but dst.ParameterSettings is left as it was.
            bool copyHasRenamingRequirement = tryToRenameParams;
            if (config.copyParameters || copyHasRenamingRequirement)
            {
                bool doNotActuallyCopy = false;
                
                if (!config.copyParameters && copyHasRenamingRequirement)
                {
                    doNotActuallyCopy = true;
                    Debug.Log(DEBUG_TAG + " Checking for any unknown parameters in destination model.");
                }
                else
                {
                    Debug.Log(DEBUG_TAG + " Copying VTube Studio model parameter settings.");
                }

                // With renaming off, every source setting is kept unchanged and the returned list
                // is empty, so no file rewriting happens later.
                fileNameParamIDReplacements = copyAndFixParameterMappingsFromTo(copyToModel, copyTo, copyFrom, copyHasRenamingRequirement, doNotActuallyCopy);
                if (!doNotActuallyCopy)
                {
                    Debug.Log(DEBUG_TAG + " Copying parameter customization data.");

                    copyTo.ParameterCustomization = copyFrom.ParameterCustomization;
                    // Must run after the assignment above, because it trims the exclusion list
                    // that was just taken from the source.
                    filterVNetSmoothingExclusions(copyTo, copyToModel);
                }
                if (copyHasRenamingRequirement && fileNameParamIDReplacements != null)
                {
                    Debug.Log(DEBUG_TAG + " " + string.Format("Found {0} Live2D parameter replacement" + StringHelper.Plural(fileNameParamIDReplacements.Count) + ".", fileNameParamIDReplacements.Count));
                    
                    List<Tuple<string, string>> replacements = new List<Tuple<string, string>>();
                    // Wraps each raw ID pair in the Id key pattern, turning the pairs into the
                    // form the file copies below use.
                    foreach (Tuple<string, string> replacement in fileNameParamIDReplacements)
                    {
                        string newMatchValue = PARAM_REPLACEMENT_BEFORE + replacement.Item1 + PARAM_REPLACEMENT_AFTER;
                        string newRepValue = PARAM_REPLACEMENT_BEFORE + replacement.Item2 + PARAM_REPLACEMENT_AFTER;
                        replacements.Add(new Tuple<string, string>(newMatchValue, newRepValue));
                    }
                    fileNameParamIDReplacements = replacements;
                }
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying VTube Studio model parameter settings.");
            }

            if (config.copyHotkeys)
            {
                Debug.Log(DEBUG_TAG + " Copying hotkeys and hotkey settings.");

                copyTo.HotkeySettings = copyFrom.HotkeySettings;
                copyTo.Hotkeys = copyFrom.Hotkeys;
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying hotkeys and hotkey settings.");
            }

            if (config.copyExpressionsFiles)
            {
                Debug.Log(DEBUG_TAG + " Copying expression files.");

                // Expression files are copied with the wrapped rename pairs, so renamed Live2D
                // parameter IDs carry over into the copied files.
                IOHelper.CopyAllFilesWithExtensionFromToKeepRelative(
                    srcBaseDir,
                    dstBaseDir,
                    ".exp3.json",
                    true,
                    fileNameParamIDReplacements,
                    DEBUG_TAG);

                Debug.Log(DEBUG_TAG + " Copying saved active expressions list.");

                // A new list is built so the destination does not hold the same list object as the
                // source; a null source list becomes an empty list.
                copyTo.SavedActiveExpressions =
                    copyFrom.SavedActiveExpressions != null ? 
                        new List<string>(copyFrom.SavedActiveExpressions) : 
                        new List<string>();
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying expression files.");
            }
            
            if (config.copyAnimationFiles)
            {
                Debug.Log(DEBUG_TAG + " Copying animation files.");

                IOHelper.CopyAllFilesWithExtensionFromToKeepRelative(
                    srcBaseDir,
                    dstBaseDir,
                    ".motion3.json",
                    true,
                    fileNameParamIDReplacements,
                    DEBUG_TAG);
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying animation files.");
            }

            if (config.copyModelIconFile)
            {
                Debug.Log(DEBUG_TAG + " Copying icon file.");

                // The file reference is set even if copyIcon skipped or failed the file copy, so
                // the destination may name an icon file that is not in its folder.
                copyIcon(copyFrom, srcBaseDir, dstBaseDir);
                copyTo.FileReferences.Icon = copyFrom.FileReferences.Icon;
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying icon file.");
            }

            if (config.copyArtMeshSettings)
            {
                Debug.Log(DEBUG_TAG + " Copying ArtMesh functionality customization data.");

                copyTo.ArtMeshDetails = copyFrom.ArtMeshDetails;
            }
            else
            {
                Debug.Log(DEBUG_TAG + " Skipped copying ArtMesh functionality customization data.");
            }

            // Sound files are copied whenever hotkeys or parameters are selected, using every
            // extension in SoundDatabase's supported list.
            if (config.copyHotkeys || config.copyParameters)
            {
                Debug.Log(DEBUG_TAG + " Copying all sound files.");
                copyAllSoundFiles(srcBaseDir, dstBaseDir);
            }
        
            Debug.Log(DEBUG_TAG + " Done copying model setup.");
        }

        // configIsAllOff is false when config is null, so a null config only logs the start
        // message and shows no info window.
        if (configIsAllOff)
        {
            Debug.Log(DEBUG_TAG + " No parts selected for copying. Nothing will be done.");
            
            InformationWindow.ShowInfo
            (
                string.Format(L.GetString("copy_setup_nothing_selected"), modelDestinationName),
                null,
                false,
                false,
                -1,
                "m_inf_b_1",
                null,
                false,
                false,
                false,
                null,
                null,
                null,
                null,
                false,
                "ok_b_1"
            );
        }
    }

    /// <summary>
    /// Copies the icon to the same relative path under the destination folder, overwriting any file
    /// already there. A missing source is skipped quietly, and a copy failure is only logged.
    /// </summary>
    private void copyIcon(ModelDefinitionJSON copyFrom, string baseDirFrom, string baseDirTo)
    {
        if (copyFrom == null || baseDirFrom == null || baseDirTo == null)
        {
            return;
        }

        string iconFileName = copyFrom.FileReferences.Icon;
        if (iconFileName != null && !iconFileName.IsNullOrEmptyOrWhitespace())
        {
            string iconFileSrc = Path.Combine(baseDirFrom, iconFileName);
            string iconFileDst = Path.Combine(baseDirTo, iconFileName);

            if (IOHelper.CheckIfFileExists(iconFileSrc))
            {
                try
                {
                    File.Copy(iconFileSrc, iconFileDst, true);
                }
                catch (Exception e)
                {
                    Debug.LogError(DEBUG_TAG + " Failed to copy icon. Source: \"" + iconFileSrc + "\". Destination: \"" + iconFileDst + "\". Reason: \"" + e.Message + "\".");
                }
            }
        }
    }

    /// <summary>
    /// Uses the same gate as the copy itself, so the model is only written when some part was
    /// actually selected.
    /// </summary>
    private void saveModel(ModelSetupCopyConfig config)
    {
        if (vtsModel != null && vtsModel.ModelJSON != null && config != null && !config.AreAllOff())
        {
            Debug.Log(DEBUG_TAG + " Will attempt to save modified model.");
            VTSModelLoader.SaveModel(vtsModel.ModelJSON);
        }
    }

    /// <summary>
    /// The reload starts at least 0.2 seconds and three frame ends after the copy and save calls
    /// have returned, and only if some part was selected.
    /// </summary>
    private IEnumerator reloadModelDelayed(ModelSetupCopyConfig config)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.2f);
        
        if (config != null && !config.AreAllOff())
        {
            Debug.Log(DEBUG_TAG + " Will attempt to trigger model reinitialization.");
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            reloadModelNow();
        }
    }

    private void reloadModelNow()
    {   
        if (vtsModel != null)
        {
            Debug.Log(DEBUG_TAG + " Triggering model reinitialization.");
            // Reloads by ModelID at the position of the current model, so the reloaded model stays
            // where it is on screen.
            VTSModelLoader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(vtsModel.ModelJSON.ModelID, ModelLoadPositionType.LoadAtPositionOfCurrentlyLoadedModel);
        }
    }

    /// <summary>
    /// Builds the destination parameter settings list from the source one. A source setting is kept
    /// as it is when its Live2D output is null, empty or whitespace, when it already exists in the
    /// destination, or when fixing is off; otherwise tryToFindLive2DParam may change its output
    /// name. The result is a list of (old ID, new ID) pairs, one for each renamed output.
    /// </summary>
    private List<Tuple<string, string>> copyAndFixParameterMappingsFromTo(VTubeStudioModel destinationModel, ModelDefinitionJSON dst, ModelDefinitionJSON src, bool tryFix, bool doNotActuallyCopy)
    {   
        List<Tuple<string, string>> fileNameReplacements = new List<Tuple<string, string>>();
        
        if (destinationModel == null || destinationModel.NamedParams == null || 
            dst == null || src == null)
        {
            Debug.LogError(DEBUG_TAG + " Failed to copy model parameter settings because of invalid data.");
            return fileNameReplacements;
        }

        List<ParameterSetting> parametersToCopy = new List<ParameterSetting>();
        Dictionary<string, CubismParameter> destinationParams = destinationModel.NamedParams;
        live2DParametersWithNoEquivalentInNewModel = 0;
        int totalParameters = 0;
        foreach (ParameterSetting srcSetting in src.ParameterSettings)
        {
            totalParameters++;
            CubismParameter paramSRC;
            // The null check comes first so TryGetValue never gets a null key, which a Dictionary
            // does not accept.
            if (srcSetting.OutputLive2D == null ||
                destinationParams.TryGetValue(srcSetting.OutputLive2D, out paramSRC) ||
                srcSetting.OutputLive2D.IsNullOrEmptyOrWhitespace() ||
                !tryFix)
            {
                parametersToCopy.Add(srcSetting);
            }
            else
            {
                string live2DParamToFind = srcSetting.OutputLive2D;
                // tryToFindLive2DParam returns the same setting it was given, so an unmatched
                // parameter is still copied with its old output name.
                ParameterSetting settingAfterRenameAttempt = tryToFindLive2DParam(destinationModel, destinationParams, srcSetting, live2DParamToFind);

                if (settingAfterRenameAttempt != null)
                {
                    parametersToCopy.Add(settingAfterRenameAttempt);
                    string live2DParamAfter = settingAfterRenameAttempt.OutputLive2D;
                    // A pair is only recorded when the name changed. Example: PARAM_ANGLE_X found
                    // as ParamAngleX adds ("PARAM_ANGLE_X", "ParamAngleX").
                    if (!live2DParamToFind.Equals(live2DParamAfter))
                    {
                        fileNameReplacements.Add(new Tuple<string, string>(live2DParamToFind, live2DParamAfter));
                    }
                }
            }
        }

        // The total counts every source setting, including the ones kept unchanged.
        Debug.Log(DEBUG_TAG + " " + string.Format("Total parameters copied: {0}. ", totalParameters) + 
            string.Format("Number of copied parameters with Live2D output parameter missing in new model: {0}.", live2DParametersWithNoEquivalentInNewModel));
        
        // In check-only mode the list is built and discarded, and only the rename pairs are used.
        if (!doNotActuallyCopy)
        {
            dst.ParameterSettings = parametersToCopy;
        }

        return fileNameReplacements;
    }

    /// <summary>
    /// Tries three stages in order: an exact key match, a match ignoring case and surrounding
    /// whitespace, and then each known alternative spelling. The first hit in dictionary
    /// enumeration order wins, and the setting is changed in place. With no hit, the setting comes
    /// back unchanged and the missing-parameter counter goes up.
    /// </summary>
    private ParameterSetting tryToFindLive2DParam(VTubeStudioModel destinationModel, Dictionary<string, CubismParameter> destinationParams, 
                                                    ParameterSetting paramToCopy, string paramToCopyLive2DParamName)
    {   
        if (destinationModel == null || 
            destinationParams == null || destinationParams.Count == 0 || 
            paramToCopyLive2DParamName == null || paramToCopyLive2DParamName.IsNullOrEmptyOrWhitespace() || 
            paramToCopy == null)
        {
            return paramToCopy;
        }

        CubismParameter destinationParam;
        if (destinationParams.TryGetValue(paramToCopyLive2DParamName, out destinationParam))
        {
            return paramToCopy;
        }

        // Case sensitivity testing
        string trimmedAndLowercasedToFind = StringHelper.TrimAndLower(paramToCopyLive2DParamName);
        foreach (var kvp in destinationParams)
        {
            string current = kvp.Key;
            string trimmedAndLowercasedCurrent = StringHelper.TrimAndLower(current);
            // Example: "param_angle_x " and "PARAM_ANGLE_X" both become "param_angle_x", so they
            // match. A different spelling such as ParamAngleX only matches in the alternative-name
            // stage below.
            if (trimmedAndLowercasedCurrent.Equals(trimmedAndLowercasedToFind, StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log(DEBUG_TAG + " Renamed Live2D output parameter from \"" + paramToCopyLive2DParamName + "\" to \"" + current + "\".");
                paramToCopy.OutputLive2D = current;
                return paramToCopy;
            }
        }

        // Fallback mapping between param guesses
        IEnumerable<string> altNames = Live2DParamNames.GetAlternativeNames(paramToCopyLive2DParamName);
        // For each alternative, in the order given, every destination key is checked; the first
        // alternative with any matching key decides the rename.
        foreach (string alt in altNames)
        {
            string trimmedAltName = StringHelper.TrimAndLower(alt);
            foreach (var kvp in destinationParams)
            {
                string current = kvp.Key;
                string trimmedAndLowercasedCurrent = StringHelper.TrimAndLower(current);
                if (trimmedAltName.Equals(trimmedAndLowercasedCurrent, 
                    StringComparison.OrdinalIgnoreCase))
                {
                    Debug.Log(DEBUG_TAG + " Renamed Live2D output parameter from \"" + paramToCopyLive2DParamName + "\" to \"" + current + "\".");
                    paramToCopy.OutputLive2D = current;
                    return paramToCopy;
                }
            }
        }

        // Only reached when all three stages found nothing; the count is reported in the summary
        // log of copyAndFixParameterMappingsFromTo.
        Debug.LogWarning(DEBUG_TAG + " Live2D output parameter \"" + paramToCopyLive2DParamName + "\" does not exist in destination model. Will be marked in red.");
        live2DParametersWithNoEquivalentInNewModel++;
        return paramToCopy;
    }

    /// <summary>
    /// Removes null IDs, and IDs the destination model does not have, from the VNet smoothing
    /// exclusion list. A missing or empty list, or a model without named parameters, leaves it
    /// untouched.
    /// </summary>
    private void filterVNetSmoothingExclusions(ModelDefinitionJSON copyTo, VTubeStudioModel destinationModel)
    {
        if (copyTo.ParameterCustomization?.ParametersExcludedFromVNetSmoothing == null ||
            copyTo.ParameterCustomization.ParametersExcludedFromVNetSmoothing.Count == 0 ||
            destinationModel?.NamedParams == null)
        {
            return;
        }

        var destinationParams = destinationModel.NamedParams;
        int removedCount = copyTo.ParameterCustomization.ParametersExcludedFromVNetSmoothing.RemoveAll(
            paramID => paramID == null || !destinationParams.ContainsKey(paramID));

        if (removedCount > 0)
        {
            Debug.Log(DEBUG_TAG + " " + 
                string.Format("Removed {0} VNet smoothing exclusion{1} ", removedCount, StringHelper.Plural(removedCount)) + 
                "for parameter" + StringHelper.Plural(removedCount) + " not found in destination model.");
        }
    }

    /// <summary>
    /// For each folder entry with an icon, the file is found anywhere under the source folder and
    /// copied to the same relative path under the destination, creating folders as needed. Entries
    /// that are empty, not .png or .jpg, not found or too large are skipped with a warning, and
    /// copy errors are only logged.
    /// </summary>
    private void copyUserCustomizationFolderIcons(UserCustomizationLocalizationInfo userCustomization, string baseDirFrom, string baseDirTo)
    {
        if (userCustomization?.UserParamFolderInfo == null || baseDirFrom == null || baseDirTo == null)
        {
            return;
        }

        foreach (UserParamFolderInfo folderInfo in userCustomization.UserParamFolderInfo)
        {
            string iconFileName = folderInfo?.FolderIconFileName;
            if (iconFileName == null || iconFileName.IsNullOrEmptyOrWhitespace())
            {
                continue;
            }
            
            if (!iconFileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase) && 
                !iconFileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                Debug.LogWarning(DEBUG_TAG + " Skipping folder icon with unsupported extension: \"" + iconFileName + "\".");
                continue;
            }

            string iconSrc = findFirstFileByName(baseDirFrom, iconFileName);
            if (iconSrc == null)
            {
                Debug.LogWarning(DEBUG_TAG + " Folder icon \"" + iconFileName + "\" not found in source model folder.");
                continue;
            }

            // 150 * 1024 is 153600 bytes. A file of exactly 153600 bytes is copied, and one of
            // 153601 is skipped.
            const long MAX_FILE_SIZE = 150 * 1024; // 150 KB
            long fileSize = new FileInfo(iconSrc).Length;
            if (fileSize > MAX_FILE_SIZE)
            {
                Debug.LogWarning(DEBUG_TAG + $" Skipping folder icon \"{iconFileName}\" because it is too large ({fileSize} bytes, max {MAX_FILE_SIZE} bytes).");
                continue;
            }

            // Keeps the icon's subfolder. Example: source/icons/a.png is copied to
            // destination/icons/a.png.
            string relativePath = baseDirFrom.GetRelativePath(iconSrc);
            string iconDst = Path.Combine(baseDirTo, relativePath);
            try
            {
                IOHelper.CopyFileAndCreateDirsIfRequired(iconSrc, iconDst, true);
            }
            catch (Exception e)
            {
                Debug.LogError(DEBUG_TAG + " Failed to copy folder icon. Source: \"" + iconSrc + "\". Destination: \"" + iconDst + "\". Reason: \"" + e.Message + "\".");
            }
        }
    }

    /// <summary>
    /// Searches the folder and all its subfolders for the exact file name and returns the first
    /// hit, or null when there is none or the search throws. If a name occurs more than once, which
    /// one is returned depends on Directory.GetFiles order.
    /// </summary>
    private string findFirstFileByName(string baseDir, string fileName)
    {
        try
        {
            string[] files = Directory.GetFiles(baseDir, fileName, SearchOption.AllDirectories);
            return (files != null && files.Length > 0) ? files[0] : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Runs one recursive copy per supported sound extension. No replacement pairs are passed, so
    /// sound files are copied as they are.
    /// </summary>
    private void copyAllSoundFiles(string baseDirFrom, string baseDirTo)
    {
        if (baseDirFrom == null || baseDirTo == null)
        {
            return;
        }

        foreach (string soundExtension in SoundDatabase.SUPPORTED_SOUND_FILE_EXTENSION_LIST)
        {
            IOHelper.CopyAllFilesWithExtensionFromToKeepRelative(
                baseDirFrom,
                baseDirTo,
                soundExtension,
                true,
                null,
                DEBUG_TAG);
        }
    }
}

/// <summary>
/// Holds one flag per part the user can choose. Every copy flag starts off and renaming starts on,
/// and Set maps each window item to one of these flags.
/// </summary>
public class ModelSetupCopyConfig
{
    public bool copyBasicSettings = false;
    public bool copyPhysicsSettings = false;
    public bool copyParameters = false;
    public bool copyHotkeys = false;
    public bool copyExpressionsFiles = false;
    public bool copyAnimationFiles = false;
    public bool copyModelIconFile = false;
    public bool copyArtMeshSettings = false;
    public bool tryToRenameParams = true;

    /// <summary>
    /// tryToRenameParams is not included, so a config with only renaming on still counts as all off
    /// and copies nothing.
    /// </summary>
    public bool AreAllOff()
    {
        return (!copyBasicSettings) &&
            (!copyPhysicsSettings) &&
            (!copyParameters) &&
            (!copyHotkeys) &&
            (!copyExpressionsFiles) &&
            (!copyAnimationFiles) &&
            (!copyModelIconFile) &&
            (!copyArtMeshSettings);
    }

    /// <summary>
    /// A part value with no case here leaves the config unchanged.
    /// </summary>
    public void Set(ModelSetupCopyPart part, bool newState)
    {
        switch (part)
        {
            case ModelSetupCopyPart.M_0_BasicSettings:
                {
                    copyBasicSettings = newState;
                }
                break;
            case ModelSetupCopyPart.M_1_PhysicsAndWind:
                {
                    copyPhysicsSettings = newState;
                }
                break;
            case ModelSetupCopyPart.M_2_ModelParameters:
                {
                    copyParameters = newState;
                }
                break;
            case ModelSetupCopyPart.M_3_Hotkeys:
                {
                    copyHotkeys = newState;
                }
                break;
            case ModelSetupCopyPart.M_4_ExpressionFiles:
                {
                    copyExpressionsFiles = newState;
                }
                break;
            case ModelSetupCopyPart.M_5_AnimationFiles:
                {
                    copyAnimationFiles = newState;
                }
                break;
            case ModelSetupCopyPart.M_6_IconFile:
                {
                    copyModelIconFile = newState;
                }
                break;
            case ModelSetupCopyPart.M_7_ArtMeshData:
                {
                    copyArtMeshSettings = newState;
                }
                break;
            case ModelSetupCopyPart.M_8_RenameParams:
                {
                    tryToRenameParams = newState;
                }
                break;
        }
    }
}
