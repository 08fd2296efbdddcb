/*
 * Keeps a scrollable list of UI entries (ModelConfigItem), one per ParameterSetting in the loaded
 * model's ModelJSON, and keeps that list and the model's ParameterSettings in step as entries are
 * added, loaded or deleted. UpdateModel swaps the model, and updateShownModel destroys the old
 * entries and calls AddExistingItem for each stored setting. Deletion goes through a yes/no prompt
 * whose answer arrives later in DeleteItem_Decided. The Live2D parameters of removed entries are
 * queued in resetParams and reset to default in LateUpdate. ApplyFilter combines a text filter on
 * name, input and Live2D output with the folder filter, and face tracking data and selection
 * results are passed on to every entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Live2D.Cubism.Core;

public class ConfigTab_VTSModel : ConfigWindowTab
{
    /// <summary>
    /// Event type that carries the model whose config changed; marked Serializable so Unity can
    /// show and wire it in the inspector.
    /// </summary>
    [Serializable]
    public class CurrentModelConfigUpdatedEventIncludingModel : UnityEvent<VTubeStudioModel>
    {
    }

    /// <summary>
    /// Both events fire from ModelConfigChanged, the model-carrying one first.
    /// </summary>
    public UnityEvent currentModelConfigUpdatedEvent;

    public CurrentModelConfigUpdatedEventIncludingModel currentModelConfigUpdatedEventIncludingModel;

    /// <summary>
    /// Cloned once per entry; each clone is activated right after instantiation and placed above
    /// this template.
    /// </summary>
    public GameObject VTSConfigItemTemplate;
    public GameObject VTSConfigListNoModelLoaded;
    public GameObject VTSAutoSetupButtonIPhone;
    public GameObject VTSConfigListAddButton;
    /// <summary>
    /// Active only while a non-empty text filter is set (see ApplyFilter).
    /// </summary>
    public GameObject VTSConfigListAddButtonClickBlocker;
    /// <summary>
    /// Shows "found / total" while a text filter is set.
    /// </summary>
    public GameObject VTSConfigListFilteredIndicator;
    /// <summary>
    /// Serves as the bottom marker when deciding which scroll arrow to show; the add button serves
    /// as the top marker.
    /// </summary>
    public GameObject VTSConfigListModelMetaData;
    public GameObject VTSConfigListContainer;
    public ScrollRect scrollRect;
    public Slider slider;

    public TMP_InputField filterInputField;

    /// <summary>
    /// Null while no model is loaded; AddItem, DeleteItem and DeleteAllItems use it directly, so
    /// they must only be called while a model is set.
    /// </summary>
    private VTubeStudioModel model;

    /// <summary>
    /// Same entries in the same order as they were added to or loaded from
    /// model.ModelJSON.ParameterSettings.
    /// </summary>
    private List<ModelConfigItem> configItems;

    /// <summary>
    /// Last non-null tracking data, kept so that a frame that supplies only one of the two values
    /// reuses the previous other value.
    /// </summary>
    private FaceTrackingData face;
    private FaceParameters faceParameters;

    public Animator ScrollDownAnimator;
    public Animator ScrollUpAnimator;

    public Camera FrontUICamera;

    /// <summary>
    /// Parameters of deleted entries; they are reset in LateUpdate rather than at the moment of
    /// deletion, then the list is emptied.
    /// </summary>
    private List<CubismParameter> resetParams;

    public GameObject FilterSearchBar;

    public UIFolderFilter FolderFilter;

    /// <summary>
    /// Entry waiting for the yes/no answer; cleared as soon as the answer arrives.
    /// </summary>
    private ModelConfigItem deleteAskItem;

    /// <summary>
    /// Creates both lists before the first rebuild; on desktop the search bar stays hidden until
    /// UpdateModel shows it for a loaded model.
    /// </summary>
    private void Start()
    {
        if (PlatformHelper.IsDesktop)
        {
            FilterSearchBar.SetActive(false);
        }
        configItems = new List<ModelConfigItem>();
        resetParams = new List<CubismParameter>();

        updateShownModel();
    }

    /// <summary>
    /// Each scroll move re-hides off-screen entries and refreshes the arrows and the desktop
    /// slider.
    /// </summary>
    public override void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        foreach (ModelConfigItem configItem in configItems)
        {
            configItem.HideIfOffScreen();
        }
        UpdateScrollUpDownButtons();
        UpdateSliderPosition(newScrollRectPos.y);
    }

    /// <summary>
    /// The slider mirrors the vertical normalized scroll position, where 1 is the top and 0 the
    /// bottom.
    /// </summary>
    private void UpdateSliderPosition(float position)
    {
        if (PlatformHelper.IsDesktop)
        {
            slider.normalizedValue = position;
        }
    }

    /// <summary>
    /// Creates a new setting and its entry; on desktop the setting goes into the currently selected
    /// folder, elsewhere its folder is empty.
    /// </summary>
    public void AddItem()
    {
        string selectedFolder = PlatformHelper.IsDesktop ? FolderFilter.GetCurrentFolderName() : null;
        // Null or whitespace-only folder names are stored as an empty string, so "  " becomes "".
        selectedFolder = selectedFolder == null || StringHelper.IsNullOrEmptyOrWhitespace(selectedFolder) ? string.Empty : selectedFolder;

        // The text filter is cleared first so the new entry is not hidden by it.
        ApplyFilter(string.Empty);

        GameObject item = Instantiate(VTSConfigItemTemplate, VTSConfigListContainer.transform);
        item.SetActive(true);
        item.transform.SetSiblingIndex(item.transform.GetSiblingIndex() - 1); // -1 to put it above template item, the template item needs to be the very last item in the list

        ParameterSetting paramSetting = new ParameterSetting();
        paramSetting.Folder = selectedFolder;
        // The setting is appended to the model and the entry to configItems, keeping both lists in
        // the same order; SetFromVTSParameterSetting gets true here and false when loading
        // existing settings.
        model.ModelJSON.ParameterSettings.Add(paramSetting);

        ModelConfigItem configItem = item.GetComponent<ModelConfigItem>();
        configItem.SetFromVTSParameterSetting(model, paramSetting, true);
        configItems.Add(configItem);

        FolderFilter.UserAddedOrRemovedItem(false);

        item.GetComponent<Animator>().SetBool("show", true);
        ShowScrollbar(true);
    }

    /// <summary>
    /// Builds an entry for a setting that is already in the model, so ParameterSettings is not
    /// changed.
    /// </summary>
    public void AddExistingItem(ParameterSetting paramSetting)
    {
        GameObject item = Instantiate(VTSConfigItemTemplate, VTSConfigListContainer.transform);
        item.SetActive(true);
        item.transform.SetSiblingIndex(item.transform.GetSiblingIndex() - 1); // -1 to put it above template item, the template item needs to be the very last item in the list

        ModelConfigItem configItem = item.GetComponent<ModelConfigItem>();
        configItem.SetFromVTSParameterSetting(model, paramSetting, false);
        configItems.Add(configItem);

        item.GetComponent<Animator>().SetBool("show", true);
        ShowScrollbar(true);
    }

    /// <summary>
    /// Stores the entry and asks; the answer comes back asynchronously in DeleteItem_Decided.
    /// </summary>
    public void DeleteItem_ButtonClicked(ModelConfigItem item)
    {
        Debug.Log("[Config] Asking if user wants to delete config item.");

        deleteAskItem = item;

        YesNo.Instance().Ask(DeleteItem_Decided, L.GetString("ask_item_delete_general_s"));
    }

    /// <summary>
    /// Checks again whether the model and entry still exist, because either can change while the
    /// question is open.
    /// </summary>
    private void DeleteItem_Decided(YesNoResult deleteChoiceResult)
    {
        bool modelExists = model != null;

        bool itemToDeleteExists = deleteAskItem != null && configItems != null && configItems.Contains(deleteAskItem);

        ModelConfigItem itemToDelete = deleteAskItem;
        // Cleared before acting so that a later answer cannot reuse this entry.
        deleteAskItem = null;

        if (deleteChoiceResult == YesNoResult.Yes)
        {
            if (modelExists && itemToDeleteExists)
            {
                Debug.Log("[Config] User decided to delete config item.");
                DeleteItem(itemToDelete);
            }
            else
            {
                Debug.LogError("[Config] User decided to delete config item but item no longer exists or model was changed.");
            }
            return;
        }

        Debug.Log("[Config] User decided not to delete config item.");
    }

    /// <summary>
    /// Removes the parameter's smoothing filter (keyed by parameter name), the setting from the
    /// model and the entry from the list, then queues the parameter for reset and reapplies the
    /// current filter so the counts update.
    /// </summary>
    public void DeleteItem(ModelConfigItem item)
    {
        if (item.live2DParam != null)
        {
            model.SmoothingFilters.Remove(item.live2DParam.name);
        }

        model.ModelJSON.ParameterSettings.Remove(item.GetParamSetting());
        item.DeleteModelConfig(true);
        configItems.Remove(item);
        if (item.live2DParam != null)
        {
            resetParams.Add(item.live2DParam);
        }

        ApplyFilter(currentFilter);

        FolderFilter.UserAddedOrRemovedItem(false);
        ShowScrollbar(true);
    }

    /// <summary>
    /// Resets each queued parameter once and empties the queue, so every deleted parameter is reset
    /// exactly one time.
    /// </summary>
    public void LateUpdate()
    {
        if (resetParams.Count > 0)
        {
            foreach (CubismParameter p in resetParams)
            {
                p.ResetToDefault();
            }
            resetParams.Clear();
        }
    }

    /// <summary>
    /// With notify false no config-changed events fire. ParameterSettings is cleared entirely,
    /// including any setting that has no entry.
    /// </summary>
    public void DeleteAllItems(bool notify = true)
    {
        foreach (ModelConfigItem configItem in configItems)
        {
            configItem.DeleteModelConfig(false);
            if (configItem.live2DParam != null)
            {
                model.SmoothingFilters.Remove(configItem.live2DParam.name);
                resetParams.Add(configItem.live2DParam);
            }
        }

        configItems.Clear();
        model.ModelJSON.ParameterSettings.Clear();

        if (notify)
        {
            ModelConfigChanged();
        }
        ShowScrollbar(true);
    }

    /// <summary>
    /// Does nothing without a model; otherwise every entry rechecks itself.
    /// </summary>
    private void ValidateAllItems()
    {
        if (model == null)
        {
            return;
        }

        foreach (ModelConfigItem configItem in configItems)
        {
            configItem.CheckValidity();
        }
    }

    public void CustomParamsChanged(Dictionary<string, CustomParam> newCustomParams)
    {
        ValidateAllItems();
    }

    /// <summary>
    /// Every tab gets this call with the selected id: selection and input blocking update on each
    /// tab, but only the selected tab touches the scrollbar.
    /// </summary>
    public override void Initialize(int selectedTab)
    {
        setIsSelected(selectedTab);
        hideOrShowDependingOnIfSelected();

        UpdateScrollUpDownButtons();

        if (!isSelected)
        {
            return;
        }

        bool isModelLoaded = model != null;
        ShowScrollbar(isModelLoaded);
    }

    /// <summary>
    /// On desktop the filter is reset while the old entries are still present; the search bar is
    /// shown only when a model is loaded.
    /// </summary>
    public void UpdateModel(VTubeStudioModel newModel)
    {
        if (PlatformHelper.IsDesktop)
        {
            ApplyFilter(string.Empty);
            filterInputField.text = string.Empty;
            FilterSearchBar.SetActive(newModel != null);
        }

        model = newModel;
        updateShownModel();
        
        bool isModelLoaded = newModel != null;
        ShowScrollbar(isModelLoaded);
    }

    /// <summary>
    /// Toggles the model-dependent UI, destroys all old entries and rebuilds one entry per stored
    /// setting.
    /// </summary>
    private void updateShownModel()
    {
        if (model != null)
        {
            VTSConfigListAddButton.SetActive(true);
            VTSConfigListModelMetaData.SetActive(true);
            VTSAutoSetupButtonIPhone.SetActive(true);
            VTSConfigListNoModelLoaded.SetActive(false);
        }
        else
        {
            VTSConfigListAddButton.SetActive(false);
            VTSConfigListModelMetaData.SetActive(false);
            VTSAutoSetupButtonIPhone.SetActive(false);
            VTSConfigListNoModelLoaded.SetActive(true);
        }

        if (configItems != null && configItems.Count > 0)
        {
            foreach (ModelConfigItem configItem in configItems)
            {
                // Destroyed Unity objects compare equal to null, so entries that are already gone
                // are skipped.
                if (configItem != null)
                {
                    Destroy(configItem.gameObject);
                }
            }
            configItems.Clear();
        }

        if (model != null)
        {
            foreach (ParameterSetting parameterSetting in model.ModelJSON.ParameterSettings)
            {
                AddExistingItem(parameterSetting);
            }
        }
    }

    /// <summary>
    /// Returns one parameter per non-null entry, in list order; with removeNullLive2DParams true,
    /// entries without a parameter are left out. Example: three entries, one without a parameter,
    /// give 3 items (one null) or 2 items.
    /// </summary>
    public List<CubismParameter> GetAllUsedLive2DParameters(bool removeNullLive2DParams)
    {
        List<CubismParameter> foundParams = new List<CubismParameter>();
        foreach (ModelConfigItem configItem in configItems)
        {
            bool isConfigItem = configItem != null;
            bool hasLive2dParam = isConfigItem && configItem.live2DParam != null;
            if (isConfigItem)
            {
                bool hasValidParam = !removeNullLive2DParams || (removeNullLive2DParams && hasLive2dParam);
                if (hasValidParam)
                {
                    foundParams.Add(configItem.live2DParam);
                }
            }
        }
        return foundParams;
    }

    /// <summary>
    /// Returns the first entry whose parameter is the same object, or null for null input or when
    /// nothing matches.
    /// </summary>
    public ModelConfigItem GetParamSettingForLive2DParam(CubismParameter live2DParam)
    {
        if (live2DParam != null)
        {
            foreach (ModelConfigItem paramConfigListItem in configItems)
            {
                if (paramConfigListItem != null)
                {
                    if (paramConfigListItem.live2DParam != null)
                    {
                        if (paramConfigListItem.live2DParam == live2DParam)
                        {
                            return paramConfigListItem;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Last text filter, reapplied after a delete or a folder change.
    /// </summary>
    private string currentFilter = string.Empty;

    /// <summary>
    /// Ignored when no face is found; null arguments keep the stored values, and every entry then
    /// gets the stored values, which stay null if never set.
    /// </summary>
    public void UpdateFaceTrackingData(bool faceFound, FaceTrackingData newFace, FaceParameters newFaceParameters)
    {
        if (faceFound)
        {
            if (newFace != null)
            {
                face = newFace;
            }
            if (newFaceParameters != null)
            {
                faceParameters = newFaceParameters;
            }

            foreach (ModelConfigItem item in configItems)
            {
                item.SetFaceTrackingData(face, faceParameters);
            }
        }
    }

    /// <summary>
    /// Failed selections are dropped; successful ones go to every entry with the eventID unchanged.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (!success)
        {
            return;
        }

        foreach (ModelConfigItem configItem in configItems)
        {
            configItem.OnItemSelectionEventOver(eventID, success, selectedID, selectedString);
        }
    }

    public void ModelConfigChanged()
    {
        currentModelConfigUpdatedEventIncludingModel.Invoke(model);
        currentModelConfigUpdatedEvent.Invoke();

        UpdateScrollUpDownButtons();
    }

    /// <summary>
    /// Notifies the folder filter of the auto setup and then triggers its remove-folder action.
    /// </summary>
    public void AutoSetupDone()
    {
        FolderFilter.UserAddedOrRemovedItem(true);
        FolderFilter.RemoveFolderButtonClicked();
    }

    /// <summary>
    /// Normalized y of 0 is the bottom of the scroll view and 1 the top.
    /// </summary>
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
    /// With two or fewer entries, or no model, both arrows are hidden. Otherwise the down arrow
    /// shows when the add button at the top is out of view, and the up arrow when the metadata
    /// block at the bottom is out of view.
    /// </summary>
    public override void UpdateScrollUpDownButtons()
    {
        // no buttons shown if there are less than 3 items
        if (model == null || configItems == null || configItems.Count <= 2)
        {
            ScrollDownAnimator.SetBool("Show", false);
            ScrollUpAnimator.SetBool("Show", false);
            return;
        }

        bool topVisible = VTSConfigListAddButton.GetComponent<RectTransform>().IsVisibleFrom(FrontUICamera);
        bool bottomVisible = VTSConfigListModelMetaData.GetComponent<RectTransform>().IsVisibleFrom(FrontUICamera);
        bool topInvisible = !topVisible;
        bool bottomInvisible = !bottomVisible;
            
        ScrollDownAnimator.SetBool("Show", topInvisible);
        ScrollUpAnimator.SetBool("Show", bottomInvisible);
    }

    /// <summary>
    /// Every entry is set to the opposite of the clicked entry's state: if it was minimized, all
    /// entries expand. Listeners are then notified.
    /// </summary>
    public void SetMinimizedForAll(ModelConfigItem clickedConfigItem, bool isCurrentlyMinimized)
    {
        foreach (ModelConfigItem item in configItems)
        {
            item.SetMinimizedState(!isCurrentlyMinimized);
        }

        ModelConfigChanged();
    }

    /// <summary>
    /// Passes the entry's setting to the folder filter.
    /// </summary>
    public void FolderButtonClickedForItem(ModelConfigItem item)
    {
        ParameterSetting paramSetting = item.GetParamSetting();
        FolderFilter.SelectFolderForModelConfigItem(paramSetting);
    }

    /// <summary>
    /// A folder change reapplies the stored text filter, which also applies the new folder.
    /// </summary>
    public void FolderUpdated(string selectedFolderName)
    {
        ApplyFilter(currentFilter);
    }

    /// <summary>
    /// An entry passes the text filter if its name, input or Live2D output matches. When a folder
    /// is selected, the entry must also be in that folder. Example: with text "eye" and folder
    /// "Face", an entry named "eye_open" in folder "Body" is hidden.
    /// </summary>
    public void ApplyFilter(string newFilter)
    {
        string selectedFolder = FolderFilter.GetCurrentFolderName();
        bool folderFilterIsActive = selectedFolder != null && !StringHelper.IsNullOrEmptyOrWhitespace(selectedFolder);

        currentFilter = newFilter;
        int found = 0;
        int notFound = 0;
        foreach (ModelConfigItem config in configItems)
        {
            ParameterSetting item = config.GetParamSetting();

            // name either in, or empty
            bool nameContains = StringHelper.ContainsMatchInsensitive(item.Name, newFilter);

            // input either in, or empty
            bool inputContains = StringHelper.ContainsMatchInsensitive(item.Input, newFilter);

            // live2d output either in, or empty
            bool OutputLive2dContains = StringHelper.ContainsMatchInsensitive(item.OutputLive2D, newFilter);

            // Compared with ExactMatchCaseSensitiveTrimmed against the selected folder.
            bool showFromFolder = !folderFilterIsActive || (folderFilterIsActive && StringHelper.ExactMatchCaseSensitiveTrimmed(item.Folder, selectedFolder));
            
            bool isShown = nameContains || inputContains || OutputLive2dContains;
            // Together with the line above, this makes the result text match AND folder match
            // whenever a folder is selected.
            if (folderFilterIsActive && isShown)
            { 
                isShown = showFromFolder;
            }

            // The animator's "filtered" flag is true for hidden entries.
            config.ConfigItemAnimator.SetBool("filtered", !isShown);

            if (isShown)
            {
                found++;
            }
            else
            {
                notFound++;
            }
        }

        // Only a non-empty text filter turns these on; a folder filter alone does not.
        VTSConfigListAddButtonClickBlocker.SetActive(StringHelper.IsNotNullOrEmpty(newFilter));
        VTSConfigListFilteredIndicator.SetActive(StringHelper.IsNotNullOrEmpty(newFilter));
        // Example: 3 of 10 entries shown gives "3 / 10".
        VTSConfigListFilteredIndicator.GetComponentInChildren<TextMeshProUGUI>().text = $"{found} / {found + notFound}";

        // debounce updating the visibilities of the config items
        Invoke("UpdateConfigItemVisibilities", 0.05f);
    }

    /// <summary>
    /// Re-hides off-screen entries once the filter has been applied.
    /// </summary>
    private void UpdateConfigItemVisibilities()
    {
        foreach(ModelConfigItem item in configItems)
        {
            item.HideIfOffScreen();
        }
    }

    /// <summary>
    /// This tab has no platform-specific layout.
    /// </summary>
    public override void SetPlatformLayout(RuntimePlatform platform)
    {
    }

    /// <summary>
    /// Nothing to do when the window closes.
    /// </summary>
    public override void ClosedConfig()
    {

    }

    /// <summary>
    /// Every entry refreshes its folder state.
    /// </summary>
    public void UpdateFolderCheckmarks()
    {
        foreach (ModelConfigItem configItem in configItems)
        {
            configItem.UpdateFolderState();
        }
    }
}
