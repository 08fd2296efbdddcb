/*
 * Runs the form for publishing a model or scene item to the Steam Workshop, either as a new entry
 * or as an update of an existing one. ShowForResult resets the form, fills it from the request and
 * opens the window. New uploads are filled from the model or item data, and updates from the
 * existing entry's metadata. Every edit goes through SomeUserDataChanged, which revalidates and
 * toggles the blocker over the OK button. OK leads either to a list of the files to be sent or,
 * for updates without files, to a yes/no prompt; confirming either one calls startUploadNow, which
 * copies the form into the shared currentRequest and hands it to WorkshopAccessManager, whose
 * three callbacks drive the progress window and the final result dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Lean.Gui;
using TMPro;
using InfoWindowNamespace;
using Steamworks.Ugc;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using Steamworks;
using UnityEngine.Rendering.PostProcessing;


/// <summary>
/// Results arrive through OnItemSelectionEventOver, matched against the two event IDs below, and
/// through MultiSelectWindowEvent, matched against the upload file list request this window
/// created.
/// </summary>
public class NewWorkshopItemWindow : MonoBehaviour, IMultiSelectionWindowResultReceiver
{

    public LeanWindow BaseWindow;
    public RectTransform MainWindowPanel;
    public GameObject MainWindowClickBlocker;

    public ItemSelectionWindow itemSelectionWindow;

    public WorkshopAccessManager SteamWorkshopManager;

    public WorkshopUploadDoneWindow DoneWindow;
    public WorkshopUploadDownloadSelection UploadDownloadSelection;
    public InfoWindow InfoShowWindow;

    public RawImage PreviewRawImage;
    public SelfDownloadingImage PreviewImageExisting;
    public RawImage PreviewRawImageInvalid;
    public ParticleSystem PreviewImageParticles;
    public TMP_InputField InputField_Name;
    public TMP_InputField InputField_Artist;
    public TMP_InputField InputField_Modeler;
    public TMP_InputField InputField_Description;
    public TextMeshProUGUI InputField_Description_Text;

    public GameObject ClickBlocker_Artist;
    public GameObject ClickBlocker_Modeler;
    public GameObject ClickBlocker_OKButton;

    public LeanToggle CreditsToggle;
    public LeanToggle IncludeFilesToggle;
    public LeanToggle VerifyUploadToggle;


    public GameObject UploadAdminPanel;

    public TextMeshProUGUI IncludeFilesToggleText;

    public ItemThumbnailCreator VTSItemThumbnails;

    /// <summary>
    /// These IDs tag the two ItemSelectionWindow prompts this window opens, so
    /// OnItemSelectionEventOver can tell the preview picker result from the metadata-only
    /// confirmation.
    /// </summary>
    private readonly string PreviewImageSelectedForWorkshopUploadEventID = ItemSelectionWindow.EventID("PreviewImageSelectedForWorkshopUpload");
    private readonly string OnlyMetadataChangedNoFileUploadedEventID = ItemSelectionWindow.EventID("OnlyMetadataChangedNoFileUploaded");

    /// <summary>
    /// Holds the image paths offered in the preview picker in the same order as the picker's file
    /// entries (after the optional leading "do not change icon" entry), so a selected index maps
    /// straight back to a path.
    /// </summary>
    private List<string> workshopPreviewPaths = new();
    /// <summary>
    /// Name captured when the upload starts and shown in the done window once the asynchronous
    /// upload finishes.
    /// </summary>
    private string currentUploadName = string.Empty;
    /// <summary>
    /// Path of the last image accepted by tryToSetAsPreview. It is sent as the icon unless the
    /// existing Workshop preview is kept, and it must still exist on disk for the form to pass
    /// validation.
    /// </summary>
    private string validIconPath = string.Empty;

    /// <summary>
    /// Static, so it is shared by every instance; Update only handles Tab while it is true, and
    /// only enableWindow and disableWindow set it.
    /// </summary>
    private static bool on;
    VTubeStudioModel currentVTSModel;
    SceneItem currentVTSItem;

    VTubeStudioSteamWorkshopItem existingWorkshopItem;

    /// <summary>
    /// True when a usable preview is chosen: either the existing Workshop preview is kept or an
    /// image passed the preview check. It picks which preview image is shown and is required by
    /// isCurrentDataValid.
    /// </summary>
    bool hasValidIcon;
    private NewWorkshopItemWindowRequest currentRequest = null;
    /// <summary>
    /// Set from the request in ShowForResult and not cleared by resetWindow; it decides whether the
    /// picker has a leading "keep icon" entry and whether the include-files toggle is consulted.
    /// </summary>
    private bool currentRequestIsUpdate = false;
    /// <summary>
    /// Owned by this window: the old texture is destroyed whenever a new preview replaces it and on
    /// reset, so at most one is alive.
    /// </summary>
    private Texture2D previewTexture;

    /// <summary>
    /// The file list currently shown in MultiSelectionWindow; MultiSelectWindowEvent ignores events
    /// whose ID this request does not hold, and disposes it on submit or cancel.
    /// </summary>
    private MultiSelectionWindowRequest uploadContentListRequest = null;

    /// <summary>
    /// True while an update keeps the preview already on the Workshop; then the request's IconURL
    /// is sent as null and validation skips the file-exists check.
    /// </summary>
    bool currentPreviewIsExistingPreview = false;

    // Start is called before the first frame update
    void Start()
    {
        initWindow();
    }

    // Update is called once per frame
    void Update()
    {
        // Tab moves focus forward between the text fields only while the window is open and only
        // on desktop platforms.
        if(on && UnityEngine.Input.GetKeyDown(KeyCode.Tab))
        {
            if(PlatformHelper.IsDesktop)
            {
                // Order is Name, Artist, then Modeler for models or Description for items, and
                // Modeler to Description; Tab from Description is not handled here.
                if(InputField_Name.isFocused)
                {
                    InputField_Artist.ActivateInputField();
                }
                else if(InputField_Artist.isFocused)
                {
                    // With no request loaded, Tab from Artist does nothing.
                    if(currentRequest != null && currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Model)
                    {
                        InputField_Modeler.ActivateInputField();
                    }
                    else if(currentRequest != null && currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Item)
                    {
                        InputField_Description.ActivateInputField();
                    }
                }
                else if(InputField_Modeler.isFocused)
                {
                    InputField_Description.ActivateInputField();
                }
            }
        }
    }

    // setup
    private void initWindow()
    {
        // Tints are reset to white so the preview textures display with their own colours.
        PreviewRawImage.color = Color.white;
        PreviewImageExisting.RawImageToUse.color = Color.white;

        GetComponent<CanvasGroup>().alpha = 0; // 0 for debugging
        // Starting hidden means ShowForResult must be called to open the form; disableWindow also
        // clears the static on flag.
        disableWindow();

        //constrain the window, if the screen should be less wide than assumed
        RectTransform rt = (RectTransform)gameObject.transform;
        rt.SetLeft( 0);
        rt.SetRight( 0);
    }

    /// <summary>
    /// Entry point for each upload. The order matters: resetWindow clears the previous request
    /// first, blockers and labels are set from the request type, request fields are cached, and
    /// only at the end do enableWindow and SomeUserDataChanged open the form and compute the OK
    /// state. It also writes derived values (OriginalFolderName, Verified, Official, ItemIsLive2D)
    /// back into the request object.
    /// </summary>
    public void ShowForResult(NewWorkshopItemWindowRequest request)
    {
        resetWindow();

        // load translations first
        if(request.ItemType == VTubeStudioSteamWorkshopItemType.Model)
        {
            // For models both credit blockers are lifted, so Artist and Modeler are both editable.
            IncludeFilesToggleText.text = L.GetString("workshop_include_files_of_current_model");
            // can't do anything with name of avatar folder name
            ClickBlocker_Artist.SetActive(false);
            ClickBlocker_Modeler.SetActive(false);
        }
        else if(request.ItemType == VTubeStudioSteamWorkshopItemType.Item)
        {
            IncludeFilesToggleText.text = L.GetString("workshop_include_files_of_current_item");
            // structured item with folders
            ClickBlocker_Artist.SetActive(false);
            // For items, Modeler stays blocked unless the item is a Live2D item; a null item
            // counts as not Live2D.
            request.ItemIsLive2D = request.NewVTubeStudioItem != null && request.NewVTubeStudioItem.ItemInfo.AssetType == ItemAssetType.Live2D;
            ClickBlocker_Modeler.SetActive(!request.ItemIsLive2D);
        }

        // New uploads start with no preview until one passes tryToSetAsPreview; updates start by
        // keeping the existing Workshop preview, which already counts as valid. The include-files
        // toggle is visible only for updates.
        if(request.WorkshopAction == VTubeStudioSteamWorkshopItemAction.CreateNew)
        {
            setPreviewToExistingWorkshopPreview(false);
            PreviewImageExisting.gameObject.SetActive(false);
            IncludeFilesToggle.gameObject.SetActive(false);
        }
        else if(request.WorkshopAction == VTubeStudioSteamWorkshopItemAction.UpdateExisting)
        {
            setPreviewToExistingWorkshopPreview(true);
            PreviewImageExisting.gameObject.SetActive(true);
            IncludeFilesToggle.gameObject.SetActive(true);
        }

        currentRequest = request;
        // setPreviewToExistingWorkshopPreview above ran while currentRequest was still null from
        // resetWindow, so its validation returned false; the request is cached here before the
        // branches below read existingWorkshopItem and the model or item.
        currentRequestIsUpdate = currentRequest.WorkshopAction == VTubeStudioSteamWorkshopItemAction.UpdateExisting;
        existingWorkshopItem = request.ExistingWorkshopItem;
        currentVTSModel = request.NewVTubeStudioModel;
        currentVTSItem = request.NewVTubeStudioItem;

        if(request.NewVTubeStudioModel != null)
        {
            // OriginalFolderName is the name of the folder that holds the model JSON file.
            string modelFolder = IOHelper.GetLastFolderNameInPath(request.NewVTubeStudioModel.ModelJSON.FilePath);
            request.OriginalFolderName = modelFolder;
        }

        SteamId userID = SteamManager.GetSteamUserID();

        // maybe this is not super accurate
        request.Verified = WorkshopHelper.IsVerified(userID);
        // Verified is provisional here; startUploadNow overwrites it with the verify toggle
        // combined with the same check.
        request.Official = WorkshopHelper.IsOfficial(userID);

        bool isVTSVerified = WorkshopHelper.IsVerified(userID);
        // The admin panel with the verify toggle appears only for verified users; resetWindow
        // hides it first.
        UploadAdminPanel.SetActive(isVTSVerified);

        // check for replacing existing item/model, can't replace old web item with a new local one, because share button was toggled
        if(request.ItemType == VTubeStudioSteamWorkshopItemType.Item && request.WorkshopAction == VTubeStudioSteamWorkshopItemAction.UpdateExisting)
        {
            // An update may not switch an item between Live2D and normal. On a mismatch the info
            // is shown and control returns to the upload/download selection, and enableWindow is
            // not reached.
            if(existingWorkshopItem != null && currentVTSItem != null && existingWorkshopItem.Live2DItem != request.ItemIsLive2D)
            {
                InfoShowWindow.ShowInfo(L.GetString("replacing_workshop_item_normal_w_live2d"));
                UploadDownloadSelection.SteamWorkshopButtonClicked();
                return;
            }
        }

        if(request.ItemType == VTubeStudioSteamWorkshopItemType.Model && request.WorkshopAction == VTubeStudioSteamWorkshopItemAction.CreateNew)
        {
            // The model icon is resolved relative to the folder of the model JSON; a blank entry
            // leaves the preview empty, and a file failing the preview check shows an error
            // instead.
            if(currentVTSModel.ModelJSON.FileReferences.Icon != null && !StringHelper.IsNullOrEmptyOrWhitespace(currentVTSModel.ModelJSON.FileReferences.Icon))
            {
                string iconFile = Path.Combine(Directory.GetParent(currentVTSModel.ModelJSON.FilePath).FullName, currentVTSModel.ModelJSON.FileReferences.Icon);
                tryToSetAsPreview(iconFile);
            }

            // The name field is prefilled from the model JSON name, trimmed.
            InputField_Name.text = currentVTSModel.ModelJSON.Name.Trim();
        }
        else if(request.ItemType == VTubeStudioSteamWorkshopItemType.Item && request.WorkshopAction == VTubeStudioSteamWorkshopItemAction.CreateNew)
        {
            // the preview image for the item gets created automatically
            string autoGeneratedFile = VTSItemThumbnails.CreateWorkshopPreviewForItemBlocking(request.NewVTubeStudioItem);
            // The thumbnail is generated synchronously before the window opens, and the returned
            // path goes through the same preview check as any user choice.
            tryToSetAsPreview(autoGeneratedFile);

            InputField_Name.text = currentVTSItem.ItemInfo.ItemName.Trim();
        }
        else if(request.WorkshopAction == VTubeStudioSteamWorkshopItemAction.UpdateExisting)
        {
            // we don't need to change the requests preview path here, we don't have a preview path coming in, because we don't want to change the preview

            // for items generate again the preview and show how it looks, but keep the uploaded preview on server
            if(request.ItemType == VTubeStudioSteamWorkshopItemType.Item && currentVTSItem != null)
            {
                // For updates the item thumbnail is regenerated but its returned path is
                // discarded; the existing Workshop preview stays selected.
                VTSItemThumbnails.CreateWorkshopPreviewForItemBlocking(request.NewVTubeStudioItem);
            }

            // Updates fill every field from the existing entry, including the credits and verify
            // toggles, so an unchanged form passes the current metadata on to the upload.
            PreviewImageExisting.LoadTextureAsync(existingWorkshopItem.IconURL);

            InputField_Name.text = existingWorkshopItem.WorkshopItem.Title;
            InputField_Description.text = existingWorkshopItem.Description;
            InputField_Artist.text = existingWorkshopItem.ArtistOriginal;
            InputField_Modeler.text = existingWorkshopItem.ModelerOriginal;
            CreditsToggle.On = existingWorkshopItem.CreditingRequired;
            VerifyUploadToggle.On = existingWorkshopItem.Verified;
        }


        // reset scrolling hack
        RectTransform textAreaRect = InputField_Description_Text.GetComponent<RectTransform>();
        // Zeroing the text area and caret offsets and setting caret position 0 puts the
        // description view back at its start, since it may still be scrolled from the previous
        // text.
        textAreaRect.offsetMin = new Vector2(0, 0);
        textAreaRect.offsetMax = new Vector2(0, 0);
        InputField_Description.caretPosition = 0;
        //set caret back to start
        RectTransform caretRect = (RectTransform)textAreaRect.parent.Find("Caret").GetComponent<RectTransform>();
        if(caretRect != null)
        {
            caretRect.offsetMin = new Vector2(0, 0);
            caretRect.offsetMax = new Vector2(0, 0);
        }

        enableWindow();

        // Validation runs once the request and fields are set, so the OK blocker reflects the
        // prefilled data.
        SomeUserDataChanged();
    }

    public void VerificationSwitchToggled() // used in editor, do not change name
    {
        // nothing for now
    }

    public void ClickedButtonOK()
    {
        // OK re-runs validation itself rather than relying on the blocker state.
        if(isCurrentDataValid())
        {
            askStartUpload();
        }
    }

    public void ClickedButtonCancel()
    {
        // Cancel closes the form and returns to the upload/download selection; the cached request
        // stays until the next ShowForResult resets it.
        disableWindow();
        UploadDownloadSelection.SteamWorkshopButtonClicked();
    }

    //window
    private void enableWindow()
    {
        // Besides the window, this toggles the preview particles and the static flag that gates
        // Tab handling.
        on = true;
        PreviewImageParticles.gameObject.SetActive(true);
        BaseWindow.TurnOn();
    }
    private void disableWindow()
    {
        on = false;
        PreviewImageParticles.gameObject.SetActive(false);
        BaseWindow.TurnOff();
    }

    public void ClickedWorkshopImageSelectionButton()
    {
        bool isModel = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Model;
        bool isItem = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Item;

        List<ItemSelectionWindowEntry> entries = new List<ItemSelectionWindowEntry>();

        if(currentRequestIsUpdate)
        {
            // For updates, entry 0 is "do not change icon", and file entries follow from index 1.
            entries.Add(new ItemSelectionWindowEntry() { title = L.GetString("update_workshop_do_not_change_icon"), selectable = true, preSelected = false });
        }

        // Model candidates come from the loaded model, and item candidates come from the thumbnail
        // and the workshop previews folder. File names starting with texture_ are dropped,
        // ignoring case. The loop below applies the same test, so every stored path gets exactly
        // one entry and the indices stay aligned.
        workshopPreviewPaths = (isModel ? getModelIconFiles() : getItemIconFiles())
            .Where(file => !Path.GetFileName(file).StartsWith("texture_", true, CultureInfo.InvariantCulture)).ToList();
        foreach(string file in workshopPreviewPaths)
        {
            string fileNameOnly = Path.GetFileName(file);
            // filter out textures
            if(!fileNameOnly.StartsWith("texture_", true, CultureInfo.InvariantCulture))
            {
                ItemSelectionWindowEntry entry = new ItemSelectionWindowEntry() { title = fileNameOnly, selectable = true, preSelected = false };
                entries.Add(entry);
            }
        }

        string message = L.GetString("workshop_preview_select_image_list");
        // The result comes back through OnItemSelectionEventOver under the preview event ID.
        itemSelectionWindow.ShowForResult(PreviewImageSelectedForWorkshopUploadEventID, message, entries,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, true);
    }

    /// <summary>
    /// Builds and shows the confirmation list of what will be uploaded and, as a side effect, fills
    /// the request's upload size, folder list and file list. The upload starts only if the user
    /// submits the list (see MultiSelectWindowEvent).
    /// </summary>
    public void showFilesIncludedInUpload()
    {
        bool isModel = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Model;
        bool isItem = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Item;
        bool currentItemIsLive2DItem = currentRequest.ItemIsLive2D;

        // Blocks the main form until the list is submitted or cancelled.
        MainWindowClickBlocker.SetActive(true);

        uploadContentListRequest = new MultiSelectionWindowRequest();
        uploadContentListRequest.AllowedItems = -1; // don't allow OK if no item selected
        uploadContentListRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        uploadContentListRequest.ShowHelp = false;
        uploadContentListRequest.OkCheckFunction = new Func<string, int, int, bool>(MultiSelectionWindow.LambdaDummyAlwaysTrue);

        uploadContentListRequest.ShowAreYouSureOnSubmit = true;

        List<string> allDirsInUpload = new List<string>();
        List<string> allFilesNoDirsInUpload = new List<string>();
        List<Tuple<string, SelfDownloadingImagePreloadDatabaseEntryID>> allFilteredFilesInUploadWithIcons = new List<Tuple<string, SelfDownloadingImagePreloadDatabaseEntryID>>();

        if(isModel)
        {
            // A model sends its whole folder: all files recursively plus every subdirectory.
            string modelFolder = Path.GetDirectoryName(currentVTSModel.ModelJSON.FilePath);
            allFilesNoDirsInUpload = IOHelper.GetFilesWithExtensionInFolder(modelFolder, ".*", true).ToList();
            allDirsInUpload = Directory.GetDirectories(modelFolder, "*.*", SearchOption.AllDirectories).ToList();
        }
        else if(isItem)
        {
            ItemMetadata metadata = currentVTSItem.ItemInfo;
            bool isFolderAnimation = metadata.AssetType == ItemAssetType.AnimationFolder;

            // A Live2D item is a folder sent whole like a model, and an animation folder lists the
            // folder itself plus its files. Any other item is the single file at its path.
            if(currentItemIsLive2DItem)
            {
                allFilesNoDirsInUpload = IOHelper.GetFilesWithExtensionInFolder(metadata.ItemFileNameWithFullPath, ".*", true).ToList();
                allDirsInUpload = Directory.GetDirectories(metadata.ItemFileNameWithFullPath, "*.*", SearchOption.AllDirectories).ToList();
            }
            else if(isFolderAnimation)
            {
                allDirsInUpload.Add(metadata.ItemFileNameWithFullPath);
                allFilesNoDirsInUpload = IOHelper.GetFilesWithExtensionInFolder(metadata.ItemFileNameWithFullPath, ".*", true).ToList();
            }
            else
            {
                allFilesNoDirsInUpload.Add(metadata.ItemFileNameWithFullPath);
            }

            // ItemIsAnimated is set only on this path, so a metadata-only update does not set it
            // here.
            currentRequest.ItemIsAnimated = metadata.AssetType == ItemAssetType.AnimationFolder || metadata.AssetType == ItemAssetType.AnimationGIF;
        }

        // build directories listed
        foreach(string dir in allDirsInUpload)
        {
            // Each folder row shows its own name on top and its parent folder's name below, with
            // the icon the preload database returns for a null file name and true.
            string folderName = IOHelper.GetLastFolderNameInPath(dir);
            string firstLineText = folderName;
            string secondLine = IOHelper.GetLastFolderNameInPath(new DirectoryInfo(dir).Parent.FullName);

            // using a single selection with icon as it has nice layout for showing over and under haven't seen use for checkmarks here yet, everything is supposed to be shared anyway
            // we leave the unselectable thing off for now, until there is better feedback once canceling uploads
            uploadContentListRequest.AddNewItemWithIDFromBuilder()
                .SetRequestType(MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
                .SetSingleSelectableIsUnSelectable(true)
                .SetIconType(MultiSelectionRequestUIIconType.Unmasked)
                .SetInfoType(MultiSelectionRequestUIInfoType.None)
                .SetFirstLine(firstLineText)
                .SetSecondLine(secondLine)
                .SetThirdLine(String.Empty)
                .SetSelfDownloadingIconURL(SelfDownloadingImagePreloadDatabase.GetInstance().GetTextureIDForFileType(null, true).ToString())
                .SetInitiallyOn(false);
        }

        // Each file is paired with the icon entry ID for its file name, which also serves as the
        // sort key below.
        allFilesNoDirsInUpload.ForEach(delegate (string filePath) {
            allFilteredFilesInUploadWithIcons.Add(new Tuple<string, SelfDownloadingImagePreloadDatabaseEntryID>(filePath, SelfDownloadingImagePreloadDatabase.GetInstance().GetTextureIDForFileType(Path.GetFileName(filePath), false)));
        });

        // Rows are grouped by the order value of their file type, and sorted by full path within a
        // group; for example "a/y.png" comes before "b/x.png" when both types share an order.
        allFilteredFilesInUploadWithIcons = allFilteredFilesInUploadWithIcons
                                                .OrderBy(x => SelfDownloadingImagePreloadDatabase.GetInstance().GetOrderForFileType(x.Item2))
                                                .ThenBy(x => x.Item1)
                                                .ToList();

        // build files listed
        long totalFileBytes = 1;
        // The size total above starts at one, which keeps it positive even when no file passes the
        // allowed check. criticalFileUploaded records whether any listed file is of a critical
        // type.
        bool criticalFileUploaded = false;
        foreach(Tuple<string, SelfDownloadingImagePreloadDatabaseEntryID> file in allFilteredFilesInUploadWithIcons)
        {
            // Only allowed files are listed and added to the size; the list stored in the request
            // below still holds every sorted file.
            if(WorkshopHelper.IsAllowedFile(file.Item1))
            {
                totalFileBytes += IOHelper.GetFileSizeBytes(file.Item1);
                string fileSizeString = IOHelper.GetFileSizeBytesHumamReadable(file.Item1);

                string firstLineText = Path.GetFileName(file.Item1);
                string secondLine = IOHelper.GetLastFolderNameInPath(file.Item1);

                // using a single selection with icon as it has nice layout for showing over and under haven't seen use for checkmarks here yet, everything is supposed to be shared anyway
                // we leave the unselectable thing off for now, until there is better feedback once canceling uploads
                uploadContentListRequest.AddNewItemWithIDFromBuilder()
                    .SetRequestType(MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
                    .SetSingleSelectableIsUnSelectable(true)
                    .SetIconType(MultiSelectionRequestUIIconType.Unmasked)
                    .SetInfoType(MultiSelectionRequestUIInfoType.None)
                    .SetFirstLine(firstLineText)
                    .SetSecondLine(secondLine)
                    .SetThirdLine(fileSizeString)
                    .SetSelfDownloadingIconURL(file.Item2.ToString())
                    .SetInitiallyOn(false);

                // Any listed file of a critical type adds a warning paragraph to the confirmation
                // text.
                if(WorkshopHelper.IsCriticalFileType(file.Item2))
                {
                    criticalFileUploaded = true;
                }

            }
        }

        // just to be sure!
        if(totalFileBytes <= 0)
        {
            totalFileBytes = 1;
        }

        // These values travel to the upload inside currentRequest.
        currentRequest.TotalUploadSizeBytes = totalFileBytes;
        currentRequest.AllFoldersInUpload = allDirsInUpload;
        currentRequest.AllFilesInUpload = allFilteredFilesInUploadWithIcons;

        // generate strings
        string totalFileSizeString = StringHelper.GetHumanReadableFileSizeFromBytes(totalFileBytes);
        WorkshopHelper.Log("Presenting files that will be uploaded to user. Total upload size: " + totalFileSizeString);

        // The formatted total size is inserted into the list's explanation text.
        uploadContentListRequest.ExplanationString = String.Format(L.GetString("share_files_are_you_sure_workshop_m"), totalFileSizeString);
        string yesAreYouSureText = String.Empty;
        if(isModel)
        {
            yesAreYouSureText = String.Format(L.GetString("workshop_share_model_are_you_sure") + " ", currentVTSModel.ModelJSON.Name);
        }
        else if(isItem)
        {
            yesAreYouSureText = String.Format(L.GetString("workshop_share_item_are_you_sure") + " ", currentVTSItem.ItemInfo.ItemName);
        }

        string additionalUploadInfo = L.GetString("share_files_upload_available_minutes") + "\n\n";
        // The confirmation text is joined in this order: the sentence naming the model or item,
        // the availability note, the optional critical-file warning, then the start-upload line.
        uploadContentListRequest.AreYouSureOnSubmitText = yesAreYouSureText + additionalUploadInfo
                                                             + (criticalFileUploaded ? L.GetString("warn_img_or_model_source_in_upload") + "\n\n" : "")
                                                             + (L.GetString("share_files_start upload_m"));

        // show with self dragging icons
        MultiSelectionWindow.GetInstance().ShowForResult(uploadContentListRequest);
    }

    /// <summary>
    /// Delegates to ModelMetaDataItem, which searches the model that is currently loaded.
    /// </summary>
    private List<string> getModelIconFiles()
    {
        return ModelMetaDataItem.FindAllIconsForCurrentModelIfOneIsLoaded();
    }

    private List<string> getItemIconFiles()
    {
        List<String> list = new List<String>(); // no need to search for more files, because support for LIVE2D AR doesn't exist

        if(currentVTSItem == null)
        {
            return list;
        }

        string autoGeneratedPreviewFile = WorkshopHelper.GetAutoGeneratedVTSItemPreviewFilePath();

        // there is only one icon thumb for all items
        string autoGeneratedPreviewFileName = Path.GetFileName(autoGeneratedPreviewFile);
        if(IOHelper.CheckIfFileExists(autoGeneratedPreviewFile))
        {
            list.Add(autoGeneratedPreviewFile);
        }

        // check for workshop previews folder
        List<string> workshopFiles = IOHelper.GetFilesWithExtensionInFolder(IOHelper.GetWorkshopPreviewsFolderPath(), ".png", false).ToList();
        workshopFiles.AddRange(IOHelper.GetFilesWithExtensionInFolder(IOHelper.GetWorkshopPreviewsFolderPath(), ".jpg", false));
        // Drops any previews-folder file whose name ends with the thumbnail's file name (ignoring
        // case), so the thumbnail is never offered twice.
        workshopFiles = workshopFiles.Where( ( string fileName) => { return !fileName.EndsWith( autoGeneratedPreviewFileName, StringComparison.OrdinalIgnoreCase); } ).ToList();
        list.AddRange(workshopFiles);

        // no need to check folders inside because this does not support AR yet

        return list;
    }

    /// <summary>
    /// Only successful results do anything; a cancelled prompt leaves the form unchanged.
    /// </summary>
    public void OnItemSelectionEventOver(String eventID, bool success, int selectedID, string selectedString)
    {
        if(success)
        {
            if(PreviewImageSelectedForWorkshopUploadEventID.Equals(eventID))
            {
                // first object is selectable for update uploads: do not change icon selected
                if(currentRequestIsUpdate && selectedID == 0)
                {
                    setPreviewToExistingWorkshopPreview(true);
                }
                else
                {
                    // Clearing the existing-preview state first means a picked file that fails the
                    // preview check leaves hasValidIcon false, which blocks OK.
                    setPreviewToExistingWorkshopPreview(false);
                    // Example: an update with two preview files shows three entries; picking index
                    // 2 maps to workshopPreviewPaths[1], while index 0 keeps the current Workshop
                    // preview.
                    selectedID = currentRequestIsUpdate ? selectedID - 1 : selectedID;
                    string finalSelectedPreview = workshopPreviewPaths[selectedID];
                    tryToSetAsPreview(finalSelectedPreview);
                }
            }
            else if(OnlyMetadataChangedNoFileUploadedEventID.Equals(eventID))
            {
                // A confirmed metadata-only update closes the form and uploads directly, without
                // the file list.
                disableWindow();
                startUploadNow();
            }
        }
    }

    /// <summary>
    /// Switches between the existing Workshop preview and the local preview image. Keeping the
    /// existing one counts as a valid icon, while leaving it clears validity until a local image is
    /// accepted.
    /// </summary>
    void setPreviewToExistingWorkshopPreview(bool setToExisting)
    {
        currentPreviewIsExistingPreview = setToExisting;
        PreviewRawImage.gameObject.SetActive(!setToExisting);
        PreviewImageExisting.gameObject.SetActive(setToExisting);

        hasValidIcon = setToExisting;
        SomeUserDataChanged();
    }

    void tryToSetAsPreview(string selectedPreviewFilePath)
    {
        // Gets a loaded texture when the file qualifies as a preview, otherwise null; on null the
        // previous texture, hasValidIcon and validIconPath stay as they were.
        Texture2D newTexture2D = WorkshopHelper.CheckIfFileValidForWorkshopPreview(selectedPreviewFilePath, true);
        if(newTexture2D != null)
        {
            // The previous texture is destroyed before the new one replaces it.
            if(previewTexture != null) // cleanup
            {
                Destroy(previewTexture);
                previewTexture = null;
            }
            previewTexture = newTexture2D;
            PreviewRawImage.texture = previewTexture;

            hasValidIcon = true;
            validIconPath = selectedPreviewFilePath;
        }
        else
        {
            string fileNameOnly = Path.GetFileName(selectedPreviewFilePath);
            // The file name and fixed numbers are passed into the error message format.
            InfoShowWindow.ShowInfo(String.Format(L.GetString("workshop_preview_image_format_error"),
                fileNameOnly, 200, 2500, 1));
        }

        SomeUserDataChanged();
    }


    /// <summary>
    /// Clears all per-request state and the form before a new request is shown; the final
    /// SomeUserDataChanged sees a null request, so OK starts blocked.
    /// </summary>
    void resetWindow()
    {
        UploadAdminPanel.SetActive(false);

        currentPreviewIsExistingPreview = false;
        PreviewImageParticles.gameObject.SetActive(true);
        PreviewImageParticles.Clear();
        PreviewImageExisting.gameObject.SetActive(true);
        PreviewImageExisting.ImageToUse = null;
        MainWindowClickBlocker.SetActive(false);

        CreditsToggle.gameObject.SetActive(true);
        IncludeFilesToggle.gameObject.SetActive(true);
        CreditsToggle.TurnOff();
        VerifyUploadToggle.TurnOff();
        IncludeFilesToggle.TurnOff();
        InputField_Name.text = String.Empty;
        InputField_Description.text = String.Empty;
        InputField_Artist.text = String.Empty;
        InputField_Modeler.text = String.Empty;
        hasValidIcon = false;
        validIconPath = String.Empty;
        currentUploadName = String.Empty;
        currentVTSItem = null;
        currentVTSModel = null;
        currentRequest = null; // do this last so that requests that depend on user input in GUI can react

        if(previewTexture != null) // cleanup
        {
            Destroy(previewTexture);
            previewTexture = null;
        }
        PreviewRawImageInvalid.enabled = true;
        PreviewRawImage.enabled = false;

        SomeUserDataChanged();
    }


    private void askStartUpload()
    {
        // Read as (update with include files) or new upload: these show the file list. An update
        // without files gets a yes/no prompt instead, whose yes returns through
        // OnItemSelectionEventOver and starts the upload.
        if(currentRequestIsUpdate && IncludeFilesToggle.On || !currentRequestIsUpdate)
        {
            showFilesIncludedInUpload();
        }
        else
        {
            // ask if they are sure not uploading files!
            itemSelectionWindow.ShowForResult(OnlyMetadataChangedNoFileUploadedEventID, L.GetString("update_only_metadata"), null,
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO,
                true);
        }
    }

    /// <summary>
    /// close function
    /// </summary>
    private async void startUploadNow()
    {
        // Copies the form into currentRequest and starts the upload. Being async void, it lets
        // callers continue at once, and completion is signalled only through the three callbacks.
        SteamId userID = SteamManager.GetSteamUserID();
        string name = InputField_Name.text; // already checked in the OK function
        string description = InputField_Description.text; // already checked in the OK function
        string artist = InputField_Artist.text; // already checked in the OK function
        string modeler = InputField_Modeler.text; // already checked in the OK function

        currentRequest.Name = name;
        currentUploadName = name;
        currentRequest.Description = description;
        currentRequest.Artist = artist;
        currentRequest.Modeler = modeler;

        // Example: an update keeping its Workshop preview sends IconURL null, while a new upload
        // or a newly picked image sends validIconPath.
        currentRequest.IconURL = currentRequestIsUpdate && currentPreviewIsExistingPreview ? null : validIconPath;
        currentRequest.CreditingRequired = CreditsToggle.On;
        // Needs both the admin toggle and a verified user, so a toggle prefilled on from an update
        // has no effect for other users.
        currentRequest.Verified = VerifyUploadToggle.On && WorkshopHelper.IsVerified(userID);
        // False for new uploads; for updates it follows the include-files toggle.
        currentRequest.IncludeFilesForUpdates = currentRequestIsUpdate && IncludeFilesToggle.On;
        currentRequest.UploaderSteamID = userID.Value;

        await SteamWorkshopManager.UploadItemOrModel(currentRequest, startedCallback, progressCallback, uploadResultCallback);
    }

    // callbacks from manager

    void startedCallback()
    {
        WorkshopHelper.Log("Started Steam Workshop upload.");

        // start progress window
        ProgressWindow.Instance().StartProgressWindow(null);
    }

    void progressCallback(float currentProgress)
    {
        // The progress value is passed to the progress window unchanged.
        ProgressWindow.Instance().SetProgress(currentProgress);
    }

    void uploadResultCallback(PublishResult uploadResult)
    {
        // quit progress window
        ProgressWindow.Instance().QuitProgressWindow();

        // Success also requires a result other than AccessDenied. A missing Workshop agreement
        // shows a notice with the agreement link before the done window.
        if(uploadResult.Success && uploadResult.Result != Steamworks.Result.AccessDenied)
        {
            // if successful show the workshop item ID
            if(uploadResult.NeedsWorkshopAgreement)
            {
                InfoShowWindow.ShowInfo(L.GetString("upload_workshop_done_agreement_missing"), WorkshopHelper.GetWorkshopAgreementURL(), false, false);
            }
            // The done window receives the Workshop file ID and the name captured in
            // startUploadNow.
            DoneWindow.Show(uploadResult.FileId, currentUploadName);
        }
        else
        {
            // if not successful show the error code in a window
            InfoShowWindow.ShowInfo(String.Format(L.GetString("upload_workshop_done_failure"), uploadResult.Result.ToString()));
            // Only the failure path calls WorkshopInteractionEnded here.
            WorkshopHelper.WorkshopInteractionEnded();
        }
    }

    public void SomeUserDataChanged()
    {
        // called e.g. when text in the input fields changed
        updateUIStateBasedOnUserData();
    }

    public void FinishedTyping()
    {
        // Trims name, artist and modeler but not the description, then revalidates.
        InputField_Name.text = InputField_Name.text.Trim();
        InputField_Artist.text = InputField_Artist.text.Trim();
        InputField_Modeler.text = InputField_Modeler.text.Trim();
        updateUIStateBasedOnUserData();
    }

    private void updateUIStateBasedOnUserData()
    {
        // The variable is true when the data is invalid, which activates the blocker over the OK
        // button.
        bool isDataValid = !isCurrentDataValid();

        ClickBlocker_OKButton.SetActive(isDataValid);

        PreviewRawImageInvalid.enabled = !hasValidIcon;
        PreviewRawImage.enabled = hasValidIcon;

        // remove """"carraige return""""""
        string descriptionWithRetCharacterRemoved = Regex.Replace(InputField_Description.text, @"\r\n|\n\r", "\n");
        // Example: "a\r\nb" is stored as "a\nb", while a lone "\r" is left as it is.
        InputField_Description.text = descriptionWithRetCharacterRemoved;
    }

    /// <summary>
    /// Returns false without a request. Models need an icon, name, description, artist and modeler,
    /// and items need the same minus the modeler; a field counts only if it is not blank after
    /// trimming. For example, an item named "Hat" with a description, an artist and a valid icon
    /// passes with Modeler empty.
    /// </summary>
    private bool isCurrentDataValid()
    {
        if(currentRequest == null)
        {
            return false;
        }

        bool isModel = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Model;
        bool isItem = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Item;

        bool hasValidName = !StringHelper.IsNullOrEmptyOrWhitespace(InputField_Name.text.Trim());
        bool hasValidArtist = !StringHelper.IsNullOrEmptyOrWhitespace(InputField_Artist.text.Trim());
        bool hasValidModeler = !StringHelper.IsNullOrEmptyOrWhitespace(InputField_Modeler.text.Trim());
        bool hasValidDescription = !StringHelper.IsNullOrEmptyOrWhitespace(InputField_Description.text.Trim());

        bool modelValid = isModel && (hasValidIcon && hasValidName && hasValidDescription && hasValidArtist && hasValidModeler);
        bool itemValid = isItem && (hasValidIcon && hasValidName && hasValidDescription && hasValidArtist);

        bool checkValid = modelValid || itemValid;

        if(checkValid)
        {
            // After the field checks, the icon must be the kept Workshop preview or a file that
            // still exists at validIconPath.
            checkValid = currentPreviewIsExistingPreview || (validIconPath != null && IOHelper.CheckIfFileExists(validIconPath));
        }

        return checkValid;
    }

    /// <summary>
    /// Runs when the include-files toggle changes, and turning it off does nothing. Turning it on
    /// runs checks in order; at the first failure it shows the reason and turns the toggle back
    /// off.
    /// </summary>
    public void IncludeFilesToggled(bool includeFiles)
    {
        if(includeFiles)
        {
            // logical checks
            bool isItem = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Item;
            bool isModel = currentRequest.ItemType == VTubeStudioSteamWorkshopItemType.Model;

            // A model or item of the request's type must be loaded.
            bool isReady = (isModel && currentVTSModel != null) || (isItem && currentVTSItem != null);
            if(!isReady)
            {
                if(isModel)
                {
                    InfoShowWindow.ShowInfo(L.GetString("cannot_perform_no_model_loaded"));
                }
                else if(isItem)
                {
                    InfoShowWindow.ShowInfo(L.GetString("workshop_share_item_only_one_loaded"));
                }

                IncludeFilesToggle.TurnOff();
                return;
            }

            // Items can be shared only when exactly one is loaded; a LoadedItemCount of 0 or of 2
            // both reject.
            bool multipleItemsLoaded = currentRequest.LoadedItemCount != 1;

            if(isReady & isItem && multipleItemsLoaded)
            {
                InfoShowWindow.ShowInfo(L.GetString("workshop_share_item_only_one_loaded"));
                IncludeFilesToggle.TurnOff();
                return;
            }

            // Rejected in this order: models whose general settings forbid sharing, models and
            // items that came from the Workshop, web items, then requests containing any default
            // restricted file.
            if(isReady & isModel && currentVTSModel.ModelJSON.GeneralSettings != null && currentVTSModel.ModelJSON.GeneralSettings.WorkshopSharingForbidden)
            {
                InfoShowWindow.ShowInfo(L.GetString("workshop_model_cannot_be_shared"));
                IncludeFilesToggle.TurnOff();
                return;
            }

            if(isReady & isModel && WorkshopUploadRestrictedFileChecker.IsWorkshopModel(currentVTSModel.ModelJSON))
            {
                InfoShowWindow.ShowInfo(L.GetString("cannot_share_because_workshop_item"));
                IncludeFilesToggle.TurnOff();
                return;
            }

            if(isReady && isItem && WorkshopUploadRestrictedFileChecker.IsWorkshopItem(currentVTSItem.ItemInfo.ItemFileName))
            {
                InfoShowWindow.ShowInfo(L.GetString("cannot_share_because_workshop_item"));
                IncludeFilesToggle.TurnOff();
                return;
            }

            // don't upload web items, even if folder.. also see other place BBEECDEE
            if(isReady && isItem && WebItemController.IsWebItemAndUploadingWebItemsToTheSteamWorkshopIsNotAllowed(currentVTSItem))
            {
                InfoShowWindow.ShowInfo(L.GetString("cannot_share_because_web_item"));
                IncludeFilesToggle.TurnOff();
                return;
            }

            // upload restriction checks
            if(isReady && currentRequest != null)
            {
                // A single restricted file among the request's files rejects the whole toggle.
                List<string> filePaths = WorkshopHelper.GetFilesInRequest(currentRequest);
                foreach(string filePath in filePaths)
                {
                    if(WorkshopUploadRestrictedFileChecker.IsDefaultRestrictedFile(filePath))
                    {
                        InfoShowWindow.ShowInfo(L.GetString("cannot_share_because_default_item"));
                        IncludeFilesToggle.TurnOff();
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ignores events for other requests. Submit closes the form, starts the upload and unblocks
    /// the main window, while cancel only unblocks it and leaves the form open for edits; both
    /// dispose the list request.
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        if(uploadContentListRequest != null && uploadContentListRequest.TryGetData(id, out _))
        {
            switch(interaction.InteractionType)
            {
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                    {
                        disableWindow();
                        startUploadNow();
                        MainWindowClickBlocker.SetActive(false);
                        uploadContentListRequest.Dispose();
                        break;
                    }
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                    {
                        MainWindowClickBlocker.SetActive(false);
                        uploadContentListRequest.Dispose();
                        break;
                    }
            }
        }
    }
}
