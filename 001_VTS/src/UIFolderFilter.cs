/*
 * Filters the hotkey list or the model config item list by folder, and lets the user put single
 * items into folders, create or change folders, or build hotkey folders automatically. Hovering
 * the folder button shows a quick list of folder buttons. Update then polls a UI raycast every few
 * frames and hides the list after a short delay once the pointer leaves it. Clicking opens an
 * ItemSelectionWindow, and its result comes back through OnItemSelectionEventOver, matched by this
 * instance's event IDs. Nothing works until ModelLoaded supplies a model, and folder counts are
 * recomputed from the model before any list is shown.
 */
using System;
using System.Collections.Generic;
using Colors;
using InfoWindowNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static ItemSelectionWindow;

public class UIFolderFilter : MonoBehaviour
{
    private const string LOG_TAG = "[UIFolderFilter]";
    public UIFolderFilterType FilterType;
    public Animator FolderButtonAnimator;
    public TextMeshProUGUI FolderNameText;
    public Texture2D BasicFolderIcon;
    public Texture2D AddOrModifyFolderIcon;
    public Texture2D AutoSetupFolderIcon;
    public UIFolderEntryButton FolderButtonTemplate;
    public RectTransform QuickFolderSelectionButtonHolder;
    public EventTrigger HoverTrigger;
    public ConfigTab_Hotkeys HotkeyTab;
    public ConfigTab_VTSModel ModelTab;
    public GraphicRaycaster FolderRaycaster;
    public EventSystem FolderEventSystem;

    /// <summary>
    /// True while quick folder buttons exist under QuickFolderSelectionButtonHolder. It stops
    /// showQuickFolderList from building the list twice, lets hideQuickFolderList return early, and
    /// turns on the hover polling in Update.
    /// </summary>
    private bool foldersShown = false;
    /// <summary>
    /// Null means no folder filter. filterUpdated passes this value to the tab unchanged, so the
    /// tab receives null rather than an empty string.
    /// </summary>
    private string selectedFolderName = null;
    /// <summary>
    /// The hotkey waiting for a folder from the simple selection window. OnItemSelectionEventOver
    /// writes to it and then clears it.
    /// </summary>
    private HotkeyEntry currentlySelectingNewFolderForHotkey = null;
    private ParameterSetting currentlySelectingNewFolderForParameterSetting = null;

    private VTubeStudioModel vtsModel = null;

    /// <summary>
    /// The hover check runs on every 9th frame only. At 60 frames per second, for example, that is
    /// about every 0.15 seconds.
    /// </summary>
    private long HOVER_CHECK_INTERVAL_WHEN_FOLDERS_VISIBLE_FRAMES = 9;
    private PointerEventData pointerEventData;
    private List<RaycastResult> folderRaycastResults = new List<RaycastResult>();
    private long hoverFrameCounter = 0;

    /// <summary>
    /// The GUID suffix gives each instance its own IDs, so a selection result is handled only by
    /// the filter that opened the window. The two IDs tell folder setup results apart from single
    /// item assignments.
    /// </summary>
    private string FolderSelectedEventID = EventID("FolderCreator_Action_FolderSelected_" + Guid.NewGuid());
    private string SimpleFolderSelectedEventID = EventID("FolderCreator_Simple_FolderSelected_" + Guid.NewGuid());

    void Awake()
    {
        // The template stays inactive. Each clone made in showQuickFolderList is activated on its
        // own.
        FolderButtonTemplate.gameObject.SetActive(false);
    }

    void Start()
    {
        // Start hidden
        gameObject.SetActive(false);
    }

