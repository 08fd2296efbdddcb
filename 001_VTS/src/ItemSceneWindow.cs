/*
 * Lets the user browse, create, edit, save and delete item scenes, which are stored as
 * ".itemscene.json" files in the item scenes folder. ShowItemSceneList refreshes a sorted cache of
 * all scene files and shows them through ItemSelectionWindow. The user's choice comes back to
 * OnItemSelectionEventOver, which calls LoadSceneInWindow for either a new scene or a saved one.
 * initializeFromScene merges the saved scene's items with the items currently in use and builds
 * one list row per item. Those rows are what SaveClicked later writes out, after it stamps the
 * scene and group names and moves dragged-in files into the Items folder. The scene cache is
 * shared by the list indices, the duplicate-name check and the group counters, so it must be
 * filled before a scene is opened.
 */
using Lean.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemSceneWindow : AutoScaleWindow
{
    /// <summary>
    /// Prefix for the error logged when reading scene files fails.
    /// </summary>
    private const string DEBUG_TAG = "[ItemScenes]";

    public ItemController itemController;
    public ItemThumbnailCreator thumbnailCreator;
    public ItemSelectionWindow SelectionWindow;

    public InfoWindowNamespace.InfoWindow Info;

    public RectTransform MainWindowPanel;

    public TextMeshProUGUI ItemsInSceneCounterText;
    public TextMeshProUGUI OtherScenesInSameGroupText;

    public GameObject ItemListItemContainer;

    public LeanButton DeleteSceneButton;

    public GameObject SaveButtonClickBlocker;
    public GameObject NameLockedIndicator;

    public ScrollRect scrollRect;
    public Slider slider;

    public LeanWindow window;

    public Camera frontUICamera;

    public SceneItemListUIEntry ItemTemplate;

    public Texture2D NewItemSceneTexture;
    /// <summary>
    /// PNG of NewItemSceneTexture encoded as base64 in Start, used as the right-hand icon of the
    /// "create new" list entry.
    /// </summary>
    private string newItemSceneTextureBase64;

    public TMP_InputField TextInputSceneName, TextInputGroupName;

    /// <summary>
    /// Event IDs that tag each request sent to SelectionWindow. OnItemSelectionEventOver compares
    /// the returned ID against these to know which dialog answered.
    /// </summary>
    private string deleteItemSceneAreYouSureEventID = ItemSelectionWindow.EventID("DeleteItemSceneAreYouSure");
    private string selectItemSceneEventID = ItemSelectionWindow.EventID("SelectItemSceneOrCreateNew");
    private string selectItemSceneGroupEventID = ItemSelectionWindow.EventID("SelectItemSceneGroupForItemScene");

    /// <summary>
    /// Rows currently shown for the opened scene. SaveClicked reads their IsSelected flags to
    /// decide which items end up in the file.
    /// </summary>
    private List<SceneItemListUIEntry> currentListEntries = new List<SceneItemListUIEntry>();

    /// <summary>
    /// Scene being edited. For a new scene this is the scene built from the live items, and
    /// SaveClicked overwrites its name, group, ID and items.
    /// </summary>
    private ItemScene currentlyOpenedScene;
    /// <summary>
    /// Scene files sorted by group and then by name. Entry i of the selection list maps to index i
    /// - 1 here, because entry 0 is "create new".
    /// </summary>
    private List<ItemScene> cachedItemScenesForSceneList;
    /// <summary>
    /// True while an existing scene is open. It skips the duplicate-name check and enables the
    /// group count correction.
    /// </summary>
    private bool currentlyEditingExistingScene = false;

    /// <summary>
    /// Trimmed, lower-case group name of the scene at the moment it was opened, or empty for a new
    /// scene.
    /// </summary>
    private string groupWhenInitializingItem = string.Empty;

    public Texture WebItemListPreviewDefaultTexture;

    /// <summary>
    /// Removes every scene file whose name contains "+" before anything reads the folder.
    /// updateSaveButtonBlocked rejects "+" in scene names, so such files cannot be produced by
    /// saving from this window.
    /// </summary>
    private void Awake()
    {
        void deleteAllBadJSONFiles()
        {
            string folderOfScenes = IOHelper.GetItemScenesFolderPath();
            bool dirExists = IOHelper.CheckIfDirExists(folderOfScenes);
            if (dirExists)
            {
                // Only the top level of the folder is searched, matching GetAllValidItemScenes.
                IEnumerable<string> allScenes = IOHelper.GetFilesWithExtensionInFolder(folderOfScenes, ".itemscene.json", false);
                foreach (string scene in allScenes)
                {
                    string fileName = System.IO.Path.GetFileName(scene);
                    if (fileName.Contains("+"))
                    {
                        // A failed delete is logged and the loop moves on to the next file, so one
                        // locked file does not stop the cleanup.
                        try
                        {
                            Debug.Log("Trying to delete invalid ItemScene file: " + scene);
                            System.IO.File.Delete(scene);
                        }
                        catch
                        {
                            Debug.LogError("Failed to delete invalid ItemScene file: " + scene);
                        }
                    }
                }
            }
        }
        deleteAllBadJSONFiles();
    }

    void Start()
    {
        // Encoded once here rather than every time the list is shown.
        newItemSceneTextureBase64 = System.Convert.ToBase64String(NewItemSceneTexture.EncodeToPNG());
        initItemSelectionWindow();
    }

    /// <summary>
    /// One-time setup. The window starts invisible and turned off, is stretched to the full width
    /// of its parent, and is handed to the auto-scale logic.
    /// </summary>
    private void initItemSelectionWindow()
    {
        GetComponent<CanvasGroup>().alpha = 0f;

        //dirty hack except it's not, just first time init
        window.TurnOff();

        RectTransform rect = (RectTransform)transform;
        rect.SetLeft(0);
        rect.SetRight(0);

        SetAutoScaleWindow(MainWindowPanel, 80, 2590);
        SetWindowScalingActive(true);

        // The template row stays hidden and only serves as the source for Instantiate.
        ItemTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the choice list and waits for the answer in OnItemSelectionEventOver. Entry 0 is
    /// always "create new", and the scenes follow in cache order, so the cache is refreshed here
    /// right before the indices are handed out.
    /// </summary>
    public void ShowItemSceneList()
    {
        string title = L.GetString("item_scene_what_to_do");
        List<ItemSelectionWindowEntry> entries = new List<ItemSelectionWindowEntry>();

        //create new scene
        ItemSelectionWindowEntry createNewSceneOption = new ItemSelectionWindowEntry()
        {
            title = L.GetString("item_scene_create_new"),
            selectable = true,
            base64IconRight = newItemSceneTextureBase64,
            colorOverride = Colors.Color.SpecialSelectionListItemColor
        };
        entries.Add(createNewSceneOption);

        UpdateSceneCache();

        foreach (ItemScene itemScene in cachedItemScenesForSceneList)
        {
            // The bracketed count shows only items flagged Selected. For example, a scene with 4
            // selected items named "Stage" shows as "[4] Stage".
            int itemCount = itemScene.Items.Count(x => x.Selected == true);

            // Group and model names fall back to a single space, so the formatted line still
            // appears when the value is missing.
            bool hasSceneGroup = itemScene.SceneGroupName != null && itemScene.SceneGroupName.IsNotNullOrEmpty();
            bool hasSceneModel = itemScene.SceneModel != null && itemScene.SceneModel.IsNotNullOrEmpty();

            string gName   = String.Format(L.GetString("item_group_name_short"),  (hasSceneGroup ? " " + itemScene.SceneGroupName.Trim() : " "));
            string sceneVM = String.Format(L.GetString("item_in_scene_model"),    (hasSceneModel ? " " + itemScene.SceneModel.Trim() : " "));

            string title1 = string.Format("<size=90%> <b>[{0}]</b> {1}</size>", itemCount, itemScene.SceneName);
            string title2 = "<size=77%>" + "\n   " + gName + "</size>";
            string title3 = "<size=77%>" + "\n   " + sceneVM + "</size>";

            ItemSelectionWindowEntry newSceneOption = new ItemSelectionWindowEntry()
            {
                title = title1 + title2 + title3,
                selectable = true
            };
            entries.Add(newSceneOption);
        }

        SelectionWindow.ShowForResult(selectItemSceneEventID, title, entries, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Rereads every scene file and orders the result by trimmed, lower-cased group name, then by
    /// scene name. Scenes without a group, whose group name is empty, come first.
    /// </summary>
    public void UpdateSceneCache()
    {
        cachedItemScenesForSceneList = GetAllValidItemScenes();
        cachedItemScenesForSceneList = cachedItemScenesForSceneList.OrderBy(x => x.SceneGroupName.ToLowerInvariant().Trim()).ThenBy(x => x.SceneName.ToLowerInvariant().Trim()).ToList();
    }

    /// <summary>
    /// Load a scene in the window UI, or if the ItemScene instance supplied is null, you will bee creating new scenes.
    /// </summary>
    /// <param name="savedScene"></param>
    public void LoadSceneInWindow(ItemScene savedScene = null)
    {
        UpdateScale(); //safety bugfix #1

        window.TurnOn();

        bool isCreateNew = savedScene == null;
        currentlyEditingExistingScene = !isCreateNew;

        // In create mode the new scene starts from a snapshot of the items currently in use.
        ItemScene sceneToInitializeFrom = isCreateNew ? itemController.GetCurrentItemScene(SceneItemPinType.Both, false, true, false) : savedScene;
        
        initializeFromScene(sceneToInitializeFrom, isCreateNew);

        UpdateScrollBarState();
        ScrollListToTop();
    }

    /// <summary>
    /// Reads every ".itemscene.json" file through the item controller. Any exception stops the
    /// reading and returns the scenes collected so far, logging only the stack trace.
    /// </summary>
    public List<ItemScene> GetAllValidItemScenes()
    {
        List<ItemScene> allValidItemScenes = new List<ItemScene>();

        try
        {
            string folderOfScenes = IOHelper.GetItemScenesFolderPath();
            bool dirExists = IOHelper.CheckIfDirExists(folderOfScenes);
            if (dirExists)
            {
                IEnumerable<string> allScenes = IOHelper.GetFilesWithExtensionInFolder(folderOfScenes, ".itemscene.json", false);
                foreach (string scene in allScenes)
                {
                    ItemScene itemScene = itemController.TryToReadItemFileAndLoad(scene, false, false, true, false);
                    allValidItemScenes.Add(itemScene);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(DEBUG_TAG + " Error while trying to read scene files: " + e.StackTrace);
        }

        return allValidItemScenes;
    }

    /// <summary>
    /// Decides which items a scene's rows show, and in what order. Items of the opened scene come
    /// first, sorted by descending Order and marked selected. Items in use that belong to other
    /// scenes come after them, deselected, so they can be added by clicking. The list held in
    /// sceneToInitializeFrom.Items is changed in place by the replace and sort steps.
    /// </summary>
    private void initializeFromScene(ItemScene sceneToInitializeFrom, bool isCreateNew)
    {
        currentlyOpenedScene = sceneToInitializeFrom;

        List<ItemMetadata> itemsInCurrentSceneFinal = sceneToInitializeFrom.Items;

        List<ItemMetadata> itemsNotBelongingToCurrentSceneAtEnd = new List<ItemMetadata>();

        // Merging only happens when editing. A new scene already consists of the live items.
        if (!isCreateNew)
        {
            ItemScene currentScene = itemController.GetCurrentItemScene(SceneItemPinType.Both, false, true, false);
            if (currentScene != null && currentScene.Items != null && currentScene.Items.IsEmpty() == false)
            {
                // Scene names are matched ignoring case. Items whose Scene is null fall into
                // neither of the two lists and are not shown.
                itemsNotBelongingToCurrentSceneAtEnd = currentScene.Items.Where(item => (item.Scene != null && !item.Scene.Equals(sceneToInitializeFrom.SceneName, System.StringComparison.OrdinalIgnoreCase))).ToList();

                List<ItemMetadata> itemsBelongingToCurrentScene = currentScene.Items.Where(item => (item.Scene != null && item.Scene.Equals(sceneToInitializeFrom.SceneName, System.StringComparison.OrdinalIgnoreCase))).ToList();

                List<ItemMetadata> itemsToReplaceInTarget = new List<ItemMetadata>();
                List<ItemMetadata> itemsReplacingInTarget = new List<ItemMetadata>();

                //First find items to replace.
                foreach (ItemMetadata targetItem in itemsInCurrentSceneFinal)
                {
                    foreach (ItemMetadata belongingItem in itemsBelongingToCurrentScene)
                    {
                        if (targetItem.ItemInstanceUUID.Equals(belongingItem.ItemInstanceUUID, System.StringComparison.OrdinalIgnoreCase))
                        {
                            itemsReplacingInTarget.Add(belongingItem);
                            itemsToReplaceInTarget.Add(targetItem);
                        }
                    }
                }

                //Remove old items.
                foreach (ItemMetadata itemForRemovingInTarget in itemsToReplaceInTarget)
                {
                    itemsInCurrentSceneFinal.Remove(itemForRemovingInTarget);
                }

                //Add new items, which have been replaced.
                itemsInCurrentSceneFinal.AddRange(itemsReplacingInTarget);

                //Deselect all items that don't belong to current scene.
                foreach (ItemMetadata itemOfOtherScene in itemsNotBelongingToCurrentSceneAtEnd)
                {
                    itemOfOtherScene.Selected = false;
                }
            }
        }

        //
        // UI init.
        //
        DeleteSceneButton.transform.parent.parent.gameObject.SetActive(!isCreateNew);

        //Clear items already in list (in current window only, not in scene!).
        currentListEntries.ForEach(x => UnityEngine.Object.Destroy(x.gameObject));
        currentListEntries.Clear();

        // Highest Order first. For example, orders 3, -1 and 5 become 5, 3, -1.
        itemsInCurrentSceneFinal.Sort((x, y) => (y.Order.CompareTo(x.Order)));

        //Mark all items that belong to current scene as selected.
        itemsInCurrentSceneFinal.ForEach(item => 
        {
            item.Selected = true;
        });

        //Sort scene items in order first.
        itemsNotBelongingToCurrentSceneAtEnd.Sort((x, y) => (y.Order.CompareTo(x.Order)));

        //Add items that DON'T belong to current scene to the end of item order list. 
        itemsInCurrentSceneFinal.AddRange(itemsNotBelongingToCurrentSceneAtEnd);

        //Remove duplicates: we want the ones in selected scene (and its position in the list), not the ones in OTHER scene.
        itemsInCurrentSceneFinal = itemsInCurrentSceneFinal.GroupBy(x => x.ItemInstanceUUID).Select(x => x.First()).ToList();

        if (isCreateNew)
        {
            TextInputGroupName.SetTextWithoutNotify("");
            TextInputSceneName.SetTextWithoutNotify("");
            groupWhenInitializingItem = string.Empty;
        }
        else
        {
            TextInputGroupName.SetTextWithoutNotify(sceneToInitializeFrom.SceneGroupName.Trim());
            TextInputSceneName.SetTextWithoutNotify(sceneToInitializeFrom.SceneName.Trim());
            // Stored lower-case, for the comparison in updateOtherScenesInGroupCount.
            groupWhenInitializingItem = sceneToInitializeFrom.SceneGroupName.Trim().ToLowerInvariant();
        }

        //"Create New Scene" mode
        TextInputSceneName.transform.parent.parent.GetComponent<Image>().enabled = isCreateNew;
        TextInputSceneName.interactable = isCreateNew;
        NameLockedIndicator.SetActive(!isCreateNew);
        RectTransform scroll = ((RectTransform)TextInputSceneName.transform.parent.transform);
        var mi = scroll.offsetMin;
        mi.x = isCreateNew ? 40 : 120;
        scroll.offsetMin = mi;

        //Show items in the current scene plus any items not belonging to the scene at the bottom of the list (that can be re-added by selecting them).
        foreach (ItemMetadata item in itemsInCurrentSceneFinal)
        {
            GameObject newListItemObj = Instantiate(ItemTemplate.gameObject, ItemListItemContainer.transform);
            SceneItemListUIEntry newListItem = newListItemObj.GetComponent<SceneItemListUIEntry>();

            // In create mode every row starts selected, whatever the item's own flag says.
            bool isSelected = isCreateNew || item.Selected;
            newListItem.ItemObject = item;
            newListItem.IsSelected = isSelected;
            newListItem.BaseItem.color = isSelected ? newListItem.SelectedColor : newListItem.DeselectedColor;
            newListItem.ItemNameText.text = item.IsWeb ? WebItemController.GetWebItemNameForUIDisplay(item) : item.ItemName;

            if (item.IsWeb)
            {
                // Long URLs are shortened by StringHelper.CensorAfterXChars with a limit of 64 and
                // a "..." marker. "file:" URLs are replaced below by a localized placeholder, so
                // local paths are not shown in the list.
                string webCensoredUrl = (item.WebItemURL == null || StringHelper.IsNullOrEmptyOrWhitespace(item.WebItemURL)) ? string.Empty : StringHelper.CensorAfterXChars(item.WebItemURL.Trim(), "*", 9999999, 64, "...");

                if (StringHelper.TrimAndLower(webCensoredUrl).StartsWith("file:".ToLowerInvariant()))
                {
                    webCensoredUrl = L.GetString("web_item_local_file_path_censored");
                }

                string webInfo = "\n" + StringHelper.SizePercent("\n", 18) + StringHelper.SizePercent(StringHelper.EmphasisNonBold("URL: ") + webCensoredUrl, 71) + StringHelper.SizePercent("\n", 36);
                newListItem.ItemNameText.text += webInfo;
            }

            //Icon thumbnail fields in item list
            if (item.IsWeb)
            {
                newListItem.ItemIcon.texture = WebItemListPreviewDefaultTexture;
            }
            else
            {
                // Web items always use the default preview texture. Other items keep the
                // template's icon when no cached thumbnail exists.
                Texture2D itemThumbnail = thumbnailCreator.GetItemThumbnailCached(item.ItemFileName);
                if (itemThumbnail != null)
                {
                    newListItem.ItemIcon.texture = itemThumbnail;
                }
            }

            if (item.IsAnimated)
            {
                // One decimal place at most. For example, 12.46 shows as "12.5 FPS".
                newListItem.ItemFPSText.text = string.Format("{0:.#}", item.FPS) + " FPS";
            }
            else if (item.IsWeb)
            {
                newListItem.ItemFPSText.text = "Web";
            }
            else if (item.IsModel)
            {
                newListItem.ItemFPSText.text = "Live2D";
            }
            else
            {
                // Plain images get no type label, so the label's container is removed.
                Destroy(newListItem.ItemFPSText.transform.parent.gameObject);
            }

            // The model label appears only for items pinned to a tracked model whose name is
            // known. Otherwise both the text and its icon are destroyed.
            if (item.TrackingModel && item.IsPinned && item.PinnedModel_VTS != null)
            {
                newListItem.ModelNameText.text = "\"" + String.Format(L.GetString("item_in_scene_model"), item.PinnedModel_VTS) + "\"";
            }
            else
            {
                Destroy(newListItem.ModelNameText.gameObject);
                Destroy(newListItem.ModelIcon);
            }

            if (!item.WithinModelPin_On && !item.WithinModelPin_BackOn)
            {
                Destroy(newListItem.LayerIcon);
            }

            // Negative orders show their absolute value next to a minus indicator. For example, -3
            // shows "3" with the indicator on.
            bool sNegative = item.Order < 0;
            newListItem.ItemOrderText.text = (sNegative ? -(item.Order) : item.Order).ToString();
            newListItem.NegativeSceneOrderIndicator.gameObject.SetActive(sNegative);


            newListItemObj.SetActive(true);
            currentListEntries.Add(newListItem);
        }

        // Counters and the save blocker depend on the rows created above, so they run last.
        updateSelectedItemCount();
        updateOtherScenesInGroupCount();
        updateSaveButtonBlocked();
    }

    /// <summary>
    /// Save is allowed only when the trimmed name is non-empty, contains no "+", contains no
    /// character that is invalid in a file name (the name becomes "&lt;name&gt;.itemscene.json"),
    /// and, when creating, matches no cached scene name ignoring case. For example, typing "stage"
    /// while "Stage" exists keeps the blocker active.
    /// </summary>
    private void updateSaveButtonBlocked()
    {
        string currentlyTypedSceneName = TextInputSceneName.text.Trim();

        bool canSave = false;
        bool sceneNameOK = !StringHelper.IsNullOrEmptyOrWhitespace(currentlyTypedSceneName) && !currentlyTypedSceneName.Contains("+");

        bool characterCheck = false;
        {
            if (!string.IsNullOrEmpty(currentlyTypedSceneName) && currentlyTypedSceneName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
            {
                characterCheck = true;
            }
        }

        bool sceneNameIsNotDuplicate = currentlyEditingExistingScene || cachedItemScenesForSceneList.All(itemScene => !(itemScene.SceneName.Equals(currentlyTypedSceneName, System.StringComparison.OrdinalIgnoreCase))); //do NOT EVER load items before the list of scene names have been collected!

        canSave = sceneNameOK && characterCheck && sceneNameIsNotDuplicate;

        SaveButtonClickBlocker.SetActive(!canSave);
    }

    /// <summary>
    /// Counts cached scenes whose group equals the typed group, ignoring case. When editing a scene
    /// that is still in the group it was opened with, the count also includes that scene, so one is
    /// subtracted. For example, a group of 3 scenes shows 2 while one of them is open.
    /// </summary>
    private void updateOtherScenesInGroupCount()
    {
        string currentGroupName = TextInputGroupName.text.Trim();

        int count = getSceneNamesWithGroup(currentGroupName).Count;
        if (currentlyEditingExistingScene && !StringHelper.IsNullOrEmptyOrWhitespace(currentGroupName) && count >= 1 && groupWhenInitializingItem.Equals(currentGroupName.ToLowerInvariant(), System.StringComparison.OrdinalIgnoreCase))
        {
            count--; //if we're still in the same group as when we opened the window, do -1
        }
        OtherScenesInSameGroupText.text = string.Format(L.GetString("other_scenes_in_group"), count);
    }

    /// <summary>
    /// Called after a row is clicked. Neither parameter is read here; the method only recomputes
    /// the selected counter and the save blocker from the rows.
    /// </summary>
    public void ItemInListClicked(SceneItemListUIEntry clickedEntry, bool wasSelected)
    {
        updateSelectedItemCount();
        updateSaveButtonBlocked();
    }

    /// <summary>
    /// Builds a localized info text for one item. Position and size are shown only for unpinned
    /// items, because they are replaced by "-" when PinnedTo is set. For web items the name line is
    /// replaced by the URL, with a 1024 limit passed to the censor helper.
    /// </summary>
    public void ItemInfoButtonInListClicked(SceneItemListUIEntry clickedEntry)
    {
        ItemMetadata item = clickedEntry.ItemObject;

        string nameText = "<size=122%>" + item.ItemName + "</size>";
        string orderText = item.Order.ToString();
        string pinText = item.PinnedTo.IsNullOrEmptyOrWhitespace() ? "-" : "\"" + item.PinnedTo + "\"";

        //Only show URL for web items
        if (item.IsWeb)
        {
            nameText = string.Empty;
            nameText += (item.WebItemURL == null || StringHelper.IsNullOrEmptyOrWhitespace(item.WebItemURL)) ? string.Empty : StringHelper.CensorAfterXChars(item.WebItemURL.Trim(), "*", 9999999, 1024, "...");
            nameText = "<size=113%>" + nameText + "</size>";
        }

        string xText = (item.PinnedTo.IsNullOrEmptyOrWhitespace()) ? item.Position.x.ToString("0.000000") : "-";
        string yText = (item.PinnedTo.IsNullOrEmptyOrWhitespace()) ? item.Position.y.ToString("0.000000") : "-";
        string sizeText = (item.PinnedTo.IsNullOrEmptyOrWhitespace()) ? item.Size.ToString("0.000000") : "-";

        string rotText = item.Rotation.ToString("0.000000");

        // Values at or below 0.000001 count as no FPS and show "-".
        string fpsText = (item.FPS > 0.000001f) ? item.FPS.ToString("0.000000") : "-";

        // Shown as a whole percentage. The added 0.001 keeps a stored 0.29999 from truncating to
        // 29; instead it becomes (int)30.099 = 30.
        string smoothingText = ((int)((item.Smoothing + 0.001f) * 100.0f)).ToString();

        string flippedText = L.GetString(!item.IsFlipped ? "general_no" : "general_yes");
        string censoredText = L.GetString(!item.IsCensored ? "general_no" : "general_yes");

        string infoStr = string.Empty;
        infoStr += string.Format(L.GetString("show_info_item_in_scene_1"), nameText, orderText, pinText, xText, yText, sizeText, rotText);
        infoStr += "\n\n";
        infoStr += string.Format(L.GetString("show_info_item_in_scene_2"), fpsText, smoothingText, censoredText, flippedText);
        infoStr += "\n\n";

        bool wipStatus = item.WithinModelPin_On || item.WithinModelPin_BackOn;
        infoStr += StringHelper.EmphasisNonBold(L.GetString("wip_feature_name_a") + ": ");
        // Lists whichever of the "always in front" and "always behind" labels are on, separated by
        // a space.
        infoStr += (wipStatus == false) ? L.GetString("m_status_off") : ((item.WithinModelPin_On ? L.GetString("wip_sp_always_in_front_a") : "") + " " + (item.WithinModelPin_BackOn ? L.GetString("wip_sp_always_behind_a") : ""));

        Info.ShowInfo(infoStr);
    }

    /// <summary>
    /// Only asks for confirmation. The actual deletion runs in OnItemSelectionEventOver when the
    /// yes/no answer arrives with this event ID.
    /// </summary>
    public void DeleteItemSceneClicked()
    {
        string sceneName = currentlyOpenedScene.SceneName;
        Debug.Log("[ItemScenes] User requested scene \"" + sceneName + "\" to be deleted. Asking for confirmation.");
        string a = string.Format(L.GetString("delete_scene_ask"), sceneName);
        SelectionWindow.ShowForResult(deleteItemSceneAreYouSureEventID, a, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO, true, false);
    }

    public void SceneNameChanged(string newSceneName)
    {
        updateSaveButtonBlocked();
    }

    public void GroupNameChanged(string newGroupName)
    {
        updateOtherScenesInGroupCount();
    }
    /// <summary>
    /// On finishing an edit, the trimmed text is written back without raising the change event, and
    /// the check is then run once on the trimmed value.
    /// </summary>
    public void SceneNameEditDone(string newSceneName)
    {
        newSceneName = newSceneName.Trim();
        TextInputSceneName.SetTextWithoutNotify(newSceneName);
        SceneNameChanged(newSceneName);
    }
    public void GroupNameEditDone(string newGroupName)
    {
        newGroupName = newGroupName.Trim();
        TextInputGroupName.SetTextWithoutNotify(newGroupName);
        GroupNameChanged(newGroupName);
    }

    /// <summary>
    /// Returns to the scene list, which also rereads the scene cache.
    /// </summary>
    public void CancelClicked()
    {
        closeWindow();
        ShowItemSceneList();
    }

    /// <summary>
    /// Rebuilds currentlyOpenedScene.Items from the selected rows only, clears per-session fields
    /// on each of them, and writes the scene as indented JSON to "&lt;scene
    /// name&gt;.itemscene.json". The window closes whether the write succeeds or fails.
    /// </summary>
    public void SaveClicked()
    {
        string sceneName = TextInputSceneName.text.Trim();
        string groupName = TextInputGroupName.text.Trim();

        sceneName = sceneName.Trim();

        if (StringHelper.IsNullOrEmpty(sceneName))
        {
            return;
        }

        if (StringHelper.IsNullOrEmptyOrWhitespace(groupName))
        {
            groupName = string.Empty;
        }

        // Starting from an empty list means deselected rows are simply left out of the file.
        currentlyOpenedScene.Items = new List<ItemMetadata>();

        string modelName = string.Empty;
        List<string> foundModelWeb = new List<string>();

        foreach (SceneItemListUIEntry uiItem in currentListEntries)
        {
            ItemMetadata itemWeb = uiItem.ItemObject;
            
            if (!uiItem.IsSelected)
            {
                //If not selected, check if scene is of this current scene being edited and EXPLICITLY remove if so.
                if (itemWeb.Scene != null && itemWeb.Scene.Equals(sceneName))
                {
                    itemWeb.Scene = string.Empty;
                }
                continue; //Then don't add anything to the scene.
            }

            itemWeb.Selected = uiItem.IsSelected;

            //Never allow items from API when saving.
            itemWeb.FromAPI = false;

            //Never allow Plugin overrides when saving and reload options.
            itemWeb.Plugin = string.Empty;

            //Never allow the item to be automatically removed when session dies when saving.
            itemWeb.RemoveWhenSessionDisconnects = string.Empty;

            //Save all live2d model field information. Pin information is saved separately in ModelLoader only. At the end.
            if (itemWeb.IsPinned && itemWeb.TrackingModel &&
                itemWeb.PinnedModel_InternalID != null && itemWeb.PinnedModel_InternalID.IsNotNullOrEmpty() &&
                itemWeb.PinnedModel_Live2D != null     && itemWeb.PinnedModel_Live2D.IsNotNullOrEmpty() &&
                !foundModelWeb.Contains(itemWeb.PinnedModel_Live2D.ToLowerInvariant()))
            {
                 modelName = modelName + itemWeb.PinnedModel_Live2D + ", ";
                 foundModelWeb.Add(itemWeb.PinnedModel_Live2D.ToLowerInvariant());
            }

            //Set scene name/group to every item before exporting!
            if (itemWeb.Selected)
            {
                itemWeb.Scene = sceneName;
                itemWeb.Group = groupName;
            }

            //If this item was a drag&drop item previously, move it into Items folder
            if (itemWeb.Selected && itemWeb.WasJustDraggedIn)
            {
                // A failed move is logged and the item is still saved with its current path.
                try
                {
                    moveDraggedItemToItemsFolder(itemWeb);
                }
                catch
                {
                    Debug.LogError("Failed to copy drag&drop item to \"" + itemWeb.ItemFileName + "\" to \"Items\" folder. Will not be able to load that item as part of the saved scene.");
                }
            }
            
            currentlyOpenedScene.Items.Add(itemWeb);
        }

        if (modelName.IsNotNullOrEmpty())
        {
           // Drops the final ", " left by the loop above.
           modelName = modelName.Substring(0, modelName.Length - 2);
        }

        currentlyOpenedScene.SceneName = sceneName;
        currentlyOpenedScene.SceneGroupName = groupName;

        //generate a GUID for this scene, to be used when saving/loading anchor overrides in the future!
        currentlyOpenedScene.SceneID = VTubeStudioModelLoader.GenerateItemSceneID();
        currentlyOpenedScene.SceneModel = modelName;

        string json = JsonUtility.ToJson(currentlyOpenedScene, true);

        string folderOfScenes = IOHelper.GetItemScenesFolderPath();

        IOHelper.CreateFolderIfItDoesntExist(folderOfScenes);

        string writePath = System.IO.Path.Combine(folderOfScenes, sceneName) + ".itemscene.json";
        try
        {
            IOHelper.WriteTextFile(writePath, json);
            Debug.Log("Saved scene scene \"" + sceneName + "\" to \"" + writePath + "\".");
            string infoStr = string.Format(L.GetString("item_scene_created_new_scene"), sceneName);
            Info.ShowInfo(infoStr);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to save scene file: " + e.StackTrace);
            string infoStr = "Error while saving scene \"" + sceneName + "\": " + e.StackTrace;
            Info.ShowInfo(infoStr, null, false, true);
        }

        closeWindow();
    }


    /// <summary>
    /// Moves a dragged-in file, or the files of an animation folder, from the drag-and-drop folder
    /// into the Items folder, then points the item at the new path. Nothing happens when the path
    /// is empty, when an entry of the same name is already in the Items folder, or when the source
    /// is not in the drag-and-drop folder. Exceptions from the copy or delete reach the catch in
    /// SaveClicked.
    /// </summary>
    private void moveDraggedItemToItemsFolder(ItemMetadata itemInfo)
    {
        string path = itemInfo.ItemFileNameWithFullPath;
        if (StringHelper.IsNullOrEmptyOrWhitespace(path))
        {
            return;
        }

        bool isFolder = itemInfo.AssetType == ItemAssetType.AnimationFolder;
        string srcFileNameOrFolderName = itemInfo.ItemFileName;
        string dstItemFolderTargetPath = System.IO.Path.Combine(IOHelper.GetItemFolderPath(), srcFileNameOrFolderName);
        bool alreadyInItemsFolder = IOHelper.CheckIfFileExists(System.IO.Path.Combine(IOHelper.GetItemFolderPath(),srcFileNameOrFolderName)) || 
                                    IOHelper.CheckIfDirExists (System.IO.Path.Combine(IOHelper.GetItemFolderPath(),srcFileNameOrFolderName));

        bool wasDragAndDroppedIn = IOHelper.CheckIfFileExists(System.IO.Path.Combine(IOHelper.GetDragAndDropItemFolderPath(), srcFileNameOrFolderName)) || 
                                   IOHelper.CheckIfDirExists (System.IO.Path.Combine(IOHelper.GetDragAndDropItemFolderPath(), srcFileNameOrFolderName));

        if (alreadyInItemsFolder) { return; }

        //File.Move keeps crashing no matter what I do? gj windows!

        if (!wasDragAndDroppedIn)
        {
            return;
        }

        // The move is done as copy-with-overwrite followed by delete. For folders this applies to
        // each file, and the emptied source folder is left in place.
        if (isFolder)
        {
            IOHelper.CreateFolderIfItDoesntExist(dstItemFolderTargetPath);

            //Copy all files in the animation folder
            IEnumerable<string> allAnimFilesInSubfolder = IOHelper.GetFilesWithExtensionInFolder(path, ".*", false);
            foreach (string fileInFolder in allAnimFilesInSubfolder)
            {
                string fileName = Path.GetFileName(fileInFolder);
                string newWritePath = Path.Combine(dstItemFolderTargetPath, fileName);
                File.Copy(fileInFolder, newWritePath, true);
                File.Delete(fileInFolder);
            }
        }
        else
        {
            File.Copy(path, dstItemFolderTargetPath, true);
            File.Delete(path);
        }

        itemInfo.ItemFileNameWithFullPath = dstItemFolderTargetPath;
    }

    public void SceneNameInfoClicked()
    {
        Info.ShowInfo(L.GetString("item_scene_name_expl"));
    }

    public void SceneGroupInfoClicked()
    {
        Info.ShowInfo(L.GetString("item_group_name_expl"));
    }

    /// <summary>
    /// Offers the typed group first, then every group found in the cache, with duplicates removed
    /// ignoring case. The picked name is written to the group field in OnItemSelectionEventOver.
    /// </summary>
    public void ListAllSceneGroupsClicked()
    {
        string currentlyTypedSceneGroup = TextInputGroupName.text.Trim();

        List<string> allGroupNames = GetAllUniqueSceneGroups(currentlyTypedSceneGroup);

        string title = L.GetString("please_select_item_scene_group_from_list");
        List<ItemSelectionWindowEntry> entries = new List<ItemSelectionWindowEntry>();

        foreach (string sceneGroup in allGroupNames)
        {
            ItemSelectionWindowEntry newSceneGroupOption = new ItemSelectionWindowEntry()
            {
                title = sceneGroup,
                selectable = true
            };
            entries.Add(newSceneGroupOption);
        }

        SelectionWindow.ShowForResult(selectItemSceneGroupEventID, title, entries, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Adds the group name of each cached scene in the given group, ignoring case. The list's Count
    /// is therefore the number of scenes in that group. A blank group gives an empty list.
    /// </summary>
    private List<string> getSceneNamesWithGroup(string groupName)
    {
        List<string> groupsWithName = new List<string>();

        if (groupName != null && !StringHelper.IsNullOrEmptyOrWhitespace(groupName))
        {
            foreach (ItemScene itemScene in cachedItemScenesForSceneList)
            {
                if (itemScene.SceneGroupName != null && groupName.Equals(itemScene.SceneGroupName, System.StringComparison.OrdinalIgnoreCase))
                {
                    groupsWithName.Add(itemScene.SceneGroupName);
                }
            }
        }
        return groupsWithName;
    }

    /// <summary>
    /// Trims each group name before collecting it. The extra name is added first and is not trimmed
    /// here.
    /// </summary>
    public List<string> GetAllUniqueSceneGroups(string addThisSceneGroupNameIfNotInList = null)
    {
        List<string> allGroups = new List<string>();

        if (addThisSceneGroupNameIfNotInList != null && !StringHelper.IsNullOrEmptyOrWhitespace(addThisSceneGroupNameIfNotInList))
        {
            allGroups.Add(addThisSceneGroupNameIfNotInList);
        }

        foreach (ItemScene itemScene in cachedItemScenesForSceneList)
        {
            string sceneGroup = itemScene.SceneGroupName;
            if (sceneGroup != null && !StringHelper.IsNullOrEmptyOrWhitespace(sceneGroup))
            {
                allGroups.Add(sceneGroup.Trim());
            }
        }
        return StringHelper.GetStringListUniqueCaseInsensitive(allGroups);
    }

    /// <summary>
    /// Null checks skip rows that have been destroyed but are still listed.
    /// </summary>
    private void updateSelectedItemCount()
    {
        int itemsSelected = currentListEntries.Where(item => (item != null && item.IsSelected == true)).Count();
        ItemsInSceneCounterText.text = itemsSelected.ToString();
    }

    /// <summary>
    /// Scrolling and the slider are enabled only on desktop and only for more than 6 rows. For
    /// example, 7 rows turns them on, while 6 rows keeps them off.
    /// </summary>
    private void UpdateScrollBarState()
    {
        int maxItemsPerPage = 6;
        int itemCount = currentListEntries.Count;


        if (PlatformHelper.IsDesktop && itemCount > maxItemsPerPage)
        {
            slider.gameObject.SetActive(true);
            scrollRect.vertical = true;
        }
        else
        {
            slider.gameObject.SetActive(false);
            scrollRect.vertical = false;
        }
    }

    /// <summary>
    /// Receives the answer to each dialog this window opens, distinguished by event ID. A failed or
    /// cancelled answer does nothing.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (deleteItemSceneAreYouSureEventID.Equals(eventID))
        {
            if (success)
            {
                closeWindow();
                deleteCurrentlyOpenedScene();
                // Invoke looks the method up by name, so renaming ShowItemSceneList breaks this
                // call without a compile error. The delay reopens the list after the window has
                // closed.
                Invoke("ShowItemSceneList", 0.333f);
            }
        }
        else if (selectItemSceneEventID.Equals(eventID) && success)
        {
            if (selectedID == 0)
            {
                LoadSceneInWindow(null); //Create New Item
            }
            else
            {
                // Entry 0 was "create new", so scene entries are one past their cache index. For
                // example, selectedID 3 opens cachedItemScenesForSceneList[2].
                ItemScene itemScene = cachedItemScenesForSceneList[selectedID - 1];
                LoadSceneInWindow(itemScene); //Things are offset by 1
            }
        }
        else if (selectItemSceneGroupEventID.Equals(eventID) && success)
        {
            Debug.Log("Selected item scene group \"" + selectedString + "\" for currently opened scene.");
            // Assigning text, unlike SetTextWithoutNotify, raises the field's value-changed event.
            TextInputGroupName.text = selectedString;
        }
    }


    /// <summary>
    /// The file name is rebuilt from the scene name, matching the path used by SaveClicked. A null
    /// result from DeleteIfExists is logged as a failure.
    /// </summary>
    private void deleteCurrentlyOpenedScene()
    {
        string folderOfScenes = IOHelper.GetItemScenesFolderPath();

        string itemSceneFileName = currentlyOpenedScene.SceneName + ".itemscene.json";
        if (IOHelper.DeleteIfExists(System.IO.Path.Combine(folderOfScenes, itemSceneFileName)) != null)
        {
            Debug.Log("[ItemScenes] Deleted item scene file \"" + itemSceneFileName + "\".");
        }
        else
        {
            Debug.LogError("[ItemScenes] Failed to delete item scene file \"" + itemSceneFileName + "\".");
        }
    }

    private void closeWindow()
    {
        window.TurnOff();
    }

    //
    // Scroll bar and scroll rect control
    //

    public void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        UpdateSliderPosition(newScrollRectPos.y);
    }

    private void ScrollListToTop()
    {
        // Resets the container's top offset so the first row is visible after the rows are
        // rebuilt.
        RectTransform itemListRect = (RectTransform)ItemListItemContainer.transform;
        itemListRect.SetTop(0f);
    }

    /// <summary>
    /// Mirrors the scroll rect's vertical normalized position onto the slider. This only happens on
    /// desktop, where the slider can be shown.
    /// </summary>
    private void UpdateSliderPosition(float position)
    {
        if (PlatformHelper.IsDesktop)
        {
            slider.normalizedValue = position;
        }
    }
}
