/*
 * Moves asset files between the local disk and a remote bucket over HTTP. An upload runs collect,
 * compress, encrypt, check, upload and cleanup in that order. A download runs download, and then
 * decrypt, decompress and cleanupDownload only when every file arrived. The steps share the
 * instance fields shareRequest, downloadRequest and result, so one instance carries one request at
 * a time and a new call replaces the previous request. Transfers use a throttled HttpClient stream
 * when the user's rate limit is on and a plain UnityWebRequest otherwise, and both write the
 * volatile progress fields that GetProgress reads. Upload, Download and Delete return at once and
 * finish in async void methods; callbacks deliver the result, and Cancel can stop a running
 * upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

using Amazon.Runtime;

using InfoWindowNamespace;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Derives from VNetShare. Its activeShareRequests and activeDownloadRequests lists, its
/// SetUploadActive and SetDownloadActive methods and its activeUploads and activeDownloads counters
/// register this instance while a pipeline runs and feed GetProgress.
/// </summary>
public class VNetShare_AmazonS3 : VNetShare
{
    /// <summary>
    /// Set by Download even when the request is then rejected. Read by every download step and by
    /// IsForInCurrentSession.
    /// </summary>
    private VNetAssetDownloadRequest downloadRequest;
    /// <summary>
    /// Set by Upload before validation, so even a rejected request replaces the previous one. Every
    /// upload step reads it.
    /// </summary>
    private VNetAssetShareRequest shareRequest;
    /// <summary>
    /// Set by Delete. The delete step clears it once a request with a non-empty asset list has been
    /// sent.
    /// </summary>
    private VNetAssetDeleteRequest deleteRequest;
    /// <summary>
    /// Upload builds a new result object. Download reuses the request's DownloadedAsset object, so
    /// data that the download steps write into that asset's files is what the download callback
    /// receives.
    /// </summary>
    private VNetAssetShareResult result;

    /// <summary>
    /// Created per file only on the rate-limited upload path, so that Cancel can trigger it. Upload
    /// sets it back to null after the file loop.
    /// </summary>
    private CancellationTokenSource uploadCancellationToken;
    /// <summary>
    /// Holds the UnityWebRequest of the file now uploading without a rate limit, so that Cancel can
    /// abort it. Upload clears it after the file loop.
    /// </summary>
    private UnityWebRequest         uploadCloudflareR2Request;

    /// <summary>
    /// Buffer size passed to StreamContent for throttled uploads, so the throttled stream is read
    /// at most 1024 bytes at a time.
    /// </summary>
    private int RATE_LIMITING_UPLOAD_BUFFER_SIZE_BYTES = 1*1024;
    /// <summary>
    /// Buffer size for CopyToAsync from the throttled download stream: 1024 bytes per read.
    /// </summary>
    private int RATE_LIMITING_DOWNLOAD_BUFFER_SIZE_BYTES = 1*1024;
    private int RATE_LIMITING_EXTRA_BYTES = 2048; // Needed to make actual transfer rate line up with limit.

    /// <summary>
    /// Static, so it is shared by all instances for the life of the process. An asset ID, or the
    /// "&lt;INVALID-ASSET&gt;" key, is added once after a file with a full path of 255 or more
    /// characters failed to read. The path-length warning window therefore appears only the first
    /// time for each key.
    /// </summary>
    private static List<string> assetsWithFailedUpload_PathTooLong = new List<string>();

    /// <summary>
    /// True only while FakeDownload calls Upload. It makes Upload fill in result without starting
    /// the upload pipeline.
    /// </summary>
    private bool isFake;

    // Progress

    private volatile bool progressInitialized;
    /// <summary>
    /// The progress fields are volatile because logUploadDownloadProgress writes them from the
    /// transfer loops' continuations while GetProgress may read them elsewhere. progressInitialized
    /// only ever becomes true, on the first report.
    /// </summary>
    private volatile bool isUpload;
    private volatile int totalKilobytes;
    private volatile int processedKilobytes;
    private volatile float processedPercent;

    /// <summary>
    /// Counts only 200 OK and 201 Created as success, and treats a null response as failure. It
    /// takes AWS SDK response objects. The transfers in this class test
    /// HttpResponseMessage.IsSuccessStatusCode or UnityWebRequest.result instead.
    /// </summary>
    private bool httpSuccess(AmazonWebServiceResponse httpResponse)
    {
        return httpResponse != null && (httpResponse.HttpStatusCode == System.Net.HttpStatusCode.OK || httpResponse.HttpStatusCode == System.Net.HttpStatusCode.Created);
    }

    /// <summary>
    /// Turns byte counts into a 0..1 fraction, logs it now and then, and stores it for GetProgress.
    /// A logCounter of 5, 15, 25 and so on writes a log line, which is about once a second at the
    /// callers' 100 ms polling, the first after half a second. -1 forces a line when a file
    /// finishes. Example: 512 KB processed of 2048 KB gives 0.25, logged as 25%.
    /// </summary>
    private void logUploadDownloadProgress(int logCounter, bool progressIsForUpload, VNetAssetFile file, long processedSoFar, long totalToProcess)
    {
        float progress01;

        // A zero total would divide by zero, so progress is reported as 0 instead.
        if(totalToProcess == 0)
        {
            progress01 = 0f;
        }
        else
        {
            // The division runs in double to keep precision for large byte counts before the float
            // cast. Clamping keeps the fraction at 1 even if processed bytes exceed the total.
            progress01 = MathExtensions.Clamp01((float)(processedSoFar / (double)totalToProcess));
        }

        if(VNet.DETAILED_LOG == true)
        {
            // 5 modulo 10 and not 0, so a transfer that ends within the first half second logs
            // nothing from polling; the -1 call still logs its end.
            if(logCounter % 10 == 5 || logCounter == -1)
            {
                string updateTypeText = "upload";
                if(progressIsForUpload == false)
                {
                    updateTypeText = "download";
                }

                Debug.Log(string.Format("{0} Asset file {1} progress: {2}%   [\"{3}\"]",
                    VNet.LOG_PREFIX,
                    updateTypeText,
                    MathExtensions.ClampBetween(Mathf.RoundToInt(MathExtensions.Clamp01(progress01) * 100f), 0, 100),
                    file.RelativeFilePath)
                );
            }
        }

        // Whichever transfer reported last decides whether GetProgress shows upload or download
        // figures.
        this.isUpload = progressIsForUpload;

        // The total never drops below 1 KB, even for an empty transfer. Both kilobyte values are
        // truncated to int after conversion.
        totalKilobytes = (int)MathExtensions.ClampBetween(ByteHelper.BytesToKilobytes(totalToProcess), 1f, float.MaxValue);
        processedKilobytes = (int)MathExtensions.ClampBetween(ByteHelper.BytesToKilobytes(processedSoFar), 0f, float.MaxValue);
        processedPercent = progress01;

        // GetProgress marks its snapshot valid from the first report onward.
        progressInitialized = true;
    }

    // Progress.

    public override VNetAssetUploadDownloadProgress GetProgress()
    {
        // Copies the latest reported values. Each field is read on its own, with no lock.
        // TotalActive takes the base class's upload or download counter, depending on which kind
        // of transfer reported last.
        VNetAssetUploadDownloadProgress progress = new VNetAssetUploadDownloadProgress();
        progress.DoneKilobytes = processedKilobytes;
        progress.TotalKilobytes = totalKilobytes;
        progress.IsUpload = isUpload;
        progress.ProgressPercent = processedPercent;
        progress.IsValid = progressInitialized;
        progress.TotalActive = isUpload ? activeUploads : activeDownloads;
        return progress;
    }

    // Session Info

    public override bool IsForInCurrentSession(string assetIDToCheck, VNetAssetType assetTypeToCheck)
    {
        // A null ID never matches.
        if(assetIDToCheck == null)
        {
            return false;
        }

        // An upload request that has an ID takes priority. When it is present, the download
        // request is not looked at, even if the upload does not match.
        if(shareRequest != null && shareRequest.AssetID != null)
        {
            // Matches only when the ID (compared with the invariant culture), the asset type and
            // the session all agree.
            return shareRequest.AssetID.Equals(assetIDToCheck, StringComparison.InvariantCulture) && shareRequest.AssetType.Equals(assetTypeToCheck) && CollabState.Instance().IsCurrentSession(shareRequest.SessionID);
        }

        // Otherwise checks the asset being downloaded, testing each link for null before
        // comparing.
        return downloadRequest != null && downloadRequest.DownloadedAsset != null &&
            downloadRequest.DownloadedAsset.AssetID != null && downloadRequest.DownloadedAsset.AssetID.Equals(assetIDToCheck, StringComparison.InvariantCulture) && downloadRequest.DownloadedAsset.AssetType.Equals(assetTypeToCheck) && CollabState.Instance().IsCurrentSession(downloadRequest.DownloadedAsset.SessionID);
    }

    // Fake.

    public VNetAssetShareResult FakeDownload(VNetAssetShareRequest testShareRequest)
    {
        // Runs only the collect step on a share request and returns the collected files as if they
        // had been downloaded. The caller blocks until all files have been read from disk.
        Debug.Log(string.Format("{0} Starting fake download for \"{1}\".", VNet.LOG_PREFIX, testShareRequest.AssetID));

        // isFake makes Upload set up shareRequest and result without launching
        // executeShareRequest. It is reset straight after, so later uploads run the full pipeline.
        isFake = true;
        bool success = Upload(testShareRequest);
        isFake = false;

        // collect runs on the thread pool and GetResult blocks until it finishes, so the file list
        // is complete before it is copied. Compress, encrypt and upload never run for a fake
        // download.
        Task.Run(() => collect()).GetAwaiter().GetResult();

        // The collected files, with raw content read from local disk, go into the result only when
        // Upload accepted the request.
        if(success == true)
        {
            foreach(VNetAssetFile file in shareRequest.Files)
            {
                result.Files.Add(file);
            }
        }

        // Success reflects only whether Upload accepted the request, not whether any file could be
        // read.
        result.Success = success;

        return result;
    }

    // Upload.

    public override bool Upload(VNetAssetShareRequest newShareRequest)
    {
        // Stores the request before validating it. Returns true as soon as the pipeline starts;
        // the outcome arrives later through ShareDoneCallback.
        shareRequest = newShareRequest;
        if(shareRequest == null || !shareRequest.IsValid())
        {
            return false;
        }

        Debug.Log(string.Format("{0} Triggered upload for asset ({1}): \"{2}\".", VNet.LOG_PREFIX, shareRequest.AssetType, shareRequest.AssetName));

        // A new result for each upload. Owner and FileOwner both take the sharer's SteamID. Files
        // starts empty, and upload adds each file once it has transferred.
        result = new VNetAssetShareResult();
        result.AssetID = shareRequest.AssetID;
        result.AssetType = shareRequest.AssetType;
        result.AssetLoadID = shareRequest.AssetLoadID;
        result.AssetRegion = shareRequest.AssetRegion;
        result.AssetName = shareRequest.AssetName;
        result.Owner = shareRequest.SteamID;
        result.FileOwner = shareRequest.SteamID;
        result.SessionID = shareRequest.SessionID;
        result.Files = new List<VNetAssetFile>();

        if(isFake == false)
        {
            // executeShareRequest is async void, so Upload returns before any file is read.
            executeShareRequest();
        }

        return true;
    }

    /// <summary>
    /// Runs the upload steps strictly in sequence. Check and upload read FileContentEncrypted, so
    /// they must follow encrypt. Cleanup still runs when check marked the upload invalid or the
    /// upload failed, because upload only returns early in those cases.
    /// </summary>
    private async void executeShareRequest()
    {
        try
        {
            // Registers this instance while the pipeline runs. The finally block removes it and
            // always calls the callback, also when a step throws.
            activeShareRequests.Add(this);
            SetUploadActive(true);

            #pragma warning disable CS4014
            // Each step awaits the one before it, so compress sees the full list built by collect,
            // and the progress fields change only during upload.
            await collect();
            await compress();
            await encrypt();
            await check();
            await upload();
            await cleanup();
            #pragma warning restore CS4014
        }
        finally
        {
            SetUploadActive(false);
            activeShareRequests.Remove(this);
            // Called last, after the instance is unregistered. If a step threw, the callback still
            // gets result as far as it got. result.Success is assigned only at the end of upload.
            shareRequest.ShareDoneCallback.Invoke(result);
        }
    }

    /// <summary>
    /// Builds shareRequest.Files from disk according to asset type. Models and Live2D items walk
    /// the whole folder through several filters. Image and GIF items add one file, and
    /// animation-folder items add the textures that SceneItem lists. Each added file is read into
    /// FileContentRaw and given a file ID, which upload later turns into its bucket key.
    /// </summary>
    private async Task collect()
    {
        // For models the full path is a folder (or a .vtube.json file, as noted below), for
        // single-file items it is the file itself, and for animation folders it is the folder
        // whose textures are listed.
        string inputFile = shareRequest.FullFilePath;

        if(shareRequest.AssetType == VNetAssetType.VTubeStudioModel || shareRequest.AssetType == VNetAssetType.Item_Live2D)
        {
            string modelFolderFullPath = inputFile; // For a .vtube.json, is a file, but for export folders, will be a folder.
            // A recursive listing with the "*" pattern, so every file under the folder is
            // considered and then filtered below.
            string[] filePathsFullList = IOHelper.GetFilesWithExtensionInFolder(modelFolderFullPath, "*", true);

            foreach(string fileFullPath in filePathsFullList)
            {
                // The filters below work on the path relative to the model folder, not on the full
                // path.
                string assetFileNameWithPathRelative = IOHelper.MakeRelativePath(modelFolderFullPath, fileFullPath);

                bool isValidForVNet = VNetHelper.IsAllowedFileForVNet(assetFileNameWithPathRelative);
                // From here on isModelSourceFile works as an exclusion flag. Any file with it set
                // is not uploaded, whatever the reason it was set.
                bool isModelSourceFile = isValidForVNet && VNetHelper.IsModelSourceFile(assetFileNameWithPathRelative);
                // Sound files get a sound ID and an MD5 registration below; other files skip both.
                bool isSoundFile = isValidForVNet && SoundDatabase.IsSoundFile(assetFileNameWithPathRelative);

                string vtubeJsonModelFolderPath = null;
                // Only the model's own JSON file records its folder, normalized and lowercased,
                // for the placeholder replacement further down.
                if(VNetHelper.IsVTSModelFile(fileFullPath))
                {
                    vtubeJsonModelFolderPath = IOHelper.NormalizeAndLowercasePath(System.IO.Path.GetDirectoryName(fileFullPath));
                }

                bool isLive2DItem = shareRequest.AssetType == VNetAssetType.Item_Live2D;

                // For models, but not for Live2D items, expression and animation files are
                // excluded as well.
                if(isValidForVNet == true && isModelSourceFile == false && isLive2DItem == false)
                {
                    if(VNetHelper.IsExpressionFile(assetFileNameWithPathRelative) || VNetHelper.IsAnimationFile(assetFileNameWithPathRelative))
                    {
                        isModelSourceFile = true;
                    }
                }

                // PNG and JPG files that cannot be Live2D textures are excluded, for models and
                // Live2D items alike. The flag is reused here only to skip them.
                if(isValidForVNet == true && VNetHelper.IsPngOrJpgImageFile(assetFileNameWithPathRelative) == true)
                {
                    if(VNetHelper.CouldPotentiallyBeLive2DTexture(assetFileNameWithPathRelative) == false)
                    {
                        if(VNet.DETAILED_LOG == true) { Debug.Log(string.Format("{0} Skipping non-required image file: {1}", VNet.LOG_PREFIX, assetFileNameWithPathRelative)); }

                        isModelSourceFile = true;
                    }
                }

                if(isValidForVNet == true && isModelSourceFile == false)
                {
                    // Normalized after filtering, so only the stored path changes, not the path
                    // the filters tested.
                    assetFileNameWithPathRelative = StringHelper.NormalizeSlashes(assetFileNameWithPathRelative);

                    if(VNet.DETAILED_LOG == true) { Debug.Log(string.Format("{0} Marking file for upload: {1}", VNet.LOG_PREFIX, assetFileNameWithPathRelative)); }

                    VNetAssetFile uploadFile = new VNetAssetFile();
                    uploadFile.FullFilePath = fileFullPath;
                    uploadFile.RelativeFilePath = assetFileNameWithPathRelative;
                    // A sound ID is looked up only for sound files on platforms that support
                    // sound. Otherwise the no-sound constant is stored.
                    uploadFile.SoundID = (isSoundFile == true && PlatformHelper.SupportsSound == true) ?
                        SoundDatabase.GetVNetSoundIDForFileAtPath(fileFullPath) : SoundConstants.NO_VNET_SOUND_ID;

                    // Reads the bytes into FileContentRaw. The null check further down handles a
                    // failed read.
                    uploadFile.ReadFromDiskLocal();

                    // The file ID is generated before the placeholder below is replaced.
                    uploadFile.GenerateFileID();

                    // The last occurrence of the placeholder is replaced with the folder path.
                    // Example: a placeholder found at index 40 keeps characters 0 to 39, inserts
                    // the path, and continues after the placeholder's length. Earlier occurrences
                    // stay as they are, and a missing placeholder leaves the content unchanged.
                    if(vtubeJsonModelFolderPath != null && uploadFile.FileContentRaw != null)
                    {
                        string modelBasePathPlaceholder = "<VTS_MODEL_BASE_PATH_PLACEHOLDER>";
                        string vtsFileContent = System.Text.Encoding.UTF8.GetString(uploadFile.FileContentRaw);
                        int placeHolderIndex = vtsFileContent.LastIndexOf(modelBasePathPlaceholder, StringComparison.InvariantCulture);

                        if(placeHolderIndex >= 0)
                        {
                            vtsFileContent = vtsFileContent.Substring(0, placeHolderIndex) + vtubeJsonModelFolderPath + vtsFileContent.Substring(placeHolderIndex + modelBasePathPlaceholder.Length);
                        
                            // Re-encoded as UTF-8 and written back to FileContentRaw, so the later
                            // steps work on the replaced text.
                            uploadFile.FileContentRaw = System.Text.Encoding.UTF8.GetBytes(vtsFileContent);

                            Debug.Log(string.Format("{0} [Info] Set model folder path before upload (index {1}).", VNet.LOG_PREFIX, placeHolderIndex));
                        }
                        else
                        {
                            Debug.Log(string.Format("{0} [Info] Could not find model folder placeholder in .vtube.json file. Ignoring.", VNet.LOG_PREFIX));
                        }
                    }

                    // Sound stuff

                    if(isSoundFile == true)
                    {
                        // MD5 over the raw content, registered with the sound database under the
                        // full path. A null hash only logs an error; if the content was read, the
                        // file is still uploaded.
                        byte[] soundFileIDHashBytes = await HashHelper.HashAsync(uploadFile.FileContentRaw, HashAlgorithmName.MD5);
                        if(soundFileIDHashBytes == null)
                        {
                            Debug.LogError(string.Format("{0} Failed to compute ID hash for sound file: {1}.", VNet.LOG_PREFIX, fileFullPath));
                        }
                        else
                        {
                            SoundDatabase.Instance().RegisterSoundHash(fileFullPath, soundFileIDHashBytes);

                            if(VNet.DETAILED_LOG == true) { Debug.Log(string.Format("{0} Calculated sound file ID hash: {1}. File: {2}", VNet.LOG_PREFIX, ByteHelper.HexStringFromByteArray(soundFileIDHashBytes), fileFullPath)); }
                        }
                    }

                    // Files that could not be read are logged and skipped, not added, and
                    // collection goes on with the rest.
                    if(uploadFile.FileContentRaw == null)
                    {
                        Debug.LogError(string.Format("{0} File could not be read and will be skipped: {1}", VNet.LOG_PREFIX, assetFileNameWithPathRelative));

                        int filePathLength = uploadFile.FullFilePath == null ? 0 : uploadFile.FullFilePath.Length;
                        // A full path of 255 or more characters is reported as the likely cause,
                        // in the log every time and to the user once per asset ID.
                        int maxFilePathLength = 255;
                        if(filePathLength >= maxFilePathLength)
                        {
                            Debug.LogError(string.Format("{0} Full file path length was {1} characters. This may be too long so this is likely why reading the file failed.", VNet.LOG_PREFIX, filePathLength));

                            // All assets with a null ID share one key, so together they show the
                            // window only once.
                            string invalidAssetLoadID = shareRequest.AssetID == null ? "<INVALID-ASSET>" : shareRequest.AssetID;
                            if(assetsWithFailedUpload_PathTooLong.Contains(invalidAssetLoadID) == false)
                            {
                                assetsWithFailedUpload_PathTooLong.Add(invalidAssetLoadID);

                                // The window text joins three localized strings: the failed file's
                                // relative path, the path length against the limit, and a note
                                // that the message appears once per model.
                                string failedBigWarning = string.Format(L.GetString("coll_warning_failed_upload"), StringHelper.GetInQuotes(StringHelper.EmphasisNonBold(assetFileNameWithPathRelative))) + "\n\n" +
                                    string.Format(L.GetString("m_warning_file_path_len_max"), StringHelper.EmphasisNonBold(filePathLength), StringHelper.EmphasisNonBold(maxFilePathLength)) + "\n\n" +
                                    L.GetString("m_error_shown_once_for_model");
                                InfoWindow.Instance().ShowInfo(failedBigWarning, null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
                            }
                        }
                    }
                    else
                    {
                        // Only files whose content was read reach the upload list.
                        shareRequest.Files.Add(uploadFile);
                    }
                }
            }
        }
        else if(shareRequest.AssetType == VNetAssetType.Item_Image || shareRequest.AssetType == VNetAssetType.Item_GIF)
        {
            string itemFileNameWithPathRelative = shareRequest.AssetLoadID; // eg. "image.png"

            VNetAssetFile uploadFile = new VNetAssetFile();
            uploadFile.FullFilePath = inputFile;
            // The relative path for a single-file item is the asset load ID, not a path computed
            // from the folder.
            uploadFile.RelativeFilePath = itemFileNameWithPathRelative;
            uploadFile.ReadFromDiskLocal();
            uploadFile.GenerateFileID();

            shareRequest.Files.Add(uploadFile);

            if(VNet.DETAILED_LOG == true) { Debug.Log(string.Format("{0} Marking item file for upload: {1}", VNet.LOG_PREFIX, inputFile)); }
        }
        else if(shareRequest.AssetType == VNetAssetType.Item_AnimFolder)
        {
            string itemFolderPath = IOHelper.GetItemFolderPath();
            // Texture paths come from SceneItem for the animation folder. Each one is made
            // relative to the folder itself, as in the example on the next line, before being read
            // and given an ID.
            List<string> textureNamesFullPaths = SceneItem.GetTextureNamesForItemWithProperties(inputFile, ItemAssetType.AnimationFolder, true, false);

            foreach(string textureFileFullPath in textureNamesFullPaths)
            {
                string assetFileNameWithPathRelative = IOHelper.MakeRelativePath(inputFile, textureFileFullPath); // eg. "anim_1/image.png"
                assetFileNameWithPathRelative = StringHelper.NormalizeSlashes(assetFileNameWithPathRelative);

                if(VNet.DETAILED_LOG == true) { Debug.Log(string.Format("{0} Marking file for upload: {1}", VNet.LOG_PREFIX, assetFileNameWithPathRelative)); }

                VNetAssetFile uploadFile = new VNetAssetFile();
                uploadFile.FullFilePath = textureFileFullPath;
                uploadFile.RelativeFilePath = assetFileNameWithPathRelative;
                uploadFile.ReadFromDiskLocal();
                uploadFile.GenerateFileID();

                shareRequest.Files.Add(uploadFile);
            }
        }
    }

    /// <summary>
    /// Compresses each file one after another, awaiting each before the next, with the compressor
    /// carried by the request.
    /// </summary>
    private async Task compress()
    {
        int fileCount = shareRequest.Files.Count;
        Debug.Log(string.Format("{0} Running async compression for {1} file{2}.", VNet.LOG_PREFIX, fileCount, StringHelper.Plural(fileCount)));

        foreach(VNetAssetFile file in shareRequest.Files)
        {
            await shareRequest.AssetCompressor.CompressAsync(file);
        }
    }

    /// <summary>
    /// Encrypts each file in turn with the request's encryptor. Check reads
    /// FileContentEncrypted.Length afterwards, so this step must finish first.
    /// </summary>
    private async Task encrypt()
    {
        int fileCount = shareRequest.Files.Count;
        Debug.Log(string.Format("{0} Running async encryption for {1} file{2}.", VNet.LOG_PREFIX, fileCount, StringHelper.Plural(fileCount)));

        foreach(VNetAssetFile file in shareRequest.Files)
        {
            await shareRequest.AssetEncryptor.EncryptAsync(file);
        }
    }

    /// <summary>
    /// Enforces three limits on the encrypted sizes: a total above 320.1 MB, more than 150 files,
    /// or one file above 95.1 MB. Each limit that is broken bans the asset temporarily, may show a
    /// window, and sets UploadInvalid, after which upload does nothing. All three checks run even
    /// after one has failed.
    /// </summary>
    private async Task check()
    {
        int maxUploadMB = 320;
        int maxSingleFileUploadMB = 95;
        int maxFileCount = 150;

        int fileCount = shareRequest.Files.Count;
        Debug.Log(string.Format("{0} Verifying {1} file{2} before upload.", VNet.LOG_PREFIX, fileCount, StringHelper.Plural(fileCount)));

        double uploadTotalSizeMB = 0.0;
        double singleFileBiggestSizeMB = 0.0;

        foreach(VNetAssetFile file in shareRequest.Files)
        {
            // Sizes come from the encrypted bytes, which are the bytes that will actually be sent.
            double compressedEncryptedFileSizeMB = ByteHelper.BytesToMegabytes(file.FileContentEncrypted.Length);

            uploadTotalSizeMB += compressedEncryptedFileSizeMB;

            if(compressedEncryptedFileSizeMB > singleFileBiggestSizeMB)
            {
                singleFileBiggestSizeMB = compressedEncryptedFileSizeMB;
            }
        }

        // Rounded for display only: 12.4 MB becomes 12.901 and truncates to 12, and 12.5 MB
        // becomes 13.001 and gives 13. The limit checks below use the unrounded values.
        int uploadTotalSizeMBAsInteger = (int)(uploadTotalSizeMB + 0.501f);
        int singleFileBiggestSizeMBAsInteger = (int)(singleFileBiggestSizeMB + 0.501f);

        string assetNameString = shareRequest.AssetName;
        // The ban key is an MD5 of asset ID, full path and type, so the same asset from the same
        // path always maps to the same key, while the window shows the readable name.
        string assetNameForBanTracking = HashHelper.ComputeMD5Hash(shareRequest.AssetID + "_" + shareRequest.FullFilePath + "_" + shareRequest.AssetType.ToString());

        // The 0.1 MB margin means a total of exactly 320 MB, or anything up to 320.1 MB, still
        // passes.
        if(uploadTotalSizeMB > (maxUploadMB + 0.1f))
        {
            VNetTempBannedAssets.TemporarilyBan(assetNameForBanTracking);
            // The window and the error log appear only when AttemptedFailedUploadBefore returns
            // false. The ban and UploadInvalid apply either way.
            if(!VNetShare.AttemptedFailedUploadBefore(assetNameForBanTracking))
            {
                // All three windows use the same two texts, filled with the count, total and
                // largest-file figures against their limits, so the user sees every figure
                // whichever limit failed.
                string failedBigWarning = String.Format(L.GetString("coll_upload_failed_too_big"), assetNameString, fileCount, maxFileCount, uploadTotalSizeMBAsInteger, maxUploadMB) + "\n\n" + String.Format(L.GetString("coll_upload_failed_m_size"), singleFileBiggestSizeMBAsInteger, maxSingleFileUploadMB);
                InfoWindow.Instance().ShowInfo(failedBigWarning, null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");

                Debug.LogError(string.Format("{0} Did not upload item or model \"{1}\". Reason: Total size ({2} MB) is bigger than allowed maximum ({3} MB).", VNet.LOG_PREFIX, assetNameString, uploadTotalSizeMBAsInteger, maxUploadMB));
            }
            shareRequest.UploadInvalid = true;
        }

        // The comparison is strict: 150 files pass, 151 fail.
        if(fileCount > maxFileCount)
        {
            VNetTempBannedAssets.TemporarilyBan(assetNameForBanTracking);
            if(!VNetShare.AttemptedFailedUploadBefore(assetNameForBanTracking))
            {
                string failedBigWarning = String.Format(L.GetString("coll_upload_failed_too_big"), assetNameString, fileCount, maxFileCount, uploadTotalSizeMBAsInteger, maxUploadMB) + "\n\n" + String.Format(L.GetString("coll_upload_failed_m_size"), singleFileBiggestSizeMBAsInteger, maxSingleFileUploadMB);
                InfoWindow.Instance().ShowInfo(failedBigWarning, null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");

                Debug.LogError(string.Format("{0} Did not upload item or model \"{1}\". Reason: File count ({2} files) is bigger than allowed maximum ({3} files).", VNet.LOG_PREFIX, assetNameString, fileCount, maxFileCount));
            }
            shareRequest.UploadInvalid = true;
        }

        // A largest single file above 95.1 MB fails, judged on its encrypted size.
        if(singleFileBiggestSizeMB > (maxSingleFileUploadMB + 0.1f))
        {
            VNetTempBannedAssets.TemporarilyBan(assetNameForBanTracking);
            if(!VNetShare.AttemptedFailedUploadBefore(assetNameForBanTracking))
            {
                string failedBigWarning = String.Format(L.GetString("coll_upload_failed_too_big"), assetNameString, fileCount, maxFileCount, uploadTotalSizeMBAsInteger, maxUploadMB) + "\n\n" + String.Format(L.GetString("coll_upload_failed_m_size"), singleFileBiggestSizeMBAsInteger, maxSingleFileUploadMB);
                InfoWindow.Instance().ShowInfo(failedBigWarning, null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");

                Debug.LogError(string.Format("{0} Did not upload item or model \"{1}\". Reason: One file ({2} MB) is bigger than allowed single-file maximum ({3} MB).", VNet.LOG_PREFIX, assetNameString, singleFileBiggestSizeMBAsInteger, maxSingleFileUploadMB));
            }
            shareRequest.UploadInvalid = true;
        }

        // Logs the unrounded figures either way; only the log level and the wording differ.
        if(shareRequest.UploadInvalid == true)
        {
            Debug.LogError(string.Format("{0} Will not start upload for asset \"{1}\" of type \"{2}\". ", VNet.LOG_PREFIX, assetNameString, shareRequest.AssetType) +
                "File count in asset: " + fileCount + " files. Total size compressed: " + uploadTotalSizeMB + " MB. Biggest single file size compressed: " + singleFileBiggestSizeMB + " MB.");
        }
        else
        {
            Debug.Log(string.Format("{0} Pre-upload validation done for asset \"{1}\" of type \"{2}\". ", VNet.LOG_PREFIX, assetNameString, shareRequest.AssetType) +
                "File count in asset: " + fileCount + " files. Total size compressed: " + uploadTotalSizeMB + " MB. Biggest single file size compressed: " + singleFileBiggestSizeMB + " MB.");
        }
    }

    /// <summary>
    /// Sends each encrypted file to the bucket under a key built from its file ID, one file at a
    /// time, and stops at the first failure. Progress is measured across the whole asset, not per
    /// file. On success, result.Files holds every file that was sent.
    /// </summary>
    private async Task upload()
    {
        // UploadInvalid was set by check. This early return leaves result.Success and
        // shareRequest.UploadSuccess as they were.
        if(shareRequest.UploadInvalid == true)
        {
            return;
        }

        string assetName = shareRequest.AssetName;
        int totalFileCount = shareRequest.Files.Count;

        Debug.Log(string.Format("{0} Verified files for VNet asset \"{1}\". Will now attempt to upload {2} encrypted/compressed file{3}.",
            VNet.LOG_PREFIX, assetName, totalFileCount, StringHelper.Plural(totalFileCount)));

        // Starts at 0.001 s, so the average speed computed at the end never divides by zero.
        float totalTimeTakenSeconds = 0.001f;
        bool uploadSuccess = true;
        long bytesTotalInUpload = 0;
        long bytesUploadedSoFar = 0;

        // Summed before any transfer, so progress covers all files. Example: files of 3 MB and 1
        // MB give a 4 MB total, and halfway through the second file progress reads 3.5 of 4.
        foreach(VNetAssetFile file in shareRequest.Files)
        {
            bytesTotalInUpload += file.FileContentEncrypted.Length;
        }

        int currentFileCounter = 0;

        foreach(VNetAssetFile file in shareRequest.Files)
        {
            currentFileCounter++;
            // A label such as "[2/5]" for the log lines.
            string fileNumber = "[" + (currentFileCounter.ToString()) + "/" + (totalFileCount.ToString()) + "]";

            long uploadStartTime = TimeHelper.UnixTimestampMilliseconds();
            long bytesUploaded = 0;

            bool success;

            try
            {
                int compressedEncryptedFileSize = file.FileContentEncrypted.Length;
                bytesUploaded = compressedEncryptedFileSize;

                // Size and count are added before the transfer, so after a failure they include
                // the file that failed.
                result.SizeBytes += compressedEncryptedFileSize;
                result.SizeMegaBytes += ByteHelper.BytesToMegabytes(compressedEncryptedFileSize);
                result.FileCount++;

                // The bucket key is the hex form of the file ID appended to the base URL. Download
                // builds the same key from the same ID.
                string fileNameInBucket = ByteHelper.HexStringFromByteArray(file.FileID);
                string fullKey = R2Auth.GetBaseURL() + fileNameInBucket;

                string currentlyUploadingName = file.RelativeFilePath;

                success = false;

                // When this returns true, the request is never sent and the file counts as failed.
                bool debugForceConnectionFail = debugCheckConnectionFailSimulation(true);

                // The rate-limit settings are read again for each file, so a change made during an
                // upload takes effect from the next file.
                bool fileTransferRateLimitOn = SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>.Instance().Config_FileRateLimitOn_Upload;
                float fileTransferRateLimitValue = SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>.Instance().Config_FileRateLimitValue_Upload;

                // Rate-limited path. The encrypted bytes are wrapped in a ThrottledStream capped
                // at the configured megabytes per second plus RATE_LIMITING_EXTRA_BYTES, and at
                // least 1 byte per second. A setting of 0 gives 2048 bytes per second.
                if(fileTransferRateLimitOn == true)
                {
                    // Testing manual file transfer.
                    int fileTransferSpeedLimitBytesPerSecond = MathExtensions.ClampBetween((int)ByteHelper.MegabytesToBytes(fileTransferRateLimitValue) + RATE_LIMITING_EXTRA_BYTES, 1, int.MaxValue);

                    using(HttpClient client = new HttpClient())
                    using(ThrottledStream throttledByteStream = new ThrottledStream(new MemoryStream(file.FileContentEncrypted), fileTransferSpeedLimitBytesPerSecond))
                    {
                        // With no timeout, a slow throttled transfer ends only on completion, on
                        // an error, or through Cancel.
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        HttpContent fileContent = new StreamContent(throttledByteStream, RATE_LIMITING_UPLOAD_BUFFER_SIZE_BYTES);
                        // The auth, folder and region headers go on every request. The region
                        // value comes from the asset's region ID.
                        client.DefaultRequestHeaders.Add(R2Auth.GetHeaderName(), R2Auth.GetKey());
                        client.DefaultRequestHeaders.Add(R2Folder.GetHeaderName(), R2Folder.GetHeaderValue());
                        client.DefaultRequestHeaders.Add(R2Regions.GetHeaderName(), R2Regions.GetRegionHeaderValueForRegionID(shareRequest.AssetRegion));

                        // A new source for each file, stored in the field so that Cancel reaches
                        // the current one.
                        uploadCancellationToken = new CancellationTokenSource();
                        CancellationToken cancelToken = uploadCancellationToken.Token;

                        Debug.Log(string.Format("{0} {1} Starting upload for file \"{2}\" of asset \"{3}\". Rate limit: {4:0.#####} MB/s.",
                            VNet.LOG_PREFIX, fileNumber, file.RelativeFilePath, assetName, fileTransferRateLimitValue));

                        HttpResponseMessage httpResponseMessage = null;

                        if(debugForceConnectionFail == false)
                        {
                            int logCounter = 0;
                            // PutAsync runs while this loop polls every 100 ms. Task.Delay uses
                            // the same token, so a cancel throws OperationCanceledException here,
                            // and the catch below records it as a failed file.
                            Task<HttpResponseMessage> uploadTask = client.PutAsync(fullKey, fileContent, cancelToken);
                            while(uploadTask.IsCompleted == false)
                            {
                                await Task.Delay(100, cancelToken);

                                // Bytes read from the throttled stream so far, added to the bytes
                                // of the files already finished.
                                long fileUploadedSoFar = throttledByteStream.GetTotalTransferredBytesInStream();
                                long totalUploadedSoFar = (long)(bytesUploadedSoFar + fileUploadedSoFar);

                                logUploadDownloadProgress(++logCounter, true, file, totalUploadedSoFar, bytesTotalInUpload);
                            }

                            // Awaiting the finished task returns the response, or rethrows its
                            // exception into the catch.
                            httpResponseMessage = await uploadTask;
                        }
                        else
                        {
                            Debug.LogError(string.Format("{0} Debugging: Will fail upload for file \"{1}\".", VNet.LOG_PREFIX, currentlyUploadingName));
                        }

                        // A null response (forced failure) or a status outside the 2xx range fails
                        // the file.
                        success = httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode;

                        if(success == false)
                        {
                            float singleFileUploadSizeMegabytes = (float)ByteHelper.BytesToMegabytes(compressedEncryptedFileSize);
                            Debug.LogError(string.Format("{0} Error during file upload for \"{1}\" ({2}). Size was {3} bytes ({4} MB), failed with error: {5}.", VNet.LOG_PREFIX, currentlyUploadingName, httpResponseMessage == null ? "NULL" : httpResponseMessage.StatusCode.ToString(), compressedEncryptedFileSize, singleFileUploadSizeMegabytes, httpResponseMessage == null ? "NULL" : httpResponseMessage.ReasonPhrase));
                        }
                        else
                        {
                            // Per-file time is clamped to at least 1 ms before it is added to the
                            // total.
                            float currentFileUploadTimeSeconds = MathExtensions.ClampBetween(TimeHelper.MillisecondsToSeconds(TimeHelper.UnixTimestampMilliseconds() - uploadStartTime), 0.001f, float.MaxValue);
                            totalTimeTakenSeconds += currentFileUploadTimeSeconds;

                            float singleFileUploadSizeMegabytes = (float)ByteHelper.BytesToMegabytes(bytesUploaded);
                            bytesUploadedSoFar += compressedEncryptedFileSize;

                            // -1 forces a log line with the running total after this file.
                            logUploadDownloadProgress(-1, true, file, bytesUploadedSoFar, bytesTotalInUpload);

                            Debug.Log(string.Format("{0} {1} File upload finished for file: \"{2}\" ({3:0.#####} MB). ", VNet.LOG_PREFIX, fileNumber, currentlyUploadingName, singleFileUploadSizeMegabytes) +
                                string.Format("Took {0:0.#####} seconds.", currentFileUploadTimeSeconds));

                            success = true;
                        }
                    }
                }
                else
                {
                    // Unthrottled path: UnityWebRequest.Put sends the encrypted bytes directly.
                    using(UnityWebRequest www = UnityWebRequest.Put(fullKey, file.FileContentEncrypted))
                    {
                        // Can't set the buffer size in UnityWebRequest.

                        www.SetRequestHeader(R2Auth.GetHeaderName(), R2Auth.GetKey());
                        www.SetRequestHeader(R2Folder.GetHeaderName(), R2Folder.GetHeaderValue());
                        www.SetRequestHeader(R2Regions.GetHeaderName(), R2Regions.GetRegionHeaderValueForRegionID(shareRequest.AssetRegion));

                        // Kept so that Cancel can abort it. After an abort the result is not
                        // Success, so the file fails.
                        uploadCloudflareR2Request = www;

                        Debug.Log(string.Format("{0} {1} Starting upload for file \"{2}\" of asset \"{3}\". No rate limit.",
                            VNet.LOG_PREFIX, fileNumber, file.RelativeFilePath, assetName));

                        if(debugForceConnectionFail == false)
                        {
                            // Polls every 100 ms. This Delay has no token; cancelling this path
                            // goes through Abort.
                            UnityWebRequestAsyncOperation uploadOp = www.SendWebRequest();

                            int logCounter = 0;
                            while(uploadOp.isDone == false)
                            {
                                await Task.Delay(100);

                                // uploadProgress is a 0..1 fraction scaled by the file size: 0.4
                                // of a 1,000,000-byte file counts as 400,000 bytes.
                                long fileUploadedSoFar = (long)((double)www.uploadProgress * compressedEncryptedFileSize);
                                long totalUploadedSoFar = (long)(bytesUploadedSoFar + fileUploadedSoFar);

                                logUploadDownloadProgress(++logCounter, true, file, totalUploadedSoFar, bytesTotalInUpload);
                            }
                        }
                        else
                        {
                            Debug.LogError(string.Format("{0} Debugging: Will fail upload for file \"{1}\".", VNet.LOG_PREFIX, currentlyUploadingName));
                        }

                        // A request that was never sent (forced failure) does not report Success,
                        // so it lands in the error branch.
                        if(www.result != UnityWebRequest.Result.Success)
                        {
                            float singleFileUploadSizeMegabytes = (float)ByteHelper.BytesToMegabytes(compressedEncryptedFileSize);
                            Debug.LogError(string.Format("{0} Error during file upload for \"{1}\" ({2}, code {3}). Size was {4} bytes ({5} MB), failed with error: {6}.", VNet.LOG_PREFIX, currentlyUploadingName, www.result, www.responseCode, compressedEncryptedFileSize, singleFileUploadSizeMegabytes, www.error));
                        }
                        else
                        {
                            float currentFileUploadTimeSeconds = MathExtensions.ClampBetween(TimeHelper.MillisecondsToSeconds(TimeHelper.UnixTimestampMilliseconds() - uploadStartTime), 0.001f, float.MaxValue);
                            totalTimeTakenSeconds += currentFileUploadTimeSeconds;

                            float singleFileUploadSizeMegabytes = (float)ByteHelper.BytesToMegabytes(bytesUploaded);
                            bytesUploadedSoFar += compressedEncryptedFileSize;

                            logUploadDownloadProgress(-1, true, file, bytesUploadedSoFar, bytesTotalInUpload);

                            Debug.Log(string.Format("{0} {1} File upload finished for file: \"{2}\" ({3:0.#####} MB). ", VNet.LOG_PREFIX, fileNumber, currentlyUploadingName, singleFileUploadSizeMegabytes) +
                                string.Format("Took {0:0.#####} seconds.", currentFileUploadTimeSeconds));

                            success = true;
                        }
                    }
                }

                // Only files that were sent are added to result.Files, in upload order.
                if(success == true)
                {
                    result.Files.Add(file);
                }
            }
            catch(Exception ex)
            {
                // Any exception, including cancellation, is logged and counts as a failed file.
                Debug.LogError(string.Format("{0} Upload failed or cancelled. Reason: {1} - {2} - ST:{3}", VNet.LOG_PREFIX, ex.GetType(), ex.Message, ex.StackTrace));
                success = false;
            }

            // The first failed file ends the loop; later files are not attempted.
            if(success == false)
            {
                Debug.LogError(VNet.LOG_PREFIX + " One file upload was not successful. Canceling VNet asset upload.");

                uploadSuccess = false;
                break;
            }
        }

        if(uploadSuccess == true)
        {
            float totalUploadMegaBytes = result.SizeMegaBytes;
            int totalFilesUploaded = result.FileCount;
            // The average uses the sum of per-file times, not wall-clock time, and includes the
            // 0.001 s starting value. Example: 10 MB over 4.001 s gives about 2.5 MB/s.
            float averageUploadSpeedMbPerSec = totalUploadMegaBytes / totalTimeTakenSeconds;

            Debug.Log(string.Format("{0} All file uploads finished for VNet asset \"{1}\" ({2} file{3}, total {4:0.####} MB). ", VNet.LOG_PREFIX, assetName, totalFilesUploaded, StringHelper.Plural(totalFilesUploaded), totalUploadMegaBytes) +
            string.Format("Took {0:0.####} seconds. Average upload speed: {1:0.####} MB/s. ", totalTimeTakenSeconds, averageUploadSpeedMbPerSec) + "May be inaccurate for small assets.");

            MessageHandler_Ping.Instance().ForcePingNow();
        }

        // Clears both cancel handles, so a later Cancel leaves this finished upload alone.
        uploadCancellationToken = null;
        uploadCloudflareR2Request = null;

        // Written to both the request and the result that the callback delivers.
        shareRequest.UploadSuccess = uploadSuccess;
        result.Success = uploadSuccess;
    }

    /// <summary>
    /// Releases file data after the upload, but only for UDDItem and VTubeStudioModel assets; other
    /// types keep their loaded content. It runs after invalid and failed uploads too.
    /// </summary>
    private async Task cleanup()
    {
        int fileCount = shareRequest.Files.Count;

        Debug.Log(string.Format("{0} Running post-upload data cleanup/deallocation for {1} file{2}.", VNet.LOG_PREFIX, fileCount, StringHelper.Plural(fileCount)));

        if(shareRequest.AssetType == VNetAssetType.UDDItem || shareRequest.AssetType == VNetAssetType.VTubeStudioModel)
        {
            foreach(VNetAssetFile file in shareRequest.Files)
            {
                file.UnloadAll();
            }
        }
    }

    // Download.

    public override bool Download(VNetAssetDownloadRequest newDownloadRequest)
    {
        // Stores the request before validating it. Then reuses its DownloadedAsset as result,
        // resetting Success and SizeMegaBytes so that decompress can sum fresh values.
        downloadRequest = newDownloadRequest;
        if(downloadRequest == null || !downloadRequest.IsValid())
        {
            return false;
        }

        result = downloadRequest.DownloadedAsset;
        result.SessionID = newDownloadRequest.SessionID;
        result.Success = false;
        result.SizeMegaBytes = 0;

        // Async void: returns true before any byte is fetched. The outcome arrives through
        // DownloadDoneCallback.
        executeDownloadRequest();

        return true;
    }

    /// <summary>
    /// Decrypt, decompress and cleanup run only when every file arrived. The finally block always
    /// clears the active flag and calls the callback, and it removes the instance from
    /// activeDownloadRequests only after the callback returns.
    /// </summary>
    private async void executeDownloadRequest()
    {
        try
        {
            SetDownloadActive(true);
            activeDownloadRequests.Add(this);
            Debug.Log(VNet.LOG_PREFIX + " Starting download request.");

            #pragma warning disable CS4014
            await download();

            if(downloadRequest.DownloadSuccess == true)
            {
                await decrypt();
                await decompress();
                await cleanupDownload();
            }
            #pragma warning restore CS4014
        }
        finally
        {
            SetDownloadActive(false);

            downloadRequest.DownloadDoneCallback.Invoke(result);

            activeDownloadRequests.Remove(this);
        }
    }

    /// <summary>
    /// Fetches each file's encrypted bytes by the key built from its ID and stores them in
    /// FileContentEncrypted, one file at a time, stopping at the first failure. Progress is
    /// measured against the asset's SizeBytes.
    /// </summary>
    private async Task download()
    {
        string assetName = downloadRequest.DownloadedAsset.AssetName;
        int totalFileCount = downloadRequest.DownloadedAsset.Files.Count;

        Debug.Log(string.Format("{0} Asset download request for asset \"{1}\" contains {2} file{3}.", VNet.LOG_PREFIX, assetName, totalFileCount, StringHelper.Plural(totalFileCount)));

        float totalTimeTakenSeconds = 0.001f;
        bool downloadSuccessOverall = true;
        long bytesTotalSizeInDownload = 0;
        long bytesDownloadedInCurrentChunk = 0;
        long bytesDownloadedSoFar = 0;

        // The total comes from the asset record's SizeBytes, because the file sizes are known only
        // after fetching. If it is 0, logUploadDownloadProgress reports 0 progress.
        bytesTotalSizeInDownload = (long)downloadRequest.DownloadedAsset.SizeBytes;
        int downloadCurrentFile = 0;
        int downloadTotalFiles = downloadRequest.DownloadedAsset.Files.Count;

        foreach(VNetAssetFile file in downloadRequest.DownloadedAsset.Files)
        {
            downloadCurrentFile++;
            string fileNumber = "[" + (downloadCurrentFile.ToString()) + "/" + (downloadTotalFiles.ToString()) + "]";

            long downloadStartTime = TimeHelper.UnixTimestampMilliseconds();

            bool success;

            try
            {
                byte[] fileDownloaded = null;
                string fileNameInBucket = ByteHelper.HexStringFromByteArray(file.FileID);
                string fullKey = R2Auth.GetBaseURL() + fileNameInBucket;
                string currentlyDownloadingName = file.RelativeFilePath;

                success = false;

                // When this returns true, no request is made and the file fails.
                bool debugForceConnectionFail = debugCheckConnectionFailSimulation(false);

                bool fileTransferRateLimitOn = SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>.Instance().Config_FileRateLimitOn_Download;
                float fileTransferRateLimitValue = SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>.Instance().Config_FileRateLimitValue_Download;

                // Same throttle rule as upload: the configured MB/s converted to bytes, plus 2048,
                // at least 1.
                if(fileTransferRateLimitOn == true)
                {
                    // Testing manual file transfer.
                    int fileTransferSpeedLimitBytesPerSecond = MathExtensions.ClampBetween((int)ByteHelper.MegabytesToBytes(fileTransferRateLimitValue) + RATE_LIMITING_EXTRA_BYTES, 1, int.MaxValue);

                    Debug.Log(string.Format("{0} {1} Starting download for file \"{2}\" of asset \"{3}\". Rate limit: {4:0.#####} MB/s.",
                        VNet.LOG_PREFIX, fileNumber, currentlyDownloadingName, assetName, fileTransferRateLimitValue));
                
                    using(HttpClient client = new HttpClient())
                    {
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        client.DefaultRequestHeaders.Add(R2Auth.GetHeaderName(), R2Auth.GetKey());
                        client.DefaultRequestHeaders.Add(R2Folder.GetHeaderName(), R2Folder.GetHeaderValue());
                        client.DefaultRequestHeaders.Add(R2Regions.GetHeaderName(), R2Regions.GetRegionHeaderValueForRegionID(downloadRequest.DownloadedAsset.AssetRegion));

                        byte[] fileStreamedSoFar = null;
                        if(debugForceConnectionFail == false)
                        {
                            // GetStreamAsync throws on a status that is not a success, and the
                            // catch below turns that into a failed file.
                            Stream inputStream = await client.GetStreamAsync(fullKey);
                            using(ThrottledStream throttledByteStream = new ThrottledStream(inputStream, fileTransferSpeedLimitBytesPerSecond))
                            using(MemoryStream ms = new MemoryStream())
                            {
                                int logCounter = 0;
                                // CopyToAsync pulls data through the throttle in 1 KB reads.
                                // ms.Position grows as bytes arrive, and the polling loop reports
                                // that value.
                                Task copyTask = throttledByteStream.CopyToAsync(ms, RATE_LIMITING_DOWNLOAD_BUFFER_SIZE_BYTES);

                                while(copyTask.IsCompleted == false)
                                {
                                    await Task.Delay(100);

                                    long fileDownloadedSoFar = ms.Position;
                                    long totalDownloadedSoFar = (long)(bytesDownloadedSoFar + fileDownloadedSoFar);

                                    logUploadDownloadProgress(++logCounter, false, file, totalDownloadedSoFar, bytesTotalSizeInDownload);
                                }

                                // Awaiting the finished copy rethrows any read error into the
                                // catch.
                                await copyTask;

                                ms.Position = 0;
                                fileStreamedSoFar = ms.ToArray();
                                inputStream.Dispose();
                                copyTask = null;
                            }
                        }
                        else
                        {
                            Debug.LogError(string.Format("{0} Debugging: Will fail download for file \"{1}\".", VNet.LOG_PREFIX, currentlyDownloadingName));
                        }

                        // Stays null on the forced-failure path, and the check below logs that as
                        // an error.
                        fileDownloaded = fileStreamedSoFar;

                        if(fileDownloaded == null)
                        {
                            Debug.LogError(string.Format("{0} Error during file download for file: \"{1}\".", VNet.LOG_PREFIX, currentlyDownloadingName));
                        }
                        else
                        {
                            float currentFileDownloadTimeSeconds = MathExtensions.ClampBetween(TimeHelper.MillisecondsToSeconds(TimeHelper.UnixTimestampMilliseconds() - downloadStartTime), 0.001f, float.MaxValue);
                            totalTimeTakenSeconds += currentFileDownloadTimeSeconds;

                            float singleFileDownloadSizeMegabytes = (float)ByteHelper.BytesToMegabytes(fileDownloaded.Length);
                            // bytesDownloadedSoFar feeds the next file's polling and the final
                            // average. bytesDownloadedInCurrentChunk gets the same additions and
                            // feeds the forced log line.
                            bytesDownloadedSoFar += fileDownloaded.Length;
                    
                            bytesDownloadedInCurrentChunk += fileDownloaded.Length;

                            logUploadDownloadProgress(-1, false, file, bytesDownloadedInCurrentChunk, bytesTotalSizeInDownload);

                            Debug.Log(string.Format("{0} {1} File download finished for file: \"{2}\" ({3:0.#####} MB). ", VNet.LOG_PREFIX, fileNumber, currentlyDownloadingName, singleFileDownloadSizeMegabytes) +
                                string.Format("Took {0:0.#####} seconds.", currentFileDownloadTimeSeconds));

                            success = true;
                        }
                    }
                }
                else
                {
                    Debug.Log(string.Format("{0} {1} Starting download for file \"{2}\" of asset \"{3}\". No rate limit.",
                        VNet.LOG_PREFIX, fileNumber, currentlyDownloadingName, assetName));

                    // Unthrottled path, with the same headers as upload. Nothing in this class can
                    // cancel it.
                    using(UnityWebRequest www = UnityWebRequest.Get(fullKey))
                    {
                        // Can't set the buffer size in UnityWebRequest.

                        www.SetRequestHeader(R2Auth.GetHeaderName(), R2Auth.GetKey());
                        www.SetRequestHeader(R2Folder.GetHeaderName(), R2Folder.GetHeaderValue());
                        www.SetRequestHeader(R2Regions.GetHeaderName(), R2Regions.GetRegionHeaderValueForRegionID(downloadRequest.DownloadedAsset.AssetRegion));

                        if(debugForceConnectionFail == false)
                        {
                            UnityWebRequestAsyncOperation downloadOp = www.SendWebRequest();

                            int logCounter = 0;
                            while(downloadOp.isDone == false)
                            {
                                await Task.Delay(100);

                                // downloadedBytes is an absolute count, unlike the upload path's
                                // fraction, so no scaling is needed.
                                long fileDownloadedSoFar = (long)www.downloadedBytes;
                                long totalDownloadedSoFar = (long)(bytesDownloadedSoFar + fileDownloadedSoFar);

                                logUploadDownloadProgress(++logCounter, false, file, totalDownloadedSoFar, bytesTotalSizeInDownload);
                            }
                        }
                        else
                        {
                            Debug.LogError(string.Format("{0} Debugging: Will fail download for file \"{1}\".", VNet.LOG_PREFIX, currentlyDownloadingName));
                        }

                        // A request that was never sent (forced failure) does not report Success,
                        // so it lands in the error branch.
                        if(www.result != UnityWebRequest.Result.Success)
                        {
                            Debug.LogError(string.Format("{0} Error during file download for file \"{1}\": {2}. Error code: {3}", VNet.LOG_PREFIX, currentlyDownloadingName, www.result, www.error));
                        }
                        else
                        {
                            // The handler's data becomes the file's encrypted content below.
                            fileDownloaded = www.downloadHandler.data;

                            float currentFileDownloadTimeSeconds = MathExtensions.ClampBetween(TimeHelper.MillisecondsToSeconds(TimeHelper.UnixTimestampMilliseconds() - downloadStartTime), 0.001f, float.MaxValue);
                            totalTimeTakenSeconds += currentFileDownloadTimeSeconds;

                            float singleFileDownloadSizeMegabytes = (float)ByteHelper.BytesToMegabytes(fileDownloaded.Length);
                            bytesDownloadedSoFar += fileDownloaded.Length;
                    
                            bytesDownloadedInCurrentChunk += fileDownloaded.Length;

                            logUploadDownloadProgress(-1, false, file, bytesDownloadedInCurrentChunk, bytesTotalSizeInDownload);

                            Debug.Log(string.Format("{0} {1} File download finished for file: \"{2}\" ({3:0.#####} MB). ", VNet.LOG_PREFIX, fileNumber, currentlyDownloadingName, singleFileDownloadSizeMegabytes) +
                                string.Format("Took {0:0.#####} seconds.", currentFileDownloadTimeSeconds));

                            success = true;
                        }
                    }
                }

                // Encrypted bytes are stored on the file itself, which is also part of result, so
                // decrypt can find them there.
                if(success == true && fileDownloaded != null)
                {
                    file.FileContentEncrypted = fileDownloaded;

                    if(VNet.DETAILED_LOG == true) { Debug.Log(string.Format("{0} Downloaded {1} bytes.", VNet.LOG_PREFIX, fileDownloaded.Length)); }
                }

                fileDownloaded = null;
            }
            catch
            {
                // Exceptions are swallowed without a log line and count as a failed file.
                success = false;
            }

            // The first failure ends the loop; executeDownloadRequest then skips decrypt and the
            // later steps.
            if(success == false)
            {
                downloadSuccessOverall = false;
                break;
            }
        }

        if(downloadSuccessOverall == true)
        {
            // Unlike upload, the megabyte total comes from the bytes actually received.
            float totalDownloadMegaBytes = (float)ByteHelper.BytesToMegabytes(bytesDownloadedSoFar);
            int totalFilesDownloaded = downloadRequest.DownloadedAsset.Files.Count;
            float averageDownloadSpeedMbPerSec = totalDownloadMegaBytes / totalTimeTakenSeconds;

            Debug.Log(string.Format("{0} All file downloads finished for VNet asset \"{1}\" ({2} file{3}, total {4:0.####} MB). ", VNet.LOG_PREFIX, downloadRequest.DownloadedAsset.AssetName, totalFilesDownloaded, StringHelper.Plural(totalFilesDownloaded), totalDownloadMegaBytes) +
                string.Format("Took {0:0.####} seconds. Average download speed: {1:0.####} MB/s. ", totalTimeTakenSeconds, averageDownloadSpeedMbPerSec) + "May be inaccurate for small assets.");

            MessageHandler_Ping.Instance().ForcePingNow();
        }

        // DownloadSuccess decides whether the remaining steps run; result.Success is what the
        // callback receives.
        downloadRequest.DownloadSuccess = downloadSuccessOverall;
        result.Success = downloadSuccessOverall;
    }

    /// <summary>
    /// Decrypts each file in turn with the request's encryptor, working directly on the asset's
    /// files.
    /// </summary>
    private async Task decrypt()
    {
        int fileCount = downloadRequest.DownloadedAsset.Files.Count;
        Debug.Log(string.Format("{0} Running async decryption for {1} file{2}.", VNet.LOG_PREFIX, fileCount, StringHelper.Plural(fileCount)));

        foreach(VNetAssetFile file in downloadRequest.DownloadedAsset.Files)
        {
            await downloadRequest.AssetEncryptor.DecryptAsync(file);
        }
    }

    /// <summary>
    /// Decompresses each file in turn and adds its raw size to result.SizeMegaBytes, which Download
    /// reset to 0. Raw files of 1 MB and 3 MB give 4. FileContentRaw.Length is read straight after
    /// decompression.
    /// </summary>
    private async Task decompress()
    {
        int fileCount = downloadRequest.DownloadedAsset.Files.Count;
        Debug.Log(string.Format("{0} Running async decompression for {1} file{2}.", VNet.LOG_PREFIX, fileCount, StringHelper.Plural(fileCount)));

        foreach(VNetAssetFile file in downloadRequest.DownloadedAsset.Files)
        {
            await downloadRequest.AssetCompressor.DecompressAsync(file);

            int fileContentSize = file.FileContentRaw.Length;
            result.SizeMegaBytes += ByteHelper.BytesToMegabytes(fileContentSize);
        }
    }

    /// <summary>
    /// Drops the compressed and encrypted buffers, keeping only FileContentRaw, and logs each file
    /// with its ID partly masked by StringHelper.Censor.
    /// </summary>
    private async Task cleanupDownload()
    {
        int fileCount = downloadRequest.DownloadedAsset.Files.Count;

        Debug.Log(string.Format("{0} Running post-download data cleanup/deallocation for {1} file{2}.", VNet.LOG_PREFIX, fileCount, StringHelper.Plural(fileCount)));

        foreach(VNetAssetFile file in downloadRequest.DownloadedAsset.Files)
        {
            file.FileContentCompressed = null;
            file.FileContentEncrypted = null;

            string fileIDString = ByteHelper.HexStringFromByteArray(file.FileID);
            fileIDString = StringHelper.Censor(fileIDString, "*", 5, 0.75f);

            bool hasFileContent = file.FileContentRaw != null;
            Debug.Log(string.Format("{0} File {1} with path \"{2}\" downloaded, decrypted and decompressed. Size is {3} bytes.", VNet.LOG_PREFIX, fileIDString, file.RelativeFilePath, (hasFileContent ? file.FileContentRaw.Length.ToString() : "NULL")));
        }
    }

    // Delete.

    public override bool Delete(VNetAssetDeleteRequest newDeleteRequest)
    {
        // Stores the request and starts the delete without waiting for it. The true return says
        // nothing about the outcome, which is only logged.
        deleteRequest = newDeleteRequest;
        doDelete();
        return true;
    }

    /// <summary>
    /// Async void wrapper, so Delete can start the request without awaiting it. Exceptions from
    /// delete are not returned to Delete's caller.
    /// </summary>
    private async void doDelete()
    {
        await delete();
    }

    /// <summary>
    /// Sends one DELETE for the whole storage prefix given by R2Folder, not one per listed asset;
    /// the list only has to be non-empty. The region header uses region ID 0.
    /// </summary>
    private async Task delete()
    {
        if(deleteRequest.AssetsToDelete != null && deleteRequest.AssetsToDelete.Count != 0)
        {
            Debug.Log(string.Format("{0} Starting VNet prefix delete request.", VNet.LOG_PREFIX));

            string vnetStoragePrefixWithAssetID = R2Folder.GetHeaderValue();
            string deleteRequestURL = R2Auth.GetBaseURL() + vnetStoragePrefixWithAssetID;

            using(UnityWebRequest www = UnityWebRequest.Delete(deleteRequestURL))
            {
                www.SetRequestHeader(R2Auth.GetHeaderName(), R2Auth.GetKey());
                www.SetRequestHeader(R2Folder.GetHeaderName(), R2Folder.GetHeaderValue());
                www.SetRequestHeader(R2Regions.GetHeaderName(), R2Regions.GetRegionHeaderValueForRegionID(0));

                await www.SendWebRequest();

                if(www.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError(string.Format("{0} Error during file delete request ({1}). Error code: {2}", VNet.LOG_PREFIX, www.result, www.error));
                }
                else
                {
                    Debug.Log(VNet.LOG_PREFIX + " Success. File delete request finished.");
                }
            }

            // Cleared only after a request was sent. A null or empty list leaves deleteRequest in
            // place.
            deleteRequest = null;
        }
    }

    // Abort.

    public override void Cancel()
    {
        // Stops whichever upload path is running. The token source exists only for throttled
        // uploads and the stored UnityWebRequest only for unthrottled ones, and upload nulls both
        // when its loop ends. Downloads are not affected.
        Debug.Log(VNet.LOG_PREFIX + " Checking for ongoing uploads.");

        if(uploadCancellationToken != null)
        {
            Debug.Log(VNet.LOG_PREFIX + " Canceling ongoing upload (A).");
            uploadCancellationToken.Cancel();
        }

        // Abort is skipped for a request that has already finished.
        if(uploadCloudflareR2Request != null && uploadCloudflareR2Request.isDone == false)
        {
            Debug.Log(VNet.LOG_PREFIX + " Canceling ongoing upload (B).");
            uploadCloudflareR2Request.Abort();
        }
    }

    // Debug.

    private bool debugCheckConnectionFailSimulation(bool forUpload)
    {
        // Decides whether the current transfer should act as if the connection failed. It always
        // returns false unless the collab state's simulation flag is set.
        if(!CollabState.Instance().SimulateConnectionFailure)
        {
            return false;
        }

        // The probability is fixed per direction here. After clamping to 0..1, values at or below
        // 0.001 never fail, values at or above 0.9999 always fail, and values in between are
        // rolled with RandomHelper.
        float probability = forUpload ? 0.00f : 0.00f; // For debugging.
        probability = MathExtensions.Clamp01(probability);

        if(probability <= 0.001f)
        {
            return false;
        }
        if(probability >= 0.9999f)
        {
            return true;
        }

        Debug.Log(string.Format("{0} Rolled for connection failure at probability {1}", VNet.LOG_PREFIX, probability));
        return RandomHelper.RollRandom(probability);
    }
}
