/*
 * Runs the editor panel for one expression parameter or one parameter folder of a model.
 * Initialize looks up, or creates and registers, the user customization record for the item's ID,
 * and fills labels and toggles from it. For folders, it also resolves the stored icon through
 * ExpressionEditorIconCache. It uses a pool of localization lines, the template plus nine copies,
 * shows as many as the model has set-up languages, and resizes the panel to match. Toggles, icon
 * picks, language adds and removals, and finished text edits all write into the record or the
 * language list and save the model right away; language changes also refresh the expression editor
 * window's localization button.
 */
using System.Collections.Generic;
using System.IO;
using InfoWindowNamespace;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VTS;
using VTS.Core;
using static ExpEditorData;
using static ItemSelectionProxy;

public class ParamEditorWidget : IVTSWidgetMainScript
{
    private const string LOG_TAG = "[ParamEditorWidget]";
    private const string STRING_ID = "ID";
    /// <summary>
    /// Built on the first Initialize and shared by all instances. It is reused in the icon picker
    /// hint and in the invalid-icon message.
    /// </summary>
    private static string ICON_SIZE_LIMITS_STRING = null;
    /// <summary>
    /// Handed to the file picker as filename fragments to exclude from the icon list.
    /// </summary>
    private static readonly List<string> IGNORE_FILENAME_INCLUDES_LIST = new List<string> { "texture" };

    //
    // PUBLIC
    //

    public RectTransform WidgetMainTransformForResizing;
    public GameObject LocalizationLineHolder;
    public GameObject UIItem_SpaceAfter;
    public GameObject UIItem_SelectIcon;

    // Instance-specific text fields.
    public TextMeshProUGUI TextField_Title;
    public TextMeshProUGUI TextField_Translations;
    public TextMeshProUGUI TextField_IDNameA1;
    public TextMeshProUGUI TextField_IDNameA2;
    public TextMeshProUGUI TextField_IDNameB1;
    public TextMeshProUGUI TextField_IDNameB2;
    public TextMeshProUGUI TextField_ToggleHidden;
    public TextMeshProUGUI TextField_ToggleAddSpace;
    public TextMeshProUGUI TextField_FolderIcon;
    public RawImage IconPreviewImage;
    public RawImage NoIconSelectedImage;

    public LeanToggle HiddenToggle;
    public LeanToggle AddSpaceToggle;

    public GameObject AddLocLineButton;
    public GameObject RemoveLocLineButton;
    public GameObject LocalizationLineTemplate;

    //
    // PRIVATE
    //

    ExpEditorDataType editingDataType;
    /// <summary>
    /// Line i in this list is tied to set-up language i in UserCustomizationHelper.
    /// updatedLocalizationItems, RemoveLocLineButtonClicked and LineDoneEditingText all rely on
    /// that order.
    /// </summary>
    List<LocalizationLineUI> localizationLines;
    /// <summary>
    /// The size of the line pool, which Initialize sets to 10. It caps how many languages the add
    /// button allows.
    /// </summary>
    int maxLocalizationLines = 0;

    string editingID = string.Empty;

    VTubeStudioModel vtsModel;

    /// <summary>
    /// After a successful Initialize, only the record that matches editingDataType is non-null. The
    /// toggle and icon handlers write into that record.
    /// </summary>
    UserParamInfo currentlyConfiguring_UserParamInfo;
    UserParamFolderInfo currentlyConfiguring_UserFolderInfo;

    /// <summary>
    /// Static, so the warning dialog appears only on the first load across all instances.
    /// </summary>
    static bool warningWasShownThisSession = false;

    //
    // For an initialization call from the spawner.
    //