    void Update()
    {
        // Check for mouse hover without colliders as we want the folder list to hover only after a small delay.
        if (foldersShown && PlatformHelper.IsDesktop)
        {
            // The counter only runs while folders are shown. The modulo check passes at 9, 18, 27
            // and so on.
            hoverFrameCounter++;
            if (hoverFrameCounter % HOVER_CHECK_INTERVAL_WHEN_FOLDERS_VISIBLE_FRAMES == 0)
            {
                folderRaycastResults.Clear();
                // A fresh pointer event at the current mouse position is raycast against the
                // folder canvas only, through FolderRaycaster and FolderEventSystem.
                pointerEventData = new PointerEventData(FolderEventSystem) { position = Input.mousePosition };
                FolderRaycaster.Raycast(pointerEventData, folderRaycastResults);

                bool overFolderList = false;
                foreach (RaycastResult result in folderRaycastResults)
                {
                    if (result.gameObject.CompareTag("FolderListUI"))
                    {
                        overFolderList = true;
                        break;
                    }
                }

                if (overFolderList)
                {
                    // The pointer is back over an element tagged FolderListUI, so a hide that was
                    // already scheduled is cancelled.
                    if (IsInvoking("hideQuickFolderList"))
                    {
                        CancelInvoke("hideQuickFolderList");
                    }
                } 
                else
                {
                    // A hide is only scheduled if none is pending. Repeated misses therefore don't
                    // keep pushing the 0.27 second delay back.
                    if (!IsInvoking("hideQuickFolderList"))
                    {
                        Invoke("hideQuickFolderList", 0.27f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the current filter, hides the quick list and tells the matching tab. ModelLoaded and
    /// the folder setup branches also call it to reset state. The hover trigger is turned off and
    /// turned on again by endHoverCooldown after 0.04 seconds, the same short pause HoverStart
    /// uses.
    /// </summary>
    public void RemoveFolderButtonClicked()
    {
        FolderButtonAnimator.SetBool("Visible", false);
        selectedFolderName = null;
        hideQuickFolderList();
        filterUpdated();
        HoverTrigger.enabled = false;
        Invoke("endHoverCooldown", 0.04f);
    }

    public void FolderButtonClicked()
    {
        showFolderSelectionScreen(FilterType, true, null);
    }

    public void SelectFolderForHotkey(HotkeyEntry item)
    {
        currentlySelectingNewFolderForHotkey = item;
        // A null name or a blank folder becomes an empty string, both for the log and for the
        // folder to preselect.
        string itemName = item.Name == null ? string.Empty : item.Name;
        string folderName = item.Folder == null || item.Folder.IsNullOrEmptyOrWhitespace() ? string.Empty : item.Folder;
        showFolderSelectionScreen(FilterType, false, folderName);
        Debug.Log(LOG_TAG + " Selecting new folder for hotkey \"" + itemName + "\". Current folder: \"" + folderName + "\"");
    }

    /// <summary>
    /// Does the same for a model config item as SelectFolderForHotkey does for a hotkey. The choice
    /// comes back under SimpleFolderSelectedEventID.
    /// </summary>
    public void SelectFolderForModelConfigItem(ParameterSetting item)
    {
        currentlySelectingNewFolderForParameterSetting = item;
        string itemName = item.Name == null ? string.Empty : item.Name;
        string folderName = item.Folder == null || item.Folder.IsNullOrEmptyOrWhitespace() ? string.Empty : item.Folder;
        showFolderSelectionScreen(FilterType, false, folderName);
        Debug.Log(LOG_TAG + " Selecting new folder for config item \"" + itemName + "\". Current folder: \"" + folderName + "\"");
    }

    /// <summary>
    /// The order of the list built here is what OnItemSelectionEventOver relies on. With the
    /// generation options, index 0 is "add or modify", index 1 is auto-setup (hotkeys only), and
    /// the folders follow. Without them, index 0 is the "-" entry for no folder, and the folders
    /// start at index 1.
    /// </summary>
    private void showFolderSelectionScreen(UIFolderFilterType folderFilterType, bool addFolderGenerationOptions, string previouslySelectedFolder)
    {
        // Any open quick list is removed first. With no model loaded, nothing is shown.
        hideQuickFolderList();
        if (vtsModel == null)
        {
            return;
        }

        Debug.Log(LOG_TAG + " Showing folder selection screen for item type: " + folderFilterType);

        // Both counts are refreshed so each entry shows the current FileCount. The refresh also
        // resets item folders that point to deleted folders.
        updateFolderEntryCount_Hotkeys(vtsModel.ModelJSON.Hotkeys, vtsModel.ModelJSON.FolderInfo.HotkeyFolders);
        updateFolderEntryCount_ModelConfigItems(vtsModel.ModelJSON.ParameterSettings, vtsModel.ModelJSON.FolderInfo.ConfigItemFolders);

        List<ItemSelectionWindowEntry> listForSelection = new List<ItemSelectionWindowEntry>();
        int numFoldersIncluded = 0;
        string leftAddMarginWhitespace = "               ";

        if (addFolderGenerationOptions)
        {
            listForSelection.Add(new ItemSelectionWindowEntry()
            {
                title = leftAddMarginWhitespace + StringHelper.EmphasisNonBold(L.GetString("folder_g_add")),
                selectable = true,
                preSelected = false,
                colorOverride = Colors.Color.SpecialSelectionListItemColor,
                cachedIcon = AddOrModifyFolderIcon,
                cachedIconRemoveBackground = true
            });

            // This checks the component's FilterType, not the folderFilterType argument. Every
            // caller in this class passes FilterType, so the two agree.
            if (FilterType == UIFolderFilterType.Hotkeys)
            {
                listForSelection.Add(new ItemSelectionWindowEntry()
                {
                    title = leftAddMarginWhitespace + StringHelper.EmphasisNonBold(L.GetString("auto_setup_general_m_2_f")),
                    selectable = true,
                    preSelected = false,
                    colorOverride = Colors.Color.SpecialSelectionListItemColor,
                    cachedIcon = AutoSetupFolderIcon,
                    cachedIconRemoveBackground = true
                });
            }
        }
        else
        {
            // The "-" entry at index 0 stands for removing the item from its folder.
            // OnItemSelectionEventOver turns it into an empty folder string.
            listForSelection.Add(new ItemSelectionWindowEntry()
            {
                title = "  - ",
                selectable = true,
                preSelected = false,
                colorOverride = Colors.Color.SpecialSelectionListItemColor
            });
        }

        // NOTE: Other folder types can be added here when there are non-hotkey and non-item folder types in the future
        List<Folder> folders = null;
        if (folderFilterType == UIFolderFilterType.Hotkeys)
        {
            folders = vtsModel.ModelJSON.FolderInfo.HotkeyFolders;
        }
        else if (folderFilterType == UIFolderFilterType.ModelConfigItems)
        {
            folders = vtsModel.ModelJSON.FolderInfo.ConfigItemFolders;
        }

        foreach (Folder folder in folders)
        {
            string nameWithoutNamedColor = leftAddMarginWhitespace + "<size=102%>" + folder.Name + "</size>";
            string numItemsInFolder = leftAddMarginWhitespace + "<size=80%>" + string.Format(L.GetString("in_folder_general_m"), folder.FileCount) + "</size>";

            listForSelection.Add(new ItemSelectionWindowEntry()
            {
                title = nameWithoutNamedColor + "\n" + numItemsInFolder,
                selectable = true,
                preSelected = folder.Name != null && previouslySelectedFolder != null && previouslySelectedFolder.ExactMatchCaseSensitiveTrimmed(folder.Name),
                tag = L.GetString("k_folder_general_m"),
                cachedIcon = BasicFolderIcon,
                cachedIconRemoveBackground = true
            });

            ++numFoldersIncluded;
        }

        Debug.Log(LOG_TAG + " Number of folders to show: " + numFoldersIncluded);

        // Which event ID is used decides which branch of OnItemSelectionEventOver handles the
        // result. The title changes to match.
        ItemSelectionWindow.Instance().ShowForResult(addFolderGenerationOptions ? FolderSelectedEventID : SimpleFolderSelectedEventID, addFolderGenerationOptions ? L.GetString("generic_selection_e_select_one") : L.GetString("selection_hotkey_select_folder"), listForSelection,
            ItemSelectionWindowType.TYPE_SELECTION, true, true);
    }

    /// <summary>
    /// The button's represented object is the folder name. It becomes both the label text and the
    /// active filter.
    /// </summary>
    public void QuickSelectedItem(UIFolderEntryButton clickedButton)
    {
        // Clicked on quick selection list
        string folderName = clickedButton.GetRepresentedObject();
        FolderNameText.text = folderName;
        selectedFolderName = folderName;

        filterUpdated();

        hideQuickFolderList();
        FolderButtonAnimator.SetBool("Visible", true);
    }

    public void QuickSelectItemHovered(UIFolderEntryButton clickedButton)
    {

    }

    /// <summary>
    /// Turns the selected index back into a folder, using the list order built in
    /// showQuickFolderList's sibling, showFolderSelectionScreen. For a simple hotkey selection, ID
    /// 0 means no folder and ID 3 means HotkeyFolders[2]. For folder setup, hotkey folders start at
    /// ID 2 and config item folders at ID 1. So ID 4 picks HotkeyFolders[2] or
    /// ConfigItemFolders[3].
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (vtsModel == null)
        {
            return;
        }

        if (eventID.Equals(SimpleFolderSelectedEventID))
        {
            // Only happens on item selection
            if (success)
            {
                if (FilterType == UIFolderFilterType.Hotkeys)
                {
                    string folder = (selectedID == 0) ? string.Empty : vtsModel.ModelJSON.FolderInfo.HotkeyFolders[selectedID - 1].Name;
                    currentlySelectingNewFolderForHotkey.Folder = folder;
                }
                else if (FilterType == UIFolderFilterType.ModelConfigItems)
                {
                    string folder = (selectedID == 0) ? string.Empty : vtsModel.ModelJSON.FolderInfo.ConfigItemFolders[selectedID - 1].Name;
                    currentlySelectingNewFolderForParameterSetting.Folder = folder;
                }

                // Update model config
                HotkeyTab.UpdateFolderCheckmarks();
                // Checkmarks are refreshed in both tabs whatever the filter type. The model is
                // then saved so the new assignment persists.
                ModelTab.UpdateFolderCheckmarks();

                filterUpdated();
                VTubeStudioModelLoader.Instance().SaveModel(vtsModel.ModelJSON);
            }

            // The pending items are cleared even when the selection was cancelled, so a later
            // result can't write to a stale item.
            currentlySelectingNewFolderForHotkey = null;
            currentlySelectingNewFolderForParameterSetting = null;
        }
        else if (eventID.Equals(FolderSelectedEventID))
        {
            // Only happens on folder setup
            if (success)
            {
                if (selectedID == 0)
                {
                    // Clicked on "Create/Modify Folders"
                    RemoveFolderButtonClicked();
                    // The filter is cleared and the config window hidden before the folder creator
                    // opens. hotkeyModificationDone refreshes the checkmarks when the creator
                    // finishes.
                    ConfigWindowController.Instance().Hide();
                    UIFolderCreator.Instance().CreateModifyOrFolders(FilterType, hotkeyModificationDone);
                }
                else if (selectedID == 1 && FilterType == UIFolderFilterType.Hotkeys)
                {
                    // Auto-setup hotkey folders

                    if (vtsModel == null || vtsModel.ModelJSON == null || vtsModel.ModelJSON.Hotkeys == null || vtsModel.ModelJSON.Hotkeys.Count <= 0)
                    {
                        // Auto-setup is refused with an info window when the model has no hotkeys.
                        // The filter then stays as it was.
                        Debug.Log(LOG_TAG + " Cannot run auto-setup for hotkey folders when model has no hotkeys. Please create at least one hotkey first.");
                        InfoWindow.Instance().ShowInfo(L.GetString("cannot_use_auto_setup_no_hotkeys_m"), null, false, true, -1, "m_inf_b_1");
                        return;
                    }

                    RemoveFolderButtonClicked();
                    Debug.Log(LOG_TAG + " Asking user about running auto-setup for hotkey folders.");
                    // Nothing changes until the user answers. autoCreateFolders receives that
                    // answer.
                    YesNo.Instance().Ask(autoCreateFolders, L.GetString("folder_auto_setup_general_expl"));
                }
                else
                {
                    int folderIndex = 0;
                    Folder folder = null;

                    switch (FilterType)
                    {
                        case UIFolderFilterType.Hotkeys:
                            // The hotkey list has two leading options, so the offset here is 2.
                            // The config item list has only one, so its offset is 1.
                            folderIndex = selectedID - 2;
                            folder = vtsModel.ModelJSON.FolderInfo.HotkeyFolders[folderIndex];
                            FolderNameText.text = folder.Name;
                            selectedFolderName = folder.Name;
                            break;

                        case UIFolderFilterType.ModelConfigItems:
                            folderIndex = selectedID - 1;
                            folder = vtsModel.ModelJSON.FolderInfo.ConfigItemFolders[folderIndex];
                            FolderNameText.text = folder.Name;
                            selectedFolderName = folder.Name;
                            break;

                        // NOTE: Other folder types can be added here when there are non-hotkey and non-item folder types in the future
                    }

                    // Applies the chosen folder as the filter and shows the folder button state
                    // through the animator's Visible flag.
                    filterUpdated();
                    FolderButtonAnimator.SetBool("Visible", true);
                }
            }
        }
    }

    /// <summary>
    /// Called for both filter types. Only a successful run of the folder creator refreshes the
    /// checkmarks.
    /// </summary>
    private void hotkeyModificationDone(bool success)
    {
        if (success)
        {
            HotkeyTab.UpdateFolderCheckmarks();
            ModelTab.UpdateFolderCheckmarks();
        }
    }

    /// <summary>
    /// Overwrites every hotkey's folder with the name its action maps to, collects the distinct
    /// names in first-seen order, then replaces the whole hotkey folder list with new
    /// LightFolderColor folders. For example, actions ToggleExpression, TriggerAnimation and
    /// RemoveAllExpressions give the folders "Expressions" and "Animations". That reports 2 folders
    /// and 3 hotkeys. FileCount isn't set here; the next count update fills it in.
    /// </summary>
    private void autoCreateFolders(YesNoResult selection)
    {
        if (selection == YesNoResult.Yes)
        {
            Debug.Log(LOG_TAG + " Running hotkey folder auto-setup...");
            List<string> allHotkeyFolders = new List<string>();
            int hotkeyFoldersCreated = 0;
            int hotkeysWithFolderAssigned = 0;

            if (vtsModel != null && vtsModel.ModelJSON.Hotkeys != null)
            {
                foreach (HotkeyEntry hotkey in vtsModel.ModelJSON.Hotkeys)
                {
                    hotkey.Folder = folderNameForHotky(hotkey.Hotkey.Action);
                    if (hotkey.Folder != null && !hotkey.Folder.IsNullOrEmptyOrWhitespace() && !allHotkeyFolders.Contains(hotkey.Folder))
                    {
                        allHotkeyFolders.Add(hotkey.Folder);
                    }
                    // Counts every hotkey visited, because each one gets a folder name. "Other" or
                    // "Unknown" are names too.
                    ++hotkeysWithFolderAssigned;
                }

                // Earlier folders are discarded, including any the user made by hand. Only names
                // produced from actions remain.
                vtsModel.ModelJSON.FolderInfo.HotkeyFolders.Clear();
                foreach (string hotkeyFolder in allHotkeyFolders)
                {
                    Folder folder = new Folder();
                    folder.Name = hotkeyFolder;
                    folder.Color = Colors.Color.LightFolderColor;
                    vtsModel.ModelJSON.FolderInfo.HotkeyFolders.Add(folder);
                    ++hotkeyFoldersCreated;
                }
            }

            HotkeyTab.UpdateFolderCheckmarks();
            ModelTab.UpdateFolderCheckmarks();
            VTubeStudioModelLoader.Instance().SaveModel(vtsModel.ModelJSON);

            Debug.Log(LOG_TAG + " Auto-setup for hotkey folders done. Folders created: " + hotkeyFoldersCreated + ". Hotkeys: " + hotkeysWithFolderAssigned);

            string completeMessage = string.Format(L.GetString("folder_auto_setup_done_p"), StringHelper.EmphasisNonBold(hotkeyFoldersCreated.ToString()), StringHelper.EmphasisNonBold(hotkeysWithFolderAssigned.ToString()));
            InfoWindow.Instance().ShowInfo(completeMessage.SizePercent(113), null, false, false, -1, "m_inf_b_1");
        }
        else
        {
            Debug.Log(LOG_TAG + " Canceled hotkey folder auto-setup.");
        }
    }

    /// <summary>
    /// Unset maps to "Other". Any action not listed here falls through to "Unknown", which then
    /// becomes a folder of its own during auto-setup.
    /// </summary>
    private string folderNameForHotky(HotkeyAction hotkeyAction)
    {
        switch (hotkeyAction)
        {
            // NOTE: These names cannot be translated into any other language; they're hard-coded in VTS, verbatim.

            case HotkeyAction.Unset: return "Other";
            case HotkeyAction.TriggerAnimation: return "Animations";
            case HotkeyAction.ChangeIdleAnimation: return "Animations";
            case HotkeyAction.ToggleExpression: return "Expressions";
            case HotkeyAction.RemoveAllExpressions: return "Expressions";
            case HotkeyAction.MoveModel: return "Model Position";
            case HotkeyAction.ChangeBackground: return "Backgrounds";
            case HotkeyAction.ReloadMicrophone: return "Functions";
            case HotkeyAction.ReloadTextures: return "Functions";
            case HotkeyAction.CalibrateCam: return "Functions";
            case HotkeyAction.ChangeVTSModel: return "Model Change";
            case HotkeyAction.TakeScreenshot: return "Functions";
            case HotkeyAction.ScreenColorOverlay: return "Color Overlays";
            case HotkeyAction.RemoveAllItems: return "Items";
            case HotkeyAction.ToggleItemScene: return "Items";
            case HotkeyAction.DownloadRandomWorkshopItem: return "Items";
            case HotkeyAction.ExecuteItemAction: return "Items";
            case HotkeyAction.ArtMeshColorPreset: return "Color Overlays";
            case HotkeyAction.ToggleTracker: return "Functions";
            case HotkeyAction.LoadEffectPreset: return "Effects";
            case HotkeyAction.ToggleLive2DEditorAPI: return "Functions";
        }

        return "Unknown";
    }

    private void filterUpdated()
    {
        // The empty string is only used for the log. The tab is given selectedFolderName as it is,
        // possibly null.
        string folderName = selectedFolderName == null ? "" : selectedFolderName;

        // Only the tab matching FilterType is told. Any other filter type is ignored.
        switch (FilterType)
        {
            case UIFolderFilterType.Hotkeys:
                Debug.Log(LOG_TAG + " Setting hotkey folder filter to folder: \"" + folderName + "\"");
                HotkeyTab.FolderUpdated(selectedFolderName);
                break;

            case UIFolderFilterType.ModelConfigItems:
                Debug.Log(LOG_TAG + " Setting model config item folder filter to folder: \"" + folderName + "\"");
                ModelTab.FolderUpdated(selectedFolderName);
                break;

            // NOTE: Other folder types can be added here when there are non-hotkey and non-item folder types in the future
        }
    }

    public void HoverStart()
    {
        // Shows the list and then briefly turns off the hover trigger. From here on, Update's
        // raycast polling decides when to hide it.
        showQuickFolderList();
        HoverTrigger.enabled = false;
        Invoke("endHoverCooldown", 0.04f);
    }

    private void endHoverCooldown()
    {
        HoverTrigger.enabled = true;
    }

    private void hideQuickFolderList()
    {
        if (!foldersShown)
        {
            return;
        }

        // Every folder button currently under the holder is removed through DeleteEntry. The list
        // is rebuilt from scratch on the next show.
        UIFolderEntryButton[] quickFolderButtons = QuickFolderSelectionButtonHolder.GetComponentsInChildren<UIFolderEntryButton>();
        foreach (UIFolderEntryButton item in quickFolderButtons)
        {
            item.DeleteEntry();
        }

        foldersShown = false;
    }

    private void showQuickFolderList()
    {
        // Returns without doing anything when no model is loaded or the list already exists.
        if (vtsModel == null)
        {
            return;
        }

        if (foldersShown)
        {
            return;
        }

        updateFolderEntryCount_Hotkeys(vtsModel.ModelJSON.Hotkeys, vtsModel.ModelJSON.FolderInfo.HotkeyFolders);
        updateFolderEntryCount_ModelConfigItems(vtsModel.ModelJSON.ParameterSettings, vtsModel.ModelJSON.FolderInfo.ConfigItemFolders);

        // At most 16 buttons are built. Folders are walked from the end of the list backwards, and
        // null entries are skipped.
        int maxShown = 16;
        int shownCount = 0;

        List<Folder> folders = null;
        switch (FilterType)
        {
            case UIFolderFilterType.Hotkeys:
                folders = vtsModel.ModelJSON.FolderInfo.HotkeyFolders;
                break;

            case UIFolderFilterType.ModelConfigItems:
                folders = vtsModel.ModelJSON.FolderInfo.ConfigItemFolders;
                break;

                // NOTE: Other folder types can be added here when there are non-hotkey and non-item folder types in the future
        }

        if (folders != null && folders.Count > 0)
        {
            // With 20 folders, indices 19 down to 4 are shown, at offsets 0 to 15. Index 19 gets
            // offset 0.
            for (int i = folders.Count - 1; i >= 0; i--)
            {
                Folder folder = folders[i];
                if (folder == null)
                {
                    continue;
                }
                
                if (shownCount >= maxShown)
                {
                    break;
                }

                GameObject newFolderObject = Instantiate(FolderButtonTemplate.gameObject, QuickFolderSelectionButtonHolder);
                UIFolderEntryButton newFolderButton = newFolderObject.GetComponent<UIFolderEntryButton>();
                newFolderButton.SetText(folder.Name);
                newFolderButton.SetColor(folder.Color);
                // The offset is the button's position among the shown buttons, not the folder's
                // index in the list.
                newFolderButton.SetOffset(shownCount);
                newFolderButton.SetNumber(folder.FileCount);
                newFolderObject.SetActive(true);

                ++shownCount;
            }
        }

        // This is set even when there are no folders. Update then polls and schedules a hide,
        // which simply clears the flag.
        foldersShown = true;
    }

    /// <summary>
    /// Makes every hotkey's folder either a current folder name or an empty string. It recounts the
    /// hotkeys in each folder and stores the count in FileCount. If the quick list is open, it also
    /// updates the numbers on its buttons. For example, with folders A and B and hotkeys in A, A, C
    /// and null: A gets 2 and B gets 0. The hotkey in C is reset to "" and the null one becomes "".
    /// </summary>
    private void updateFolderEntryCount_Hotkeys(List<HotkeyEntry> hotkeys, List<Folder> hotkeyFolders)
    {
        List<string> folderNames = new List<string>();
        foreach (Folder folder in hotkeyFolders)
        {
            folderNames.Add(folder.Name);
        }

        Dictionary<string, int> hotkeysPerFolder = new Dictionary<string, int>();
        foreach (HotkeyEntry hotkey in hotkeys)
        {
            if (hotkey != null && hotkey.Folder != null)
            {
                // A folder name that no longer exists is treated as a deleted folder, and the
                // hotkey is taken out of it. This also covers hotkeys that already have an empty
                // folder.
                if (!folderNames.Contains(hotkey.Folder))
                {
                    // Quit hotkey from folder if folder was deleted
                    hotkey.Folder = string.Empty;
                }
                else if (hotkeysPerFolder.ContainsKey(hotkey.Folder))
                {
                    hotkeysPerFolder[hotkey.Folder] = hotkeysPerFolder[hotkey.Folder] + 1;
                }
                else
                {
                    hotkeysPerFolder.Add(hotkey.Folder, 1);
                }
            }
            else if (hotkey != null && hotkey.Folder == null)
            {
                hotkey.Folder = string.Empty;
            }
        }

        foreach (Folder folder in hotkeyFolders)
        {
            folder.FileCount = hotkeysPerFolder.TryGetValue(folder.Name, out int count) ? count : 0;
        }

        UIFolderEntryButton[] quickFolderButtons = QuickFolderSelectionButtonHolder.GetComponentsInChildren<UIFolderEntryButton>();
        if (foldersShown && quickFolderButtons != null && quickFolderButtons.Length > 0 && hotkeysPerFolder != null)
        {
            foreach (UIFolderEntryButton folderButton in quickFolderButtons)
            {
                if (folderButton != null && folderButton.GetRepresentedObject() != null)
                {
                    // The visible buttons are matched by the folder name they represent. A name
                    // with no hotkeys shows 0.
                    folderButton.SetNumber(hotkeysPerFolder.TryGetValue(folderButton.GetRepresentedObject(), out int count) ? count : 0);
                }
            }
        }
    }

    /// <summary>
    /// Works like updateFolderEntryCount_Hotkeys but for model config items. It also resets folders
    /// that no longer exist and refreshes the numbers on the visible buttons.
    /// </summary>
    private void updateFolderEntryCount_ModelConfigItems(List<ParameterSetting> parameterSettings, List<Folder> configItemFolders)
    {
        List<string> folderNames = new List<string>();
        foreach (Folder folder in configItemFolders)
        {
            folderNames.Add(folder.Name);
        }

        Dictionary<string, int> configItemsPerFolder = new Dictionary<string, int>();
        foreach (ParameterSetting configItem in parameterSettings)
        {
            if (configItem != null && configItem.Folder != null)
            {
                if (!folderNames.Contains(configItem.Folder))
                {
                    // Quit config item from folder if folder was deleted
                    configItem.Folder = string.Empty;
                }
                else if (configItemsPerFolder.ContainsKey(configItem.Folder))
                {
                    configItemsPerFolder[configItem.Folder] = configItemsPerFolder[configItem.Folder] + 1;
                }
                else
                {
                    configItemsPerFolder.Add(configItem.Folder, 1);
                }
            }
            else if (configItem != null && configItem.Folder == null)
            {
                configItem.Folder = string.Empty;
            }
        }

        foreach (Folder folder in configItemFolders)
        {
            folder.FileCount = configItemsPerFolder.TryGetValue(folder.Name, out int count) ? count : 0;
        }

        UIFolderEntryButton[] quickFolderButtons = QuickFolderSelectionButtonHolder.GetComponentsInChildren<UIFolderEntryButton>();
        if (foldersShown && quickFolderButtons != null && quickFolderButtons.Length > 0 && configItemsPerFolder != null)
        {
            foreach (UIFolderEntryButton folderButton in quickFolderButtons)
            {
                if (folderButton != null && folderButton.GetRepresentedObject() != null)
                {
                    folderButton.SetNumber(configItemsPerFolder.TryGetValue(folderButton.GetRepresentedObject(), out int count) ? count : 0);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no folder filter is active.
    /// </summary>
    public string GetCurrentFolderName()
    {
        return selectedFolderName;
    }

    /// <summary>
    /// A null model hides this component's GameObject. Any model resets the filter and cancels a
    /// pending hide. For a loaded model, the counts are recomputed, which also clears folders that
    /// no longer exist, before both tabs refresh their checkmarks. Only the pending hotkey is
    /// cleared here.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;

        bool modelPresentAndLoaded = vtsModel != null;
        gameObject.SetActive(modelPresentAndLoaded);
        CancelInvoke("hideQuickFolderList");
        // This runs even for a null model. It calls filterUpdated, which hands the tab a null
        // folder.
        RemoveFolderButtonClicked();

        if (modelPresentAndLoaded)
        {
            Debug.Log(LOG_TAG + " New model loaded, removing current folder filter and showing folder UI.");

            updateFolderEntryCount_Hotkeys(vtsModel.ModelJSON.Hotkeys, vtsModel.ModelJSON.FolderInfo.HotkeyFolders);
            updateFolderEntryCount_ModelConfigItems(vtsModel.ModelJSON.ParameterSettings, vtsModel.ModelJSON.FolderInfo.ConfigItemFolders);
            HotkeyTab.UpdateFolderCheckmarks();
            ModelTab.UpdateFolderCheckmarks();
        }
        else
        {
            Debug.Log(LOG_TAG + " Model unloaded. Removing current folder filter and hiding folder UI.");
        }

        currentlySelectingNewFolderForHotkey = null;
    }

    /// <summary>
    /// Recounts only the list that matches FilterType, so folder numbers stay right after items are
    /// added or removed. The added flag doesn't change what happens.
    /// </summary>
    public void UserAddedOrRemovedItem(bool added)
    {
        if (vtsModel != null)
        {
            switch (FilterType)
            {
                case UIFolderFilterType.Hotkeys:
                    updateFolderEntryCount_Hotkeys(vtsModel.ModelJSON.Hotkeys, vtsModel.ModelJSON.FolderInfo.HotkeyFolders);
                    break;

                case UIFolderFilterType.ModelConfigItems:
                    updateFolderEntryCount_ModelConfigItems(vtsModel.ModelJSON.ParameterSettings, vtsModel.ModelJSON.FolderInfo.ConfigItemFolders);
                    break;

                    // NOTE: Other folder types can be added here when there are non-hotkey and non-item folder types in the future
            }
        }
    }
}
