/*
 * Describes one item placed in the scene: its source file or URL, asset type, display settings,
 * pin target, web-page options and the ownership state used when items are shared over VNet.
 * Fields without NonSerialized are the ones saved with a scene, while NonSerialized fields hold
 * runtime state such as the scene object, file info and VNet bookkeeping. Instances come from
 * three factories: FromPath classifies a file or folder on disk, FromURL builds a web item from
 * configured defaults, and FromVNetBorrowed copies another item under a new owner. The static
 * VNetItemIDCounter is shared by all instances; the factories copy its current value, while
 * SetVNetID copies it and then advances it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using Live2D.Cubism.Framework.Raycasting;

[Serializable]
public class ItemMetadata
{    
    /**
     * A bunch of local variables that can still be serialized into JSON but aren't required
     * and should perhaps be moved out in the future.
     */
    [NonSerialized]
    public bool ShouldSetPosition = false;

    [NonSerialized]
    public bool IsVNetModel = false;

    [NonSerialized]
    public bool IsVNetItem = false;

    [NonSerialized]
    public ulong VNetOwner = 0;

    [NonSerialized]
    public ulong VNetFileOwner = 0;

    /// <summary>
    /// Serialized, unlike the other VNet fields. They start at 0 and -1, and within this class only
    /// FromVNetBorrowed sets them, to the previous owner and that owner's item ID.
    /// </summary>
    public ulong VNetJustBorrowedFrom = 0;
    public int VNetJustBorrowedFromItemID = -1;

    [NonSerialized]
    public bool IsVNetBorrowed = false;

    /// <summary>
    /// Session ID taken from CollabState at the moment of borrowing by FromVNetBorrowed; it stays
    /// null until set.
    /// </summary>
    [NonSerialized]
    public byte[] BorrowedDuringVNetSessionID = null;

    [NonSerialized]
    public VNetAssetShareResult VNetAsset = null; // only used when VNet is active

    public string ItemName = null;

    [NonSerialized]
    public int SpawnBottomLeftWithOffset = 0;

    [NonSerialized]
    public string DiscordReactiveUserID = String.Empty;

    [NonSerialized]
    public bool IsDiscordReactiveWebItem = false;

    public GameObject ItemObjectInScene = null;

    public string ItemFileName = null;

    [NonSerialized]
    public string ItemFileNameWithFullPath = null;

    [NonSerialized]
    public string VTubeJSONFullPath = null; // only used for Live2D items

    public bool IsAnimated = false;
    public bool IsVideo = false;
    public bool IsModel = false;
    public bool IsWeb = false;
    public bool IsCensored = false;
    public bool IsFlipped = false;
    public bool IsLocked = false;

    public float Smoothing = 0f;

    public int Order = 0;

    [NonSerialized]
    public bool QuickAdded = false;

    [NonSerialized]
    public bool LoadedFromScene = false;

    [NonSerialized]
    public bool WasJustDraggedIn = false;

    [NonSerialized]
    public bool VNetReadThisFileFromDragAndDropFolder = false;

    public bool IsPinned = false;

    public bool Selected = true;
    public bool TrackingModel = true;
    /// <summary>
    /// The factories use -1 for non-animated items; FromPath reads a real rate through GetAnimFPS
    /// only when the item is animated.
    /// </summary>
    public double FPS = -1;

    public string PinnedTo = String.Empty;
    public string PinnedModel_Live2D = String.Empty;
    public string PinnedModel_VTS = String.Empty;
    public string PinnedModel_InternalID = string.Empty;
    public string PinnedVertexIDs = string.Empty;
    /// <summary>
    /// Created per instance, so two items never share the same list object.
    /// </summary>
    public List<Vector3> PinnedVertexPositions = new List<Vector3>();
    public Vector3 PinnedVertexCenterOffset = Vector3.zero;

    public float ModelScaleMultiplier = 1;

    public float Rotation = 0;

    [NonSerialized]
    public float ModelRotationWhenPinned = 0;

    public float Size = -1;

    [NonSerialized]
    public UnityEngine.Vector2 InitialBoxColliderSize = new UnityEngine.Vector2(0, 0);

    public UnityEngine.Vector3 Position = Vector3.zero;

    public ItemAssetType AssetType = ItemAssetType.Unknown;

    public string Group = String.Empty;
    public string Scene = String.Empty;
    public bool FromWorkshop = false;

    public float FadeTime = 0.5f;

    [NonSerialized]
    public System.Nullable<DateTime> LastWriteTime = null;

    [NonSerialized]
    public long FileSizeBytes = -1;

    public bool FromHotkey = false;

    public string Plugin = String.Empty;

    public bool FromAPI = false;

    [NonSerialized]
    public bool AutoDeactivate = false;

    [NonSerialized]
    public float DeactivateInSeconds = 0;

    [NonSerialized]
    public string RemoveWhenSessionDisconnects = String.Empty;

    [NonSerialized]
    public SceneItem SceneItemComponent = null;

    [NonSerialized]
    public bool PinnedToForeignVNetModel = false;
    
    [NonSerialized]
    public SceneItem ForeignVNetModelItem = null;

    [NonSerialized]
    public List<CubismRaycastHit> ForeignVNetModelRaycastHits = null;

    [NonSerialized]
    public MessageHandler_CrossPin.VNetCrossPinData CrossPinOnceLoaded = null;

    [NonSerialized]
    public bool WaitingForDeletionAfterCrossPin = false;

    [NonSerialized]
    public UInt64 WaitingForDeletionAfterCrossPin_Recipient = 0;

    [NonSerialized]
    public ulong ForeignVNetModelItemSteamID = 0;

    [NonSerialized]
    public int VNetItemID = -1;

    [NonSerialized]
    public bool FrameSizeMismatch = false;

    public string WebItemURL = string.Empty;
    public bool WebItemUseCustomCSS = WebItemConstants.DEFAULT_USE_CUSTOM_CSS;
    public string WebItemCustomCSS = WebItemConstants.DEFAULT_CUSTOM_CSS;
    public int WebItemZoomPercent = WebItemConstants.DEFAULT_WEB_ITEM_ZOOM;
    public float WebItemAlphaMultiplier = 1.0f;
    public Vector4 WebItemCropLeftRightTopBottom = new Vector4(0, 0, 0, 0);
    public Vector2 WebItemSizeInUnityUnits = new Vector2(0.6f, 0.3f);
    public Vector2Int WebItemSizeInPixels = new Vector2Int(WebItemConstants.DEFAULT_WEB_ITEM_RES_XY.x, WebItemConstants.DEFAULT_WEB_ITEM_RES_XY.y);
    public bool WebItemAllowTransparentBackground = true;
    public bool WebItemMuted = false;
    public bool WebItemAllowLocalURLs = false;
    public bool WebItemInteractable = true;
    public float WebItemScrollSensitivity = 0.4f;

    /// <summary>
    /// A new random UUID is generated whenever an ItemMetadata is constructed, including by each
    /// factory below, so a borrowed copy gets its own UUID rather than the source's.
    /// </summary>
    public string ItemInstanceUUID = HashHelper.GetRandomUUID(true);

    /// <summary>
    /// Shared by all instances; within this class only SetVNetID advances it.
    /// </summary>
    [NonSerialized]
    public static int VNetItemIDCounter = 0;
    public ItemMetadata()
    {

    }
    /// <summary>
    /// Fallback rate that GetAnimFPS returns when no per-item value is stored.
    /// </summary>
    [NonSerialized]
    public static readonly double DEFAULT_ITEM_FPS = 15;

    /// <summary>
    /// Classifies a path and builds its metadata, or returns null when the type is unsupported or
    /// file info can't be read. Example: a path ending in cat.PNG gives ItemName cat, ItemFileName
    /// cat.PNG, AssetType Image and FPS -1, because the extension checks ignore case.
    /// </summary>
    public static ItemMetadata FromPath(string itemPath)
    {
        bool isGIF = itemPath.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase);
        bool isLive2D = IsLive2DItem(itemPath);
        // Live2D is tested first, so a folder holding both a .vtube.json file and image frames
        // becomes a Live2D item, not an animation folder.
        bool isAnimation = (!isLive2D) && IsAnimation(itemPath);
        bool isAnimated = isGIF || isAnimation;
        // JPG files are also treated as Image here.
        bool isPNG = itemPath.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase)
                  || itemPath.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase);
        bool isMOVCheck = false;
        bool isMOV = isMOVCheck && itemPath.EndsWith(".mov", StringComparison.InvariantCultureIgnoreCase);
        bool isMP4 = (isMOVCheck) && itemPath.EndsWith(".mp4", StringComparison.InvariantCultureIgnoreCase);
        string filenameOnly = Path.GetFileNameWithoutExtension(itemPath);
        string assetOnly = Path.GetFileName(itemPath);

        // The first .vtube.json entry in directory-listing order; null for anything that isn't
        // Live2D.
        string live2dVTubeJSONFile = isLive2D ? GetVTubeJSONFilesInFolder(itemPath).FirstOrDefault() : null;
        
        // 7 Aug 2021 / 0.8.2 - added additional items in order to determine what type of item this is. Super dirty code now. nice.
        ItemAssetType assetType;

        // The checks run in this order, so a folder whose own name ends in .png or .jpg is typed
        // as Image before the folder checks are reached.
        if (isPNG)
        {
            assetType = ItemAssetType.Image;
        }
        else if (isAnimation)
        {
            assetType = ItemAssetType.AnimationFolder;
        }
        else if (isGIF)
        {
            assetType = ItemAssetType.AnimationGIF;
        }
        else if (isMOV)
        {
            assetType = ItemAssetType.AnimationMOV;
        }
        else if (isMP4)
        {
            assetType = ItemAssetType.AnimationMP4;
        }
        else if (isLive2D)
        {
            assetType = ItemAssetType.Live2D;
        }
        else
        {
            // Anything else, such as a .txt file or a folder with no frames and no .vtube.json, is
            // rejected with a logged error.
            Debug.LogError("Failed to load file \"" + filenameOnly + "\" as item or animated item. Unknown type.");
            return null;
        }

        string itemFileName = String.Empty;
        DateTime lastFile;
        long fileSizeBytes;
        bool fromWorkshop;

        try
        {
            // itemFileName is the file whose date and size get recorded: for Live2D, the first PNG
            // or JPG in the folder, falling back to the .vtube.json path.
            if (isLive2D)
            {
                itemFileName = IOHelper.FindFirstPNGOrJPGInFolder(itemPath);
                itemFileName = itemFileName == null ? live2dVTubeJSONFile : itemFileName;
            }

            if (isGIF || isPNG)
            {
                itemFileName = itemPath;
            }
            else if (isAnimation)
            {
                // For an animation folder the alphabetically first frame is used, for example
                // frame_01.png before frame_02.png.
                List<string> allPNGsAndJPGs = Directory.GetFileSystemEntries(itemPath, "*.*")
                                    .Where(s => s.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase))
                                    .OrderBy(s => s)
                                    .ToList();

                if(allPNGsAndJPGs.Count > 0)
                {
                    itemFileName = allPNGsAndJPGs[0];
                }
            }
        }
        catch {}

        try
        {            
            // An empty file name yields DateTime.MinValue and size -1 without touching the disk.
            lastFile = StringHelper.IsNullOrEmptyOrWhitespace(itemFileName) ? DateTime.MinValue : File.GetLastWriteTime(itemFileName);
            fileSizeBytes = StringHelper.IsNullOrEmptyOrWhitespace(itemFileName) ? -1 : new FileInfo(itemFileName).Length;
        }
        catch (Exception)
        {
            // A failed read is reported both in the log and as a localized info window. It then
            // returns null, just like an unknown type.
            Debug.LogError("Failed get file info for item \"" + filenameOnly + "\". The filename/path might be too long or contain invalid characters like + or space.");
            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(string.Format(L.GetString("failed_read_m_file_info", null), filenameOnly == null ? "NULL" : filenameOnly), null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
            return null;
        }

        fromWorkshop = WorkshopHelper.ItemMayBeFromWorkshop(itemPath);

        if (fromWorkshop)
        {
            // The restored name becomes ItemName and is also the key for GetAnimFPS below, so a
            // stored FPS is looked up under the restored name rather than the on-disk one.
            filenameOnly = WorkshopHelper.GetOriginalItemNameBeforeWorkshop(filenameOnly);
        }

        // ItemFileName keeps the on-disk name with its extension, while ItemFileNameWithFullPath
        // holds the path as passed in. VNetItemID takes the counter's current value without
        // advancing it.
        return new ItemMetadata()
        {
            ItemName = filenameOnly,
            ItemFileNameWithFullPath = itemPath,
            ItemFileName = assetOnly,
            IsAnimated = isAnimated,
            Order = 0,
            TrackingModel = true,
            FPS = isAnimated ? GetAnimFPS(filenameOnly) : -1,
            IsVideo = isMOV || isMP4,
            IsModel = isLive2D,
            IsWeb = false,
            QuickAdded = false,
            LastWriteTime = lastFile,
            AssetType = assetType,
            FileSizeBytes = fileSizeBytes,
            FromWorkshop = fromWorkshop,
            VTubeJSONFullPath = live2dVTubeJSONFile,
            VNetItemID = VNetItemIDCounter
        };
    }

    /// <summary>
    /// Builds a web item for a URL, taking transparency, local-URL, mute and scroll defaults from
    /// ConfigManager. Scroll sensitivity is clamped to 0..1, so a configured 1.7 becomes 1 and a
    /// missing value gives 0.4.
    /// </summary>
    public static ItemMetadata FromURL(string itemURL)
    {
        ItemAssetType assetType = ItemAssetType.Web;
        bool quickAdded = true;
        bool isWeb = true;

        float scrollSensitivity = MathExtensions.Clamp01(ConfigManager.GetFloat(ConfigManager.C_WEBITEM_DEFAULT_SCROLL_SENSITIVITY, 0.4f));
        bool transparentBackground = ConfigManager.GetBool(ConfigManager.C_WEBITEM_DEFAULT_TRANSPARENT_BG, true);
        bool localURLsAllowed = ConfigManager.GetBool(ConfigManager.C_WEBITEM_DEFAULT_ALLOW_LOCAL_URLS, false);
        bool muted = ConfigManager.GetBool(ConfigManager.C_WEBITEM_DEFAULT_MUTED, false);

        // There is no file behind a web item, so LastWriteTime is the current local time and
        // FileSizeBytes is 0 rather than -1.
        ItemMetadata item = new ItemMetadata()
        {
            ItemName = "WebItem",
            ItemFileNameWithFullPath = string.Empty,
            ItemFileName = string.Empty,
            IsAnimated = false,
            Order = 0,
            TrackingModel = true,
            FPS = -1,
            IsVideo = false,
            IsModel = false,
            QuickAdded = quickAdded,
            LastWriteTime = TimeHelper.CurrentLocalTime(),
            AssetType = assetType,
            FileSizeBytes = 0,
            FromWorkshop = false,
            VTubeJSONFullPath = null,
            VNetItemID = VNetItemIDCounter,
            IsWeb = isWeb,
            WebItemURL = itemURL,
            WebItemZoomPercent = WebItemConstants.DEFAULT_WEB_ITEM_ZOOM,
            WebItemAlphaMultiplier = 1f,
            WebItemCropLeftRightTopBottom = new Vector4(0, 0, 0, 0),
            WebItemSizeInUnityUnits = new Vector2(0.6f, 0.3f),
            WebItemSizeInPixels = new Vector2Int(WebItemConstants.DEFAULT_WEB_ITEM_RES_XY.x, WebItemConstants.DEFAULT_WEB_ITEM_RES_XY.y),
            WebItemMuted = muted,
            WebItemAllowLocalURLs = localURLsAllowed,
            WebItemAllowTransparentBackground = transparentBackground,
            WebItemInteractable = true,
            WebItemScrollSensitivity = scrollSensitivity
        };

        return item;
    }

    /// <summary>
    /// True only for an existing directory with at least one PNG or JPG entry directly inside it;
    /// subfolders aren't searched. A directory without frames also logs an error, so calling this
    /// on an ordinary folder produces that log.
    /// </summary>
    public static bool IsAnimation(string fileName)
    {
        if(!StringHelper.IsNullOrEmpty(fileName) && IOHelper.CheckIfDirExists(fileName))
        {
            List<string> allPNGsAndJPGs = Directory.GetFileSystemEntries(fileName, "*.*")
                                    .Where(s => s.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase))
                                    .ToList();

            if(allPNGsAndJPGs.IsEmpty())
            {
                Debug.LogError("Directory \"" + fileName + "\" does not contain any valid animation frames. Needs at least one PNG or JPG.");
            }

            return !allPNGsAndJPGs.IsEmpty();
        }
        return false;
    }

    /// <summary>
    /// A directory counts as Live2D when it directly contains at least one entry matching
    /// *.vtube.json.
    /// </summary>
    public static bool IsLive2DItem(string fileName)
    {
        return fileName != null && IOHelper.CheckIfDirExists(fileName) &&
               GetVTubeJSONFilesInFolder(fileName).Count() > 0;
    }

    /// <summary>
    /// Returns an empty list rather than null for a path that isn't a directory, so callers can use
    /// Count and FirstOrDefault directly.
    /// </summary>
    public static List<string> GetVTubeJSONFilesInFolder(string fileName)
    {
        if (IOHelper.CheckIfDirExists(fileName))
        {
            return Directory.GetFileSystemEntries(fileName, "*.vtube.json").ToList();
        }
        return new List<string>();
    }

    /// <summary>
    /// Per-item rate stored in PlayerPrefs under the FPS prefix plus the item name. For example, an
    /// item named cat with nothing stored gives 15.
    /// </summary>
    public static float GetAnimFPS(string itemName)
    {
        return PlayerPrefs.GetFloat(ConfigManager.C_FPS_ITEM_PREFIX + itemName, (float)DEFAULT_ITEM_FPS);
    }

    /// <summary>
    /// Only images, GIFs, animation folders and Live2D items can be shared, and only when the item
    /// isn't already a VNet item or model. Web, MP4 and MOV items return false.
    /// </summary>
    public bool SupportsVNet()
    {
        bool supported = AssetType == ItemAssetType.Image
                       || AssetType == ItemAssetType.AnimationGIF
                       || AssetType == ItemAssetType.AnimationFolder
                       || AssetType == ItemAssetType.Live2D;

        return supported && !IsAnyVNet();
    }

    /// <summary>
    /// Assigns the current counter value and then advances it, so successive calls on different
    /// items give 0, 1, 2 and so on.
    /// </summary>
    public void SetVNetID()
    {
        VNetItemID = VNetItemIDCounter; // static counter to generate item IDs
        VNetItemIDCounter++;
    }

    /// <summary>
    /// MP4, MOV, Unknown and any other type such as Web all map to VNetAssetType.Unknown.
    /// </summary>
    public VNetAssetType GetVNetItemType()
    {
        switch (AssetType)
        {
            case ItemAssetType.Image: return VNetAssetType.Item_Image;
            case ItemAssetType.AnimationGIF: return VNetAssetType.Item_GIF;
            case ItemAssetType.AnimationFolder: return VNetAssetType.Item_AnimFolder;
            case ItemAssetType.Live2D: return VNetAssetType.Item_Live2D;
            case ItemAssetType.Unknown: return VNetAssetType.Unknown;
            case ItemAssetType.AnimationMP4: return VNetAssetType.Unknown;
            case ItemAssetType.AnimationMOV: return VNetAssetType.Unknown;
            default: return VNetAssetType.Unknown;
        }
    }

    /// <summary>
    /// Reverse mapping. VTubeStudioModel and Item_Live2D both become Live2D, so converting back and
    /// forth is not one-to-one.
    /// </summary>
    public static ItemAssetType VNetAssetTypeToVTubeStudioItemAssetType(VNetAssetType vNetItemAssetType)
    {
        switch (vNetItemAssetType)
        {
            case VNetAssetType.VTubeStudioModel: return ItemAssetType.Live2D;
            case VNetAssetType.Item_Image: return ItemAssetType.Image;
            case VNetAssetType.Item_GIF: return ItemAssetType.AnimationGIF;
            case VNetAssetType.Item_AnimFolder: return ItemAssetType.AnimationFolder;
            case VNetAssetType.Item_Live2D: return ItemAssetType.Live2D;
            case VNetAssetType.Unknown: return ItemAssetType.Unknown;
            default: return ItemAssetType.Unknown;
        }
    }

    public bool IsAnyVNet()
    {
        return IsVNetItem || IsVNetModel;
    }

    /// <summary>
    /// Steam ID of whoever owns the model this item is pinned to. That is the foreign model's owner
    /// when pinned to a foreign model that is still set; otherwise it is the local user's own ID.
    /// It returns 0 when the item isn't pinned.
    /// </summary>
    public ulong GetPinnedSteamID()
    {
        if (IsPinned)
        {
            if (PinnedToForeignVNetModel)
            {
                if (ForeignVNetModelItem != null)
                {
                    return ForeignVNetModelItemSteamID;
                }
                else
                {
                    return SingletonMonoBehaviour<CollabState>.Instance().GetOwnSteamID();
                }
            }
            else
            {
                return SingletonMonoBehaviour<CollabState>.Instance().GetOwnSteamID();
            }
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Makes a local copy of another user's item for newOwnerSteamID. The copy is marked borrowed
    /// and records the previous owner, item ID and current session. It clears the VNet item, model
    /// and foreign-pin flags but keeps the within-model pin settings and file owner. Position,
    /// size, rotation and pin target aren't copied and keep their defaults.
    /// </summary>
    public static ItemMetadata FromVNetBorrowed(ItemMetadata itemInfo, ulong newOwnerSteamID)
    {
        var CollabSingleton = SingletonMonoBehaviour<CollabState>.Instance();
        byte[] sessionID = CollabSingleton.GetSessionID();
        ulong originalOwner = itemInfo.VNetOwner;
        int originalItemID = itemInfo.VNetItemID;

        return new ItemMetadata()
        {
            ItemName = itemInfo.ItemName,
            ItemFileNameWithFullPath = itemInfo.ItemFileNameWithFullPath,
            ItemFileName = itemInfo.ItemFileName,
            IsAnimated = itemInfo.IsAnimated,
            TrackingModel = true,
            FPS = itemInfo.FPS,                               
            VNetAsset = itemInfo.VNetAsset,
            IsVideo = false,
            IsModel = itemInfo.IsModel,
            IsWeb = false,
            QuickAdded = true,
            LastWriteTime = itemInfo.LastWriteTime,
            AssetType = itemInfo.AssetType,
            FileSizeBytes = itemInfo.FileSizeBytes,
            FromWorkshop = itemInfo.FromWorkshop,
            VTubeJSONFullPath = itemInfo.VTubeJSONFullPath,
            VNetItemID = VNetItemIDCounter,
            IsVNetItem = false,
            IsVNetModel = false,
            PinnedToForeignVNetModel = false,
            IsFlipped = itemInfo.IsFlipped,
            IsLocked = false, // we don't want others to be able to lock our models while we're stealing it
            WithinModelPin_On = itemInfo.WithinModelPin_On,
            WithinModelPin_BackOn = itemInfo.WithinModelPin_BackOn,
            WithinModelPin_Layer = itemInfo.WithinModelPin_Layer,
            WithinModelPin_ArtMeshID = itemInfo.WithinModelPin_ArtMeshID,
            WithinModelPin_ArtMeshIDBackLayers = itemInfo.WithinModelPin_ArtMeshIDBackLayers ,
            WithinModelPin_DoNotPinToLayersAboveItem = itemInfo.WithinModelPin_DoNotPinToLayersAboveItem,
            WithinModelPin_SpecificPinLayer_On = itemInfo.WithinModelPin_SpecificPinLayer_On,
            WithinModelPin_SpecificPinLayer = itemInfo.WithinModelPin_SpecificPinLayer,
            WithinModelPin_ShowFrontBack = itemInfo.WithinModelPin_ShowFrontBack,
            WithinModelPin_SplitLive2DItemAt = itemInfo.WithinModelPin_SplitLive2DItemAt,
            Order = 0,
            VNetFileOwner = itemInfo.VNetFileOwner,
            VNetOwner = newOwnerSteamID,
            VNetJustBorrowedFrom = originalOwner,
            VNetJustBorrowedFromItemID = originalItemID,
            IsVNetBorrowed = true,
            BorrowedDuringVNetSessionID = sessionID
        };
    }

    #region Within-model pin data
    /// <summary>
    /// Settings for pinning inside a model's layers. FromVNetBorrowed copies every field of this
    /// region to the borrowed item.
    /// </summary>
    public bool WithinModelPin_On = false;
    public bool WithinModelPin_BackOn = false;
    public int WithinModelPin_Layer = -1;
    public bool WithinModelPin_SpecificPinLayer_On = false;
    public string WithinModelPin_SpecificPinLayer = string.Empty;
    public string WithinModelPin_ArtMeshID = string.Empty;
    public string WithinModelPin_ArtMeshIDBackLayers = string.Empty;
    public bool WithinModelPin_DoNotPinToLayersAboveItem = true;
    public bool WithinModelPin_ShowFrontBack = false;
    public string WithinModelPin_SplitLive2DItemAt = string.Empty;
    #endregion

}
