#if UNITY_STANDALONE_WIN
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using UnityEngine.UI;
using Steamworks;
using Steamworks.Ugc;
using System.Text;
using InfoWindowNamespace;


#if UNITY_2018_4_OR_NEWER
using UnityEngine.Networking;
#endif

public class WorkshopUploadDownloadSelection : MonoBehaviour, IMultiSelectionWindowResultReceiver
{
    public Texture2D Texture_downloadModel;
    private string textureBase64_downloadModel;

    public Texture2D Texture_downloadItem;
    private string textureBase64_downloadItem;

    public Texture2D Texture_shareModel;
    private string textureBase64_shareModel;

    public Texture2D Texture_shareItem;
    private string textureBase64_shareItem;

    public Texture2D Texture_updateModel;
    private string textureBase64_updateModel;

    public Texture2D Texture_updateItem;
    private string textureBase64_updateItem;

    public Texture2D Texture_deleteModel;
    private string textureBase64_deleteModel;

    public Texture2D Texture_deleteItem;
    private string textureBase64_deleteItem;

    public InfoWindow Info;
    public ItemController ItemManager;
    public ItemSelectionWindow SelectionWindow;
    public WorkshopAccessManager SteamWorkshopManager;
    public WorkshopPreviewWindow WorkshopItemPreviewWindow;
    public NewWorkshopItemWindow AddNewItemWindow;
    public WorkshopSearchWindow SearchWindow;
    public CircleButtonController CircleButtons;

    private VTubeStudioModel vtsModel;

    private enum WorkshopUploadDownloadAction
    {
        WorkshopAction_Download_Model,
        WorkshopAction_Download_Item,

        WorkshopAction_Upload_Model,
        WorkshopAction_Upload_Item,

        WorkshopAction_Update_Model,
        WorkshopAction_Update_Item,

        WorkshopAction_Delete_Model,
        WorkshopAction_Delete_Item,

        WorkshopAction_Show_Crediting,
    };

    private string selectSteamWorkshopActionEventID = ItemSelectionWindow.EventID("SelectSteamWorkshopAction");
    private string uploadWorkshopAreYouSureEventID = ItemSelectionWindow.EventID("UploadWorkshopAreYouSure");
    private MultiSelectionWindowRequest modelSelectionRequest;

    private WorkshopUploadDownloadAction currentWorkshopAction;
    private VTubeStudioSteamWorkshopItem currentlySelectedWorkshopItem;

    void Start()
    {
        if (PlatformHelper.IsDesktop)
        {
            textureBase64_downloadModel = Convert.ToBase64String(Texture_downloadModel.EncodeToPNG());
            textureBase64_downloadItem = Convert.ToBase64String(Texture_downloadItem.EncodeToPNG());
            textureBase64_shareModel = Convert.ToBase64String(Texture_shareModel.EncodeToPNG());
            textureBase64_shareItem = Convert.ToBase64String(Texture_shareItem.EncodeToPNG());
            textureBase64_updateModel = Convert.ToBase64String(Texture_updateModel.EncodeToPNG());
            textureBase64_updateItem = Convert.ToBase64String(Texture_updateItem.EncodeToPNG());
            textureBase64_deleteModel = Convert.ToBase64String(Texture_deleteModel.EncodeToPNG());
            textureBase64_deleteItem = Convert.ToBase64String(Texture_deleteItem.EncodeToPNG());
        }
    }

    // Entry point for the Steam Workshop
    public void SteamWorkshopButtonClicked()
    {
        currentlySelectedWorkshopItem = null;

        // The Steam Workshop is not available on mobile
        if (PlatformHelper.IsSmartphone)
        {
            WorkshopHelper.LogError("Tried to contact Steamworks API on mobile. Ignoring.");
            WorkshopHelper.WorkshopInteractionEnded();
            return;
        }

        // Only call Steam API when Steam is running and the game was launched through Steam.
        if (SteamManager.SteamAvailable())
        {
            WorkshopHelper.WorkshopInteractionStarted();
            CircleButtons.HideCircleButtons();

            Info.ShowInfo(L.GetString("steam_workshop_agreement_check_m"), WorkshopHelper.GetWorkshopAgreementURL());
            Info.ShowInfo(L.GetString("workshop_upload_download_warning"));

            showSteamWorkshopOptions();
        }
        else
        {
            WorkshopHelper.LogError("Can't contact Steam Workshop because Steamworks API is unavailable. Are you offline?");

            Info.ShowInfo(L.GetString("steam_workshop_currently_offline"), null, false, true, -1, "m_inf_b_1", null,
                          false, false, false, null, null, null, null, false, "ok_b_1");

            WorkshopHelper.WorkshopInteractionEnded();
        }
    }

