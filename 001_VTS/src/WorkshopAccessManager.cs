using UnityEngine;
using Steamworks;
using Steamworks.Ugc;
using Steamworks.Data;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System;

/// <summary>
/// Allows for accessing the Steam Workshop, enabling us to upload, search, and download VTube Studio workshop items.
/// </summary>
public class WorkshopAccessManager : MonoBehaviour
{
    /////////////////////
    /// WORKSHOP API FUNCTIONS
    /// <summary>
    /// Sets whether VTube Studio Steam Workshop uploads are private per default.
    /// </summary>
    public const bool SET_WORKSHOP_UPLOADS_PRIVATE_PER_DEFAULT = false;
    /// <summary>
    /// This page size is used to turn the query total into a page count for the random pick.
    /// </summary>
    private const int STEAM_WORKSHOP_RESULTS_PER_PAGE = 50; //The number of results on each page in Steam Workshop listings

    public GameObject WorkshopDownloadIndicator;

    private void Awake()
    {
        // The temp and preview folders are created at startup, before any upload or download needs
        // them.
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetTempFolderPath());
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetWorkshopPreviewsFolderPath());
    }

    /// <summary>
    /// Upload item or model to Steam Workshop (call to upload a model).
    /// </summary>
    public async Task UploadItemOrModel(NewWorkshopItemWindowRequest newWorkshopItem, Action startedCallback, Action<float> progressCallback, Action<PublishResult> doneCallback)
    {
        startedCallback();
        progressCallback(0);

        bool isModel = newWorkshopItem.ItemType == VTubeStudioSteamWorkshopItemType.Model;
        bool isItem = newWorkshopItem.ItemType == VTubeStudioSteamWorkshopItemType.Item;
        bool isLive2DItem = newWorkshopItem.ItemIsLive2D;
        bool isUpdate = newWorkshopItem.WorkshopAction == VTubeStudioSteamWorkshopItemAction.UpdateExisting;
        // includesFiles is true for every new upload, and for updates only when
        // IncludeFilesForUpdates is set. Every file-related step below is gated on it.
        bool updatingEverythingButFiles = isUpdate && !newWorkshopItem.IncludeFilesForUpdates;
        // An update replaces the preview only when a non-blank icon path was given. Otherwise the
        // current preview stays.
        bool isUpdateForIcon = isUpdate && (newWorkshopItem.IconURL != null && !newWorkshopItem.IconURL.IsNullOrEmptyOrWhitespace());
        bool includesFiles = !isUpdate || (isUpdate && !updatingEverythingButFiles);

        // A short wait lets the caller's started state be shown before the file copying blocks.
        await Task.Delay(15);

        //Copy all relevant files to a new temporary upload folder.
        string tempUploadFolderPath;
        DirectoryInfo tempUploadFolderInfo = null;
        if (includesFiles)
        {
            //Reset temp upload folder(s)
            WorkshopHelper.ResetTempUploadFolders();
            //Re-create our temp upload folder
            tempUploadFolderPath = WorkshopHelper.CreateTempUploadFolder();
            if (tempUploadFolderPath == null)
            {
                WorkshopHelper.LogError("Failed to create temporary upload folder.");
                // Callers receive AccessDenied when the temporary upload folder could not be
                // created. Nothing has been submitted at that point.
                doneCallback(new PublishResult() { Result = Result.AccessDenied });
                return;
            }
            //Store its info
            tempUploadFolderInfo = new DirectoryInfo(tempUploadFolderPath);

            //Copy the model folder (including all files) to the new temporary folder we created.
            if (isModel)
            {
                string newModelFolderPath = Path.Combine(tempUploadFolderPath, newWorkshopItem.OriginalFolderName);
                IOHelper.CreateFolderIfItDoesntExist(newModelFolderPath);
                IOHelper.CopyFilesRecursively(Path.GetDirectoryName(newWorkshopItem.NewVTubeStudioModel.ModelJSON.FilePath), newModelFolderPath, WorkshopHelper.IsAllowedFile);
            }
            else if (isItem)
            {
                ItemMetadata newItemInfo = newWorkshopItem.NewVTubeStudioItem.ItemInfo;
                //Note! For animation folders the item file name is set to the animation folder's name.
                //The item file name with full path is the folder's path.

                //Get the item file name with full path
                string itemFileNameWithFullPath = newItemInfo.ItemFileNameWithFullPath;
                
                //If not folder as .vtubestudioitem is found in a folder, then it's a PNG
                if(!isLive2DItem && newItemInfo.AssetType != ItemAssetType.AnimationFolder)
                {
                    //If it's an animated item it's a .vtubestudioanim instead of a PNG.
                    string destItemFileFullPath = Path.Combine(tempUploadFolderPath, newItemInfo.ItemFileName);
                    IOHelper.CopyFile(itemFileNameWithFullPath, destItemFileFullPath);
                }
                else
                {
                    //If it is a Live2D item, they're always contained in a folder.
                    //_Live2D Item_ we directly copy the entire folder into the workshop temp upload folder.
                    //_Animation Folder_ we also directly copy the entire folder into the workshop temp upload folder.
                    string destAnimFolderPath = Path.Combine(tempUploadFolderPath, newItemInfo.ItemFileName);
                    IOHelper.CreateFolderIfItDoesntExist(destAnimFolderPath);
                    IOHelper.CopyFilesRecursively(newItemInfo.ItemFileNameWithFullPath, destAnimFolderPath, WorkshopHelper.IsAllowedFile);
                }
            }
        }


        Steamworks.Ugc.Editor editor;
        if (isUpdate)
        {
            //Remove some of the old key/value tags first.
            editor = new Steamworks.Ugc.Editor(newWorkshopItem.ExistingWorkshopItem.WorkshopItem.Id);
            // Existing key/value tags are removed and submitted in a separate pass before the new
            // values are added. A key can hold several values, so without this the update would
            // keep both the old and the new artist, rigger and other values.
            editor = editor.RemoveKeyValueTags("artist");
            editor = editor.RemoveKeyValueTags("rigger");
            editor = editor.RemoveKeyValueTags("animated_item_fps");
            editor = editor.RemoveKeyValueTags("maybe_official");
            editor = editor.RemoveKeyValueTags("maybe_verified");
            editor = editor.RemoveKeyValueTags("uploader_id");
            if (includesFiles)
            {
                // original_folder and total_size are re-added only when files are included, so
                // they are removed only in that case. A metadata-only update keeps the old values.
                editor = editor.RemoveKeyValueTags("original_folder");
                editor = editor.RemoveKeyValueTags("total_size");
            }

            //Submit the update right away.
            PublishResult updateResult = await editor.SubmitAsync();
            if (!updateResult.Success)
            {
                doneCallback(updateResult);
                return;
            }
        }


        string vtsWorkshopItemTypeTagString = "VTube Studio Model";
        if (isModel)
        {
            vtsWorkshopItemTypeTagString = "VTube Studio Model";
        }
        else if (isLive2DItem)
        {
            vtsWorkshopItemTypeTagString = "VTube Studio Item";
        }
        else if (isItem)
        {
            vtsWorkshopItemTypeTagString = "VTube Studio Item";
        }


        // Load the existing workshop item editor if we're updating instead of uploading new
        editor = isUpdate ? new Steamworks.Ugc.Editor(newWorkshopItem.ExistingWorkshopItem.WorkshopItem.Id) : Steamworks.Ugc.Editor.NewCommunityFile;

        //Set basic metadata for workshop items (both uploads and updates)
        editor = editor
            .WithTitle(newWorkshopItem.Name)    // Sets the title of the item
            .WithDescription(newWorkshopItem.Description)    // The item description
            .WithTag(vtsWorkshopItemTypeTagString)    // Adds a tag to the item - must be a pre-approved tag
            .WithTag(newWorkshopItem.CreditingRequired ? "Crediting Required" : "Crediting Not Required")
            .AddKeyValueTag("artist", newWorkshopItem.Artist)
            .AddKeyValueTag("maybe_verified", newWorkshopItem.Verified.ToString())
            .AddKeyValueTag("maybe_official", newWorkshopItem.Official.ToString())
            .AddKeyValueTag("uploader_id", newWorkshopItem.UploaderSteamID.ToString());

        if (SET_WORKSHOP_UPLOADS_PRIVATE_PER_DEFAULT)
        {
            // The visibility of the item.
            editor = editor.WithPrivateVisibility(); // Set the uploaded item to be private. Will also hide it from quick loads
        }
        else
        {
            // Uploads are public unless the default-private constant is changed.
            editor = editor.WithPublicVisibility(); //Always use public visibility
        }
        // Finally, the next three functions define the actual items that get uploaded.
        if (includesFiles && tempUploadFolderInfo != null)
        {
            //Provides the directory where the files are all stored.
            editor = editor.WithContent(tempUploadFolderInfo);
            // total_size is only written together with new content, so it always describes the
            // files that were uploaded.
            editor = editor.AddKeyValueTag("total_size", newWorkshopItem.TotalUploadSizeBytes.ToString());
        } 

        // New uploads always set a preview, so IconURL must point to an image on disk for them.
        if (!isUpdate || isUpdateForIcon)
        {
            //Only if we have a new update to the image icon!
            //Path to an image on the disk that shows what your item looks like.
            editor = editor.WithPreviewFile(newWorkshopItem.IconURL); // Must always have a preview image when using WithPreviewFile()
        }


        //Type-specific metadata
        if (isModel)
        {
            //For models we've got a modeler name
            editor = editor.AddKeyValueTag("rigger", newWorkshopItem.Modeler);
            if (includesFiles)
            {
                editor = editor.AddKeyValueTag("original_folder", newWorkshopItem.OriginalFolderName);
            }
        }
        else if (isItem)
        {
            //For items we check if they're animated/PNG or Live2D
            if(includesFiles && newWorkshopItem.ItemIsLive2D)
            {
                editor = editor.WithTag("Live2D Item");
            }
            else if (includesFiles && newWorkshopItem.ItemIsAnimated)
            {
                editor = editor.WithTag("Animated");
                // The frame rate is clamped to 0.01 to 120 and written with up to four decimals.
                // For example, 29.97 is stored as "29.97", 30 as "30", and 500 as "120".
                float fps = ((float)newWorkshopItem.NewVTubeStudioItem.ItemInfo.FPS).ClampBetween(0.01f, 120.0f);
                editor = editor.AddKeyValueTag("animated_item_fps", fps.ToString("0.####"));
            }
            else if(!includesFiles && newWorkshopItem.ExistingWorkshopItem.Animated)
            {
                editor = editor.WithTag("Animated");
                // A metadata-only update has no new item file, so the animated state and frame
                // rate are taken from the existing entry.
                editor = editor.AddKeyValueTag("animated_item_fps", newWorkshopItem.ExistingWorkshopItem.FPS.ToString("0.####"));
            }
            else
            {
                editor = editor.WithTag("Not Animated");
            }
        }
       
        // This check runs after the editor is built but before anything is submitted, so a model
        // whose settings forbid workshop sharing is never uploaded. PSNTicketInvalid is the result
        // value callers receive for this case. The temp folder is left as is until the next reset.
        if (isModel && newWorkshopItem.NewVTubeStudioModel.ModelJSON.GeneralSettings != null && newWorkshopItem.NewVTubeStudioModel.ModelJSON.GeneralSettings.WorkshopSharingForbidden)
        {
            //This tag will cause VTubeStudio models to return an error if they have a no-workshop sharing tag.
            doneCallback(new PublishResult() { Result = Result.PSNTicketInvalid });
            return;
        }

        //Do it.
        PublishResult result = await editor.SubmitAsync(new WorkshopProgressCallbackClass(progressCallback));
        // The temp upload folders are cleared only after the submission has finished and a short
        // wait has passed, because the editor reads the content from that folder.
        await Task.Delay(200);

        WorkshopHelper.ResetTempUploadFolders();

        WorkshopHelper.Log($"Upload done. Success: {result.Success}. " +
            $"Needs Steam Workshop Agreement: {result.NeedsWorkshopAgreement}. Result ID: {result.Result}");

        doneCallback(result);
    }

    /// <summary>
    /// Query Steam Workshop items.
    /// </summary>
    public async Task ExecuteQuery(WorkshopFilterSettings filterSettings, Action startedCallback, Action<float> progressCallback, Action<List<VTubeStudioSteamWorkshopItem>> doneCallback)
    {
        startedCallback();
        progressCallback(0);

        await Task.Delay(5);

        // The search stops at 256 items even when the query reports more, so at most six pages of
        // 50 are read.
        int maxItems = 256; //The maximum number of items to find per search
        int currentItemCount = 0; //The current number of items found through searching

        List<VTubeStudioSteamWorkshopItem> resultItems = new List<VTubeStudioSteamWorkshopItem>();
        
        Query query = Steamworks.Ugc.Query.Items;
       
        //Always pull data including long descriptions
        query = query.WithLongDescription(true);


        //Base filter
        if(filterSettings.BaseFilter == WorkshopFilter_BaseFilter.TextSearchFilter)
        {
            if(filterSettings.SearchText != null && !filterSettings.SearchText.IsNullOrEmptyOrWhitespace())
            {
                query = query.WhereSearchText(filterSettings.SearchText.Trim());
            }
        }
        else if(filterSettings.BaseFilter == WorkshopFilter_BaseFilter.CreatedByFriendsOnly)
        {
            query = query.CreatedByFriends();
        }
        else if (filterSettings.BaseFilter == WorkshopFilter_BaseFilter.FavoritedByFriendsOnly)
        {
            query = query.FavoritedByFriends();
        }
        else if (filterSettings.BaseFilter == WorkshopFilter_BaseFilter.FavoritedOnly)
        {
            query = query.WhereUserFavorited(new SteamId() {  });
        }
        else if (filterSettings.BaseFilter == WorkshopFilter_BaseFilter.MyUpvotedOnly)
        {
            query = query.WhereUserVotedUp(new SteamId() { });
        }
        else if (filterSettings.BaseFilter == WorkshopFilter_BaseFilter.SubscribedOnly)
        {
            query = query.WhereUserSubscribed(new SteamId() { });
        }


        //Filter items of another type
        if(filterSettings.SearchItemType == VTubeStudioSteamWorkshopItemType.Model)
        {
            query = query.WithTag("VTube Studio Model");
        }
        else if(filterSettings.SearchItemType == VTubeStudioSteamWorkshopItemType.Item)
        {
            query = query.WithTag("VTube Studio Item");
        }


        //Filter by uploader
        if(filterSettings.UploaderFilter == WorkshopFilter_Uploader.MeOnly)
        {
            // Uploads carry the uploader's ID as an "uploader_id" tag, so "me only" matches on
            // that tag value.
            UInt64 mySteamID = SteamManager.GetSteamUserID().Value;
            query = query.AddRequiredKeyValueTag("uploader_id", mySteamID.ToString());
        }
        else if(filterSettings.UploaderFilter == WorkshopFilter_Uploader.VerifiedOnly)
        {
            query = query.AddRequiredKeyValueTag("maybe_verified", "True");
        }
        else if (filterSettings.UploaderFilter == WorkshopFilter_Uploader.OfficialOnly)
        {
            query = query.AddRequiredKeyValueTag("maybe_official", "True");
        }


        //Filter by credit requirement
        if (filterSettings.CreditingFilter == WorkshopFilter_Crediting.CreditingRequiredOnly)
        {
            query = query.WithTag("Crediting Required");
            // MatchAllTags makes every tag a requirement. Without it, the crediting tag would be
            // combined with the type tag as either-or, and entries of the other type would match.
            query = query.MatchAllTags(); //Must be combined with MatchAllTags()
        }
        else if (filterSettings.CreditingFilter == WorkshopFilter_Crediting.NoCreditingRequiredOnly)
        {
            query = query.WithTag("Crediting Not Required");
            query = query.MatchAllTags(); //Must be combined with MatchAllTags()
        }


        //Sort by
        if (filterSettings.SortMode == WorkshopFilter_SortMode.NumberOfDownloads)
        {
            query = query.RankedByTotalUniqueSubscriptions();
        }
        else if (filterSettings.SortMode == WorkshopFilter_SortMode.NumberOfUpVotes)
        {
            query = query.RankedByVotesUp();
        }
        else if (filterSettings.SortMode == WorkshopFilter_SortMode.RatingBestFirst)
        {
            query = query.RankedByVote();
        }
        else if (filterSettings.SortMode == WorkshopFilter_SortMode.DateUploadedNewestFirst)
        {
            query = query.RankedByPublicationDate();
        }


        //Filter within item items.
        if (filterSettings.SearchItemType == VTubeStudioSteamWorkshopItemType.Item)
        {
            if (filterSettings.ItemTypeFilter == WorkshopFilter_ItemType.AnimatedOnly)
            {
                query = query.WithTag("Animated");
                // MatchAllTags is needed here for the same reason: the animation tag must hold
                // together with "VTube Studio Item", not instead of it.
                query = query.MatchAllTags(); //Must be combined with MatchAllTags()
            }
            else if (filterSettings.ItemTypeFilter == WorkshopFilter_ItemType.NonAnimatedOnly)
            {
                query = query.WithTag("Not Animated");
                query = query.MatchAllTags(); //Must be combined with MatchAllTags()
            }
            else if (filterSettings.ItemTypeFilter == WorkshopFilter_ItemType.Live2DOnly)
            {
                query = query.WithTag("Live2D Item");
                query = query.MatchAllTags(); //Must be combined with MatchAllTags()
            }
        }


        // We don't want these
        query = query.AllowCachedResponse(0);
      
        // Get all the key/values tags in case we aren't making a tag search
        query = query.WithKeyValueTags(true);

        //Include additional previews.
        query = query.WithAdditionalPreviews(true);

        //Preparation for our loop
        int currentPage = 1;
        bool firstPage = true;
        bool pageEmpty = false;
        //First page
        ResultPage? firstResult = await query.GetPageAsync(currentPage);
        int totalItemsInQuery;
        if (firstResult == null || !firstResult.HasValue)
        {
            totalItemsInQuery = 0;
        }
        else
        {
            totalItemsInQuery = firstResult.Value.TotalCount;
        }
        //Loop
        while (totalItemsInQuery > 0 && currentItemCount < maxItems && !pageEmpty)
        {
            ResultPage? results;
            if (firstPage)
            {
                results = firstResult;
            }
            else
            {
                results = await query.GetPageAsync(currentPage);
            }
            
            firstPage = false;
            currentPage += 1;
            // The loop stops on the first empty or missing page, once 256 items are kept, or at
            // once if the query total is zero.
            pageEmpty = (results == null || !results.HasValue || results.Value.Entries.Count() <= 0);
            if (!pageEmpty)
            {
                foreach (var r in results.Value.Entries)
                {
                    bool reachedMaxItems = currentItemCount >= maxItems;
                    // Entries with no preview image, or that are banned, are skipped and do not
                    // count toward the 256-item limit.
                    bool isNotPreviewSetOrBanned = r.PreviewImageUrl == null || r.PreviewImageUrl.IsNullOrEmptyOrWhitespace() || r.IsBanned;
                    bool previewSetAndNotBanned = !isNotPreviewSetOrBanned;
                    if (!reachedMaxItems && previewSetAndNotBanned)
                    {
                        VTubeStudioSteamWorkshopItem fromResult = fillWorkshopItemFromResult(r);
                        if (fromResult != null)
                        {
                            resultItems.Add(fromResult);
                            currentItemCount += 1; //increment
                        }
                    } 

                    //Send current progress
                    float normalizedProgress = ((float)currentItemCount / (float)totalItemsInQuery).Clamp01();
                    progressCallback(normalizedProgress);
                }
            }
        }

        progressCallback(1);
        await Task.Delay(130);

        doneCallback(resultItems);
    }

    /// <summary>
    /// Fire-and-forget entry point for callers that cannot await. The work is done in the Task
    /// version.
    /// </summary>
    public async void StartQuickDownload(VTubeStudioSteamWorkshopItem steamWorkshopItemToQuickDownload, Action<float> progressCallbackQuickDownload, Action<bool, VTubeStudioSteamWorkshopItem> doneCallbackQuickDownload)
    {
        await startQuickDownloadAsync(steamWorkshopItemToQuickDownload, progressCallbackQuickDownload, doneCallbackQuickDownload);
    }

    private async Task startQuickDownloadAsync(VTubeStudioSteamWorkshopItem steamWorkshopItemToQuickDownload, Action<float> progressCallbackQuickDownload, Action<bool, VTubeStudioSteamWorkshopItem> doneCallbackQuickDownload)
    {
        progressCallbackQuickDownload(0);
        // This shows gradual progress from 0 to 0.19 over about 0.4 seconds before the real
        // download starts reporting.
        for (int i = 0; i < 20; i++)
        {
            await Task.Delay(20);
            progressCallbackQuickDownload(((float)i) / 100.0f);
        }

        // A failed subscribe is only logged, and the download is still attempted. The download
        // result alone decides success.
        if (!steamWorkshopItemToQuickDownload.WorkshopItem.IsSubscribed)
        {
            //First subscribe to it
            bool subscribeSuccess = await steamWorkshopItemToQuickDownload.WorkshopItem.Subscribe();
            if (!subscribeSuccess)
            {
                WorkshopHelper.LogError($"Failed to subscribe to Steam Workshop entry with ID {steamWorkshopItemToQuickDownload.WorkshopItem.Id}");
            }
        }

        await Task.Delay(10);

        bool success = await SteamUGC.DownloadAsync(steamWorkshopItemToQuickDownload.WorkshopItem.Id,
            progressCallbackQuickDownload, 60);

        progressCallbackQuickDownload(1);

        await Task.Delay(280);

        doneCallbackQuickDownload(success, steamWorkshopItemToQuickDownload);
    }

    public async Task DeleteWorkshopItem(PublishedFileId deleteItemSteamWorkshopID, Action startedCallback, Action<float> progressCallback, Action successCallback, Action failureCallback)
    {
        startedCallback();
        progressCallback(0);

        await Task.Delay(60);

        // The delete request is started before the delay and awaited afterward, so 0.5 progress is
        // shown while the request is still running.
        var deleteQuery = SteamUGC.DeleteFileAsync(deleteItemSteamWorkshopID);
        progressCallback(0.5f);
        await Task.Delay(100);
        bool deleted = await deleteQuery;

        progressCallback(1);
        await Task.Delay(250);

        if (deleted)
        {
            successCallback();
        }
        else
        {
            failureCallback();
        }
    }

    public async Task DownloadWorkshopItem(VTubeStudioSteamWorkshopItem steamWorkshopItemToDownload, Action startedCallback, Action<float> progressCallback, Action<VTubeStudioSteamWorkshopItem, bool> successCallback, Action failureCallback)
    {
        startedCallback();
        progressCallback(0);

        await Task.Delay(5);

        if (!steamWorkshopItemToDownload.WorkshopItem.IsSubscribed)
        {
            //First subscribe to it
            bool subscribeSuccess = await steamWorkshopItemToDownload.WorkshopItem.Subscribe();
            if (!subscribeSuccess)
            {
                WorkshopHelper.LogError($"Failed to subscribe to Steam Workshop entry with ID {steamWorkshopItemToDownload.WorkshopItem.Id}");
            }
        }

        await Task.Delay(5);

        bool success = await SteamUGC.DownloadAsync(steamWorkshopItemToDownload.WorkshopItem.Id,
            progressCallback, 60);

        progressCallback(1);

        await Task.Delay(250);

        if (success)
        {
            successCallback(steamWorkshopItemToDownload, false); // false = not random
        }
        else
        {
            failureCallback();
        }
    }

    public async Task DownloadRandomWorkshopItem(WorkshopRandomItemLoaderConfig config, Action<float> randomDownloadProgressCallback, Action<bool, VTubeStudioSteamWorkshopItem> randomDownloadDoneCallback) 
    {
        // The download indicator is switched off on every exit path below. A new return path must
        // do the same.
        WorkshopDownloadIndicator.SetActive(true);
        randomDownloadProgressCallback(0);
        await Task.Delay(15);

        //Prep query
        Query query = Steamworks.Ugc.Query.Items;
        query = query.WithTag("VTube Studio Item");
        if (config.OnlyVerifiedItems)
        {
            query = query.AddRequiredKeyValueTag("maybe_verified", "True");
        }
        query = query.AllowCachedResponse(0);
        query = query.WithKeyValueTags(true);
        query = query.WithAdditionalPreviews(true);

        //Prep values
        int randomPageID = 1;
        int lastPageID = 1;

        ResultPage? page = await query.GetPageAsync(randomPageID);
        int totalItemsInQuery = (page == null || !page.HasValue) ? 0 : page.Value.TotalCount;
        int resultsForCurrentPage = (page == null || !page.HasValue) ? 0 : page.Value.ResultCount;
        
        // Both counts are checked, since a nonzero total can still come with an empty first page.
        if(totalItemsInQuery <= 0 || resultsForCurrentPage <= 0)
        {
            //Query results were empty for some reason
            WorkshopHelper.Log("Random item query returned zero results.");
            WorkshopDownloadIndicator.SetActive(false);
            randomDownloadProgressCallback(1);
            randomDownloadDoneCallback(false, null);
            return;
        }

        // With 50 or fewer results, everything is on page 1, which is already loaded.
        if (totalItemsInQuery > STEAM_WORKSHOP_RESULTS_PER_PAGE) 
        {
            int minId = 1;
            // Page count is the ceiling of total / 50. For example, 120 results give (119 / 50) +
            // 1 = 3 pages, 100 give 2, and 101 give 3. The random page is then drawn from 1 to
            // that count, inclusive.
            lastPageID = (totalItemsInQuery - 1) / STEAM_WORKSHOP_RESULTS_PER_PAGE + 1;
            int maxId = lastPageID;
            randomPageID = RandomHelper.RandomIntInclusive(minId, maxId);
        }
        else
        {
            lastPageID = 1;
            randomPageID = 1;
        }

        // Page 1 is only fetched again when a different page was picked.
        if (randomPageID != 1) 
        {
            //Don't re-ask for page 1 if that one was the first loaded.
            page = await query.GetPageAsync(randomPageID);
            resultsForCurrentPage = (page == null || !page.HasValue) ? 0 : page.Value.ResultCount;
            // The last page can come back empty when the total changed between requests.
            // randomPageID is at least 2 here, so stepping back one page never goes below page 1.
            // The earlier page is not checked again; if it is also empty, the outer else reports
            // zero results.
            if(resultsForCurrentPage <= 0)
            {
                //Load the previous page if the random page doesn't have any results
                randomPageID -= 1;
                page = await query.GetPageAsync(randomPageID);
                resultsForCurrentPage = (page == null || !page.HasValue) ? 0 : page.Value.ResultCount;
            }
        }

        string addPluralS = "(" + lastPageID + " page" + lastPageID.Plural() + ")";
        WorkshopHelper.Log($"Total Steam Workshop results: {totalItemsInQuery} {addPluralS}. Selected random page: {randomPageID}.");

        if (resultsForCurrentPage >= 1)
        {
            // The index is drawn inclusive from 0 to Count - 1, so every entry on the loaded page
            // can be picked and none is out of range.
            int randomId = RandomHelper.RandomIntInclusive(0, page.Value.Entries.Count() - 1);
            // The entries are copied to a list once so the random index can be used on them.
            Item randomWorkshopItem = page.Value.Entries.ToList()[randomId];
            VTubeStudioSteamWorkshopItem randomWorkshopItemVTS = fillWorkshopItemFromResult(randomWorkshopItem);
            if (randomWorkshopItemVTS == null)
            {
                WorkshopHelper.Log("The randomly selected item could not be loaded.");
                WorkshopDownloadIndicator.SetActive(false);
                randomDownloadProgressCallback(1);
                randomDownloadDoneCallback(false, null);
                return;
            }
            randomWorkshopItemVTS.WorkshopItemType = VTubeStudioSteamWorkshopItemType.Item;

            WorkshopHelper.Log($"Selected random item on page: {randomId}. Item info: " +
                $"Name=\"{randomWorkshopItemVTS.WorkshopItem.Title}\", Uploader=\"{randomWorkshopItemVTS.WorkshopItem.Owner}\", " +
                $"Artist=\"{(randomWorkshopItemVTS.Artist != null ? randomWorkshopItemVTS.Artist : "?")}\"." +
                 $"");

            // An entry that has lost its preview image or title is treated as deleted and is not
            // downloaded.
            bool isNotPreviewSetOrNoTitle = (randomWorkshopItemVTS.WorkshopItem.PreviewImageUrl == null || 
                randomWorkshopItemVTS.WorkshopItem.PreviewImageUrl.IsNullOrEmptyOrWhitespace()) || randomWorkshopItemVTS.WorkshopItem.Title == null || 
                randomWorkshopItemVTS.WorkshopItem.Title.IsNullOrEmptyOrWhitespace();




            //Check if the random item has been deleted from the Steam Workshop.
            //If the item does not have a preview image, but its title remains, it means it was deleted.
            if(isNotPreviewSetOrNoTitle)
            {
                WorkshopHelper.Log($"The randomly selected item has recently been deleted (within the last 3 minutes) so it could not be loaded.");
                WorkshopDownloadIndicator.SetActive(false);
                randomDownloadProgressCallback(1);
                randomDownloadDoneCallback(false, null);
                return;
            }
            //Check if the random item has been banned from the Steam Workshop.
            if (randomWorkshopItem.IsBanned) 
            {
                WorkshopHelper.Log($"The randomly selected item has been banned from the Steam Workshop so it could not be loaded.");
                WorkshopDownloadIndicator.SetActive(false);
                randomDownloadProgressCallback(1);
                randomDownloadDoneCallback(false, null);
                return;
            }
            //Check that we're not trying to load a legacy Live2D item. This check should succeed for new Live2D items.
            if(!WorkshopHelper.ALLOW_LIVE2D_ITEMS && (randomWorkshopItemVTS.Live2DItem || randomWorkshopItemVTS.WorkshopItemType == VTubeStudioSteamWorkshopItemType.Model))
            {
                WorkshopHelper.ShowLive2DItemWarning();
                WorkshopDownloadIndicator.SetActive(false);
                randomDownloadProgressCallback(1);
                randomDownloadDoneCallback(false, null);
                return;
            }

            await Task.Delay(10);

            if (!randomWorkshopItem.IsSubscribed)
            {
                //First subscribe to it
                bool subscribeSuccess = await randomWorkshopItem.Subscribe();
                if (!subscribeSuccess)
                {
                    WorkshopHelper.LogError($"Failed to subscribe to Steam Workshop entry with ID {randomWorkshopItem.Id}");
                }
            }

            await Task.Delay(5);

            //Then download item info
            bool success = await SteamUGC.DownloadAsync(randomWorkshopItem.Id, randomDownloadProgressCallback, 60);

            //Finished.
            randomDownloadProgressCallback(1);
            await Task.Delay(15);
            WorkshopDownloadIndicator.SetActive(false);
            if (success)
            {
                randomDownloadDoneCallback(true, randomWorkshopItemVTS);
            }
            else
            {
                randomDownloadDoneCallback(false, null);
            }
        }
        else
        {
            //Query results were empty for some reason
            WorkshopHelper.Log("Random item query returned zero results.");
            WorkshopDownloadIndicator.SetActive(false);
            randomDownloadProgressCallback(1);
            randomDownloadDoneCallback(false, null);
        }
    }

    /// <summary>
    /// Creates a VTubeStudioWorkshopItem item from the found Steam Workshop Item.
    /// </summary>
    private VTubeStudioSteamWorkshopItem fillWorkshopItemFromResult(Item workshopItemResult)
    {
        VTubeStudioSteamWorkshopItem item = new VTubeStudioSteamWorkshopItem();

        bool isNotPreviewSetOrBanned = workshopItemResult.PreviewImageUrl == null || 
            workshopItemResult.PreviewImageUrl.IsNullOrEmptyOrWhitespace() || workshopItemResult.IsBanned;
        bool previewSetAndNotBanned = !isNotPreviewSetOrBanned;

        if (previewSetAndNotBanned)
        {
            // Description
            if (workshopItemResult.Description != null)
            {
                //This string is coming from Steam's servers with only \n as the line return, but when we then set this as
                //the String of Unity Text it will treat \n as a new separate tag.
                string fixedLineReturnDescription = Regex.Replace(workshopItemResult.Description, @"\r\n|\n\r", "\n");
                item.Description = fixedLineReturnDescription;
            }
            else
            {
                item.Description = string.Empty;
            }

            //Set to our new item as a reference
            item.WorkshopItem = workshopItemResult;

            item.IconURL = workshopItemResult.PreviewImageUrl;

            //Items tagged "Crediting Required" mean that the artist wants their model to be promoted by avatar makers who use it.
            item.CreditingRequired = WorkshopHelper.HasTag(workshopItemResult, "Crediting Required");

            //Items tagged as "Animated" will be used differently.
            item.Animated = WorkshopHelper.HasTag(workshopItemResult, "Animated");

            //Items tagged as "Live2D Item" are a new type of item.
            //If WorkshopHelper.ALLOW_LIVE2D_ITEMS == false, then these will return as empty and not be valid as they're a custom type for VTS.
            item.Live2DItem = WorkshopHelper.HasTag(workshopItemResult, "Live2D Item");

            //Verified and official tags
            item.Verified = WorkshopHelper.IsVerified(workshopItemResult.Owner.Id);
            item.Official = WorkshopHelper.IsVerified(workshopItemResult.Owner.Id);


            //The rest is coming from the KeyValueTags list of items.
            if (workshopItemResult.KeyValueTags != null && workshopItemResult.KeyValueTags.Count > 0)
            {
                //Verified/Official tag is still set in case of defiance
                string verifiedKeyValueTag;
                if (workshopItemResult.KeyValueTags.TryGetValue("maybe_verified", out verifiedKeyValueTag))
                {
                    if (verifiedKeyValueTag != null && !verifiedKeyValueTag.IsNullOrEmptyOrWhitespace())
                    {
                        bool isVerifiedKeyValueTagTrue;
                        if (bool.TryParse(verifiedKeyValueTag, out isVerifiedKeyValueTagTrue))
                        {
                            // If the uploader is not VTube Studio's Steam account,
                            // the only two outcomes are null or false.
                            if (!item.Verified)
                            {
                                //If the uploader is not marked as Verified, and the uploader
                                //is trying to claim "VTS Verified" we stop it here.
                                if (isVerifiedKeyValueTagTrue)
                                {
                                    // An uploader who is not recognised as verified but tags the
                                    // entry "maybe_verified" = True is rejected as a whole: null
                                    // is returned instead of an item. ExecuteQuery drops null
                                    // results.
                                    return null;
                                }
                                //Otherwise leave as is.
                            }
                            else
                            {
                                // For a recognised uploader, the tag can only turn the flag off
                                // (True and False gives False). It never turns the flag on.
                                item.Verified = item.Verified && isVerifiedKeyValueTagTrue;
                            }
                        }
                    }
                }

                //Official tag is still set in case of defiance
                string officialKeyValueTag;
                if (workshopItemResult.KeyValueTags.TryGetValue("maybe_official", out officialKeyValueTag))
                {
                    if (officialKeyValueTag != null && !officialKeyValueTag.IsNullOrEmptyOrWhitespace())
                    {
                        bool isOfficialKeyValueTagTrue;
                        if (bool.TryParse(officialKeyValueTag, out isOfficialKeyValueTagTrue))
                        {
                            // If the uploader is not VTube Studio's Steam account,
                            // the only two outcomes are null or false.
                            if (!item.Official)
                            {
                                //If the uploader is not marked as Official, and the uploader
                                //is trying to claim "VTS Official" we stop it here.
                                if (isOfficialKeyValueTagTrue)
                                {
                                    // The same applies to "maybe_official": a false claim from an
                                    // uploader not recognised as official returns null.
                                    return null;
                                }
                                //Otherwise leave as is.
                            }
                            else
                            {
                                item.Official = item.Official && isOfficialKeyValueTagTrue;
                            }
                        }
                    }
                }

                //Artist
                string artistKeyValueTag;
                bool artistKeyFound = workshopItemResult.KeyValueTags.TryGetValue("artist", out artistKeyValueTag);
                if (artistKeyFound)
                {
                    if (artistKeyValueTag != null && !artistKeyValueTag.IsNullOrEmptyOrWhitespace())
                    {
                        item.Artist = artistKeyValueTag.Trim();
                        item.ArtistOriginal = item.Artist;
                        //Check if a twitter link is written
                        Tuple<bool, string> artistTwitterResult = StringHelper.GetTwitterNameFromURL(item.Artist);
                        // A profile link written as the artist name is shown as "@name".
                        // ArtistOriginal keeps the text exactly as it was entered.
                        if(artistTwitterResult.Item1)
                        {
                            item.Artist = "@" + artistTwitterResult.Item2;
                            item.ArtistIsTwitter = true;
                        }
                    }
                }

                //Modeler/rigger
                string modelerKeyValueTag;
                bool modelerKeyFound = workshopItemResult.KeyValueTags.TryGetValue("rigger", out modelerKeyValueTag);
                if (modelerKeyFound)
                {
                    if (modelerKeyValueTag != null && !modelerKeyValueTag.IsNullOrEmptyOrWhitespace())
                    {
                        item.Modeler = modelerKeyValueTag.Trim();
                        item.ModelerOriginal = item.Modeler;
                        //Check if a twitter link is written
                        Tuple<bool, string> modelerTwitterResult = StringHelper.GetTwitterNameFromURL(item.Modeler);
                        if (modelerTwitterResult.Item1)
                        {
                            item.Modeler = "@" + modelerTwitterResult.Item2;
                            item.ModelerIsTwitter = true;
                        }
                    }
                }

                // File size
                string fileSizeKeyValueTag;
                if (workshopItemResult.KeyValueTags.TryGetValue("total_size", out fileSizeKeyValueTag))
                {
                    if (fileSizeKeyValueTag != null && !fileSizeKeyValueTag.IsNullOrEmptyOrWhitespace())
                    {
                        try 
                        {
                            long fileBytesValue;
                            // The size is capped at 16 GiB, which is 17,179,869,184 bytes. Zero or
                            // negative values become 1, so any parsed value counts as a known
                            // size. -1 is kept to mean unknown or unreadable.
                            long fileBytesMax = 16L * (1024L * 1024L * 1024L); 
                            if (long.TryParse(fileSizeKeyValueTag, out fileBytesValue)) 
                            {
                                if (fileBytesValue <= 0) 
                                {
                                    fileBytesValue = 1L;
                                }
                                else if (fileBytesValue >= fileBytesMax) 
                                {
                                    fileBytesValue = fileBytesMax; 
                                }

                                item.FileSizeBytes = fileBytesValue;
                            } 
                            else 
                            {
                                item.FileSizeBytes = -1;
                            }
                        }
                        catch
                        {
                            item.FileSizeBytes = -1;
                        }
                    }
                    else
                    {
                        item.FileSizeBytes = -1;
                    }
                }
                else
                {
                    item.FileSizeBytes = -1;
                }

                // FPS value
                string fpsKeyValueTag;
                bool fpsAvailableKey = workshopItemResult.KeyValueTags.TryGetValue("animated_item_fps", out fpsKeyValueTag);
                // -1 marks an item with no readable frame rate, and it stays -1 unless the tag
                // parses as a float.
                item.FPS = -1;
                if (fpsAvailableKey)
                {
                    if (fpsKeyValueTag != null && !fpsKeyValueTag.IsNullOrEmptyOrWhitespace())
                    {
                        try
                        {
                            float fpsValue;
                            if (float.TryParse(fpsKeyValueTag, out fpsValue))
                            {
                                item.FPS = fpsValue;
                            }
                        }
                        catch 
                        {
                            //Don't do anything
                        }
                    }
                }

                //Check the special case where both the artist and modeler refer to the same person.
                if (artistKeyFound && item.Artist != null && modelerKeyFound != false && item.Modeler != null)
                {
                    // Artist and modeler are compared trimmed and case-insensitively. For example,
                    // "Mika" and " mika " give credits of "Mika" alone, while different names are
                    // joined as "Artist / Modeler".
                    if (StringHelper.TrimAndLower(item.Artist).Equals(StringHelper.TrimAndLower(item.Modeler), StringComparison.InvariantCultureIgnoreCase))
                    {
                        item.Credits = item.Artist;
                    }
                    else
                    {
                        item.Credits = item.Artist + " / " + item.Modeler;
                    }
                }
                //If only artist is set
                else if (artistKeyFound && item.Artist != null)
                {
                    item.Credits = item.Artist;
                }
                //If only modeler is set
                else if (modelerKeyFound && item.Modeler != null)
                {
                    item.Credits = item.Modeler;
                }
                //Otherwise, no info found
                else
                {
                    // Only entries that have key/value tags get a Credits value. When none of the
                    // names is present, the text "Unknown" is used.
                    item.Credits = "Unknown";
                }
            }

            //Let's capture the additional previews as well.
            if (workshopItemResult.AdditionalPreviews != null && workshopItemResult.AdditionalPreviews.Count() > 0)
            {
                foreach (var preview in workshopItemResult.AdditionalPreviews)
                {
                    //Note: We don't support YouTube Previews in VTube Studio (SteamWorkshopPreviewType.YouTubeVideo), so we don't add those!
                    if (preview.ItemPreviewType == ItemPreviewType.Image && StringHelper.EndsWithAny(StringComparison.CurrentCultureIgnoreCase, true,
                            preview.OriginalFileName, new string[] { ".jpg", ".jpeg", ".png" }))
                    {
                        item.AdditionalPreviews.Add(preview.UrlOrVideoID);
                        item.AdditionalPreviewCount++;
                    }
                }
            }
        }

        // Return the item
        return item;
    }

    /// <summary>
    /// Fire-and-forget wrapper around GetInfo for callers that cannot await.
    /// </summary>
    public async void GetInfoAsync(ulong workshopItemID, Action startedCallback, Action<ulong, VTubeStudioSteamWorkshopItem> doneCallback)
    {
        await GetInfo(workshopItemID, startedCallback, doneCallback);
    }

    public async Task GetInfo(ulong workshopItemID, Action startedCallback, Action<ulong, VTubeStudioSteamWorkshopItem> doneCallback)
    {
        startedCallback();
        await Task.Delay(3);

        VTubeStudioSteamWorkshopItem resultItem = null;

        PublishedFileId steamWorkshopItemID = new PublishedFileId { Value = workshopItemID };

        Query query = Steamworks.Ugc.Query.Items;

        query = query.WithFileId(steamWorkshopItemID);

        query = query.AllowCachedResponse(0);
        query = query.WithKeyValueTags(true);

        ResultPage? results = await query.GetPageAsync(1);

        int totalItems = (results == null || !results.HasValue) ? 0 : results.Value.TotalCount;
        int currentResult = (results == null || !results.HasValue) ? 0 : results.Value.Entries.Count();

        if (totalItems > 0 && currentResult > 0)
        {
            Item firstResult = results.Value.Entries.First();
            // Entries without a preview image are not converted, and the callback then receives
            // null for this ID.
            bool isNotPreviewSet = firstResult.PreviewImageUrl == null || firstResult.PreviewImageUrl.IsNullOrEmptyOrWhitespace();
            if (!isNotPreviewSet)
            {
                resultItem = fillWorkshopItemFromResult(firstResult);
            }
        }

        await Task.Delay(16);

        // The requested ID is always passed back, even when no entry was found, so callers can
        // match each answer to its request.
        doneCallback(workshopItemID, resultItem);
    }
}
