using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Live2D.Cubism.Rendering;
using UnityEngine;

/// <summary>
/// Executor for loading item API requests.
/// </summary>
public class Executor_ItemLoadRequest : IAPIRequestExecutor<ItemLoadRequest>
{
    public const string CUSTOM_DATA_PREFIX          = "api_temp_item_";
    public const float  ITEM_API_SIZE_MIN           = 0;
    public const float  ITEM_API_SIZE_MAX           = 1f;
    public const float  CUSTOM_DATA_FILENAME_MIN_LEN = 8f;
    public const float  CUSTOM_DATA_FILENAME_MAX_LEN = 32f;
    private const int POS_LIM                        = 1000;
    private const float CUSTOM_ITEM_DATA_SIZE_LIMIT_MB = 5f;
    private const int CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MIN = 64;
    private const int CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MAX = 2048;
    private const int CUSTOM_ITEM_DATA_GIF_FRAMES_MAX   = 1024;
    
    // PRIVATE VARIABLES
    private ItemController itemManager = null;
    private ItemConfigWindow itemConfigWindow = null;
    private ImageYesNo imageYesNo = null;
    private CustomDataItemWhitelistManager whitelistManager = null;

    // items to remove when plugin disconnects, one tuple: Item1 - websocket id, Item2 - instance uuid
    private List<Tuple<string, string>> itemsToRemoveWhenSessionDisconnects = new List<Tuple<string, string>>();
    private List<string> itemsToDeleteAsSoonAsPossible = new List<string>();
    private static List<Tuple<bool, ItemMetadata, APIBaseMessage<ItemLoadRequest>>> queuedCustomItemLoadsAllowedByUser = new List<Tuple<bool, ItemMetadata, APIBaseMessage<ItemLoadRequest>>>();
    
    private bool SAVE_THUMBNAILS = false;

    /// Expected item we will load (not custom data item)
    private ItemMetadata expectedMetaDataForLoadedItem = null;
    /// Last meta data we saw when an item was loaded
    private ItemMetadata lastMetaDataForLoadedItem = null;

    public Camera Live2DModelCamera = null;
    public SceneItem ItemTemplate = null;