    // Shows options: Download Model, Item, Upload Model, Item, Update Model, Item, Delete Model, Item
    private void showSteamWorkshopOptions()
    {
        string prompt = L.GetString("select_what_to_do_steam_workshop_m");
        List<ItemSelectionWindowEntry> options = null;
        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_download_model", textureBase64_downloadModel);
        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_download_item", textureBase64_downloadItem);

        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_share_model", textureBase64_shareModel);
        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_share_item", textureBase64_shareItem);

        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_update_model", textureBase64_updateModel);
        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_update_item", textureBase64_updateItem);

        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_delete_model", textureBase64_deleteModel);
        options = ItemSelectionWindow.AddToOptionList(options, "steam_workshop_s_delete_item", textureBase64_deleteItem);

        options = ItemSelectionWindow.AddToOptionList(options, "open_crediting_file");

        SelectionWindow.ShowForResult(selectSteamWorkshopActionEventID, prompt, options,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    // Feedback for the ItemSelectionWindow that shows the above options
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (!PlatformHelper.IsDesktop) // not needed for smartphone version
            return;

        if (selectSteamWorkshopActionEventID.Equals(eventID))
        {
            if (success)
            {
                WorkshopUploadDownloadAction action = (WorkshopUploadDownloadAction)selectedID;
                currentWorkshopAction = action;
                switch (action)
                {
                    case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                        showWorkshopSearchWindow(VTubeStudioSteamWorkshopItemType.Model);
                        break;

                    case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                        showWorkshopSearchWindow(VTubeStudioSteamWorkshopItemType.Item);
                        break;

                    case WorkshopUploadDownloadAction.WorkshopAction_Upload_Model:
                        showWarningRestrictedAccount();
                        askWorkshopPermission(); // everything done here
                        break;

                    case WorkshopUploadDownloadAction.WorkshopAction_Upload_Item:
                        showWarningRestrictedAccount();
                        askWorkshopPermission(); // everything done here
                        break;

                    case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:
                        showResultsForQuery(
                            WorkshopFilterSettings.MyOwnModels(),
                            startedCallback,
                            progressCallback,
                            queryWorkshopItemQuerySuccessCallback
                        );                       
                        break;

                    case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:
                        showResultsForQuery(
                            WorkshopFilterSettings.MyOwnItems(),
                            startedCallback,
                            progressCallback,
                            queryWorkshopItemQuerySuccessCallback
                        );
                        break;

                    case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                        showResultsForQuery(
                            WorkshopFilterSettings.MyOwnModels(),
                            startedCallback,
                            progressCallback,
                            queryWorkshopItemQuerySuccessCallback
                        );
                        break;

                    case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                        showResultsForQuery(
                            WorkshopFilterSettings.MyOwnItems(),
                            startedCallback,
                            progressCallback,
                            queryWorkshopItemQuerySuccessCallback
                        );
                        break;
                    case WorkshopUploadDownloadAction.WorkshopAction_Show_Crediting:
                        askShowCreditingFile();
                        break;
                }
            }
            else
            {
                WorkshopHelper.WorkshopInteractionEnded();
            }
        }
        else if (uploadWorkshopAreYouSureEventID.Equals(eventID))
        {
            if (success)
            {
                showUploadOrUpdateScreen();                
            }
            else
            {
                SteamWorkshopButtonClicked();
            }
        }
    }

    private void askShowCreditingFile()
    {
        WorkshopCreditingManager.Instance().AskOpenCreditingFile();
        WorkshopHelper.WorkshopInteractionEnded();
    }

    private void showWarningRestrictedAccount()
    {
        Info.ShowInfo(L.GetString("workshop_public_maybe_restricted"), WorkshopHelper.GetRestrictedAccountURL());
    }

    private void showUploadOrUpdateScreen()
    {
        if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Upload_Model ||
            currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Model)
        {
            bool updateModel = currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Model;
            NewWorkshopItemWindowRequest requestObjectData = new NewWorkshopItemWindowRequest();
            requestObjectData.ItemType = VTubeStudioSteamWorkshopItemType.Model;
            requestObjectData.ExistingWorkshopItem = currentlySelectedWorkshopItem;
            requestObjectData.NewVTubeStudioModel = vtsModel;

            if (!updateModel && vtsModel != null)  // sharing a new model requires a loaded model
            {
                if (vtsModel.ModelJSON.GeneralSettings.WorkshopSharingForbidden)
                {
                    // default items may not be shared
                    Info.ShowInfo(L.GetString("workshop_model_cannot_be_shared"), null, false, true);
                    SteamWorkshopButtonClicked();
                    return;
                }

                if (WorkshopUploadRestrictedFileChecker.IsWorkshopModel(vtsModel.ModelJSON))
                {
                    // workshop models may not be re-shared
                    Info.ShowInfo(L.GetString("cannot_share_because_workshop_item"), null, false, true);
                    SteamWorkshopButtonClicked();
                    return;
                }

                List<string> filesToUpload = WorkshopHelper.GetFilesInRequest(requestObjectData);
                bool containsDefaultFiles = false;

                foreach (string file in filesToUpload)
                {
                    if (WorkshopUploadRestrictedFileChecker.IsDefaultRestrictedFile(file))
                    {
                        containsDefaultFiles = true;
                        break; // no need to continue if found one
                    }
                }

                if (!containsDefaultFiles)
                { 
                    requestObjectData.WorkshopAction = VTubeStudioSteamWorkshopItemAction.CreateNew;
                    AddNewItemWindow.ShowForResult(requestObjectData);
                }
                else
                {
                    Info.ShowInfo(L.GetString("cannot_share_because_default_item"), null, false, true);
                    SteamWorkshopButtonClicked();
                }
            }
            else if (updateModel)
            {
                requestObjectData.WorkshopAction = VTubeStudioSteamWorkshopItemAction.UpdateExisting;
                AddNewItemWindow.ShowForResult(requestObjectData);
            }
            else
            {
                Info.ShowInfo(L.GetString("cannot_perform_no_model_loaded"), null, false, true);
                SteamWorkshopButtonClicked();
                return;
            }
        }
        else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Upload_Item ||
            currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Item)
        {
            bool update = currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Item;

            int loadedItemCount = ItemManager.ItemCountInScene();

            SceneItem itemToShare = ItemManager.GetFirstItemInList();

            NewWorkshopItemWindowRequest requestObjectData = new NewWorkshopItemWindowRequest();
            requestObjectData.ItemType = VTubeStudioSteamWorkshopItemType.Item;
            requestObjectData.NewVTubeStudioItem = itemToShare;
            requestObjectData.ExistingWorkshopItem = currentlySelectedWorkshopItem;
            requestObjectData.LoadedItemCount = loadedItemCount;

            if (!update && loadedItemCount == 1 && itemToShare != null) // if not updating, only on item is allowed to be loaded to be shared
            {
                if (WorkshopUploadRestrictedFileChecker.IsWorkshopItem(requestObjectData.NewVTubeStudioItem.ItemInfo.ItemFileName))
                {
                    Info.ShowInfo(L.GetString("cannot_share_because_workshop_item"), null, false, true);
                    SteamWorkshopButtonClicked();
                    return;
                }

                if (WebItemController.IsWebItemAndUploadingWebItemsToTheSteamWorkshopIsNotAllowed(requestObjectData.NewVTubeStudioItem))
                {
                    Info.ShowInfo(L.GetString("cannot_share_because_web_item"), null, false, true);
                    SteamWorkshopButtonClicked();
                    return;
                }
                List<string> filesToUpload = WorkshopHelper.GetFilesInRequest(requestObjectData);
                bool containsDefaultFiles = false;

                foreach (string file in filesToUpload)
                {
                    if (WorkshopUploadRestrictedFileChecker.IsDefaultRestrictedFile(file))
                    {
                        containsDefaultFiles = true;
                        break; // no need to continue if found one
                    }
                }

                if (!containsDefaultFiles)
                {
                    requestObjectData.WorkshopAction = VTubeStudioSteamWorkshopItemAction.CreateNew;
                    AddNewItemWindow.ShowForResult(requestObjectData);
                }
                else
                {
                    Info.ShowInfo(L.GetString("cannot_share_because_default_item"), null, false, true);
                    SteamWorkshopButtonClicked();
                }
            }
            else if (update)
            {
                requestObjectData.WorkshopAction = VTubeStudioSteamWorkshopItemAction.UpdateExisting;
                AddNewItemWindow.ShowForResult(requestObjectData);
            }
            else
            {
                Info.ShowInfo(L.GetString("workshop_share_item_only_one_loaded"), null, false, true);
                SteamWorkshopButtonClicked();
            }
        }
    }

    private void showWorkshopSearchWindow(VTubeStudioSteamWorkshopItemType workshopSearchType)
    {
        SearchWindow.ShowSearchFor(workshopSearchType);
    }

    public void ExecuteSearchNow(WorkshopFilterSettings filterSettings)
    {
        showResultsForQuery(
            filterSettings,
            startedCallback,
            progressCallback,
            queryWorkshopItemQuerySuccessCallback
        );
    }

    private async void showResultsForQuery(WorkshopFilterSettings filterSettings, Action started, Action<float> progress, Action<List<VTubeStudioSteamWorkshopItem>> success)
    {
        await SteamWorkshopManager.ExecuteQuery(filterSettings, started, progress, success);
    }

    private void showUpdateModelList(List<VTubeStudioSteamWorkshopItem> items)
    {
        if (items == null || items.IsEmpty())
        {
            InfoBar.GetInstance().ShowOnBar(L.GetString("search_no_results_e"), 2.2f);

            if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Download_Model)
            {
                showWorkshopSearchWindow(VTubeStudioSteamWorkshopItemType.Model);
            }
            else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Download_Item)
            {
                showWorkshopSearchWindow(VTubeStudioSteamWorkshopItemType.Item);
            }
            else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Delete_Model)
            {
                SteamWorkshopButtonClicked();
            }
            else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Delete_Item)
            {
                SteamWorkshopButtonClicked();
            }
            else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Model)
            {
                SteamWorkshopButtonClicked();
            }
            else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Item)
            {
                SteamWorkshopButtonClicked(); ;
            }
        }
        else
        {
            modelSelectionRequest = new MultiSelectionWindowRequest();
            modelSelectionRequest.AllowedItems = -1;
            modelSelectionRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
            modelSelectionRequest.ShowHelp = true;
            modelSelectionRequest.HelpString = getHelpForCurrentType();
            modelSelectionRequest.ExplanationString = getExplanationForCurrentType();
            modelSelectionRequest.OkButtonTextOverride = getOkButtonTextForCurrentType();
            modelSelectionRequest.CancelButtonTextOverride = getCancelButtonTextForCurrentType();
            modelSelectionRequest.ShowAreYouSureOnSubmit = getShowAreYouSureOnSubmit();
            modelSelectionRequest.AreYouSureOnSubmitText = getAreYouSureTextForCurrentType();
            modelSelectionRequest.OkCheckFunction = getOkCheckActivationFunctionForCurrentType();

            foreach (var item in items)
            {
                modelSelectionRequest.AddNewItemWithIDFromBuilder()
                 .SetRequestType(MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
                 .SetInfoType(item.Verified
                                ? MultiSelectionRequestUIInfoType.Verified
                                : MultiSelectionRequestUIInfoType.None)
                .SetFirstLine(item.WorkshopItem.Title)
                .SetSecondLine("by " + item.Credits)
                .SetThirdLine(item.GetLongDateString())
                .SetSelfDownloadingIconURL(item.IconURL)
                .SetGenericData(item)
                .SetInitiallyOn(false);
            }

            MultiSelectionWindow.GetInstance().ShowForResult(modelSelectionRequest);
        }
    }

    public bool getShowAreYouSureOnSubmit()
    {
        if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Download_Item)
            return false;

        return true;
    }

    public Func<string, int, int, bool> getOkCheckActivationFunctionForCurrentType()
    {
        if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Download_Item)
        { // allows empty selections to close the window
            return MultiSelectionWindow.LambdaDummyAlwaysTrue;
        }

        return MultiSelectionWindow.LambdaExactlyOneSelected;
    }

    public string getExplanationForCurrentType()
    {
        switch (currentWorkshopAction)
        {
            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                return L.GetString("delete_workshop_file_select");            

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                return L.GetString("delete_workshop_file_select");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:
                return L.GetString("update_workshop_file_select");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:
                return L.GetString("update_workshop_file_select");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                return L.GetString("download_workshop_file_select");
            
            case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                return L.GetString("download_workshop_file_select");

            default:
                return "-";
        }        
    }

    public string getHelpForCurrentType()
    {
        switch (currentWorkshopAction)
        {
            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                return L.GetString("delete_workshop_file_explanation");

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                return L.GetString("delete_workshop_file_explanation");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:
                return L.GetString("update_workshop_file_explanation");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:
                return L.GetString("update_workshop_file_explanation");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                return string.Format(L.GetString("download_workshop_file_explanation"), IOHelper.ModelFolderName);

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                return string.Format(L.GetString("download_workshop_file_explanation"), IOHelper.ItemFolderName);

            default:
                return "-";
        }
    }

    public string getAreYouSureTextForCurrentType()
    {
        switch (currentWorkshopAction)
        {
            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                return L.GetString("delete_workshop_are_you_sure");

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                return L.GetString("delete_workshop_are_you_sure");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:
                return L.GetString("update_workshop_are_you_sure");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:
                return L.GetString("update_workshop_are_you_sure");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                return L.GetString("download_workshop_are_you_sure");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                return L.GetString("download_workshop_are_you_sure");

            default:
                return "-";
        }
    }

    public string getOkButtonTextForCurrentType()
    {
        switch (currentWorkshopAction)
        {
            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                return L.GetString("delete_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                return L.GetString("delete_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:
                return L.GetString("ok_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:
                return L.GetString("ok_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                return L.GetString("ok_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                return L.GetString("done_b_1");

            default:
                return "-";
        }
    }

    public string getCancelButtonTextForCurrentType()
    {
        switch (currentWorkshopAction)
        {
            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                return L.GetString("back_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                return L.GetString("back_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:
                return L.GetString("back_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:
                return L.GetString("back_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                return L.GetString("back_b_1");

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                return L.GetString("back_b_1");

            default:
                return "-";
        }
    }

    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        MultiSelectionItemData itemData;

        if (modelSelectionRequest != null &&
            modelSelectionRequest.TryGetData(id, out itemData))
        {
            switch (interaction.InteractionType)
            {
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                    modelSelectedSuccess(currentlySelectedWorkshopItem);
                    WorkshopItemPreviewWindow.Show(false);
                    modelSelectionRequest.Dispose();
                    break;

                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                    currentlySelectedWorkshopItem = null;
                    WorkshopItemPreviewWindow.Show(false);
                    modelSelectionRequest.Dispose();

                    if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Download_Model)
                    {
                        showWorkshopSearchWindow(VTubeStudioSteamWorkshopItemType.Model);
                    }
                    else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Download_Item)
                    {
                        showWorkshopSearchWindow(VTubeStudioSteamWorkshopItemType.Item);
                    }
                    else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Delete_Model)
                    {
                        SteamWorkshopButtonClicked();
                    }
                    else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Delete_Item)
                    {
                        SteamWorkshopButtonClicked();
                    }
                    else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Model)
                    {
                        SteamWorkshopButtonClicked();
                    }
                    else if (currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Update_Item)
                    {
                        SteamWorkshopButtonClicked();
                    }
                    break;

                case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:
                    VTubeStudioSteamWorkshopItem theData = (VTubeStudioSteamWorkshopItem)itemData.GenericData;
                    VTubeStudioSteamWorkshopItemType workshopItemType = currentWorkshopItemType();
                    theData.WorkshopItemType = workshopItemType;

                    bool showingDownloadPreview = currentWorkshopAction == WorkshopUploadDownloadAction.WorkshopAction_Download_Item;

                    currentlySelectedWorkshopItem = theData;

                    WorkshopItemPreviewWindow.ShowFor(theData, showingDownloadPreview);

                    break;
            }
        }
    }

    public VTubeStudioSteamWorkshopItemType currentWorkshopItemType()
    {
        switch (currentWorkshopAction)
        {
            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                return VTubeStudioSteamWorkshopItemType.Model;

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                return VTubeStudioSteamWorkshopItemType.Item;

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:
                return VTubeStudioSteamWorkshopItemType.Model;

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:
                return VTubeStudioSteamWorkshopItemType.Item;

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                return VTubeStudioSteamWorkshopItemType.Model;

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                return VTubeStudioSteamWorkshopItemType.Item;

            default:
                return VTubeStudioSteamWorkshopItemType.Item;
        }
    }

    private void modelSelectedSuccess(VTubeStudioSteamWorkshopItem currentlySelectedWorkshopItem)
    {
        switch (currentWorkshopAction)
        {
            case WorkshopUploadDownloadAction.WorkshopAction_Download_Model:
                downloadWorkshopEntry(currentlySelectedWorkshopItem);
                break;

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Model:
                deleteWorkshopEntryWithID(currentlySelectedWorkshopItem.WorkshopItem.Id);
                break;

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Model:                
                askWorkshopPermission();
                break;

            case WorkshopUploadDownloadAction.WorkshopAction_Download_Item:
                doneDownloadingItems();
                break;

            case WorkshopUploadDownloadAction.WorkshopAction_Delete_Item:
                deleteWorkshopEntryWithID(currentlySelectedWorkshopItem.WorkshopItem.Id);
                break;

            case WorkshopUploadDownloadAction.WorkshopAction_Update_Item:                
                askWorkshopPermission();
                break;

            case WorkshopUploadDownloadAction.WorkshopAction_Upload_Model:
            case WorkshopUploadDownloadAction.WorkshopAction_Upload_Item:                
                break;
        }
    }

    private async void deleteWorkshopEntryWithID(Steamworks.Data.PublishedFileId id)
    {
        await SteamWorkshopManager.DeleteWorkshopItem(id,
            startedCallback,
            progressCallback,
            successCallbackDelete,
            failureCallbackDelete
        );
    }

    private async void downloadWorkshopEntry(VTubeStudioSteamWorkshopItem itemToDownload)
    {
        if (!WorkshopHelper.ALLOW_LIVE2D_ITEMS)
        {
            if (itemToDownload.Live2DItem || itemToDownload.WorkshopItemType == VTubeStudioSteamWorkshopItemType.Model)
            {
                WorkshopHelper.ShowLive2DItemWarning();
                WorkshopHelper.WorkshopInteractionEnded();
                return;
            }
        }

        await SteamWorkshopManager.DownloadWorkshopItem(itemToDownload,
            startedCallback,
            progressCallback,
            successCallbackDownload,
            failureCallbackDownload
        );
    }

    public void AddDownloadedItemToVTubeStudioAndLoadIntoScene(VTubeStudioSteamWorkshopItem downloadedItem)
    {
        successCallbackDownload(downloadedItem, true);
    }

    private void doneDownloadingItems()
    {
        WorkshopHelper.WorkshopInteractionEnded();
    }

    private void successCallbackDownload(VTubeStudioSteamWorkshopItem downloadedItem, bool wasQuickDownload)
    {
        WorkshopHelper.Log("Downloaded file from Steam Workshop.");

        if (!wasQuickDownload)
        {            
            ProgressWindow.Instance().QuitProgressWindow();
        }

        if (WorkshopHelper.DirectoryContainsForbiddenFiles(downloadedItem.WorkshopItem.Directory))
        {
            WorkshopHelper.LogError("Download failed because uploaded folder contains restricted file types.");

            if (!wasQuickDownload)
            {
                Info.ShowInfo(L.GetString("download_workshop_file_failed"), null, false, true);
                WorkshopHelper.WorkshopInteractionEnded();
            }

            return;
        }

        string downloadDestinationPath = "-";

        string newCopiedPath = null;

        if (downloadedItem.WorkshopItemType == VTubeStudioSteamWorkshopItemType.Model)
        {
            // Get unzipped model folder in downloadedItem.WorkshopItem.Directory
            string unzippedModelFolderName = null;

            foreach (string directory in Directory.GetDirectories(downloadedItem.WorkshopItem.Directory))
            {
                unzippedModelFolderName = IOHelper.GetLastFolderNameInPath(directory);
            }

            if (unzippedModelFolderName == null)
            {
                WorkshopHelper.LogError("Downloaded model to " + downloadedItem.WorkshopItem.Directory + " but cannot find model folder.");
                return;
            }

            string newModelFolderName = string.Format("{0}_{1}_{2}", unzippedModelFolderName, "workshop", downloadedItem.WorkshopItem.Id.Value);

            string modelFolderPath = IOHelper.GetModelFolderPath();
           
            string modelFolderPathSource = Path.Combine(downloadedItem.WorkshopItem.Directory, unzippedModelFolderName);
            string modelFolderPathDestination = Path.Combine(modelFolderPath, newModelFolderName);

            IOHelper.CreateFolderIfItDoesntExist(modelFolderPathDestination);

            IOHelper.CopyFilesRecursively(modelFolderPathSource, modelFolderPathDestination);

            downloadDestinationPath = IOHelper.ModelFolderName + "\\" + newModelFolderName;
            WorkshopHelper.Log("Copied downloaded folder " + unzippedModelFolderName + " to " + modelFolderPathDestination);
            
        }
        else if (downloadedItem.WorkshopItemType == VTubeStudioSteamWorkshopItemType.Item)
        {
            // copy all files and subfolders to the item folder
            string itemFolderPath = IOHelper.GetItemFolderPath();
            string unzippedItemSourcePath = downloadedItem.WorkshopItem.Directory;

            string itemFolderPathDestination = itemFolderPath;
            string[] directoryEntries = Directory.GetDirectories(unzippedItemSourcePath, "*.*", SearchOption.TopDirectoryOnly);
            string[] allFiles = IOHelper.GetFilesWithExtensionInFolder(unzippedItemSourcePath, ".*", false);

            // copy directly in the item directory
            foreach (string file in allFiles)
            {
                string filenameOnly = Path.GetFileName(file);
                string newFilenameWithPrefix = string.Format("{0}_{1}_{2}", "workshop", downloadedItem.WorkshopItem.Id.Value, filenameOnly);

                string itemFolderPathDestinationDirectly = Path.Combine(itemFolderPathDestination, newFilenameWithPrefix);

                IOHelper.CopyFile(file, itemFolderPathDestinationDirectly);

                newCopiedPath = itemFolderPathDestinationDirectly;

                if (filenameOnly.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase) && downloadedItem.FPS > 0.0001f)
                {
                    PlayerPrefs.SetFloat(ConfigManager.C_FPS_ITEM_PREFIX + Path.GetFileNameWithoutExtension(file), downloadedItem.FPS);
                }
            }

            // and for subfolders
            foreach (string directory in directoryEntries)
            {
                string subfolderName = IOHelper.GetLastFolderNameInPath(directory);
                string newSubfolderName = string.Format("{0}_{1}_{2}", "workshop", downloadedItem.WorkshopItem.Id.Value, subfolderName);

                string itemFolderPathDestinationSubfolder = Path.Combine(itemFolderPathDestination, newSubfolderName);

                IOHelper.CreateFolderIfItDoesntExist(itemFolderPathDestinationSubfolder);
                IOHelper.CopyFilesRecursively(directory, itemFolderPathDestinationSubfolder);

                newCopiedPath = itemFolderPathDestinationSubfolder;

                if (downloadedItem.FPS > 0.0001f)
                {
                    PlayerPrefs.SetFloat(ConfigManager.C_FPS_ITEM_PREFIX + subfolderName, downloadedItem.FPS);
                }
            }

            downloadDestinationPath = IOHelper.ItemFolderName;
        }

        if (!wasQuickDownload)
        {
            Info.ShowInfo(L.GetString("download_workshop_file_done_general") + "\n\n" +
            string.Format(L.GetString("download_workshop_file_done_folder"), "\"" + downloadDestinationPath + "\""), null, false);

            WorkshopHelper.WorkshopInteractionEnded();
        }

        if (newCopiedPath != null)
        {
            ItemManager.TryToQuickAddItemAtPath(newCopiedPath);
        }
    }

    private void failureCallbackDownload()
    {
        WorkshopHelper.Log("Failed to download file from Steam Workshop. Reason unknown. Make sure you are online, Steam is running/connected and the file is still available/public on the Steam Workshop.");

        ProgressWindow.Instance().QuitProgressWindow();

        Info.ShowInfo(L.GetString("download_workshop_file_failed"), null, false, true);

        WorkshopHelper.WorkshopInteractionEnded();
    }

    private void successCallbackDelete()
    {
        WorkshopHelper.Log("Deleted file from Steam Workshop.");

        ProgressWindow.Instance().QuitProgressWindow();

        Info.ShowInfo(L.GetString("delete_workshop_file_done"), null, false);

        WorkshopHelper.WorkshopInteractionEnded();
    }

    private void failureCallbackDelete()
    {
        WorkshopHelper.LogError("Failed to delete file.");

        ProgressWindow.Instance().QuitProgressWindow();

        Info.ShowInfo(L.GetString("delete_workshop_file_failed"), null, false);

        WorkshopHelper.WorkshopInteractionEnded();
    }

    private void askWorkshopPermission()
    {
        string question = string.Empty +
            L.GetString("steam_workshop_upload_check_1") + "\n\n" +
            L.GetString("steam_workshop_upload_check_2") + "\n\n\n" +
            L.GetString("steam_workshop_upload_check_3") + "\n\n" +
            L.GetString("steam_workshop_upload_check_4") + "\n\n" +
            L.GetString("steam_workshop_upload_check_5") + "\n\n" +
            L.GetString("steam_workshop_upload_check_6") + "\n\n" +
            L.GetString("steam_workshop_upload_check_7") + "\n";

        SelectionWindow.ShowForResult(uploadWorkshopAreYouSureEventID, question, null,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO);
    }

    private void uploadResultCallback(PublishResult uploadResult)
    {
        ProgressWindow.Instance().QuitProgressWindow();

        if (uploadResult.Success)
        {
            if (uploadResult.NeedsWorkshopAgreement)
            {
                Info.ShowInfo(L.GetString("upload_workshop_done_agreement_missing"),
                WorkshopHelper.GetWorkshopAgreementURL(), false);
            }
            else
            {
                string text = L.GetString("upload_workshop_done_success");

                string urlPath = WorkshopHelper.GetWorkshopLinkFor(uploadResult.FileId.Value);

                Info.ShowInfo(text, urlPath, false, false, -1, "steam_workshop_general_short");
            }
        }
        else
        {
            Info.ShowInfo(string.Format(L.GetString("upload_workshop_done_failure"), uploadResult.Result.ToString()), null, true);
        }
    }

    private void startedCallback()
    {
        WorkshopHelper.Log("Started Steam Workshop query (async).");
        ProgressWindow.Instance().StartProgressWindow();
    }

    private void progressCallback(float currentProgress)
    {
        ProgressWindow.Instance().SetProgress(currentProgress);
    }

    private void queryWorkshopItemQuerySuccessCallback(List<VTubeStudioSteamWorkshopItem> items)
    {
        WorkshopHelper.Log("Steam Workshop query finished successfully.");
        ProgressWindow.Instance().QuitProgressWindow();

        showUpdateModelList(items);
    }

    public void ModelLoaded(VTubeStudioModel newModel)
    {
        vtsModel = newModel;
    }
}
#endif
