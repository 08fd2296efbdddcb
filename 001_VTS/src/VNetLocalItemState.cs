/*
 * Decides, on a joined client, which local scene items get uploaded to the collab session, and
 * hands the assets announced by other clients to the asset database. After joining, a repeating
 * timer runs itemChangeCheckLoop. Each run does nothing until the host has supplied the previously
 * shared item list, the session is old enough and sharing is allowed. It then starts at most one
 * upload and pushes every known remote asset into the database. Each upload record is keyed by
 * file name plus hex session ID, and uploadDone and ServerResponseReceivedAsset move that record
 * through its states. Leaving the session clears all of this per-session state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using static ItemController;

/// <summary>
/// Only runs on a client, NOT on the server.
/// </summary>
public class VNetLocalItemState : VNetSingletonMonoBehaviour<VNetLocalItemState>
{
    /// <summary>
    /// Period of itemChangeCheckLoop, also used as its first delay after joining; because each pass
    /// starts at most one upload, this is also the spacing between new uploads.
    /// </summary>
    private const float ITEM_CHECK_INTERVAL_SECONDS = 0.6f;

    /// <summary>
    /// Items must have existed strictly longer than this before they can be uploaded, e.g. an item
    /// aged 1.5 s is skipped and picked up on a later pass.
    /// </summary>
    private const float ITEM_MIN_AGE_SECONDS_BEFORE_UPLOAD = 1.5f;

    /// <summary>
    /// The session must have been open longer than this before the loop does anything.
    /// </summary>
    private const float MIN_SESSION_OPEN_TIME_SECONDS = 5f;
    
    /// <summary>
    /// The local user must also have been in the session longer than this, e.g. open 10 s but
    /// joined 1.9 s still skips the pass.
    /// </summary>
    private const float MIN_SESSION_JOIN_TIME_SECONDS = 2f;

    #region Various References

    private CollabState collabState;
    private ItemController itemController;
    private MessageHandler_ModelSharing assetSharingPermission;
    private MessageHandler_ItemUpdate vNetItemUpdateMessageHandler;
    private MessageHandler_ItemLoaded vNetItemLoadMessageHandler;
    private MultiplayerGeneralConfigWindow multiplayerGeneralConfig;

    #endregion

    #region For Item Sync, Upload

    /// <summary>
    /// Collab session key to item file name
    /// </summary>
    private Dictionary<string, UploadingOrUploadedVNetItem> sharedItems = new Dictionary<string, UploadingOrUploadedVNetItem>();

    /// <summary>
    /// This is a list of all the VNet items that we are uploading or have uploaded in this session.
    /// For privacy and security reasons this list is reset every time we change collab sessions, and only persists for 1 session.
    /// 
    /// This is also used when we are authenticated to check if we previously shared any items in the session we joined. If
    /// we have, the host will ask us to repeat the item sharing process. We do not have their file path anymore so we need to find the file locally again,
    /// which is this list, it only further masks the item file name.
    /// </summary>
    [SerializeField]
    private List<UploadingOrUploadedVNetItem> mySharedAssets = new List<UploadingOrUploadedVNetItem>();

    /// <summary>
    /// A list of all available assets I (our local client) know about but I may not have downloaded them all yet.
    /// </summary>
    [SerializeField]
    private List<VNetAssetShareResult> otherKnownAssetsOnThisClient = new List<VNetAssetShareResult>();

    /// <summary>
    /// Assets do not share their name publicly. For us to find it, we create a hash using the item file name and current session ID.
    /// </summary>
    [SerializeField]
    private List<string> myPreviousItemsTheHostConfirmedOnAuth;

    #endregion

    public override void RegisterHandlers()
    {
    }

    public override void UnregisterHandlers()
    {
    }

    #region Unity Event Functions

    private void Awake()
    {
        InitVNetSingleton(this);
    }

    private void Start()
    {
        itemController = ItemController.Instance();

        collabState = CollabState.Instance();

        vNetItemUpdateMessageHandler = MessageHandler_ItemUpdate.Instance();

        assetSharingPermission = MessageHandler_ModelSharing.Instance();

        vNetItemLoadMessageHandler = MessageHandler_ItemLoaded.Instance();

        multiplayerGeneralConfig = MultiplayerGeneralConfigWindow.Instance();
    }

    #endregion

    /// <summary>
    /// Gates run in this order: host authentication (list not null), session timing, own SteamID
    /// and session ID, own connected participant, then sharing permission. Any failed gate ends the
    /// pass silently, and the next timer tick tries again.
    /// </summary>
    private void itemChangeCheckLoop()
    {
        if (myPreviousItemsTheHostConfirmedOnAuth == null)
        {
            // We have not yet been authenticated. That can only be done when we join a session.
            return;
        }

        bool isSessionActive = collabState.IsActive() && collabState.GetSessionOpenSeconds() > MIN_SESSION_OPEN_TIME_SECONDS && collabState.GetSessionJoinedSeconds() > MIN_SESSION_JOIN_TIME_SECONDS;

        if (!isSessionActive)
        {
            return;
        }
        
        byte[] sessionIDBytes = collabState.GetSessionID();
        // The hex form of the session ID is the suffix of every item session key, so it must match
        // the form used in uploadDone, ServerResponseReceivedAsset and SetPreviouslySharedItems.
        string sessionIDString = sessionIDBytes == null ? null : ByteHelper.HexStringFromByteArray(sessionIDBytes);
        ulong ownSteamID = SteamID;

        if (ownSteamID == 0 || sessionIDString == null || !isSessionActive)
        {
            return;
        }

        CollabParticipant ownParticipantMeta = collabState.GetOwnParticipant();

        if (ownParticipantMeta == null || !ownParticipantMeta.IsConnected())
        {
            return;
        }

        // Handle item sharing and downloading separately.
        bool allowedToUploadItems = assetSharingPermission.HaveWePreviouslyAllowedModelSharingForThisSession(sessionIDBytes);

        // Without sharing permission for this session, neither uploading nor the database feed
        // below takes place.
        if (!allowedToUploadItems)
        {
            return;
        }

        vNetItemLoadMessageHandler.StartSendingItemLoadStates();
        // Uploads are checked before the downloaded-asset feed, and both use the same session
        // values read above.
        checkIfWeNeedToUploadAnItem(ownSteamID, sessionIDBytes, sessionIDString);
        checkIfWeNeedToDownloadAnItem(ownSteamID, sessionIDBytes, sessionIDString);
    }

    #region Asset Downloading

    private void checkIfWeNeedToDownloadAnItem(ulong ownSteamID, byte[] collabSessionIDBytes, string collabSessionIDString)
    {
        // Every known asset is passed to the database again on each pass. The list only empties on
        // leaving, so entries keep being passed for the rest of the session.
        if (otherKnownAssetsOnThisClient.Count <= 0)
        {
            return;
        }

        foreach(VNetAssetShareResult itemAsset in otherKnownAssetsOnThisClient)
        {
            VNetAssetDatabase.Instance().PutInDatabase(itemAsset, VNetAssetDatabaseEntryType.Item, false);
        }
    }

    #endregion

    #region Asset Uploading

    /// <summary>
    /// We need to upload any new item our user creates.
    /// </summary>
    private void checkIfWeNeedToUploadAnItem(ulong ownSteamID, byte[] sessionID, string sessionIDString)
    {
        // The host has extra gates: more than one joined user and the session open over 3 s.
        // Clients skip straight to the scene scan.
        if (collabState.ThisUserIsHost())
        {
            bool runOnlyWithMoreThan1User = collabState.GetJoinedUserCount() > 1;
            bool allowedTimeToElapseBeforeUpload = collabState.GetSessionOpenSeconds() > 3;

            if (!runOnlyWithMoreThan1User || !allowedTimeToElapseBeforeUpload)
            {
                return;
            }
        }
        
        List<SceneItem> items = itemController.GetAllItemsInScene();

        foreach (SceneItem item in items)
        {
            // The three checks short-circuit in order: loaded and old enough, dragged-in file
            // usable, and not yet shared in this session.
            if (checkItemFullyLoaded(item) &&
                ifDraggedInCheckIfUsable(item) &&
                checkIfItemShouldGetUploaded(item, sessionIDString))
            {
                string itemName = item.ItemInfo.ItemName;
                string itemFileName = item.ItemInfo.ItemFileName;
                // The key is the file name, an underscore and the hex session ID, e.g. "cat.png"
                // with session "a1b2" gives "cat.png_a1b2".
                string itemSessionKey = getItemSessionKey(itemFileName, sessionIDString);

                UploadingOrUploadedVNetItem newItemToShare = new UploadingOrUploadedVNetItem();
                newItemToShare.Owner = ownSteamID;
                newItemToShare.SessionID = sessionIDString;
                newItemToShare.ItemName = itemName;
                newItemToShare.ItemFileName = itemFileName;
                newItemToShare.UploadState = VNetItemUploadState.Uploading;
                newItemToShare.ItemType = item.ItemInfo.GetVNetItemType();

                bool readFromDragAndDropFolder = item.ItemInfo.VNetReadThisFileFromDragAndDropFolder;
                // VNetReadThisFileFromDragAndDropFolder is written by ifDraggedInCheckIfUsable for
                // quick-added items, so the folder choice depends on that check having just run.
                string itemDirectory = readFromDragAndDropFolder ? IOHelper.GetDragAndDropItemFolderPath() : IOHelper.GetItemFolderPath();
                string uploadFileFullPath = Path.Combine(itemDirectory, itemFileName);
                int ownRegionID = collabState.GetLocalUserRegionID();

                // The temp-ban lookup uses an MD5 of file name, full path and item type, so the
                // same file name in another folder or of another type hashes differently.
                string uploadFileFullPathHash = HashHelper.ComputeMD5Hash(newItemToShare.ItemFileName + "_" + uploadFileFullPath + "_" + newItemToShare.ItemType.ToString());
                bool isTempBanned = isBanned(uploadFileFullPathHash);

                if (!isTempBanned)
                {
                    // The record is stored before the upload starts, so later passes see the key
                    // and skip the item. Dictionary.Add throws on a duplicate key, which
                    // checkIfItemShouldGetUploaded rules out here.
                    sharedItems.Add(itemSessionKey, newItemToShare);
                    mySharedAssets.Add(newItemToShare);

                    Debug.Log($"{LOG_PREFIX} No previous upload exists in this session for item with name {newItemToShare.ItemFileName}. Item is also valid and not currently temp-banned. Starting upload.");

                    // The file is GZip-compressed at optimal level and AES-encrypted, and
                    // uploadDone is the completion callback.
                    VNetAssetShareRequest shareRequest = new VNetAssetShareRequest(

                        uploadFileFullPath,
                        newItemToShare.ItemFileName,
                        newItemToShare.ItemFileName,
                        newItemToShare.ItemName,
                        ownRegionID,

                        newItemToShare.Owner,
                        sessionID,
                        newItemToShare.ItemType,

                        new VNetCompressor_GZip(CompressionLevel.Optimal),
                        new VNetEncryptor_AES(),
                        uploadDone
                    );

                    new VNetShare_AmazonS3().Upload(shareRequest);
                    // Only one upload is started per pass; other eligible items wait for later
                    // passes, about 0.6 s apart.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// One particular upload is done.
    /// </summary>
    /// <param name="uploadResult"></param>
    private void uploadDone(VNetAssetShareResult uploadResult)
    {
        bool isComplete = uploadResult.Success;
        bool uploadedToCurrentSession = collabState.IsCurrentSession(uploadResult.SessionID);
        string uploadedAssetName = uploadResult.AssetID;
        string sessionIDString = ByteHelper.HexStringFromByteArray(uploadResult.SessionID);
        // The record is found only when the returned AssetID equals the file name that formed the
        // key when the upload began.
        string itemSessionKey = getItemSessionKey(uploadedAssetName, sessionIDString);

        // A successful upload that finishes after the session changed still takes the failure
        // branch, because both conditions are required.
        if (isComplete && uploadedToCurrentSession)
        {
            Debug.Log($"{LOG_PREFIX} Upload finished for item \"{uploadedAssetName}\". Success. Waiting for confirmation from host.");

            UploadingOrUploadedVNetItem uploadedItem;

            if (sharedItems.TryGetValue(itemSessionKey, out uploadedItem) && uploadedItem != null)
            {
                // The record stays in the waiting state until ServerResponseReceivedAsset marks it
                // Uploaded.
                uploadedItem.UploadState = VNetItemUploadState.UploadedWaitingForServerResponse;
            }

            vNetItemUpdateMessageHandler.NotifyServerAssetUploaded(uploadResult);

            VNetAssetDatabase.Instance().PutInDatabase(uploadResult, VNetAssetDatabaseEntryType.Item, true);
        }
        else
        {
            UploadingOrUploadedVNetItem uploadedItem;
            Debug.LogError($"{LOG_PREFIX} Error: Upload finished for item \"{uploadedAssetName}\" but incomplete or session changed. Will delete uploaded files.");

            if (sharedItems.TryGetValue(itemSessionKey, out uploadedItem) && uploadedItem != null)
            {
                // Removing the record lets a later pass try the same item again, unless the host
                // confirmed it or it is temp-banned.
                uploadedItem.UploadState = VNetItemUploadState.Offline;

                sharedItems.Remove(itemSessionKey);
                mySharedAssets.RemoveAll(x => x == uploadedItem);
            }

            // The uploaded files are deleted whether or not a matching record was found.
            VNetAssetDeleter.DeleteImmediate(uploadResult);
        }
    }

    /// <summary>
    /// The server confirmed that the asset with this ID was received for the given session, so the matching upload is marked as uploaded.
    /// </summary>
    /// <param name="assetID"></param>
    /// <param name="sessionID"></param>
    public void ServerResponseReceivedAsset(string assetID, byte[] sessionID)
    {
        // Session IDs shorter than 16 or longer than 32 bytes are ignored, as are null arguments.
        if (assetID == null || sessionID == null || sessionID.Length > 32 || sessionID.Length < 16)
        {
            return;
        }

        string sessionIDString = ByteHelper.HexStringFromByteArray(sessionID);
        string itemSessionKey = getItemSessionKey(assetID, sessionIDString);
        UploadingOrUploadedVNetItem existingItemUpload;

        // A confirmation whose key has no local record is ignored.
        if (sharedItems.TryGetValue(itemSessionKey, out existingItemUpload) && existingItemUpload != null)
        {
            existingItemUpload.UploadState = VNetItemUploadState.Uploaded;
        }
    }

    private bool checkIfItemShouldGetUploaded(SceneItem item, string collabSessionID)
    {
        // Returning false while myPreviousItemsTheHostConfirmedOnAuth is null means nothing is
        // uploaded before SetPreviouslySharedItems has run.
        if (item == null || item.ItemInfo == null || item.ItemInfo.ItemFileName == null || collabSessionID == null || myPreviousItemsTheHostConfirmedOnAuth == null)
        {
            return false;
        }

        string itemFileName = item.ItemInfo.ItemFileName;
        string itemSessionKey = getItemSessionKey(itemFileName, collabSessionID);

        UploadingOrUploadedVNetItem itemIHaveAlreadySharedInThisSession;
        bool weHaveAlreadySharedThisItemInThisSessionBefore = sharedItems.TryGetValue(itemSessionKey, out itemIHaveAlreadySharedInThisSession) && itemIHaveAlreadySharedInThisSession != null;

        if (!weHaveAlreadySharedThisItemInThisSessionBefore)
        {
            // The host's list is consulted only when there is no local record, so an item the host
            // already knows is not uploaded again after a rejoin.
            weHaveAlreadySharedThisItemInThisSessionBefore = myPreviousItemsTheHostConfirmedOnAuth.Contains(itemSessionKey);
        }

        return !weHaveAlreadySharedThisItemInThisSessionBefore;
    }

    #endregion

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            // The first pass runs 0.6 s after joining, then every 0.6 s.
            InvokeRepeating(nameof(itemChangeCheckLoop), ITEM_CHECK_INTERVAL_SECONDS, ITEM_CHECK_INTERVAL_SECONDS);
            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            CancelInvoke(nameof(itemChangeCheckLoop));
            UnregisterHandlers();

            sharedItems.Clear();
            mySharedAssets.Clear();
            otherKnownAssetsOnThisClient.Clear();
            // Setting this back to null makes itemChangeCheckLoop return at its first gate until
            // the host authenticates the next session.
            myPreviousItemsTheHostConfirmedOnAuth = null;
        }
    }

    private string getItemSessionKey(string itemFileName, string sessionID)
    {
        return $"{itemFileName}_{sessionID}";
    }

    private bool checkItemFullyLoaded(SceneItem item)
    {
        // Items for which IsAnyVNet is true, items without VNet support, and items aged 1.5 s or
        // less are excluded.
        return
            item != null &&
            item.ItemInfo != null &&
            !item.IsAnyVNet() &&
            item.ItemInfo.SupportsVNet() &&
            item.GetItemAgeSeconds() > ITEM_MIN_AGE_SECONDS_BEFORE_UPLOAD;
    }

    private bool isBanned(string assetIDHash)
    {
        return assetIDHash != null && VNetTempBannedAssets.IsBanned(assetIDHash);
    }

    private bool ifDraggedInCheckIfUsable(SceneItem item)
    {
        // Only quick-added items go through the file checks; all other items pass.
        if (!item.ItemInfo.QuickAdded)
        {
            return true;
        }

        // Borrowed quick-added items are never uploaded by this client.
        if (item.ItemInfo.IsVNetBorrowed)
        {
            return false;
        }

        // Animation folders and Live2D items must exist as directories, and all other asset types
        // as files; a null path fails in both cases.
        if (item.ItemInfo.AssetType == ItemAssetType.AnimationFolder || item.ItemInfo.AssetType == ItemAssetType.Live2D
            ? item.ItemInfo.ItemFileNameWithFullPath == null || !IOHelper.CheckIfDirExists(item.ItemInfo.ItemFileNameWithFullPath)
            : item.ItemInfo.ItemFileNameWithFullPath == null || !IOHelper.CheckIfFileExists(item.ItemInfo.ItemFileNameWithFullPath))
        {
            return false;
        }

        bool localFileIsInDragAndDropFolder = item.ItemInfo.ItemFileNameWithFullPath.Contains(IOHelper.DragAndDropItemFolderName);
        // This flag decides which folder checkIfWeNeedToUploadAnItem reads the file from.
        item.ItemInfo.VNetReadThisFileFromDragAndDropFolder = localFileIsInDragAndDropFolder;

        bool itemSupportsClipboardData = item.ItemInfo.AssetType == ItemAssetType.Image || item.ItemInfo.AssetType == ItemAssetType.AnimationGIF;

        // Files in the drag-and-drop folder are only allowed for images and animated GIFs.
        if (localFileIsInDragAndDropFolder && !itemSupportsClipboardData)
        {
            return false;
        }

        // Even allowed drag-and-drop types are blocked when the multiplayer config disallows
        // dragged items.
        if (localFileIsInDragAndDropFolder && !multiplayerGeneralConfig.Config_AllowDraggedItems)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// If we were authenticated with the host during item exchange, the host can tell us that we 
    /// already previously shared certain items. Those are not uploaded again in this session.
    /// </summary>
    /// <param name="sessionKey"></param>
    /// <param name="previousItemsSharedByMeInThisSession"></param>
    public void SetPreviouslySharedItems(byte[] sessionKey, List<string> previousItemsSharedByMeInThisSession)
    {
        // Any list, even an empty one, marks the client as authenticated. Null arguments therefore
        // still enable uploads, just with nothing pre-confirmed.
        myPreviousItemsTheHostConfirmedOnAuth = new List<string>();

        if (sessionKey != null && previousItemsSharedByMeInThisSession != null)
        {
            string sessionIDHexString = ByteHelper.HexStringFromByteArray(sessionKey);

            foreach (string itemAssetID in previousItemsSharedByMeInThisSession)
            {
                // Keys use the same format as getItemSessionKey elsewhere, so
                // checkIfItemShouldGetUploaded can match them directly.
                string itemSessionKey = getItemSessionKey(itemAssetID, sessionIDHexString);
                myPreviousItemsTheHostConfirmedOnAuth.Add(itemSessionKey);
            }
        }
    }

    public void ReceivedUploadedItemInfo(VNetAssetShareResult newItemInfo)
    {
        Debug.Log($"{LOG_PREFIX} Received download details for item previously shared by other client in this session: \"{newItemInfo?.AssetID}\"");

        // Assets are collected only while the session is active and only when owned by someone
        // else. Repeated announcements are appended again, with no duplicate check.
        if (collabState.IsActive() && newItemInfo != null && !collabState.IsMe(newItemInfo.Owner))
        {
            otherKnownAssetsOnThisClient.Add(newItemInfo);
        }
    }
}
