/*
 * Shows the shared ItemSelectionWindow for four kinds of pick lists (languages, scene items, files
 * in a folder, and caller-typed generic items) and hands the user's choice back to a caller
 * callback. Each Start method stores its callback, fills a metadata list in the same order as the
 * window entries it builds, and calls ShowForResult with an event ID that belongs to that kind.
 * When the window finishes, OnItemSelectionEventOver matches the event ID, looks up the metadata
 * at the selected index, invokes the stored callback, and then clears the pending callbacks and
 * metadata. Each Start method refuses to run while its own callback is still set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using UnityEngine.UI;
using System.Text;
using TMPro;

/// <summary>
/// The Start methods call ItemSelector, ItemManager and ItemThumbnails without null checks, so the
/// fields they use must be assigned before a selection starts.
/// </summary>
public class ItemSelectionProxy : SingletonMonoBehaviour<ItemSelectionProxy>
{
    public const string LOG_TAG = "[ItemSelectionProxy]";

    //IDs for list callbacks:
    string sceneItemSelectEventID = ItemSelectionWindow.EventID("SceneItemSelectionProxyEventID");
    /// <summary>
    /// Each ID is compared in OnItemSelectionEventOver to decide which branch handles the window's
    /// result.
    /// </summary>
    string fileSelectEventID = ItemSelectionWindow.EventID("FileSelectionProxyEventID");
    string languageSelectEventID = ItemSelectionWindow.EventID("LanguageSelectionProxyEventID");
    string genericListItemSelectEventID = ItemSelectionWindow.EventID("GenericListItemSelectionProxyEventID");

    //Metadata storage
    List<ItemMetadata> allSceneItemMetadata = new List<ItemMetadata>();
    /// <summary>
    /// These lists are index-aligned with the entries last shown for their kind: entry i in the
    /// window maps to element i here, which is how the selected ID becomes metadata.
    /// </summary>
    List<AvailableLanguage> allAvailableLanguages = new List<AvailableLanguage>();
    List<VTSFileMetadata> allFileMetadata = new List<VTSFileMetadata>();
    List<object> allGenericSelectionItemMetadata = new List<object>(); //Using a list of objects because we do not know the type of the generic selection items in advance - ugly but works
    
    //Callbacks
    Action<bool, int, string, ItemMetadata, object> selectSceneItemCallback;
    /// <summary>
    /// A non-null callback marks a selection of that kind as pending; OnItemSelectionEventOver sets
    /// them back to null.
    /// </summary>
    Action<bool, int, VTSFileMetadata, object> selectFileCallback;
    Action<bool, AvailableLanguage> selectedLanguageCallback;

    //Generic selection
    Delegate currentGenericSelectionCallback;
    /// <summary>
    /// Shared by scene item and file selection, and handed back unchanged to their callbacks
    /// whether the pick succeeded or was cancelled.
    /// </summary>
    object currentGenericReturnObject;
    /// <summary>
    /// Set to GenericSelectionItemMetadata&lt;T&gt; for the running generic selection; used to
    /// check the picked item's runtime type and, on cancel, to build a default value.
    /// </summary>
    Type genericSelectionItems_StoredType;

    public ItemSelectionWindow ItemSelector;
    public ItemController ItemManager;
    public ItemThumbnailCreator ItemThumbnails;

    void Awake()
    {
        // Registers this instance as the singleton the Start methods are reached through.
        InitializeSingleton(this);
    }

    #region Window Setup

    /// <summary>
    /// Returns false without showing anything if a language selection is pending or the callback is
    /// null. Languages without an English name are dropped, and so are those whose English name
    /// contains "uwu" (when filterOutJokeLanguages is set) or any filter string, compared
    /// case-insensitively; for the filter "Chinese", a language named "Chinese (Traditional)" is
    /// left out.
    /// </summary>
    public bool StartLanguageSelection(Action<bool, AvailableLanguage> selectLanguage, List<string> filterOutLanguagesContainingAnyOfTheseStrings, bool filterOutJokeLanguages, bool includeNoneItem, string message = null, string help = null, string helpURL = null)
    {
        if (selectedLanguageCallback != null)
        {
            Debug.LogError(LOG_TAG + " Cannot start language selection because item selection window is already open.");
            return false;
        }

        if (selectLanguage == null)
        {
            Debug.LogError(LOG_TAG + " Invalid callback for language selection window.");
            return false;
        }

        selectedLanguageCallback = selectLanguage;

        //Fill in the list of available languages
        List<AvailableLanguage> allLangs = L.FullListOfAvailableLanguages();
        List<ItemSelectionWindowEntry> selectableLanguageEntries = new List<ItemSelectionWindowEntry>();
        // Cleared before filling, so indices line up with selectableLanguageEntries from zero.
        allAvailableLanguages.Clear();
        if (includeNoneItem)
        {
            ItemSelectionWindowEntry noneItem = new ItemSelectionWindowEntry
            {
                title = StringHelper.SizePercent(L.GetString("general_none_m"), 107) + StringHelper.GetInSizeZeroAndTransparent("None"),
                subTitle = string.Empty,
                selectable = true
            };
            // A null placeholder keeps index 0 aligned with the None entry; picking it reaches the
            // callback with success true and a null language, while cancelling gives false and
            // null.
            allAvailableLanguages.Add(null);
            selectableLanguageEntries.Add(noneItem);
        }



        foreach (AvailableLanguage langOption in allLangs)
        {
            string langName = langOption.languageName;
            string langNameEnglish = langOption.languageNameEnglish;
            if (langNameEnglish == null)
                continue;
            if (StringHelper.IsNullOrEmptyOrWhitespace(langNameEnglish))
                continue;
            if (filterOutJokeLanguages && langNameEnglish != null && StringHelper.ContainsCaseInsensitive(langNameEnglish, "uwu"))
                continue;
            if (filterOutLanguagesContainingAnyOfTheseStrings != null && filterOutLanguagesContainingAnyOfTheseStrings.Count > 0)
            {
                bool skipThis = false;
                foreach (string filterString in filterOutLanguagesContainingAnyOfTheseStrings)
                {
                    if (filterString == null)
                        continue;
                    if (StringHelper.IsNullOrEmptyOrWhitespace(filterString))
                        continue;
                    // One-letter filter strings are skipped and never remove a language.
                    if (filterString.Length <= 1)
                        continue;
                    if (langNameEnglish != null && StringHelper.ContainsCaseInsensitive(langNameEnglish, filterString))
                    {
                        skipThis = true;
                        break;
                    }
                }
                //if we do not want to include this language, skip it
                if (skipThis) continue;
            }

            //we add the size changes because we then have 2 separate strings instead of one long one, making it easier to change the base text size.
            string title = StringHelper.SizePercent(langName, 107) + StringHelper.GetInSizeZeroAndTransparent(langNameEnglish != null ? langNameEnglish : langName);
            // The English name is shown a second time as the subtitle, at a larger size than the
            // title.
            string subTitle = StringHelper.SizePercent(langNameEnglish, 126);
            ItemSelectionWindowEntry newLangEntry = new ItemSelectionWindowEntry
            {
                title = title,
                subTitle = subTitle,
                selectable = true
            };
            allAvailableLanguages.Add(langOption);
            selectableLanguageEntries.Add(newLangEntry);
        }

        // An empty or whitespace message falls back to the localized prompt, and to a fixed
        // English text if that lookup returns null.
        string finalMessage = message == null || StringHelper.IsNullOrEmptyOrWhitespace(message) ? L.GetString("loc_please_select_language") : message.Trim();
        string finalHelp = help == null || StringHelper.IsNullOrEmptyOrWhitespace(help) ? null : help;
        string finalHelpURL = helpURL == null || StringHelper.IsNullOrEmptyOrWhitespace(helpURL) ? null : helpURL;

        // A help URL is only passed along together with help text.
        if (finalHelp == null) finalHelpURL = null;
        if (finalMessage == null) finalMessage = "Please select a language.";

        ItemSelector.ShowForResult(
            languageSelectEventID,
            finalMessage,
            selectableLanguageEntries,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
            true,
            true,
            finalHelp,
            finalHelpURL
        );

        return true;
    }

    /// <summary>
    /// Lists either items already loaded in the scene (loadedItemSelection) or items found in the
    /// items folder, optionally only image items, and shows them with item type filter buttons. A
    /// null callback is not rejected here; the result is then dropped by the null-conditional
    /// invoke.
    /// </summary>
    public bool StartSceneItemSelection(Action<bool, int, string, ItemMetadata, object> selectSceneItem, object genericReturnObject, bool onlyPngAndJpg = false, string textOverride = null, string helpOverride = null, bool loadedItemSelection = false)
    {
        if (selectSceneItemCallback != null)
        {
            Debug.LogError(LOG_TAG + " Cannot start scene item selection because scene item selection window is already open.");
            return false;
        }

        string finalMessage = textOverride == null || StringHelper.IsNullOrEmptyOrWhitespace(textOverride) ? L.GetString("please_select_item_from_list") : textOverride;
        string finalHelp = helpOverride == null || StringHelper.IsNullOrEmptyOrWhitespace(helpOverride) ? null : helpOverride;
        string finalHelpURL = null;

        selectSceneItemCallback = selectSceneItem;
        currentGenericReturnObject = genericReturnObject;

        List<ItemMetadata> allItems = new List<ItemMetadata>();
        // For loaded items the ItemInfo of each scene item is used, and each entry's subtitle then
        // shows the item's order.
        if (loadedItemSelection)
            allItems = (onlyPngAndJpg) ? ItemManager.GetAllImageItemsInScene().Select(x => x.ItemInfo).ToList() : ItemManager.GetAllItemsInScene().Select(x => x.ItemInfo).ToList();
        else
            allItems = (onlyPngAndJpg) ? ItemManager.FindImageItemsInItemsFolder(true, true, false) : ItemManager.FindAvailableItems();

        allSceneItemMetadata.Clear();
        List<ItemSelectionWindowEntry> itemNames = new List<ItemSelectionWindowEntry>();
        foreach (ItemMetadata item in allItems)
        {
            string possibleActiveTag = null;
            ItemSelectionWindow.SceneItemItemFilterType filterType = ItemSelectionWindow.SceneItemItemFilterType.ALL;

            // Tag and filter type are picked in priority order: a Live2D model wins over an
            // animation, and .MOV and .MP4 files get only a tag while keeping the ALL filter. For
            // an animation at 29.97 FPS the tag reads "30 FPS", since the value is rounded up.
            if (item.IsModel)
            {
                possibleActiveTag = "Live2D";
                filterType = ItemSelectionWindow.SceneItemItemFilterType.LIVE2D;
            }
            else if (item.IsAnimated)
            {
                possibleActiveTag = string.Format("{0} FPS", (int)Math.Ceiling(item.FPS));
                filterType = ItemSelectionWindow.SceneItemItemFilterType.ANIMATIONS;
            }
            else if (item.AssetType == ItemAssetType.AnimationMOV) possibleActiveTag = ".MOV";
            else if (item.AssetType == ItemAssetType.AnimationMP4) possibleActiveTag = ".MP4";


            string itemIconThumbnailBase64 = null;
            Texture2D itemIconThumbnail = null;
            // Thumbnails are only fetched on desktop platforms; elsewhere entries have no icon and
            // no title indent.
            if (PlatformHelper.IsDesktop)
            {
                itemIconThumbnail = ItemThumbnails.GetItemThumbnailCached(item.ItemFileName);
                itemIconThumbnailBase64 = ItemThumbnails.GetItemThumbnailBase64(item.ItemFileName);
            }

            // Zero-size text appends WORKSHOP or LIVE2D to the title without it being visible.
            string workshopText = item.FromWorkshop ? "<size=0%>WORKSHOP</size>" : "";
            string modelText = item.IsModel ? "<size=0%>LIVE2D</size>" : "";

            string itemTitle = item.ItemName + workshopText + modelText;
            // Leading spaces shift the name to the right to leave room for the thumbnail.
            if(itemIconThumbnailBase64 != null)
                itemTitle = "             " + item.ItemName + workshopText + modelText;

            ItemSelectionWindowEntry option = new ItemSelectionWindowEntry
            {
                title = itemTitle,
                subTitle = loadedItemSelection ? StringHelper.SizePercent($"{L.GetString("item_order")}: {item.Order}", 112) : null,
                tag = possibleActiveTag,
                selectable = true,
                base64Icon = itemIconThumbnailBase64,
                cachedIcon = itemIconThumbnail,
                activeTag = item.FromWorkshop ? "WORKSHOP" : null,
                sceneItemType = filterType
            };
            itemNames.Add(option);
            allSceneItemMetadata.Add(item);
        }

        ItemSelector.ShowForResult(
            sceneItemSelectEventID,
            finalMessage,
            itemNames,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
            true,
            true,
            finalHelp,
            finalHelpURL,
            showItemTypeFilterButtons: true,
            heightForNormalListWindow: ItemSelectionWindow.ItemSelectionListHeightPreset.Mid_2000
        );

        return true;
    }

    /// <summary>
    /// Returns false if a file selection is pending or the callback, folder or extension list is
    /// missing. Matching files are listed by name with filePrefix in front; a file is left out when
    /// its name contains any non-blank ignore string, case-insensitively, and unlike the language
    /// filter a single character counts. The optional None entry sits at index 0 with IsNoneItem
    /// set and empty strings.
    /// </summary>
    public bool StartFileSelectionInFolder(Action<bool, int, VTSFileMetadata, object> selectSceneItem, bool includeSubFolders, string folder, List<string> extensions, string message, string help, object genericReturnObject, List<string> ignoreFilesIfTheirFileNameContainsAnyOfThese = null, bool includeNoneItem = false, string filePrefix = null)
    {
        if (selectFileCallback != null)
        {
            Debug.LogError(LOG_TAG + " Cannot start file selection because item selection window is already open.");
            return false;
        }

        if(selectSceneItem == null || folder == null || StringHelper.IsNullOrEmptyOrWhitespace(folder) || extensions == null)
        {
            Debug.LogError(LOG_TAG + " Invalid file selection setup data.");
            return false;
        }

        selectFileCallback = selectSceneItem;
        currentGenericReturnObject = genericReturnObject;

        List<string> allFilePathsInFolder = IOHelper.GetFilesWithAnyOfTheseExtensionsInFolder(folder, extensions, includeSubFolders);
        // A null ignore list becomes empty, so the loop below needs no null check.
        if (ignoreFilesIfTheirFileNameContainsAnyOfThese == null) ignoreFilesIfTheirFileNameContainsAnyOfThese = new List<string>();

        List<ItemSelectionWindowEntry> allEntries = new List<ItemSelectionWindowEntry>();
        allFileMetadata.Clear();
        // Counts only real files, not the None entry; it is used only in the log line.
        int listItemCount = 0;

        if (filePrefix == null)
            filePrefix = string.Empty;

        if (includeNoneItem)
        {
            ItemSelectionWindowEntry noneItem = new ItemSelectionWindowEntry
            {
                title = StringHelper.SizePercent(L.GetString("general_none_m"), 107) + StringHelper.GetInSizeZeroAndTransparent("None"),
                selectable = true
            };
            VTSFileMetadata noneMeta = new VTSFileMetadata
            {
                FileName = string.Empty,
                ExtensionWithoutDot = string.Empty,
                FullFilePath = string.Empty,
                IsNoneItem = true
            };

            allFileMetadata.Add(noneMeta);
            allEntries.Add(noneItem);
        }

        foreach (string file in allFilePathsInFolder)
        {
            string fileName = Path.GetFileName(file);
            // Path.GetExtension keeps the leading dot, so for "a.png" this holds ".png".
            string fileExtensionWithoutDot = Path.GetExtension(file);

            bool skipThis = false;

            foreach (string ignoreString in ignoreFilesIfTheirFileNameContainsAnyOfThese)
            {
                if (ignoreString == null)
                    continue;
                if (StringHelper.IsNullOrEmptyOrWhitespace(ignoreString))
                    continue;
                if (fileName != null && StringHelper.ContainsCaseInsensitive(fileName, ignoreString))
                {
                    skipThis = true;
                    break;
                }
            }

            if (!skipThis)
            {
                ItemSelectionWindowEntry fileEntry = new ItemSelectionWindowEntry
                {
                    title = filePrefix + fileName,
                    selectable = true
                };

                VTSFileMetadata fileMeta = new VTSFileMetadata
                {
                    FileName = fileName,
                    ExtensionWithoutDot = fileExtensionWithoutDot,
                    FullFilePath = file,
                    IsNoneItem = false
                };
                allFileMetadata.Add(fileMeta);
                allEntries.Add(fileEntry);
                listItemCount++;
            }
        }

        Debug.LogError(string.Format("{0} Showing file selection window. List item count: {1}.", LOG_TAG, listItemCount));

        string finalHelpURL = null;

        // message and help are passed as given; null or blank values are not replaced here as they
        // are in the other Start methods.
        ItemSelector.ShowForResult(
            fileSelectEventID,
            message,
            allEntries,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
            true,
            true,
            help,
            finalHelpURL
        );

        return true;
    }
    
    #endregion

    /// <summary>
    /// True only when no generic selection is pending and the window exists and is closed; the
    /// other kinds' pending callbacks are not checked.
    /// </summary>
    public bool IsReadyToShow()
    {
        return currentGenericSelectionCallback == null && ItemSelector != null && !ItemSelector.IsOpen();
    }

    /// <summary>
    /// Returns false if a generic selection is pending or the callback is null; listItems is
    /// enumerated directly and must not be null. Each item becomes one entry: blank texts become
    /// empty, a left icon indents the title and has its background removed, and preselection,
    /// selectability and background colour are copied over.
    /// </summary>
    public bool StartGenericListSelection<T>(Action<bool, int, GenericSelectionItemMetadata<T>> genericSelectionCallback, List<GenericSelectionItemMetadata<T>> listItems, string message, string  help = null, string helpURL = null, bool allowMultilineWithOverflow = false)
    {
        if (currentGenericSelectionCallback != null)
        {
            Debug.LogError(LOG_TAG + " Cannot start generic selection because item selection window is already open.");
            return false;
        }

        if (genericSelectionCallback == null)
        {
            Debug.LogError(LOG_TAG + " Invalid generic selection setup data.");
            return false;
        }

        //setting up data - the type is stored so the selected item can be checked before it is returned
        genericSelectionItems_StoredType = typeof(GenericSelectionItemMetadata<T>);
        currentGenericSelectionCallback = genericSelectionCallback;
        List<ItemSelectionWindowEntry> allEntries = new List<ItemSelectionWindowEntry>();
        allGenericSelectionItemMetadata.Clear();

        foreach (GenericSelectionItemMetadata<T> item in listItems)
        {
            string itemText = item.ItemText == null || StringHelper.IsNullOrEmptyOrWhitespace(item.ItemText) ? string.Empty : item.ItemText;
            string itemSubText = item.ItemSubText == null || StringHelper.IsNullOrEmptyOrWhitespace(item.ItemSubText) ? string.Empty : item.ItemSubText;
            string itemTag = item.ItemTag == null || StringHelper.IsNullOrEmptyOrWhitespace(item.ItemTag) ? string.Empty : item.ItemTag;

            Texture2D itemIcon = item.Icon;
            // The right icon is PNG-encoded and converted to base64 each time the list is built.
            string itemIconRightBase64 = item.IconRight == null ? null : Convert.ToBase64String(item.IconRight.EncodeToPNG());

            bool itemSelectionState = item.PreSelected;
            bool itemSelectable = item.Selectable;

            bool itemIconExists = itemIcon != null;
            string itemTextPrefix = itemIconExists ? "             " : string.Empty;

            ItemSelectionWindowEntry newEntry = new ItemSelectionWindowEntry
            {
                title = itemTextPrefix + itemText,
                subTitle = itemSubText,
                tag = itemTag,
                preSelected = itemSelectionState,
                selectable = itemSelectable,
                cachedIcon = itemIcon,
                base64IconRight = itemIconRightBase64,
                colorOverride = item.BackgroundColor,
                overflow = allowMultilineWithOverflow ? TextOverflowModes.Overflow : TextOverflowModes.Ellipsis,
                cachedIconRemoveBackground = itemIconExists,
            };
            // Stored as object; its runtime type is checked against
            // genericSelectionItems_StoredType when a pick comes back.
            allGenericSelectionItemMetadata.Add(item);
            allEntries.Add(newEntry);
        }

        ItemSelector.ShowForResult(
            genericListItemSelectEventID,
            message,
            allEntries,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
            true,
            true,
            help,
            helpURL
        );

        return true;
    }
    

    /// <summary>
    /// Called with the event ID the window was opened with; an ID that matches none of the four
    /// changes nothing. On success selectedID indexes that kind's metadata list; on cancel the
    /// callback gets -1. Each branch ends by clearing every pending callback and the shared return
    /// object, so a selection of another kind that was still pending loses its callback too.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if(eventID.Equals(sceneItemSelectEventID))
        {
            if (success)
            {
                //Send entire ItemMetadata object and not just the file name - sending the filename is hacky since there can be multiple items with the same file name in different folders - we can use this because nothing changes in the ItemController until this step is over
                ItemMetadata selectedMeta = allSceneItemMetadata[selectedID];
                selectSceneItemCallback?.Invoke(success, selectedID, selectedMeta.ItemFileName, selectedMeta, currentGenericReturnObject);
            }
            else
                selectSceneItemCallback?.Invoke(success, -1, null, null, currentGenericReturnObject);

            currentGenericSelectionCallback = null;
            selectSceneItemCallback = null;
            selectFileCallback = null;
            selectedLanguageCallback = null;
            currentGenericReturnObject = null;
            allSceneItemMetadata.Clear();
            allAvailableLanguages.Clear();
        }
        else if (eventID.Equals(fileSelectEventID))
        {
            if (success)
            {
                VTSFileMetadata meta = allFileMetadata[selectedID];
                selectFileCallback?.Invoke(success, selectedID, meta, currentGenericReturnObject);
            }
            else
            {
                // A cancelled file pick still gets a value: a default VTSFileMetadata with null
                // strings and IsNoneItem false, so cancel and the None entry differ by success and
                // IsNoneItem.
                VTSFileMetadata meta = new VTSFileMetadata();
                selectFileCallback?.Invoke(success, -1, meta, currentGenericReturnObject);
            }

            currentGenericSelectionCallback = null;
            selectSceneItemCallback = null;
            selectFileCallback = null;
            selectedLanguageCallback = null;
            currentGenericReturnObject = null;
            allFileMetadata.Clear();
            allAvailableLanguages.Clear();
        }
        else if (eventID.Equals(languageSelectEventID))
        {
            if (success)
            {
                AvailableLanguage selectedMeta = allAvailableLanguages[selectedID];
                selectedLanguageCallback?.Invoke(success, selectedMeta);
            }
            else
            {
                selectedLanguageCallback?.Invoke(success, null);
            }

            currentGenericSelectionCallback = null;
            selectSceneItemCallback = null;
            selectFileCallback = null;
            selectedLanguageCallback = null;
            currentGenericReturnObject = null;
            allFileMetadata.Clear();
            allAvailableLanguages.Clear();
        }
        else if (eventID.Equals(genericListItemSelectEventID))
        {
            //selectedString unused for GenericSelection
            if (success)
            {
                //the stored callback is generic, so it is invoked dynamically with the typed item metadata
                if (allGenericSelectionItemMetadata[selectedID].GetType() == genericSelectionItems_StoredType)
                {
                    // The item's own callback runs first, then the list-wide callback is invoked
                    // through DynamicInvoke with success, index and the item.
                    object meta = allGenericSelectionItemMetadata[selectedID];
                    ((GenericSelectionItemMetadataWithPerItemCallback)meta).PerItemCallback?.Invoke();
                    currentGenericSelectionCallback?.DynamicInvoke(success, selectedID, meta);
                }
                else
                    Debug.LogError($"{LOG_TAG} Delegate type mismatch: Expected {genericSelectionItems_StoredType}, but got {allGenericSelectionItemMetadata[selectedID].GetType()}");
            }
            else
            {
                // On cancel the callback gets false, -1 and a default of the stored type: a new
                // instance for a value type, otherwise null.
                object meta = genericSelectionItems_StoredType.IsValueType ? Activator.CreateInstance(genericSelectionItems_StoredType) : default;
                currentGenericSelectionCallback?.DynamicInvoke(false, -1, meta);
            }

            currentGenericSelectionCallback = null;
            selectSceneItemCallback = null;
            selectFileCallback = null;
            selectedLanguageCallback = null;
            currentGenericReturnObject = null;
            allFileMetadata.Clear();
            allGenericSelectionItemMetadata.Clear();
            allAvailableLanguages.Clear();
        }
    }

    /// <summary>
    /// Describes one listed file; the None entry is marked by IsNoneItem with empty strings, and a
    /// default instance is passed on cancel.
    /// </summary>
    public struct VTSFileMetadata
    {
        public string FileName;
        public string FullFilePath;
        public string ExtensionWithoutDot;
        public bool IsNoneItem;
    }
}
