/*
 * Lets the user create, rename, recolor, reorder and delete folders for either the hotkeys or the
 * model config items of the loaded model, through a drag list in the multi-selection window.
 * ModelLoaded must run first to set the model; CreateModifyOrFolders then configures a request,
 * adds one drag list entry per existing folder and shows the window. The window answers through
 * MultiSelectWindowEvent: on success the folder list is rebuilt from DragListEntryData.Entries,
 * folder references in hotkeys or parameter settings are cleared or renamed, duplicate names are
 * dropped and the model is saved. On cancel nothing is saved; in both cases the request is
 * disposed, the stored callback gets true or false, and the config window is shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIFolderCreator : SingletonMonoBehaviour<UIFolderCreator>, IMultiSelectionWindowResultReceiver
{
    private const string LOG_TAG = "[UIFolderFilter]"; // Log tag.

    /// <summary>
    /// Set when the window opens and read later by getDeleteText and saveToModel, so it must not
    /// change while a request is open; the open-request guard keeps a second call from overwriting
    /// it.
    /// </summary>
    private UIFolderFilterType currentFolderType; // Stores the current folder filter type.
    /// <summary>
    /// Receives true after a successful save and false after a cancel.
    /// </summary>
    private Action<bool> currentModifyDoneCallback; // Callback for finishing modifying folders.

    /// <summary>
    /// Non-null exactly while a folder edit window is open. It blocks a second concurrent request
    /// and lets MultiSelectWindowEvent recognize its own events via TryGetData.
    /// </summary>
    private MultiSelectionWindowRequest folderCreateEditRequest;

    public Texture2D FolderAddTexture;
    public Texture2D FolderIconTexture;

    /// <summary>
    /// Set only by ModelLoaded; while it is null, opening the window and saving both do nothing.
    /// </summary>
    private VTubeStudioModel vtsModel;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
    }

    public void CreateModifyOrFolders(UIFolderFilterType folderType, Action<bool> modifyCallback)
    {
        // Only one edit session at a time; this early return does not invoke modifyCallback.
        if (folderCreateEditRequest != null)
        {
            return;
        }

        if (vtsModel == null)
        {
            return;
        }

        Debug.Log($"{LOG_TAG} Preparing UI for creating/modifying/reordering folders.");

        currentFolderType = folderType;
        currentModifyDoneCallback = modifyCallback;

        folderCreateEditRequest = new MultiSelectionWindowRequest();
        folderCreateEditRequest.DragList_AddDragItemTexture = FolderAddTexture;
        folderCreateEditRequest.DragList_ItemIconTexture = FolderIconTexture;
        folderCreateEditRequest.DragList_DefaultInfoForNewItems = StringHelper.GetInColor(L.GetString("new_folder_add_name"), Colors.Color.TextInvalid, false);
        folderCreateEditRequest.DragList_DefaultTextForNewItems = String.Empty;
        // The three delegates below are called back by the drag list to validate names and to
        // decide and phrase delete confirmations.
        folderCreateEditRequest.DragList_TextCheckFunction = checkText;
        folderCreateEditRequest.DragList_AskBeforeDeleteStringFunction = getDeleteText;
        folderCreateEditRequest.DragList_AskBeforeDeleteCheckFunction = checkAskDelete;
        folderCreateEditRequest.DragList_Show = true;
        folderCreateEditRequest.DragList_DefaultColorForNewItems = Colors.Color.LightFolderColor;
        folderCreateEditRequest.AllowedItems = -1;

        folderCreateEditRequest.ShowHelp = false; // Only for single items.
        folderCreateEditRequest.ShowColorButton = false; // Only for single items.
        folderCreateEditRequest.InitialColor = Colors.Color.TextInvalid; // Only for single items.
        folderCreateEditRequest.ColorSelectorOnSide = false; // Only for single items.
        folderCreateEditRequest.HasTextInput = false; // Only for single items.
        folderCreateEditRequest.ShowAnimationGraph = false; // Only for single items.

        folderCreateEditRequest.ExplanationString = null;
        folderCreateEditRequest.HelpString = null;
        folderCreateEditRequest.SetMainWindowHeightPercent = 60;

        // The "?" header stays if folderType is neither hotkeys nor config items; in that case no
        // existing folders are listed either.
        string folderFilter = "?";
        if (folderType == UIFolderFilterType.Hotkeys)
        {
            folderFilter = StringHelper.EmphasisNonBold(StringHelper.SizePercent(L.GetString("folder_edit_type_hotkey"), 117));
        }
        else if (folderType == UIFolderFilterType.ModelConfigItems)
        {
            folderFilter = StringHelper.EmphasisNonBold(StringHelper.SizePercent(L.GetString("folder_edit_type_model_config"), 117));
        }

        folderCreateEditRequest.FullWindowExplanationText = folderFilter + "\n\n" + L.GetString("create_folder_explanation_m");

        // Counted only for the log lines below.
        int existingFolderCount = 0;
        if (folderType == UIFolderFilterType.Hotkeys)
        {
            foreach (Folder existingFolder in vtsModel.ModelJSON.FolderInfo.HotkeyFolders)
            {
                // The Folder itself is stored as generic data so checkAskDelete and getDeleteText
                // can later read its FileCount; the folder color is forced to full alpha for
                // display.
                DragListEntryData.CreateAndAdd(existingFolder.Name, String.Format(L.GetString("folder_info_hotkey"), existingFolder.FileCount), ColorHelper.GetFullAlphaColor(existingFolder.Color), String.Empty, existingFolder);
                existingFolderCount++;
            }

            Debug.Log($"{LOG_TAG} Showing UI for creating/modifying/reordering folders for hotkeys. Existing folders: {existingFolderCount}");
        }
        else if (folderType == UIFolderFilterType.ModelConfigItems)
        {
            foreach (Folder existingFolder in vtsModel.ModelJSON.FolderInfo.ConfigItemFolders)
            {
                DragListEntryData.CreateAndAdd(existingFolder.Name, String.Format(L.GetString("folder_info_config_item"), existingFolder.FileCount), ColorHelper.GetFullAlphaColor(existingFolder.Color), String.Empty, existingFolder);
                existingFolderCount++;
            }

            Debug.Log($"{LOG_TAG} Showing UI for creating/modifying/reordering folders for model config items. Existing folders: {existingFolderCount}");
        }

        MultiSelectionWindow.GetInstance().ShowForResult(folderCreateEditRequest);
    }

    /// <summary>
    /// Decides whether deleting needs a confirmation. New entries never ask; existing ones ask only
    /// when the folder holds files, e.g. FileCount 0 deletes at once, FileCount 3 asks.
    /// </summary>
    private bool checkAskDelete(DragListEntry entry)
    {
        if (entry.GetEntryData().IsNew)
        {
            return false;
        }

        return ((Folder)entry.GetEntryData().custom_GenericData).FileCount > 0;
    }

    /// <summary>
    /// Validates a typed folder name: null, empty or whitespace-only text fails, and so does
    /// anything over 64 characters. A 64-character name passes, 65 fails.
    /// </summary>
    private bool checkText(DragListEntry entry)
    {
        if (entry == null || entry.GetNewlySetText() == null || StringHelper.IsNullOrEmptyOrWhitespace(entry.GetNewlySetText())) // Nothing written.
        {
            return false;
        }

        // Runs before the length check, so a new entry loses its "add name" hint as soon as any
        // non-blank text is typed, even if the text is then rejected as too long.
        if (entry.GetEntryData().IsNew)
        {
            entry.SetInfo(String.Empty);
        }

        if (entry.GetNewlySetText().Length > 64) // Not more than 64 chars.
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the confirmation message from the folder name in quotes, the file count formatted
    /// into a type-specific localized string chosen by currentFolderType, and a closing note from
    /// the localized strings.
    /// </summary>
    private string getDeleteText(DragListEntry entry)
    {
        int deleteFileCount = ((Folder)entry.GetEntryData().custom_GenericData).FileCount;
        string folderType = "?";
        if (currentFolderType == UIFolderFilterType.Hotkeys)
        {
            folderType = L.GetString("hotkeys_in_folder_m");
        }
        else if (currentFolderType == UIFolderFilterType.ModelConfigItems)
        {
            folderType = L.GetString("conf_items_in_folder_m");
        }

        string folderName = entry.GetCurrentText();
        string labelFolder = StringHelper.SizePercent("\"" + StringHelper.EmphasisNonBold(folderName) + "\"", 117);

        return L.GetString("ask_item_delete_general_s") + "\n\n   " + labelFolder +
               "\n\n" + String.Format(folderType, StringHelper.EmphasisNonBold(deleteFileCount.ToString())) +
               "\n\n" + L.GetString("delete_folder_not_content");
    }

    /// <summary>
    /// Dispatches on the folder type chosen when the window was opened, then writes the whole model
    /// JSON.
    /// </summary>
    private void saveToModel()
    {
        if (vtsModel == null)
        {
            return;
        }

        if (currentFolderType == UIFolderFilterType.Hotkeys)
        {
            Debug.Log($"{LOG_TAG} Modified folders for hotkeys. Saving.");
            saveToModel_Hotkeys();
        }
        else if (currentFolderType == UIFolderFilterType.ModelConfigItems)
        {
            Debug.Log($"{LOG_TAG} Modified folders for model config items. Saving.");
            saveToModel_ModelConfigItems();
        }

        // Runs even when currentFolderType matched neither branch, saving the model unchanged.
        VTubeStudioModelLoader.Instance().SaveModel(vtsModel.ModelJSON);
    }

    /// <summary>
    /// The order of steps matters: rebuild the folder list, then clear references to deleted
    /// folders, then rename references to kept folders.
    /// </summary>
    private void saveToModel_Hotkeys()
    {
        // Rebuilt from scratch in drag list order, which is how reordering is persisted; each kept
        // entry becomes a new Folder with only its name and color.
        vtsModel.ModelJSON.FolderInfo.HotkeyFolders.Clear();

        List<DragListEntryData> newList = DragListEntryData.Entries;
        List<DragListEntryData> entriesThatStayAlive = new();
        List<DragListEntryData> deletedEntries = new();

        foreach (DragListEntryData iteratedNewEntry in newList)
        {
            // Entries with blank names are skipped entirely: they are neither kept nor treated as
            // deleted.
            if (iteratedNewEntry == null || iteratedNewEntry.ItemName == null || StringHelper.IsNullOrEmptyOrWhitespace(iteratedNewEntry.ItemName))
            {
                continue;
            }

            if (iteratedNewEntry.WasDeleted)
            {
                deletedEntries.Add(iteratedNewEntry);
                continue;
            }

            Folder preparedFolder = new Folder();
            preparedFolder.Name = iteratedNewEntry.ItemName;
            preparedFolder.Color = iteratedNewEntry.ItemColor;

            vtsModel.ModelJSON.FolderInfo.HotkeyFolders.Add(preparedFolder);
            entriesThatStayAlive.Add(iteratedNewEntry);
        }

        // Deleting entry => Hotkeys that had a folder that was deleted now have no folder.
        foreach (DragListEntryData iteratedDeletedEntry in deletedEntries)
        {
            // Matching uses the name the folder had when the window opened, trimmed and
            // case-sensitive. Blank folder values are also normalized to empty here. Clearing
            // happens before renaming: if folder "A" is deleted and "B" is renamed to "A", hotkeys
            // from "B" end up in "A", whereas the reverse order would wipe them.
            foreach (HotkeyEntry iteratedHotkeyEntry in vtsModel.ModelJSON.Hotkeys)
            {
                iteratedHotkeyEntry.Folder = StringHelper.IsNullOrEmptyOrWhitespace(iteratedHotkeyEntry.Folder) ||
                                             StringHelper.ExactMatchCaseSensitiveTrimmed(iteratedHotkeyEntry.Folder, iteratedDeletedEntry.ItemName_Initial)
                                                 ? String.Empty
                                                 : iteratedHotkeyEntry.Folder;
            }
        }

        // Update folder names in all hotkey entries that have a folder that still currently exist.
        foreach (HotkeyEntry iteratedHotkeyEntry in vtsModel.ModelJSON.Hotkeys)
        {
            // Hotkeys without a folder need no renaming.
            if (iteratedHotkeyEntry.Folder == null || StringHelper.IsNullOrEmptyOrWhitespace(iteratedHotkeyEntry.Folder))
            {
                continue;
            }

            // Compares against each kept entry's initial name so renames propagate: with "Poses"
            // renamed to "Expressions", a hotkey in "Poses" moves to "Expressions". The first
            // matching entry wins.
            foreach (DragListEntryData iteratedChangedEntry in entriesThatStayAlive)
            {
                if (StringHelper.ExactMatchCaseSensitiveTrimmed(iteratedHotkeyEntry.Folder, iteratedChangedEntry.ItemName_Initial))
                {
                    iteratedHotkeyEntry.Folder = iteratedChangedEntry.ItemName;
                    break;
                }
            }
        }

        // GroupBy keeps groups in first-seen order, so two folders named "Faces" collapse into one
        // that keeps the position and color of the first.
        vtsModel.ModelJSON.FolderInfo.HotkeyFolders = vtsModel.ModelJSON.FolderInfo.HotkeyFolders.GroupBy(x => x.Name)
                                                              .Select(x => x.First())
                                                              .ToList(); // Remove duplicate entries.

        Debug.Log($"{LOG_TAG} New hotkey folder count: {vtsModel.ModelJSON.FolderInfo.HotkeyFolders.Count}");
    }

    /// <summary>
    /// Same three steps as saveToModel_Hotkeys, applied to ConfigItemFolders and the parameter
    /// settings' Folder values.
    /// </summary>
    private void saveToModel_ModelConfigItems()
    {
        // Cleared and rebuilt in drag list order, so the saved order follows the list.
        vtsModel.ModelJSON.FolderInfo.ConfigItemFolders.Clear();

        List<DragListEntryData> newList = DragListEntryData.Entries;
        List<DragListEntryData> entriesThatStayAlive = new();
        List<DragListEntryData> deletedEntries = new();

        foreach (DragListEntryData iteratedNewEntry in newList)
        {
            if (iteratedNewEntry == null || iteratedNewEntry.ItemName == null || StringHelper.IsNullOrEmptyOrWhitespace(iteratedNewEntry.ItemName))
            {
                continue;
            }

            if (iteratedNewEntry.WasDeleted)
            {
                deletedEntries.Add(iteratedNewEntry);
                continue;
            }

            Folder preparedFolder = new Folder();
            preparedFolder.Name = iteratedNewEntry.ItemName;
            preparedFolder.Color = iteratedNewEntry.ItemColor;

            vtsModel.ModelJSON.FolderInfo.ConfigItemFolders.Add(preparedFolder);
            entriesThatStayAlive.Add(iteratedNewEntry);
        }

        // Deleting entry => Model config items that had a folder that was deleted now have no folder.
        foreach (DragListEntryData iteratedDeletedEntry in deletedEntries)
        {
            // As with hotkeys, deletion runs before renaming so items moved into a reused name are
            // not cleared afterwards.
            foreach (ParameterSetting iteratedModelConfigItem in vtsModel.ModelJSON.ParameterSettings)
            {
                iteratedModelConfigItem.Folder = StringHelper.IsNullOrEmptyOrWhitespace(iteratedModelConfigItem.Folder) ||
                                                 StringHelper.ExactMatchCaseSensitiveTrimmed(iteratedModelConfigItem.Folder, iteratedDeletedEntry.ItemName_Initial)
                                                     ? String.Empty
                                                     : iteratedModelConfigItem.Folder;
            }
        }

        // Update folder names in all model config items that have a folder that still currently exist.
        foreach (ParameterSetting iteratedModelConfigItem in vtsModel.ModelJSON.ParameterSettings)
        {
            if (iteratedModelConfigItem.Folder == null || StringHelper.IsNullOrEmptyOrWhitespace(iteratedModelConfigItem.Folder))
            {
                continue;
            }

            // Matched by the name at window open, so a renamed folder carries its items along; the
            // first match wins.
            foreach (DragListEntryData iteratedChangedEntry in entriesThatStayAlive)
            {
                if (StringHelper.ExactMatchCaseSensitiveTrimmed(iteratedModelConfigItem.Folder, iteratedChangedEntry.ItemName_Initial))
                {
                    iteratedModelConfigItem.Folder = iteratedChangedEntry.ItemName;
                    break;
                }
            }
        }

        // Keeps the first folder of each name, in first-seen order.
        vtsModel.ModelJSON.FolderInfo.ConfigItemFolders = vtsModel.ModelJSON.FolderInfo.ConfigItemFolders.GroupBy(x => x.Name)
                                                                  .Select(x => x.First())
                                                                  .ToList(); // Remove duplicate entries.

        Debug.Log($"{LOG_TAG} New model config item folder count: {vtsModel.ModelJSON.FolderInfo.ConfigItemFolders.Count}");
    }

    #region Callback receive and sent

    /// <summary>
    /// Reacts only to the two window-closing interactions; every other interaction type is ignored.
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        MultiSelectionItemData info;
        // TryGetData filters out events that belong to other requests, and the null check ignores
        // events arriving after the window has been closed.
        if (folderCreateEditRequest != null && folderCreateEditRequest.TryGetData(id, out info))
        {
            if (interaction.InteractionType == MultiSelectionRequestUIEntryInteractionType.Window_Done_Success) // Pressed DONE.
            {
                Debug.Log($"{LOG_TAG} Saving edited folders.");
                // Saving happens before disposal because saveToModel reads the drag list entries,
                // and the callback then sees the already saved model.
                saveToModel();
                folderCreateEditRequest.Dispose();
                // Clearing the field reopens CreateModifyOrFolders for the next session.
                folderCreateEditRequest = null;
                currentModifyDoneCallback?.Invoke(true);
                ConfigWindowController.Instance().Show();
                return;
            }

            if (interaction.InteractionType == MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel) // Should cancel.
            {
                Debug.Log($"{LOG_TAG} Canceled folder editing.");
                folderCreateEditRequest.Dispose();
                folderCreateEditRequest = null;
                currentModifyDoneCallback?.Invoke(false);
                ConfigWindowController.Instance().Show();
            }
        }
    }

    /// <summary>
    /// Called on model load; the reference replaces any earlier model, and later sessions and saves
    /// use it.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    #endregion
}