    protected override void ExecuteInternal(APIBaseMessage<ItemLoadRequest> payload)
    {
        if(payload.data == null || StringHelper.IsNullOrEmptyOrWhitespace(payload.data.fileName))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemFileNameMissing, "You have to provide the ID (filename) of the item you want to load.");
            return;
        }
        
        bool wantsFirst = payload.data.order == 0; // INT
        
        // Validate order
        if(!ItemController.IsValidOrder(payload.data.order) && !wantsFirst)
        {
            int maxOrder = ItemConfigWindow.GetMaxItemOrderInclusive();
            VTubeStudioAPI.SendError(payload, ErrorID.ItemOrderInvalid, "Invalid item order value. Order has to be between "+
                                                                        $"{-maxOrder} and {maxOrder}. All positive order values will be in front of the model.");
            return;
        }

        // Item cannot be spawned if it would cause too many items or other reasons
        if(!doCanLoadChecks(payload))
        {
            return;
        }
        
        // Position between -1000 and 1000 is allowed, everything past 1000 is too much and can be considered a bug.
        if(!MathExtensions.IsValidNumberBetween(payload.data.positionX, -POS_LIM, POS_LIM)      || 
           !MathExtensions.IsValidNumberBetween(payload.data.positionY, -POS_LIM, POS_LIM))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemLoadValuesInvalid,
                                     $"Requested item position invalid: [{payload.data.positionX} /  {payload.data.positionY}]. " +
                                     $"Should be a valid float between {-POS_LIM} and {POS_LIM}.");
            return;
        }


        if(!MathExtensions.IsValidNumberBetween(payload.data.smoothing, -0.0001f, 1.0001f))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemLoadValuesInvalid, "Invalid smoothing value. Should be between 0 (off) and 1 (max).");
            return;
        }

        if(!MathExtensions.IsValidNumberBetween(payload.data.rotation, float.MinValue, float.MaxValue))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemLoadValuesInvalid, "Invalid rotation value.");
            return;
        }

        if(!MathExtensions.IsValidNumberBetween(payload.data.size, ITEM_API_SIZE_MIN - 0.0001f, ITEM_API_SIZE_MAX + 0.0001f))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemLoadValuesInvalid, $"Invalid size value. Should be between {ITEM_API_SIZE_MIN} and {ITEM_API_SIZE_MAX}.");
            return;
        }

        if(!MathExtensions.IsValidNumberBetween(payload.data.fadeTime, -0.0001f, 2.0001f))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemLoadValuesInvalid, "Invalid item fade time value. Should be between 0 and 2 seconds.");
            return;
        }
        
        // check if this is a request for custom data or not
        bool requestHasCustomData = !String.IsNullOrEmpty(payload.data.customDataBase64) && (payload.data.customDataBase64.Length >= 1);
        bool needsToAskUser = true;
        YesNoImageRequest loadRequestForUser = null;
        
        if(requestHasCustomData)
        {
            if(!APIPermissionData.HasPermission(payload, APIPermission.LoadCustomImagesAsItems))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.RequestRequiresPermission, "You requested custom image data to be loaded but your plugin does not have the permission to do this. Request the permission first.");
                return;
            }

            needsToAskUser = payload.data.customDataAskUserFirst;

            if(needsToAskUser && !imageYesNo.ReadyToAsk())
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ItemCustomDataCannotAskRightNow, "Cannot currently ask user if custom image data "+
                                                                                            $"should be loaded because there are already {imageYesNo.MaxPrompts()} load prompts (max.) shown to the user.");
                return;
            }

            // Max mb is 5, base64 has a fixed overhead
            long base64Length = payload.data.customDataBase64.Length;

            // 4 chars of Base64 = 3 bytes
            // Formula: size is roughly 3 * floor(length / 4)
            if(base64Length < 8)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ItemCustomDataInvalid, "Invalid custom image data was provided. Base64 string is too short.");
                return;
            }

            // Estimates decoded bytes from the Base64 length: every 4 characters give 3 bytes,
            // minus 3 for up to two padding characters. Example: 4,000,000 characters give 3 *
            // 1,000,000 - 3 = 2,999,997 bytes, about 2.86 MB.
            float mbSize = ByteHelper.BytesToMegabytes(3L * (base64Length / 4L) - 3L);

            // Modifying this limit will break automatic whitelist saving because thumbnails might not be able to be generated.
            if(mbSize > 5.04f)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ItemCustomDataInvalid, "Image data too large. Data must be 1 MB or less.");
                return;
            }

            var checkedFilename = checkCustomDataFileName(payload.data.fileName);

            // Filename must be valid if custom data is provided
            if(!checkedFilename.Item1 || checkedFilename.Item2 == null || checkedFilename.Item2.Length < 1)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ItemLoadValuesInvalid, "Invalid filename provided. Even when loading custom image data, you must provide a valid filename. It can only contain alphanumeric characters and hyphens and must end with .jpg or .png. " +
                                                                                    $"Filenames for custom data must be between {CUSTOM_DATA_FILENAME_MIN_LEN} and {CUSTOM_DATA_FILENAME_MAX_LEN} characters long.");
                return;
            }

            bool isGifCustomdata = StringHelper.TrimAndLower(payload.data.fileName).EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase);

            string filenameWithoutExtension = checkedFilename.Item2;
            var loadCustomDataResult = loadCustomImageData(payload.data, mbSize, filenameWithoutExtension, payload.sessionAuthInfo.pluginName, payload.sessionAuthInfo.developerName, payload.data.customDataAskTimer, needsToAskUser, payload.websocketSessionID, payload.data.unloadWhenPluginDisconnects, isGifCustomdata);
            bool customDataFilenameCreated = loadCustomDataResult.Item1;
            string newFilename = (customDataFilenameCreated && loadCustomDataResult.Item2 != null) ? loadCustomDataResult.Item2 : String.Empty;

            if(!customDataFilenameCreated)
            {
                VTubeStudioAPI.SendError<ItemLoadRequest>(payload, ErrorID.ItemCustomDataInvalid, "Invalid custom image data was provided.");
                return;
            }

            // From here on the request points at the temporary file written into the drag-and-drop
            // folder. The lookup below only finds the item through this rewritten name.
            payload.data.fileName = newFilename;
            loadRequestForUser = loadCustomDataResult.Item3;
            // A null request object means the user can't be asked, so asking is dropped even if
            // the plugin asked for it.
            needsToAskUser = needsToAskUser && (loadRequestForUser != null);
        }

        // file name should stay the same for custom data because we want the same nice window name when custom data is loaded
        string itemFolderPath = IOHelper.GetItemFolderPath();
        string dragAndDropFolderPath = IOHelper.GetDragAndDropItemFolderPath();
        string itemFolderItemPath = System.IO.Path.Combine(itemFolderPath, payload.data.fileName);
        string dragAndDropItemPath = System.IO.Path.Combine(dragAndDropFolderPath, payload.data.fileName);

        // check that we have item or not (only entries inside the respective item folders count)
        bool fileOrFolderInItemsFolderExists = isPathInsideFolder(itemFolderPath, itemFolderItemPath) && (System.IO.File.Exists(itemFolderItemPath) || System.IO.Directory.Exists(itemFolderItemPath));
        bool fileOrFolderInDragAndDropItemsFolderExists = isPathInsideFolder(dragAndDropFolderPath, dragAndDropItemPath) && (System.IO.File.Exists(dragAndDropItemPath) || System.IO.Directory.Exists(dragAndDropItemPath));
        bool itemExists = fileOrFolderInItemsFolderExists | fileOrFolderInDragAndDropItemsFolderExists;

        ItemMetadata metadata = null;
        if(fileOrFolderInItemsFolderExists) metadata = ItemMetadata.FromPath(itemFolderItemPath);
        else if(fileOrFolderInDragAndDropItemsFolderExists) metadata = ItemMetadata.FromPath(dragAndDropItemPath);

        if(!itemExists || metadata == null)
        {
            VTubeStudioAPI.SendError<ItemLoadRequest>(payload, ErrorID.ItemFileNameNotFound, "Failed to load item because given file/folder name was not found in Items folder.");
            return;
        }

        // === SIZE ===
        float clamped = MathExtensions.ClampBetween(payload.data.size, ITEM_API_SIZE_MIN, ITEM_API_SIZE_MAX); // 0 - 1f
        // Squaring the 0..1 size gives finer control at small sizes before mapping to the
        // template's scale limits. Example: 0.5 becomes 0.25, so it lands a quarter of the way
        // from Min to Max, not halfway.
        clamped = Mathf.Pow(clamped, 2f);
        clamped = MathExtensions.MapAndClamp(clamped, ITEM_API_SIZE_MIN, ITEM_API_SIZE_MAX, ItemTemplate.ScaleLimit.Min, ItemTemplate.ScaleLimit.Max);

        metadata.QuickAdded  = true;
        metadata.Order       = payload.data.order;
        // Censoring is never applied to Live2D items, whatever the request says.
        metadata.IsCensored  = (metadata.AssetType != ItemAssetType.Live2D && payload.data.censored);
        metadata.IsFlipped   = payload.data.flipped;
        metadata.Smoothing   = MathExtensions.Clamp01(payload.data.smoothing);
        metadata.IsLocked    = payload.data.locked;
        metadata.Position.x  = MathExtensions.ClampBetween(payload.data.positionX, -POS_LIM, POS_LIM);
        metadata.Position.y  = MathExtensions.ClampBetween(payload.data.positionY, -POS_LIM, POS_LIM);
        metadata.Size        = clamped;
        // The sign is flipped to match the scene's rotation direction. C# % keeps the dividend's
        // sign, so 450 becomes -90 and -450 becomes 90.
        metadata.Rotation    = -payload.data.rotation % 360f;
        metadata.FadeTime    = MathExtensions.ClampBetween(payload.data.fadeTime, 0, 2f);
        metadata.FromAPI     = true;
        metadata.Plugin      = payload.sessionAuthInfo.pluginName;
        metadata.ShouldSetPosition = true;

        float posX = payload.data.positionX;
        float posY = payload.data.positionY;
        // The API position in -1..1 is mapped to viewport 0..1 (x / 2 + 0.5), so 0 is the screen
        // center and -1/1 are the edges. This overwrites the clamped x/y set above. Values beyond
        // ±1 place the item off screen.
        metadata.Position = Live2DModelCamera.ViewportToWorldPoint(new Vector3(posX / 2f + 0.5f, posY / 2f + 0.5f, 0f));

        if(requestHasCustomData)
        {
            bool skipAskingIfWhitelisted = payload.data.customDataSkipAskingUserIfWhitelisted;

            // A whitelist hit is only checked when the plugin opted in and a prompt would
            // otherwise be shown. It is keyed by plugin name, developer and image hash together.
            if(needsToAskUser && skipAskingIfWhitelisted && whitelistManager.IsWhitelisted(loadRequestForUser.PluginName, loadRequestForUser.PluginDeveloper, loadRequestForUser.ImageHash))
            {
                VTubeStudioAPI.APIDebug("Whitelist hit for image hash " + loadRequestForUser.ImageHash + ". Skip asking user.");
                needsToAskUser = false;
            }

            if(requestHasCustomData && needsToAskUser)
            {
                // Callback
                Action<YesNoImageResult> callback = (obj) =>
                {
                    bool allow = (obj.Result == YesNoResult.Yes);

                    if(allow)
                    {
                        whitelistManager.AddToWhitelist(loadRequestForUser.PluginName, loadRequestForUser.PluginDeveloper, loadRequestForUser.ImageHash, loadRequestForUser.ImageName);
                        // The same plugin/developer/hash is whitelisted on every "Yes", so later
                        // requests may skip the prompt when they set the skip flag.
                        queuedCustomItemLoadsAllowedByUser.Add(new Tuple<bool, ItemMetadata, APIBaseMessage<ItemLoadRequest>>(true, metadata, payload));

                        if(SAVE_THUMBNAILS)
                        {
                            // Custom texture that was loaded. In this case we do not have a thumbnail - generate one.
                            string whitelistPath = IOHelper.GetAPICustomImageDataThumbnailPath();
                            bool success = loadRequestForUser.SaveThumbnail(whitelistPath, loadRequestForUser.ImageHash, CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MIN);
                        }
                    }
                    else
                    {
                        queuedCustomItemLoadsAllowedByUser.Add(new Tuple<bool, ItemMetadata, APIBaseMessage<ItemLoadRequest>>(false, metadata, payload));
                    }

                    return;
                };

                VTubeStudioAPI.APIDebug($"Plugin \"{payload.sessionAuthInfo.pluginName}\" by developer \"{payload.sessionAuthInfo.developerName}\" wants to load a custom data item (\"{metadata.ItemFileName}\"). Asking user.");

                loadRequestForUser.RequestIDForLogging = metadata.ItemFileName;
                loadRequestForUser.ResultCallback = callback;

                imageYesNo.Ask(loadRequestForUser);
            }
            else
            {
                VTubeStudioAPI.APIDebug($"Plugin \"{payload.sessionAuthInfo.pluginName}\" by developer \"{payload.sessionAuthInfo.developerName}\" wants to load a custom data item (\"{metadata.ItemFileName}\"). Plugin has permission to load without asking.");
                loadNow(metadata, payload, false);
            }
        }
        else
        {
            VTubeStudioAPI.APIDebug($"Plugin \"{payload.sessionAuthInfo.pluginName}\" by developer \"{payload.sessionAuthInfo.developerName}\" wants to load a custom data item (\"{metadata.ItemFileName}\"). Plugin has permission to load without asking.");
            loadNow(metadata, payload, false);
        }
    }

    private static bool isPathInsideFolder(string baseFolder, string path)
    {
        try
        {
            string fullBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                              + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            // The base always ends in a separator, so a sibling folder whose name starts with the
            // base name (e.g. "Items2" beside "Items") does not match. The comparison ignores
            // case.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false after already sending the matching error to the plugin, so callers only need
    /// to stop.
    /// </summary>
    private bool doCanLoadChecks(APIBaseMessage<ItemLoadRequest> payload)
    {
        if(itemManager.IsSceneFull())
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CannotLoadItemSceneFull,
                                     "Cannot load any more items because the scene is already full " +
                                     $"(max. {ItemConfigWindow.GetMaxItemCount()} items, scene currently has {itemManager.ItemCountInScene()}).");
            return false;
        }

        if(!itemManager.CanLoadItemsRightNow())
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CannotCurrentlyLoadItem, "Cannot currently load items. This could be because the user has certain config/item windows open.");
            return false;
        }

        // Check that the requested order is still free if required
        if(payload.data.failIfOrderTaken && !itemManager.GetAvailableSpots().Contains(payload.data.order))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemOrderAlreadyTaken, $"The requested item order ({payload.data.order}) is already taken. " +
                                                                            "As requested, the item will not be loaded because the order is already taken.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads and rejections approved in the prompt callback are applied here on the next frame. The
    /// queue is static, so it is shared by all instances.
    /// </summary>
    private void Update()
    {
        if(PlatformHelper.IsDesktop && queuedCustomItemLoadsAllowedByUser.Count > 0)
        {
            foreach(var queuedReq in queuedCustomItemLoadsAllowedByUser)
            {
                // Only entries the user allowed are loaded; every other entry, rejected or
                // incomplete, gets the rejection error.
                if(queuedReq != null && queuedReq.Item2 != null && queuedReq.Item3 != null && queuedReq.Item1)
                {
                    ItemMetadata metadata = queuedReq.Item2;
                    var payload = queuedReq.Item3;
                    loadNow(metadata, payload, true);
                }
                else
                {
                    VTubeStudioAPI.SendError(queuedReq.Item3, ErrorID.ItemCustomDataLoadRequestRejectedByUser, "User has rejected loading this item.");
                }
            }

            // The whole queue is cleared after one pass, so each answer is handled once.
            queuedCustomItemLoadsAllowedByUser.Clear();
        }
    }

    /// <summary>
    /// Loading is synchronous: ConfigureItem is expected to raise ItemChangeEvent(Added) before it
    /// returns, so lastMetaDataForLoadedItem can be compared by reference with the expected
    /// metadata.
    /// </summary>
    public void loadNow(ItemMetadata itemMetadata, APIBaseMessage<ItemLoadRequest> payload, bool isDelayedCustomImageLoad)
    {
        // Item cannot be spawned if it would cause too many items or other reasons
        if(isDelayedCustomImageLoad && !doCanLoadChecks(payload))
        {
            return;
        }

        expectedMetaDataForLoadedItem = itemMetadata;
        itemConfigWindow.ConfigureItem(itemMetadata, true);

        string instanceID = String.Empty;

        // A reference match proves the item just added is the one this request configured. Both
        // fields are reset on either path so a stale value can't match the next load.
        if(lastMetaDataForLoadedItem != null && lastMetaDataForLoadedItem == expectedMetaDataForLoadedItem)
        {
            instanceID = lastMetaDataForLoadedItem.ItemInstanceUUID;
            expectedMetaDataForLoadedItem = null;
            lastMetaDataForLoadedItem = null;
        }
        else
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemFileNameNotFound, "Failed to load item because given file/folder name was not found in Items folder or file broken/invalid.");
            expectedMetaDataForLoadedItem = null;
            lastMetaDataForLoadedItem = null;
            return;
        }

        // Item was loaded

        // Set item to remove if plugin closes/disconnects
        if(payload.data.unloadWhenPluginDisconnects)
        {
            // This stores sessionAuthInfo.sessionID, and the disconnect handler matches on the
            // session ID it is given.
            itemsToRemoveWhenSessionDisconnects.Add(new Tuple<string, string>(payload.sessionAuthInfo.sessionID, instanceID));
        }

        APIBaseMessage<ItemLoadResponse> apiResponse = VTubeStudioAPI.GetBasicResponse<ItemLoadResponse>(payload.websocketSessionID, payload.requestID, "ItemLoadResponse");
        apiResponse.data = new ItemLoadResponse();
        apiResponse.data.instanceID = instanceID;
        apiResponse.data.fileName = payload.data.fileName;

        VTubeStudioAPI.sendToSession(apiResponse);
    }

    public void ItemChangeEvent(SceneItem item, ItemController.ItemAction action)
    {
        if(PlatformHelper.IsSmartphone)
        {
            return;
        }

        // Items without info, or items for which IsAnyVNet is true, are never recorded as the
        // loaded item.
        if(item == null || item.ItemInfo == null || item.IsAnyVNet())
        {
            return;
        }

        if(action == ItemController.ItemAction.Added)
        {
            // Remember the metadata of the item that was just added so loadNow can check it against the expected one.
            lastMetaDataForLoadedItem = item.ItemInfo;
        }
    }

    public void APISessionConnectedDisconnected(string sessionID, APISessionEvent connectionEvent)
    {
        if (PlatformHelper.IsSmartphone) {
            return;
        }

        if(!initialized)
        {
            return;
        }

        if(StringHelper.IsNullOrEmptyOrWhitespace(sessionID) || (connectionEvent != APISessionEvent.Closed)) // We don't care about new connections
        {
            return;
        }

        // Open prompts from the closed session are cancelled first, so they can't queue a load for
        // a plugin that is gone.
        imageYesNo.CancelActiveFromSession(sessionID);

        // Collect items from this session to remove now
        var toRemoveTemp = itemsToRemoveWhenSessionDisconnects.Where((x) => x.Item1.Equals(sessionID)).ToList();

        // Remove from original list
        itemsToRemoveWhenSessionDisconnects = itemsToRemoveWhenSessionDisconnects.Where((x) => !x.Item1.Equals(sessionID)).ToList();

        foreach(var toRemControl in toRemoveTemp)
        {
            itemsToDeleteAsSoonAsPossible.Add(toRemControl.Item2);
        }

        // Any running retry is cancelled before starting a new one, so two disconnects never leave
        // two repeating invokes.
        CancelInvoke(nameof(tryRemoveItemsBecausePluginDisconnected));

        // Repeat as long as item could not be removed because windows were open (item id was not removed from new list in that function)
        InvokeRepeating(nameof(tryRemoveItemsBecausePluginDisconnected), 0.11f, 0.23f);
    }

    private void tryRemoveItemsBecausePluginDisconnected()
    {
        // Do not remove if the user has config window open etc.
        if(Lean.Gui.LeanWindow.NoWindowActive(LeanWindowType.Any))
        {
            // Cancel and remove items from scene
            CancelInvoke(nameof(tryRemoveItemsBecausePluginDisconnected));

            var itemsInScene = itemManager.GetAllItemsInScene().ToArray();

            foreach(var item in itemsInScene)
            {
                ItemMetadata metadata = item.ItemInfo;

                if(metadata != null && metadata.ItemInstanceUUID != null)
                {
                    if(itemsToDeleteAsSoonAsPossible.Contains(metadata.ItemInstanceUUID))
                    {
                        item.RemoveItem(false, true);
                    }
                }
            }

            // Cleared only after a pass that ran. IDs whose item is no longer in the scene are
            // dropped here too.
            itemsToDeleteAsSoonAsPossible.Clear();
        }
    }

    protected override bool InitializeInternal()
    {
        itemManager = FindFirstObjectByType<ItemController>();
        itemConfigWindow = FindFirstObjectByType<ItemConfigWindow>();
        imageYesNo = ImageYesNo.Instance();
        whitelistManager = CustomDataItemWhitelistManager.Instance();

        // The executor only counts as initialized when all four dependencies were found, since the
        // request path uses them without null checks.
        return (itemManager != null) && (itemConfigWindow != null) && (imageYesNo != null) && (whitelistManager != null);
    }

    protected override string GetExecutorRequestName()
    {
        return "ItemLoadRequest";
    }

    /// <summary>
    /// Try to create and save custom image data in a temporary file. This file will then be handled as a hand-made item.
    /// Plugins that use this must request a permission for this action since you can basically make the API load anything
    /// as custom image data (which can be mis-used).
    /// </summary>
    /// <param name="data">Custom request data.</param>
    /// <param name="mbSize">MB size of the provided base64 string (minus a small overhead factor).</param>
    /// <param name="filenameWithoutExtension">The filename without extension must not include region (e.g. ".png" at the end).</param>
    /// <param name="pluginDeveloper">The developer of the plugin that is loading this data.</param>
    /// <param name="timeLimit">Amount of time the user has to react before asking a question. &lt; 0 means no limit.</param>
    /// <param name="hasToAskUser">True if the request only makes sense with user confirmation. False is for handling edge case errors.</param>
    /// <returns>Tuple when invalid data is provided. Item1 false, Item2 null. Item1 true for success and Item2 has the new file name. Item3 is a request data object to ask the user if certain custom data may be loaded or null, if it is not needed.</returns>
    private Tuple<bool, string, YesNoImageRequest> loadCustomImageData(ItemLoadRequest data, float mbSize, string filenameWithoutExtension, string pluginName, string pluginDeveloper, float timeLimit, bool hasToAskUser, string sessionID, bool cancelWhenSessionCloses, bool isGIF)
    {
        Texture2D tex = null;
        byte[] imageBytes = null;

        try
        {
            // Raw bytes are kept only for GIFs: they are written to disk unchanged, while other
            // images are re-encoded to PNG from the texture.
            imageBytes = isGIF ? Convert.FromBase64String(data.customDataBase64) : null;
            tex = isGIF
                ? GifHelper.CheckIfGifValidForAPILoadAndGetFirstFrameIfSo(imageBytes, CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MIN, CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MAX, CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MIN, CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MAX, CUSTOM_ITEM_DATA_GIF_FRAMES_MAX)
                : TextureHelper.TextureFromStringOrNull(data.customDataBase64);
        }
        catch // Failed to convert base64 string to actual image
        {
            if(tex != null)
            {
                GameObject.Destroy(tex);
            }

            tex = null;
        }

        // Both sides must be within 64..2048 pixels. Textures outside that range are destroyed
        // here so they don't leak.
        if(tex == null || tex.width < CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MIN || tex.height < CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MIN || tex.width > CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MAX || tex.height > CUSTOM_ITEM_DATA_WIDTH_HEIGHT_MAX)
        {
            bool totalFailure = (tex == null);

            if(totalFailure)
            {
                VTubeStudioAPI.APIDebugError($"Failed to create texture from custom data (~{mbSize} MB).");
            }
            else
            {
                // An 8x8 result is logged separately as a sign of a texture load failure, not a
                // truly 8x8 image.
                if(tex.width == tex.height && tex.width == 8 && tex.height == 8)
                {
                    VTubeStudioAPI.APIDebugError($"Invalid size. Width: {tex.width}, height: {tex.height}. This indicates a texture load failure.");
                }
                else
                {
                    VTubeStudioAPI.APIDebugError($"Invalid size. Width: {tex.width}, height: {tex.height}");
                }
            }

            if(!totalFailure)
            {
                GameObject.Destroy(tex);
            }
            
            return new Tuple<bool, string, YesNoImageRequest>(false, null, null);
        }

        string newFileEnding = isGIF ? ".gif" : ".png";

        // valid! save as image file
        string imageName = filenameWithoutExtension;

        // compute hash (used for custom data sharing purposes)
        string hash = HashHelper.ComputeSha1Hash(isGIF ? imageBytes : Convert.FromBase64String(data.customDataBase64), false).ToLowerInvariant().Trim();

        // remove temporary files created by custom data items at next load (at this time they need to be gone, because they are for one-time loads only and can potentially raise security concerns since plugins generate them)
        string filename = (CUSTOM_DATA_PREFIX + hash.Substring(0, 8) + "_" + imageName + newFileEnding).ToLowerInvariant();
        
        string saveFolder = IOHelper.GetDragAndDropItemFolderPath(); // load as item in drag and drop items folder - auto loaded when game boots

        string savePath = System.IO.Path.Combine(saveFolder, filename);

        try
        {
            // An existing file with the same name is reused, not rewritten. The same name means
            // the same hash prefix, so in practice the same image.
            if(!IOHelper.CheckIfFileExists(savePath))
            {
                IOHelper.CreateFolderIfItDoesntExist(saveFolder);

                if(isGIF)
                {
                    IOHelper.WriteFile(savePath, imageBytes);
                }
                else
                {
                    byte[] finalImageData = tex.EncodeToPNG();
                    IOHelper.WriteFile(savePath, finalImageData);
                }
            }
        }
        catch
        {
            VTubeStudioAPI.APIDebugError($"Failed to save temporary file for custom item data: \"{filename}\"");
            return new Tuple<bool, string, YesNoImageRequest>(false, null, null);
        }

        string askString = string.Format(L.GetString("plugin_load_image_req"), pluginName);
        YesNoImageRequest req = new YesNoImageRequest();

        if(hasToAskUser)
        {
            // Texture copies go to the prompt because tex is destroyed below before the user
            // answers.
            req.CopyAndPrepareTextures(tex);
            req.RequestedByPluginSessionID = sessionID;
            req.CancelWhenSessionClosed = cancelWhenSessionCloses;
            req.ImageHash = hash;
            req.ImageName = filenameWithoutExtension;
            req.PluginName = pluginName;
            req.PluginDeveloper = pluginDeveloper;
            req.MainText = askString;
            req.SecondaryText = isGIF ? "(GIF)" : "";
            // Negative time limits are clamped to -1, which the parameter docs call "no limit".
            req.TimeLimit = MathExtensions.ClampBetween(timeLimit, -1f, float.MaxValue);
            req.HasFrame = true;
            req.TimeLimitVisible = true;
        }

        if(tex != null)
        {
            GameObject.Destroy(tex);
        }
        
        // Return temporary filename to work with it later (code will handle it like an item filename)
        return new Tuple<bool, string, YesNoImageRequest>(true, filename, req);
    }

    /// <summary>
    /// Check if a string is a valid API temp item filename. Will return the string without file extension.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private static Tuple<bool, string> checkCustomDataFileName(string fileName)
    {
        // The 8..32 length limit counts the extension too: "abcd.png" is the shortest allowed
        // name.
        if(string.IsNullOrEmpty(fileName) || fileName.Length < CUSTOM_DATA_FILENAME_MIN_LEN || fileName.Length > CUSTOM_DATA_FILENAME_MAX_LEN)
        {
            return new Tuple<bool, string>(false, null);
        }

        string trimmed = StringHelper.TrimAndLower(fileName);

        if(trimmed.Length < CUSTOM_DATA_FILENAME_MIN_LEN || trimmed.Length > CUSTOM_DATA_FILENAME_MAX_LEN)
        {
            return new Tuple<bool, string>(false, null);
        }

        if(!fileName.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) && !fileName.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) && !fileName.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase))
        {
            return new Tuple<bool, string>(false, null);
        }

        // regex and other stuff
        string withoutExt = StringHelper.TrimAndLower(fileName.Remove(fileName.Length - ".png".Length));

        if(withoutExt == null || withoutExt.Length < 1)
        {
            return new Tuple<bool, string>(false, null);
        }

        // Only letters, digits and hyphens may remain. This keeps separators and ".." out of the
        // name that later becomes a path part.
        string pattern = "^([a-zA-Z0-9\\-]){1," + (CUSTOM_DATA_FILENAME_MAX_LEN) + "}$";

        // compare with RegEx pattern
        // Max 32 chars plus file ending
        if(!Regex.Match(withoutExt, pattern, RegexOptions.IgnoreCase).Success)
        {
            return new Tuple<bool, string>(false, null);
        }

        // True, name
        return new Tuple<bool, string>(true, withoutExt);
    }

    private void Start()
    {
        // Temporary files left from a crash are removed at startup and again on quit, so
        // plugin-generated images never load as normal drag-and-drop items.
        deleteCustomDataItems();
    }

    private void OnApplicationQuit()
    {
        deleteCustomDataItems();
    }

    private static void deleteCustomDataItems()
    {
        if(!PlatformHelper.IsDesktop)
        {
            return;
        }

        int deletedFiles = IOHelper.DeleteFilesWithPrefixInFolder(IOHelper.GetDragAndDropItemFolderPath(), CUSTOM_DATA_PREFIX);
        VTubeStudioAPI.APIDebug($"Deleting custom data item files created in folder \"{IOHelper.DragAndDropItemFolderName}\" by plugins. " + $"Deleted {deletedFiles} item file{StringHelper.Plural(deletedFiles)}.");
    }
}