    public void Initialize(VTubeStudioModel vtsModel, ExpEditorData editingData)
    {
        editingDataType = editingData.DataType;
        currentlyConfiguring_UserParamInfo = null;
        currentlyConfiguring_UserFolderInfo = null;

        string idToSet = string.Empty;
        string nameToSet = string.Empty;

        if(editingDataType == ExpEditorDataType.ExpressionParameter)
        {
            idToSet = ((ExpEditorData_ExpressionParameterData)editingData).ParamID;
            nameToSet = ((ExpEditorData_ExpressionParameterData)editingData).ParamName;

            // A missing record is created and registered at once, so the editor always has a
            // record to write into. WidgetUnloadStarted later calls ClearAllDefaultEntries before
            // saving.
            currentlyConfiguring_UserParamInfo = vtsModel.UserCustomizationHelper.GetCustomizationWithID_Param(idToSet);
            if(currentlyConfiguring_UserParamInfo == null)
            {
                currentlyConfiguring_UserParamInfo = new UserParamInfo();
                currentlyConfiguring_UserParamInfo.ID = idToSet;

                vtsModel.UserCustomizationHelper.AddCustomizationItemWithID(currentlyConfiguring_UserParamInfo);
            }

            // Parameters get the space-after option, and folders get the icon picker.
            UIItem_SpaceAfter.SetActive(true);
            UIItem_SelectIcon.SetActive(false);

            // SetWithoutNotify loads the stored values without firing the Toggled_ handlers, so
            // opening the editor triggers no extra saves from them.
            HiddenToggle.SetWithoutNotify(currentlyConfiguring_UserParamInfo.HideInList);
            AddSpaceToggle.SetWithoutNotify(currentlyConfiguring_UserParamInfo.AddSpaceAfter);
        }
        else if(editingDataType == ExpEditorDataType.Header)
        {
            idToSet = ((ExpEditorData_HeaderCellData)editingData).FolderID;
            nameToSet = ((ExpEditorData_HeaderCellData)editingData).FolderName;

            currentlyConfiguring_UserFolderInfo = vtsModel.UserCustomizationHelper.GetCustomizationWithID_Folder(idToSet);
            if(currentlyConfiguring_UserFolderInfo == null)
            {
                currentlyConfiguring_UserFolderInfo = new UserParamFolderInfo();
                currentlyConfiguring_UserFolderInfo.ID = idToSet;

                vtsModel.UserCustomizationHelper.AddCustomizationItemWithID(currentlyConfiguring_UserFolderInfo);
            }

            UIItem_SpaceAfter.SetActive(false);
            UIItem_SelectIcon.SetActive(true);

            HiddenToggle.SetWithoutNotify(currentlyConfiguring_UserFolderInfo.HideInList);
            AddSpaceToggle.SetWithoutNotify(false);

            //
            // Apply the graphics stuff
            //
            string fileName = currentlyConfiguring_UserFolderInfo.FolderIconFileName;
            Texture2D loadedTexture = ExpressionEditorIconCache.Instance().GetIconTextureForSectionWithName(vtsModel, fileName);
            // There are three cases. A stored name that no longer loads is reported and cleared
            // from the record, and Initialize saves that at its end. An empty name just shows the
            // no-icon image. A texture that loads is shown in the preview.
            if(loadedTexture == null && !string.IsNullOrWhiteSpace(fileName))
            {
                NoIconSelectedImage.gameObject.SetActive(true);
                IconPreviewImage.gameObject.SetActive(false);
                IconPreviewImage.texture = null;

                InfoPushdown.Instance().Push(InfoPushdownType.CatError,
                                             string.Format(L.GetString("icon_not_found_removed"), StringHelper.EmphasisNonBold(fileName)),
                                             115,
                                             5.4f,
                                             false,
                                             null,
                                             true);

                currentlyConfiguring_UserFolderInfo.FolderIconFileName = string.Empty;
            }
            else if(loadedTexture == null)
            {
                NoIconSelectedImage.gameObject.SetActive(true);
                IconPreviewImage.gameObject.SetActive(false);
                IconPreviewImage.texture = null;
            }
            else if(loadedTexture != null)
            {
                NoIconSelectedImage.gameObject.SetActive(false);
                IconPreviewImage.gameObject.SetActive(true);
                IconPreviewImage.texture = loadedTexture;
            }
        }
        else
        {
            Debug.LogError(LOG_TAG + " Invalid UI item type: " + editingDataType + ".");
            return;
        }

        // Stored only after the type check, so an invalid type returns before the model, labels
        // and lines are set up.
        this.vtsModel = vtsModel;

        // The localized template gets 100 and "128x128" inserted, both emphasized.
        if(ICON_SIZE_LIMITS_STRING == null)
            ICON_SIZE_LIMITS_STRING = string.Format(L.GetString("list_folder_icon_size_m"),
                                                                StringHelper.EmphasisNonBold(100),
                                                                StringHelper.EmphasisNonBold(128.ToString() + "x" + 128.ToString()));

        if(idToSet == null)
            idToSet = string.Empty;
        if(nameToSet == null)
            nameToSet = string.Empty;

        editingID = idToSet;
        TextField_Title.text = L.GetString("loc_editing_localization");
        TextField_Translations.text = L.GetString("loc_list_languages_tr");
        TextField_ToggleHidden.text = L.GetString("list_hidden_item_m");
        TextField_ToggleAddSpace.text = L.GetString("list_add_space_after_m");
        TextField_FolderIcon.text = L.GetString("list_folder_icon_m");
        TextField_IDNameA1.text = STRING_ID + ":";
        TextField_IDNameA2.text = L.GetString("default_b_1") + ":";
        TextField_IDNameB1.text = idToSet;
        TextField_IDNameB2.text = nameToSet;

        localizationLines = new List<LocalizationLineUI>(); // Clear
        localizationLines.Add(LocalizationLineTemplate.GetComponent<LocalizationLineUI>());

        for(int i = 1; i < 10; i++)
        {
            LocalizationLineUI newLine = Instantiate(LocalizationLineTemplate, LocalizationLineHolder.transform).GetComponent<LocalizationLineUI>();
            localizationLines.Add(newLine);
        }

        for(int i = 0; i < localizationLines.Count; i++)
            localizationLines[i].gameObject.name = "LocLine " + (i + 1);

        maxLocalizationLines = localizationLines.Count;

        updatedLocalizationItems();
        // Saves at once, so a newly created record or a cleared icon name is persisted.
        vtsModel.UserCustomizationHelper.SaveModel();
    }

