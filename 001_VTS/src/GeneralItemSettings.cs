/*
 * Keeps the global drag-and-drop settings for items, loads them from ConfigManager in Start, and
 * lets the user edit them in a MultiSelectionWindow built by ShowSettings. The settings live in
 * static fields, so the window's on/off and text callbacks write the same values that the static
 * query methods read during drop handling. Each callback also saves its value to ConfigManager
 * straight away. A static table of SupportedItem entries maps each file type to its config key,
 * and it is used both to build one toggle row per type and to classify a dropped path in
 * IsDraggingAllowedForFileAtPath. Closing the window can pass control on to the per-item settings
 * of a SceneItem given to ShowSettings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Manager for general item settings
/// </summary>
public class GeneralItemSettings : SingletonMonoBehaviour<GeneralItemSettings>
{
    /// <summary>
    /// File and folder kinds the drag-and-drop check can recognise; each value has one matching
    /// entry in SupportedItemTypes.
    /// </summary>
    public enum SupportedItemType
    {
        PNG,
        JPG,
        GIF,
        AnimFolder,
        Live2DFolder,
        WebP,
        WebItemMP4,
        WebItemMP3,
        WebItemWebM,
        WebItemBMP,
        WebItemPDF,
        WebItemTXT,
        WebItemHTML,
        WebItemJSON,
    }

    /// <summary>
    /// Describes one recognised kind: its extension (empty for the two folder kinds), whether it is
    /// a web-item type, and its config key. It also holds the allowed flag and display name that
    /// Start fills in.
    /// </summary>
    [Serializable]
    public class SupportedItem
    {
        public SupportedItemType ItemType;
        /// <summary>
        /// True only for the WebItem entries; ShowSettings puts a small web-item label in front of
        /// their rows.
        /// </summary>
        public bool OnlyUsingWebItem;
        /// <summary>
        /// Copy of the config value stored under DragAndDropAllowedConfigID. The table starts every
        /// entry at false until Start or fileTypeDragAndDropOnOff sets it.
        /// </summary>
        public bool FileTypeDragAllowed;
        public string Extension;
        /// <summary>
        /// Not set by the constructor; Start fills it with the extension, or with a localized label
        /// for the two folder kinds.
        /// </summary>
        public string LocalizedName;
        public string DragAndDropAllowedConfigID;

        public SupportedItem(
            SupportedItemType _ItemType,
            bool _OnlyUsingWebItem,
            bool _FileTypeDragAllowed,
            string _Extension,
            string _DragAndDropAllowedConfig
        )
        {
            ItemType = _ItemType;
            OnlyUsingWebItem = _OnlyUsingWebItem;
            FileTypeDragAllowed = _FileTypeDragAllowed;
            Extension = _Extension;
            DragAndDropAllowedConfigID = _DragAndDropAllowedConfig;
        }
    }

    public const string LOG_TAG = "[General Item Settings]";

    /// <summary>
    /// Static so the static accessors below can be called without the singleton; these initial
    /// values are what they return before Start has read the config.
    /// </summary>
    private static bool dragAllowed = true;
    private static bool dragWarn = true;
    private static bool dragBlockNotifications = true;
    private static bool allowDragAnimFolderMismatchedFrameSizes = false;
    private static bool useDragAndDropPathFilter = false;
    private static string dragAndDropPathFilter = string.Empty;

    /// <summary>
    /// The order here is the order of the rows in the settings window and of the allowed/blocked
    /// lists in the Start log. AnimFolder and Live2DFolder have empty extensions because
    /// ItemMetadata recognises them, not a suffix.
    /// </summary>
    private static List<SupportedItem> SupportedItemTypes = new List<SupportedItem>
    {
        new SupportedItem(
            SupportedItemType.PNG,
            false,
            false,
            ".png",
            ConfigManager.C_ITEM_DRAGALLOW_PNG
        ),
        new SupportedItem(
            SupportedItemType.JPG,
            false,
            false,
            ".jpg",
            ConfigManager.C_ITEM_DRAGALLOW_JPG
        ),
        new SupportedItem(
            SupportedItemType.GIF,
            false,
            false,
            ".gif",
            ConfigManager.C_ITEM_DRAGALLOW_GIF
        ),
        new SupportedItem(
            SupportedItemType.AnimFolder,
            false,
            false,
            "",
            ConfigManager.C_ITEM_DRAGALLOW_AnimFolder
        ),
        new SupportedItem(
            SupportedItemType.Live2DFolder,
            false,
            false,
            "",
            ConfigManager.C_ITEM_DRAGALLOW_Live2DFolder
        ),
        new SupportedItem(
            SupportedItemType.WebP,
            false,
            false,
            ".webp",
            ConfigManager.C_ITEM_DRAGALLOW_WebP
        ),
        new SupportedItem(
            SupportedItemType.WebItemMP4,
            true,
            false,
            ".mp4",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_MP4
        ),
        new SupportedItem(
            SupportedItemType.WebItemMP3,
            true,
            false,
            ".mp3",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_MP3
        ),
        new SupportedItem(
            SupportedItemType.WebItemWebM,
            true,
            false,
            ".webm",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_WebM
        ),
        new SupportedItem(
            SupportedItemType.WebItemBMP,
            true,
            false,
            ".bmp",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_BMP
        ),
        new SupportedItem(
            SupportedItemType.WebItemPDF,
            true,
            false,
            ".pdf",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_PDF
        ),
        new SupportedItem(
            SupportedItemType.WebItemTXT,
            true,
            false,
            ".txt",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_TXT
        ),
        new SupportedItem(
            SupportedItemType.WebItemHTML,
            true,
            false,
            ".html",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_HTML
        ),
        new SupportedItem(
            SupportedItemType.WebItemJSON,
            true,
            false,
            ".json",
            ConfigManager.C_ITEM_DRAGALLOW_WebItem_JSON
        ),
    };

    public CircleButtonController CircleButtons;
    public MultiSelectionWindow MultiSelection;

    /// <summary>
    /// Non-null while the settings window is open. ShowSettings uses it to refuse a second open,
    /// settingsClosed clears it, and fileTypeDragAndDropOnOff and the filter text callback check
    /// it.
    /// </summary>
    private MultiSelectionWindowRequest itemSettingsRequest = null;

    /// <summary>
    /// SceneItem whose per-item settings open after this window closes; waitThenOpenSettingsForItem
    /// reads it and then clears it.
    /// </summary>
    private SceneItem openSettingsForThisWhenDone = null;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        // Each default passed here applies when the key has never been stored, and it matches the
        // static field initializer.
        dragAllowed = ConfigManager.GetBool(ConfigManager.C_ITEM_DRAG_ON_OFF, true);
        dragWarn = ConfigManager.GetBool(ConfigManager.C_ITEM_DRAG_WARNING, true);
        dragBlockNotifications = ConfigManager.GetBool(ConfigManager.C_ITEM_DRAG_BLOCK_NOTIFICATIONS, true);
        allowDragAnimFolderMismatchedFrameSizes = ConfigManager.GetBool(ConfigManager.C_ITEM_DRAG_ALLOW_DIFF_FRAME_SIZE, false);
        useDragAndDropPathFilter = ConfigManager.GetBool(ConfigManager.C_ITEM_DRAG_PATH_FILTER_ON, false);
        dragAndDropPathFilter = ConfigManager.GetString(ConfigManager.C_ITEM_DRAG_PATH_FILTER_TEXT, string.Empty);
        // The stored filter goes through ShortenIfLongerThan with a limit of 1024 and is then
        // trimmed, so leading or trailing spaces in the config never take part in the substring
        // match.
        dragAndDropPathFilter = StringHelper.ShortenIfLongerThan(dragAndDropPathFilter,1024).Trim();

        List<string> allowedFileTypes = new List<string>();
        List<string> deniedFileTypes = new List<string>();
        foreach (SupportedItem item in SupportedItemTypes)
        {
            // LocalizedName is set again from the extension on every Start, so it is filled in
            // before ShowSettings or a log line reads it.
            item.LocalizedName = item.Extension;
            if (item.ItemType == SupportedItemType.AnimFolder)
            {
                item.LocalizedName = L.GetString("item_type_anim_folder");
            }
            else if (item.ItemType == SupportedItemType.Live2DFolder)
            {
                item.LocalizedName = L.GetString("item_type_live2d_item_folder");
            }

            // A missing key counts as blocked here, so on a fresh config the cached flag of every
            // file type is false.
            item.FileTypeDragAllowed = ConfigManager.GetBool(item.DragAndDropAllowedConfigID, false);
            if (item.FileTypeDragAllowed)
            {
                // Names are quoted only for the log; these lists have no other use.
                allowedFileTypes.Add("\"" + item.LocalizedName + "\"");
            }
            else
            {
                deniedFileTypes.Add("\"" + item.LocalizedName + "\"");
            }
        }

        string allowedFileTypesString = StringHelper.CommaList(allowedFileTypes);
        string deniedFileTypesString = StringHelper.CommaList(deniedFileTypes);
        // Two characters or fewer means nothing beyond an empty quoted pair, such as an empty list
        // or one entry whose name is empty, which gives "" with length 2. In either case the log
        // shows None.
        if (
            allowedFileTypesString == null ||
            StringHelper.IsNullOrEmptyOrWhitespace(allowedFileTypesString) ||
            allowedFileTypesString.Length <= 2
        )
        {
            allowedFileTypesString = "None";
        }
        if (
            deniedFileTypesString == null ||
            StringHelper.IsNullOrEmptyOrWhitespace(deniedFileTypesString) ||
            deniedFileTypesString.Length <= 2
        )
        {
            deniedFileTypesString = "None";
        }

        // Affects only the log text; a blank filter also makes
        // FileAllowedToDragInAccordingToPathFilter let every path through.
        var pathFilterOffIndicator = StringHelper.IsNullOrEmptyOrWhitespace(dragAndDropPathFilter) ? " (no filter set)" : "";
        Debug.Log(LOG_TAG
            + " Loaded general item settings."
            + " Drag & drop allowed: " + StringHelper.YesNo(dragAllowed)
            + ". Show warning when file is dragged in: " + StringHelper.YesNo(dragWarn)
            + ". Show notification when drag & drop file is blocked: " + StringHelper.YesNo(dragBlockNotifications)
            + ". Use drag & drop path filter " + StringHelper.YesNo(useDragAndDropPathFilter) + ". Current filter is \"" + dragAndDropPathFilter + "\"" + pathFilterOffIndicator
            + ". Allow PNG/JPG anim. folders with mismatched frame sizes: " + StringHelper.YesNo(allowDragAnimFolderMismatchedFrameSizes)
            + ". Allowed file types: " + allowedFileTypesString + "."
            + " Blocked file types: " + deniedFileTypesString + "."
        );
    }

    /// <summary>
    /// Builds and shows the settings window. The optional item is remembered, and its per-item
    /// settings open once this window closes.
    /// </summary>
    public void ShowSettings(SceneItem openPerItemSettingsForThisWhenClosingSettings = null)
    {
        // A request already exists while the window is open, so returning keeps the first request
        // and its callbacks in charge.
        if (itemSettingsRequest != null)
        {
            return;
        }
        openSettingsForThisWhenDone = openPerItemSettingsForThisWhenClosingSettings;

        if (CircleButtons.GetCircleButtonsShown())
        {
            CircleButtons.HideCircleButtons();
        }

        Debug.Log(LOG_TAG + " Showing general item settings.");
        itemSettingsRequest = new MultiSelectionWindowRequest();
        itemSettingsRequest.AllowedItems = -1;
        itemSettingsRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        itemSettingsRequest.ExplanationString = L.GetString("gen_item_settings_e");
        // settingsClosed is the only place itemSettingsRequest is set back to null, so this
        // callback must stay wired or ShowSettings will never open the window again.
        itemSettingsRequest.WindowClosedCallback = settingsClosed;
        // No cancel button; each row's callback already writes to ConfigManager as soon as the row
        // changes.
        itemSettingsRequest.HideCancelButton = true;

        itemSettingsRequest.AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("General")
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetFirstLine(L.GetString("general_config_ms"));

        // Each toggle row starts from the current static value and calls a callback that updates
        // the field and the config together.
        itemSettingsRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("item_settings_dnd_on_off_1"))
            .SetSecondLine(L.GetString("item_settings_dnd_on_off_2"))
            .SetOnOffCallback(dragOnCallback)
            .SetCurrentlyOn(dragAllowed)
            .SetInitiallyOn(dragAllowed);

        itemSettingsRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("item_settings_dnd_warning_1"))
            .SetSecondLine(L.GetString("item_settings_dnd_warning_2"))
            .SetOnOffCallback(dragWarnCallback)
            .SetCurrentlyOn(dragWarn)
            .SetInitiallyOn(dragWarn);

        itemSettingsRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("item_settings_dnd_notifications_1"))
            .SetSecondLine(L.GetString("item_settings_dnd_notifications_2"))
            .SetOnOffCallback(dragNotifCallback)
            .SetCurrentlyOn(dragBlockNotifications)
            .SetInitiallyOn(dragBlockNotifications);

        itemSettingsRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("item_settings_mismatch_anim_size_1"))
            .SetSecondLine(L.GetString("item_settings_mismatch_anim_size_2"))
            .SetHelpLine(L.GetString("item_settings_mismatch_anim_size_3"))
            .SetOnOffCallback(frameMismatchCallback)
            .SetCurrentlyOn(allowDragAnimFolderMismatchedFrameSizes)
            .SetInitiallyOn(allowDragAnimFolderMismatchedFrameSizes);

        // OnOffText row: the toggle goes to dragAndDropPathFilterOnOff and edits to the text go to
        // dragAndDropPathFilterTextChanged; the default text is empty.
        itemSettingsRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffText)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("item_settings_path_filter_1"))
            .SetSecondLine(L.GetString("item_settings_path_filter_2"))
            .SetHelpLine(L.GetString("item_settings_path_filter_3") + " " + L.GetString("string_m_case_insensitive"))
            .SetOnOffCallback(dragAndDropPathFilterOnOff)
            .SetTextChangedCallback(dragAndDropPathFilterTextChanged)
            .SetInitialText(dragAndDropPathFilter)
            .SetCurrentText(dragAndDropPathFilter)
            .SetDefaultText(string.Empty)
            .SetCurrentlyOn(useDragAndDropPathFilter)
            .SetInitiallyOn(useDragAndDropPathFilter);

        itemSettingsRequest.AddNewItemWithIDFromBuilder()
            .SectionDivider_______________________________________________________________________________________("Drag & Drop File Types")
            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            .SetFirstLine(L.GetString("allowed_drag_and_drop_types"));

        // One toggle per SupportedItem, in table order, under the file-type section divider.
        foreach (SupportedItem item in SupportedItemTypes)
        {
            // The initial state is read directly from config, with a default of true when the key
            // is absent.
            bool dragAll = ConfigManager.GetBool(item.DragAndDropAllowedConfigID, true);
            string prettyName = StringHelper.EmphasisNonBold(item.LocalizedName);
            // Web-only types get a web-item label at 76 percent size in front of the name; other
            // types get an empty prefix.
            string dragOnlyWebType = item.OnlyUsingWebItem ? StringHelper.SizePercent("(" + L.GetString("general_web_item_m") + ")" + "    ", 76) ?? "" : "";

            itemSettingsRequest.AddNewItemWithIDFromBuilder()
                .SetOnOffCallback(fileTypeDragAndDropOnOff)
                .SetGenericData(item)
                .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                .SetInfoType(MultiSelectionRequestUIInfoType.None)
                .SetFirstLine(dragOnlyWebType + " " + prettyName)
                .SetSecondLine(string.Format(L.GetString("item_settings_dnd_allow_file_type"), prettyName))
                .SetInitiallyOn(dragAll);
        }

        MultiSelection.ShowForResult(itemSettingsRequest);
    }

    /// <summary>
    /// Normalizes the new filter text (null becomes empty, then it is trimmed), writes the trimmed
    /// text back into the input field and saves it.
    /// </summary>
    private void dragAndDropPathFilterTextChanged(MultiSelectionItem item, string newText)
    {
        if (newText == null)
        {
            newText = string.Empty;
        }
        newText = newText.Trim();

        dragAndDropPathFilter = newText;

        if (item != null && item.GetData()?.UIEntryItem != null && item.GetData().UIEntryItem.Text_Input != null && itemSettingsRequest != null)
        {
            // SetTextWithoutNotify shows the trimmed value without raising the change event again,
            // so this callback does not call itself. The chain of null checks skips the write-back
            // when the row, its entry or the input is missing, or when the window has closed.
            item.GetData().UIEntryItem.Text_Input.SetTextWithoutNotify(dragAndDropPathFilter);
        }

        Debug.Log(LOG_TAG + " Set drag & drop path filter to \"" + dragAndDropPathFilter + "\".");

        ConfigManager.SetString(ConfigManager.C_ITEM_DRAG_PATH_FILTER_TEXT, dragAndDropPathFilter);
    }

    /// <summary>
    /// Saves the filter toggle. The filter text is stored separately, so turning the filter off and
    /// on again keeps the previous text.
    /// </summary>
    private void dragAndDropPathFilterOnOff(MultiSelectionItem item, bool _useDragAndDropPathFilter)
    {
        useDragAndDropPathFilter = _useDragAndDropPathFilter;

        ConfigManager.SetBool(ConfigManager.C_ITEM_DRAG_PATH_FILTER_ON, useDragAndDropPathFilter);

        Debug.Log(LOG_TAG + " Use drag & drop path filter: " + StringHelper.YesNo(useDragAndDropPathFilter) + ".");
    }

    /// <summary>
    /// The four on/off callbacks from here down follow one pattern: update the static field so
    /// readers see it at once, then save it under its config key and log it.
    /// </summary>
    private void dragOnCallback(MultiSelectionItem item, bool _dragAllowed)
    {
        dragAllowed = _dragAllowed;

        ConfigManager.SetBool(ConfigManager.C_ITEM_DRAG_ON_OFF, dragAllowed);

        Debug.Log(LOG_TAG + " Drag & drop allowed: " + StringHelper.YesNo(dragAllowed) + ".");
    }

    private void dragWarnCallback(MultiSelectionItem item, bool _dragWarn)
    {
        dragWarn = _dragWarn;

        ConfigManager.SetBool(ConfigManager.C_ITEM_DRAG_WARNING, dragWarn);

        Debug.Log(LOG_TAG + " Show drag & drop warning: " + StringHelper.YesNo(dragWarn) + ".");
    }

    private void dragNotifCallback(MultiSelectionItem item, bool _dragBlockNotifications)
    {
        dragBlockNotifications = _dragBlockNotifications;

        ConfigManager.SetBool(ConfigManager.C_ITEM_DRAG_BLOCK_NOTIFICATIONS, dragBlockNotifications);

        Debug.Log(LOG_TAG + " Show drag & drop block notifications: " + StringHelper.YesNo(dragBlockNotifications) + ".");
    }

    private void frameMismatchCallback(MultiSelectionItem item, bool _allowDragAnimFolderMismatchedFrameSizes)
    {
        allowDragAnimFolderMismatchedFrameSizes = _allowDragAnimFolderMismatchedFrameSizes;

        ConfigManager.SetBool(ConfigManager.C_ITEM_DRAG_ALLOW_DIFF_FRAME_SIZE, allowDragAnimFolderMismatchedFrameSizes);

        Debug.Log(LOG_TAG + " Allow drag & drop for PNG/JPG animation folders with mismatched frame sizes: " + StringHelper.YesNo(allowDragAnimFolderMismatchedFrameSizes) + ".");
    }

    /// <summary>
    /// Handles every file-type row; the SupportedItem carried in the row's generic data tells which
    /// type changed.
    /// </summary>
    private void fileTypeDragAndDropOnOff(MultiSelectionItem item, bool isDragAllowedForFile)
    {
        // Ignores calls after the window has closed and calls from rows with no attached data.
        if (itemSettingsRequest == null || item == null || item.GetData() == null || item.GetData().GenericData == null)
        {
            return;
        }

        SupportedItem itemFromGenericObject = (SupportedItem)item.GetData().GenericData;

        // Updates the shared table entry as well as the config, so IsDraggingAllowedForFileAtPath
        // sees the change without another Start.
        itemFromGenericObject.FileTypeDragAllowed = isDragAllowedForFile;

        ConfigManager.SetBool(itemFromGenericObject.DragAndDropAllowedConfigID, isDragAllowedForFile);

        Debug.Log(LOG_TAG + " Drag & drop for item file type \"" + itemFromGenericObject.LocalizedName + "\" is now " + StringHelper.Enabled(isDragAllowedForFile) + ".");
    }

    /// <summary>
    /// Clears the open-window marker so ShowSettings can run again, then starts the optional
    /// hand-off to per-item settings.
    /// </summary>
    private void settingsClosed(MultiSelectionWindowCloseType obj)
    {
        Debug.Log(LOG_TAG + " Closing general item settings.");
        itemSettingsRequest = null;

        if (openSettingsForThisWhenDone != null)
        {
            waitThenOpenSettingsForItem(openSettingsForThisWhenDone);
        }
    }

    /// <summary>
    /// async void, so the caller does not wait for it. It keeps running until the per-item window
    /// opens or the wait gives up.
    /// </summary>
    private async void waitThenOpenSettingsForItem(SceneItem itemToOpenSettingsFor)
    {
        SceneItem item = itemToOpenSettingsFor;
        // Cleared before any await, so a later close cannot reuse the same item.
        openSettingsForThisWhenDone = null;
        // The item may have lost its info or been marked for removal while the window was open.
        if (item == null || item.ItemInfo == null || item.RemovalTriggered())
        {
            return;
        }

        await AsyncHelper.Instance().WaitOneFrameAsync();
        // Races the window's readiness against a 1300 ms delay. If the delay finishes first, the
        // per-item settings are not opened at all.
        Task windowReadyTask = MultiSelectionWindow.GetInstance().WaitUntilReady();

        const int maxWaitTimeMs = 1300;

        if (await Task.WhenAny(windowReadyTask, Task.Delay(maxWaitTimeMs)) == windowReadyTask)
        {
            await AsyncHelper.Instance().WaitOneFrameAsync();

            // The task has already finished; awaiting it again rethrows any exception it ended
            // with.
            await windowReadyTask;

            // Checked again because the item may have been removed during the waits.
            if (item != null && item.ItemInfo != null && !item.RemovalTriggered())
            {
                ItemPinSettings.Instance().ShowConfigForItem(item);
            }
        }
    }

    /// <summary>
    /// The static accessors below read the fields shared with the window callbacks; before Start
    /// they return the field initializers.
    /// </summary>
    public static bool DraggingAllowed()
    {
        return dragAllowed;
    }

    public static bool FilePathFilterActive()
    {
        return useDragAndDropPathFilter;
    }

    public static string FilePathFilter()
    {
        // Trimmed again on read, although both writers already store a trimmed value.
        return dragAndDropPathFilter.Trim();
    }

    public static bool ShowDragWarning()
    {
        return dragWarn;
    }

    public static bool ShowDragBlockNotifications()
    {
        return dragBlockNotifications;
    }

    public static bool AllowMismatchedSizeFrameAnimations_DragAndDrop()
    {
        return allowDragAnimFolderMismatchedFrameSizes;
    }

    /// <summary>
    /// Changes only the in-memory flag. Unlike dragWarnCallback it writes nothing to ConfigManager,
    /// so the stored value stays as it was.
    /// </summary>
    public static void UpdatedDragWarningState(bool newShowWarning)
    {
        dragWarn = newShowWarning;
    }

    /// <summary>
    /// Classifies a path and looks up its table entry. It returns (type, the entry's
    /// FileTypeDragAllowed flag, entry); a null or unrecognised path gives (null, false, null).
    /// </summary>
    public static Tuple<SupportedItemType?, bool, SupportedItem> IsDraggingAllowedForFileAtPath(string filePath)
    {
        if (filePath == null)
        {
            return new Tuple<SupportedItemType?, bool, SupportedItem>(null, false, null);
        }

        // Trimmed so that stray whitespace after the extension does not break the suffix match.
        filePath = filePath.Trim();

        SupportedItemType? general = null;

        // Suffix checks ignore case, so "C:/art/Logo.PNG" gives PNG. They run before the folder
        // checks, so a path with a listed extension is never passed to ItemMetadata.
        if (filePath.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.JPG;
        }
        else if (filePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.PNG;
        }
        else if (filePath.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.GIF;
        }
        else if (filePath.EndsWith(".webp", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebP;
        }
        else if (filePath.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemMP4;
        }
        else if (filePath.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemMP3;
        }
        else if (filePath.EndsWith(".webm", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemWebM;
        }
        else if (filePath.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemBMP;
        }
        else if (filePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemPDF;
        }
        else if (filePath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemTXT;
        }
        else if (filePath.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemHTML;
        }
        else if (filePath.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
        {
            general = SupportedItemType.WebItemJSON;
        }
        else if (ItemMetadata.IsLive2DItem(filePath))
        {
            general = SupportedItemType.Live2DFolder;
        }
        else if (ItemMetadata.IsAnimation(filePath))
        {
            general = SupportedItemType.AnimFolder;
        }

        bool fileTypeIgnored = false;
        SupportedItem itemFromGeneral = null;

        if (general != null)
        {
            // Each type appears once in the table, so the first match is the only one.
            foreach (SupportedItem item in SupportedItemTypes)
            {
                if (item.ItemType == general)
                {
                    itemFromGeneral = item;
                    // The second tuple value is the flag cached by Start or by the last toggle,
                    // not a fresh config read.
                    fileTypeIgnored = item.FileTypeDragAllowed;
                    break;
                }
            }
        }

        return new Tuple<SupportedItemType?, bool, SupportedItem>(general, fileTypeIgnored, itemFromGeneral);
    }

    /// <summary>
    /// Checks a path against the substring filter, ignoring case. Blank paths are always rejected;
    /// if the filter is off or blank, every non-blank path passes.
    /// </summary>
    public static bool FileAllowedToDragInAccordingToPathFilter(string draggedInFilePath, bool logCheckIfFiltered)
    {
        if (draggedInFilePath == null || StringHelper.IsNullOrEmptyOrWhitespace(draggedInFilePath))
        {
            return false;
        }

        if (
            !useDragAndDropPathFilter ||
            dragAndDropPathFilter == null ||
            StringHelper.IsNullOrEmptyOrWhitespace(dragAndDropPathFilter) ||
            dragAndDropPathFilter.Length <= 0
        )
        {
            return true;
        }

        // The filter text can match anywhere in the path: the filter "stream" accepts
        // "D:/Stream/a.png" but rejects "D:/other/a.png".
        bool containsFilterText = draggedInFilePath.Contains(dragAndDropPathFilter, StringComparison.OrdinalIgnoreCase);

        // Logging is optional, so callers can run the check without writing to the log.
        if (logCheckIfFiltered)
        {
            if (containsFilterText)
            {
                Debug.Log(LOG_TAG + " Dropped file contains drag & drop filter text \"" + dragAndDropPathFilter + "\". Will load file.");
            }
            else
            {
                Debug.Log(LOG_TAG + " Dropped file does not contain drag & drop filter text \"" + dragAndDropPathFilter + "\". Will not load file.");
            }
        }

        return containsFilterText;
    }
}