    //
    // Callbacks from parent about stuff
    //

    public override void WidgetLoadStarted(VTSWidgetStartOptions startOptions)
    {
        Debug.Log(LOG_TAG + " Loading parameter editor widget.");

        if(!warningWasShownThisSession)
        {
            warningWasShownThisSession = true;
            // Called through Unity's Invoke by method name after 0.31 seconds, so showWarning must
            // keep that exact name.
            Invoke("showWarning", 0.31f);
        }
    }

    void showWarning()
    {
        string infoText = L.GetString("loc_param_editor_re_warn");
        InfoWindow.Instance().ShowInfo(infoText, null, true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    public override void WidgetUnloadStarted()
    {
        Debug.Log(LOG_TAG + " Unloading parameter editor widget.");

        currentlyConfiguring_UserParamInfo = null;
        currentlyConfiguring_UserFolderInfo = null;
        editingID = string.Empty;

        // Clears and saves before dropping vtsModel, because both calls go through the model.
        vtsModel.UserCustomizationHelper.ClearAllDefaultEntries();
        vtsModel.UserCustomizationHelper.SaveModel();
        vtsModel = null;
    }

    public override void WidgetFadedOutWillDeleteWidgetNow()
    {
    }

    //
    // Callbacks from UI buttons
    //

    public void SelectIconButtonClicked()
    {
        // Icons can be picked only for a model whose file path contains the StreamingAssets
        // substring. Its containing folder must also be longer than five characters. The picker
        // then browses that folder for .png files.
        string currentModelPath = vtsModel == null || vtsModel.ModelJSON == null ? null : vtsModel.ModelJSON.FilePath;
        if(currentModelPath == null)
            return;
        
        currentModelPath = Path.GetDirectoryName(currentModelPath); // Get just the containing folder.
        
        if(!IOHelper.PathContainsStreamingAssetsSubstring(currentModelPath) || currentModelPath.Length <= 5)
            return;

        // Icons are cached before the picker opens, and selectedIcon later looks up the chosen
        // file through the same cache.
        ExpressionEditorIconCache.Instance().CacheAllIconsForModel(vtsModel);
        string extraReqs = ICON_SIZE_LIMITS_STRING + " " + "\n" + L.GetString("selected_from_model_f_m");
        bool sortByName = true;
        string noneDisplayNameOverride = StringHelper.EmphasisNonBold(L.GetString("g_e_file")) + " ";

        ItemSelectionProxy.Instance().StartFileSelectionInFolder(selectedIcon,
                                                                 true,
                                                                 currentModelPath,
                                                                 new List<string> { ".png" },
                                                                 extraReqs,
                                                                 null,
                                                                 null,
                                                                 IGNORE_FILENAME_INCLUDES_LIST,
                                                                 sortByName,
                                                                 noneDisplayNameOverride);
    }

    /// <summary>
    /// Callback from the file picker. Choosing None clears the icon, and a file the cache cannot
    /// turn into a texture is cleared and answered with the size-limit message. Every outcome
    /// except a cancelled pick ends with a save.
    /// </summary>
    void selectedIcon(bool success, int selectedID, VTSFileMetadata selectedFileMetadata, object genericObject)
    {
        if(!success)
            return;

        //
        // Check if they selected None for the icon.
        //
        if(selectedFileMetadata.IsNoneItem)
        {
            NoIconSelectedImage.gameObject.SetActive(true);
            IconPreviewImage.gameObject.SetActive(false);
            IconPreviewImage.texture = null;
            currentlyConfiguring_UserFolderInfo.FolderIconFileName = string.Empty;

            vtsModel.UserCustomizationHelper.SaveModel();
            return;
        }

        //
        // Otherwise, check if the icon they selected is valid or not
        //
        string loadedSpriteName = selectedFileMetadata.FileName;
        Texture2D loadedTexture = ExpressionEditorIconCache.Instance().GetIconTextureForSectionWithName(vtsModel, loadedSpriteName);
        if(loadedTexture == null)
        {
            NoIconSelectedImage.gameObject.SetActive(true);
            IconPreviewImage.gameObject.SetActive(false);
            IconPreviewImage.texture = null;
            currentlyConfiguring_UserFolderInfo.FolderIconFileName = string.Empty;

            InfoWindow.Instance().ShowInfo(L.GetString("invalid_icon_m") + "\n\n" + ICON_SIZE_LIMITS_STRING, null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
        }
        else
        {
            NoIconSelectedImage.gameObject.SetActive(false);
            IconPreviewImage.gameObject.SetActive(true);
            IconPreviewImage.texture = loadedTexture;
            currentlyConfiguring_UserFolderInfo.FolderIconFileName = loadedSpriteName;
        }

        vtsModel.UserCustomizationHelper.SaveModel();
    }

    //
    // Callbacks from toggle
    //

    public void Toggled_HiddenToggle(bool newToggleState)
    {
        // Both records are checked, so one handler serves both parameters and folders.
        if(currentlyConfiguring_UserParamInfo != null)
            currentlyConfiguring_UserParamInfo.HideInList = newToggleState;
        if(currentlyConfiguring_UserFolderInfo != null)
            currentlyConfiguring_UserFolderInfo.HideInList = newToggleState;

        vtsModel.UserCustomizationHelper.SaveModel();
    }

    public void Toggled_SpaceAfterToggle(bool newToggleState)
    {
        // Reached through the space-after toggle, which Initialize shows only for parameters.
        currentlyConfiguring_UserParamInfo.AddSpaceAfter = newToggleState;

        vtsModel.UserCustomizationHelper.SaveModel();
    }

    //
    // Locaization-line related.
    //
    void updatedLocalizationItems()
    {
        // All lines are hidden first, then the next loop shows only the first numSetUpLines of
        // them.
        foreach(LocalizationLineUI line in localizationLines)
            line.gameObject.SetActive(false);

        int numSetUpLines = vtsModel.UserCustomizationHelper.GetSetUpLanguageCount();
        int indexCounter = 0;
        foreach(LocalizationLineUI line in localizationLines)
        {
            line.gameObject.SetActive(indexCounter < numSetUpLines);
            indexCounter++;
        }

        // Adding is disabled at 10 languages and removing at 0. A disabled button is dimmed to
        // half opacity.
        bool canAddMoreLines = numSetUpLines < maxLocalizationLines;
        bool canRemoveLines = numSetUpLines >= 1;

        AddLocLineButton.GetComponent<RawImage>().color = canAddMoreLines ? Colors.Color.White : Colors.Color.White50PercentOpacity;
        AddLocLineButton.GetComponent<Button>().enabled = canAddMoreLines;
        RemoveLocLineButton.GetComponent<RawImage>().color = canRemoveLines ? Colors.Color.White : Colors.Color.White50PercentOpacity;
        RemoveLocLineButton.GetComponent<Button>().enabled = canRemoveLines;

        Vector2 newDimensions = WidgetMainTransformForResizing.sizeDelta;
        // Height starts at 920 for one line and grows by 192 per extra line. For example, 3 lines
        // give 920 + 2 * 192 = 1304, and 0 lines give 728.
        newDimensions.y = 920 + (numSetUpLines - 1) * 192;
        WidgetMainTransformForResizing.sizeDelta = newDimensions;

        //
        // Set the texts for each localization line
        //
        int numSetUpLanguages = vtsModel.UserCustomizationHelper.GetSetUpLanguageCount();
        int locLineIndex = 0;
        foreach(LocalizationLineUI locLine in localizationLines)
        {
            string defaultTranslation = string.Empty;
            // Hidden lines are also initialized, with an empty language and empty text, which
            // resets them to the unselected colors.
            bool languageExists = locLineIndex < numSetUpLanguages;
            string languageName = locLineIndex < numSetUpLanguages ? vtsModel.UserCustomizationHelper.GetLanguageNameByIndex(locLineIndex) : string.Empty;
            string currentTranslation = languageExists ? vtsModel.UserCustomizationHelper.GetLocalizationByIndex(editingDataType, editingID, locLineIndex) : string.Empty;

            locLine.Init(languageName,
                         defaultTranslation,
                         currentTranslation,
                         this);

            ++locLineIndex;
        }
    }

    public void AddLocLineButtonClicked()
    {
        List<string> setUpLanguages = vtsModel.UserCustomizationHelper.GetAllSetUpLanguages();
        ItemSelectionProxy.Instance().StartLanguageSelection(languageAddNewSelected, setUpLanguages, true, false, null, null, null);
    }

    public void RemoveLocLineButtonClicked()
    {
        int numSetUpLines = vtsModel.UserCustomizationHelper.GetSetUpLanguageCount();
        // The last shown line belongs to the highest language index, which RemoveLastLanguage
        // removes when confirmed. That line's formatted name heads the confirmation prompt.
        string languageToBeDeleted = localizationLines[numSetUpLines - 1].GetLanguageNameFormatted();

        YesNo.Instance().Ask(deleteLanguageAskResult,
                             StringHelper.SizePercent(languageToBeDeleted, 124) + "\n\n" + L.GetString("loc_delete_language_ask"),
                             null, null, null, null, null);
    }

    void deleteLanguageAskResult(YesNoResult result)
    {
        // Any answer other than Yes still rebuilds the lines, saves and updates the indicators,
        // leaving the languages unchanged.
        if(result == YesNoResult.Yes)     // Save the changes
        {
            vtsModel.UserCustomizationHelper.RemoveLastLanguage();
        }

        updatedLocalizationItems();
        vtsModel.UserCustomizationHelper.SaveModel();

        updateLocalizationIndicators();
    }

    void languageAddNewSelected(bool success, AvailableLanguage language)
    {
        if(!success)
            return;

        // After the language is added, the lines are rebuilt from the model and the model is
        // saved, just as after a removal.
        vtsModel.UserCustomizationHelper.AddLanguage(language);

        updatedLocalizationItems();
        vtsModel.UserCustomizationHelper.SaveModel();

        updateLocalizationIndicators();
    }

    public void LineDoneEditingText(LocalizationLineUI localizationLineUI)
    {
        // Ignores which line finished editing and writes every line's text back by index. That
        // includes hidden lines, whose text is empty after updatedLocalizationItems.
        int i = 0;
        foreach(LocalizationLineUI line in localizationLines)
        {
            string currentEditedText = line.GetCurrentText();

            vtsModel.UserCustomizationHelper.SetLocalizationByIndex(editingDataType, editingID, i, currentEditedText);
            ++i;
        }

        vtsModel.UserCustomizationHelper.SaveModel();
        updateLocalizationIndicators();
    }

    void updateLocalizationIndicators()
    {
        // Finds the first ExpressionEditorWindow in the scene on each call, so one must exist
        // whenever languages or translations change.
        GameObject.FindFirstObjectByType<ExpressionEditorWindow>().ParamLocalizationChanged_SetLocalizationButtonInfo();
    }
}
