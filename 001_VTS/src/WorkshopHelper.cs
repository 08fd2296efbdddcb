/*
 * Static toolbox for Steam Workshop upload and download code: it builds links, looks up tags,
 * writes tagged log lines, checks preview images, screens file extensions, creates temp upload
 * folders, checks uploader lists and turns Steam description markup into TextMeshPro rich text.
 * Most file checks trim and lowercase a path and then test its end against one of three extension
 * lists, so only the end of the path affects the result. A static flag set by
 * WorkshopInteractionStarted and cleared by WorkshopInteractionEnded records whether a Workshop
 * flow is running, and WorkshopActive reports it only on desktop. The other members are constants
 * for tag names, key-value tag keys and preview limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using InfoWindowNamespace;
using Steamworks;
using Steamworks.Ugc;
using UnityEngine;

public static class WorkshopHelper
{
    /// <summary>
    /// A plain static flag with no locking; nothing in this class sets or clears it.
    /// </summary>
    public static bool QuickDownloadOngoing
    {
        get;
        set;
    }

    public static string GetWorkshopAgreementURL()
    {
        return SteamWorkshopAgreementURL;
    }

    /// <summary>
    /// An ID of 0 gives the front page link. Any other ID is appended to the item base URL, so
    /// 12345 gives that base followed by "12345".
    /// </summary>
    public static string GetWorkshopLinkFor(ulong fileID)
    {
        if (fileID == 0)
        {
            return GetWorkshopFrontPageLink();
        }

        return string.Format("{0}{1}", SteamWorkshopUploadBaseURL, fileID);
    }

    /// <summary>
    /// Null gives the front page link. Otherwise the ID is trimmed and lowercased before it is
    /// appended, so " 123 " becomes "123". An empty string is not treated like null and gives the
    /// bare item base URL.
    /// </summary>
    public static string GetWorkshopLinkFor(string fileID)
    {
        if (fileID == null)
        {
            return GetWorkshopFrontPageLink();
        }

        return SteamWorkshopUploadBaseURL + StringHelper.TrimAndLower(fileID);
    }

    public static string GetWorkshopFrontPageLink()
    {
        return SteamWorkshopPageBaseURL;
    }

    /// <summary>
    /// Returns false for a null or empty tag array or a null or blank tag. Only the query is
    /// lowercased and the stored tags are compared exactly, so asking for "Animated" looks for
    /// "animated" and never matches a stored tag that has capitals.
    /// </summary>
    public static bool HasTag(Item itemToCheckTagsFor, string tagToCheck)
    {
        if (itemToCheckTagsFor.Tags == null || itemToCheckTagsFor.Tags.Length == 0 || tagToCheck == null || StringHelper.IsNullOrEmptyOrWhitespace(tagToCheck))
        {
            return false;
        }

        string tagAllLower = tagToCheck.ToLowerInvariant();
        return itemToCheckTagsFor.Tags.Contains(tagAllLower);
    }

    /// <summary>
    /// Null becomes empty, so every line starts with DEBUG_TAG and a space.
    /// </summary>
    public static void Log(string log)
    {
        if (log == null)
        {
            log = string.Empty;
        }

        Debug.Log(DEBUG_TAG + " " + log);
    }

    public static void LogError(string log)
    {
        if (log == null)
        {
            log = string.Empty;
        }

        Debug.LogError(DEBUG_TAG + " " + log);
    }

    /// <summary>
    /// Returns the loaded texture only when the file exists, is small enough and has allowed
    /// dimensions, and the caller then owns that texture. Any other outcome returns null, including
    /// an exception while reading, which is caught without a log.
    /// </summary>
    public static Texture2D CheckIfFileValidForWorkshopPreview(string fullFilePath, bool allowSomePixelDifference)
    {
        if (fullFilePath == null || StringHelper.IsNullOrEmptyOrWhitespace(fullFilePath) || IOHelper.CheckIfFileExists(fullFilePath) == false)
        {
            LogError("File rejected as Workshop preview because it does not exist at the given path: " + fullFilePath);
            return null;
        }

        long fileSize = IOHelper.GetFileSizeBytes(fullFilePath);
        // The cutoff is one byte under the limit: with 1048576 as the limit, a file of 1048575
        // bytes is rejected and one of 1048574 bytes passes.
        if (fileSize >= MAX_WORKSHOP_PREVIEW_SIZE_BYTES - 1)
        {
            LogError("File rejected as Workshop preview because it is too big " + $"(max. is {MAX_WORKSHOP_PREVIEW_SIZE_MEGABYTES} MB, filesize is {fileSize} bytes).");
            return null;
        }

        try
        {
            Texture2D previewImage = IOHelper.ReadTexture2D(fullFilePath);

            // Each side must be between 200 and 2500 inclusive. Without the allowance, width must
            // equal height; with it, the sides may differ by up to 16, so 1000x1016 passes and
            // 1000x1017 is rejected.
            const int DIFFERENCE_ALLOWANCE = 16; //pixels
            if (previewImage == null || previewImage.width < MIN_WORKSHOP_PREVIEW_LEN || previewImage.width > MAX_WORKSHOP_PREVIEW_LEN || previewImage.height < MIN_WORKSHOP_PREVIEW_LEN || previewImage.height > MAX_WORKSHOP_PREVIEW_LEN || (!allowSomePixelDifference && previewImage.height != previewImage.width) || (allowSomePixelDifference && Math.Abs(previewImage.height - previewImage.width) > DIFFERENCE_ALLOWANCE))
            {
                LogError("File rejected as Workshop preview because resolution is invalid. The image must be a square (pixels width = pixels height) and both width and height must be " + $"between (inclusive) {MIN_WORKSHOP_PREVIEW_LEN} and {MAX_WORKSHOP_PREVIEW_LEN} pixels in length.");
                // The rejected texture is destroyed here because it is never returned.
                UnityEngine.Object.Destroy(previewImage);
                return null;
            }

            previewImage.wrapMode = TextureWrapMode.Clamp;//to make the top and left black bard go away on the Steam Workshop browser
            return previewImage;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Built once from the app ID; GetWorkshopFrontPageLink returns it, so it is also the fallback
    /// for both link overloads.
    /// </summary>
    private static readonly string SteamWorkshopPageBaseURL = "https://steamcommunity.com/app/" + SteamManager.VTubeStudioAppID.ToString() + "/workshop/";

    public static string GetRestrictedAccountURL()
    {
        return SteamRestrictedAccountURL;
    }

    /// <summary>
    /// True when the file name starts with "workshop_", then one or more digits, then an
    /// underscore: "workshop_42_hat.png" matches, while "hat.png" and "workshop_hat.png" do not.
    /// Only Path.GetFileName is tested, so directories in the path do not matter.
    /// </summary>
    public static bool ItemMayBeFromWorkshop(string itemPath)
    {
        if (itemPath == null) { return false; }

        string itemName = Path.GetFileName(itemPath);
        if (StringHelper.IsNullOrEmptyOrWhitespace(itemName)) { return false; }

        return workshopItemRegex.IsMatch(itemName);
    }

    /// <summary>
    /// Removes that prefix, so "workshop_42_hat.png" becomes "hat.png". The pattern is anchored at
    /// the start, so a full path is returned unchanged, and Regex.Replace throws on null input.
    /// </summary>
    public static string GetOriginalItemNameBeforeWorkshop(string itemName)
    {
        return workshopItemRegex.Replace(itemName, string.Empty);
    }

    /// <summary>
    /// Requires a valid SteamId whose numeric value is in the fixed verified list of five IDs.
    /// </summary>
    public static bool IsVerified(SteamId steamID)
    {
        return steamID.IsValid && workshopVerifiedUsers.Contains(steamID.Value);
    }

    /// <summary>
    /// Same check against the official list, whose single ID is also in the verified list.
    /// </summary>
    public static bool IsOfficial(SteamId steamID)
    {
        return steamID.IsValid && workshopOfficialVTubeStudioUsers.Contains(steamID.Value);
    }

    public static void ResetTempUploadFolders()
    {
        IOHelper.ResetTempUploadFolders();
    }

    public static string CreateTempUploadFolder()
    {
        // The name is the base name, an underscore and the first 8 characters of a random UUID.
        string folderName = IOHelper.TempUploadFolderNameBaseName + "_" + HashHelper.GetRandomUUID(true).Substring(0, 8);

        // Combine path and folder name to make the full path
        string folderPath = Path.Combine(IOHelper.GetTempFolderPath(), folderName);

        // Try create the directory.
        if (IOHelper.CheckIfDirExists(folderPath)) { return null; } //shouldn't happen, but just to be extra safe

        if (!IOHelper.CreateFolderIfItDoesntExist(folderPath))
        {
            return null;
        }

        return folderPath;
    }

    public static void WorkshopInteractionStarted()
    {
        // This is a bool, not a counter: one call to WorkshopInteractionEnded clears it even after
        // several calls to WorkshopInteractionStarted.
        workshopWorkflowActive = true;
    }

    public static void WorkshopInteractionEnded()
    {
        workshopWorkflowActive = false;
    }

    public static bool WorkshopActive()
    {
        // Returns false on non-desktop platforms even while the flag is set.
        return workshopWorkflowActive && PlatformHelper.IsDesktop;
    }

    private static bool workshopWorkflowActive = false;



    /// <summary>
    /// Gets a <see href="System.String"/> with the full file path (including extension) to the auto-generated item preview jpg
    /// in the Workshop previews folder. This one is used if no other preview image can be found for an individual VTS item.
    /// </summary>
    public static string GetAutoGeneratedVTSItemPreviewFilePath()
    {
        const string AUTO_GENERATED_VTS_ITEM_PREVIEW_IMG_NAME = "auto_generated_item_preview.jpg";
        return Path.Combine(IOHelper.GetWorkshopPreviewsFolderPath(), AUTO_GENERATED_VTS_ITEM_PREVIEW_IMG_NAME);
    }

    /// <summary>
    /// IsBinaryFile matches these as suffixes of the trimmed, lowercased path, so short entries
    /// such as ".a" or ".o" match any path that ends that way.
    /// </summary>
    private static readonly List<string> binaryFileExtensions = new List<string>()
    {
        ".bat",
        ".bin",
        ".cmd",
        ".com",
        ".cpl",
        ".exe",
        ".gadget",
        ".inf1",
        ".ins",
        ".inx",
        ".isu",
        ".job",
        ".jse",
        ".lnk",
        ".msc",
        ".msi",
        ".msp",
        ".mst",
        ".paf",
        ".pif",
        ".ps1",
        ".reg",
        ".rgs",
        ".scr",
        ".sct",
        ".shb",
        ".shs",
        ".u3p",
        ".vb",
        ".vbe",
        ".vbs",
        ".vbscript",
        ".ws",
        ".wsf",
        ".wsh",
        ".sh",
        ".app",
        ".o",
        ".dylib",
        ".bundle",
        ".dmg",
        ".a",
        ".lib",
        ".apk"
    };

    /// <summary>
    /// The list used by IsAllowedFile, HasWhitelistedFileExtension and
    /// DirectoryContainsForbiddenFiles.
    /// </summary>
    private static readonly List<string> extensionWhitelist = new List<string>()
    {
        ".png",
        ".jpg",
        ".jpeg",
        ".gif",
        ".json",
        ".can3",
        ".cmo3",
        ".moc3",
        ".txt",
        ".psd",
        ".psb",
        ".sai",
        ".sai2",
        ".lip",
        ".clip",
        ".mp3",
        ".wav",
        ".ogg"
    };

    /// <summary>
    /// Leaves out the editor and project formats (.can3, .cmo3, .psd, .psb, .sai, .sai2, .lip,
    /// .clip) and keeps images, JSON, .moc3, text and audio.
    /// </summary>
    private static readonly List<string> extensionWhitelist_Strict = new List<string>()
    {
        ".png",
        ".jpg",
        ".jpeg",
        ".gif",
        ".json",
        ".moc3",
        ".txt",
        ".mp3",
        ".wav",
        ".ogg"
    };

    public static bool ALLOW_LIVE2D_ITEMS = true;
    /// <summary>
    /// Null or blank paths are rejected. The exclusions run before the whitelist because a path
    /// ending in "items_pinned_to_model.json" would otherwise pass as .json.
    /// </summary>
    public static bool IsAllowedFile(string filePath)
    {
        // Do not allow uploading `.meta`, `.asset` or `.controller` files.
        if (filePath == null || StringHelper.IsNullOrEmptyOrWhitespace(filePath)) { return false; }
        
        string filePathAllLower = StringHelper.TrimAndLower(filePath);

        if (filePathAllLower.EndsWith(".meta") || filePathAllLower.EndsWith(".asset") || filePathAllLower.EndsWith(".controller") || filePathAllLower.EndsWith("items_pinned_to_model.json"))
        {
            return false;
        }

        //now check the whitelist
        if (HasWhitelistedFileExtension(filePathAllLower))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true at the first matching suffix; a null or blank path returns false, so it is
    /// never reported as binary.
    /// </summary>
    public static bool IsBinaryFile(string filePath)
    {
        if (filePath == null || StringHelper.IsNullOrEmptyOrWhitespace(filePath)) { return false; }

        string filePathAllLower = StringHelper.TrimAndLower(filePath);
        foreach (string extension in binaryFileExtensions)
        {
            if (filePathAllLower.EndsWith(extension))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Trims and lowercases the path itself, so callers may pass it in any case.
    /// </summary>
    public static bool HasWhitelistedFileExtension(string filePath)
    {
        if (filePath == null || StringHelper.IsNullOrEmptyOrWhitespace(filePath)) { return false; }

        string filePathAllLower = StringHelper.TrimAndLower(filePath);
        foreach (string extension in extensionWhitelist)
        {
            if (filePathAllLower.EndsWith(extension))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same check as HasWhitelistedFileExtension but against the shorter strict list, so ".psd"
    /// passes there and fails here.
    /// </summary>
    public static bool HasWhitelistedFileExtension_Strict(string filePath)
    {
        if (filePath == null || StringHelper.IsNullOrEmptyOrWhitespace(filePath)) { return false; }

        string filePathAllLower = StringHelper.TrimAndLower(filePath);
        foreach (string extension in extensionWhitelist_Strict)
        {
            if (filePathAllLower.EndsWith(extension))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only for the five entry IDs listed below; every other ID returns false.
    /// </summary>
    public static bool IsCriticalFileType(SelfDownloadingImagePreloadDatabaseEntryID fileTypeID)
    {
        return fileTypeID == SelfDownloadingImagePreloadDatabaseEntryID.Live2DCMO3 || fileTypeID == SelfDownloadingImagePreloadDatabaseEntryID.Live2DCAN3 || fileTypeID == SelfDownloadingImagePreloadDatabaseEntryID.ClipStudio || fileTypeID == SelfDownloadingImagePreloadDatabaseEntryID.Photoshop || fileTypeID == SelfDownloadingImagePreloadDatabaseEntryID.Sai;
    }

    /// <summary>
    /// Returns true at the first listed file that fails the non-strict whitelist. It uses
    /// HasWhitelistedFileExtension, not IsAllowedFile, so a file ending in
    /// "items_pinned_to_model.json" passes here. A null or blank folder, or one with no files,
    /// returns false.
    /// </summary>
    public static bool DirectoryContainsForbiddenFiles(string sourceFolder)
    {
        if (sourceFolder == null || StringHelper.IsNullOrEmptyOrWhitespace(sourceFolder)) { return false; }

        string[] pathToFiles = IOHelper.GetFilesWithExtensionInFolder(sourceFolder, ".*", true);

        foreach (string filePath in pathToFiles)
        {
            if (HasWhitelistedFileExtension(filePath) == false)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Never returns null: a null request, another item type, or a missing model or item gives an
    /// empty list.
    /// </summary>
    public static List<string> GetFilesInRequest(NewWorkshopItemWindowRequest request)
    {
        List<string> filesInRequest = new List<string>();
        if (request != null)
        {
            if (request.ItemType == VTubeStudioSteamWorkshopItemType.Model && request.NewVTubeStudioModel != null)
            {
                // For a model, every file found recursively under the folder that holds its model
                // JSON.
                filesInRequest = IOHelper.GetFilesWithExtensionInFolder(Path.GetDirectoryName(request.NewVTubeStudioModel.ModelJSON.FilePath), ".*", true).ToList();
            }
            else if (request.ItemType == VTubeStudioSteamWorkshopItemType.Item && request.NewVTubeStudioItem != null)
            {
                ItemMetadata itemMetadata = request.NewVTubeStudioItem.ItemInfo;
                if (itemMetadata.AssetType == ItemAssetType.AnimationFolder)
                {
                    // An animation-folder item's path is treated as a folder and listed
                    // recursively; any other item contributes only its own path.
                    filesInRequest = IOHelper.GetFilesWithExtensionInFolder(itemMetadata.ItemFileNameWithFullPath, ".*", true).ToList();
                }
                else
                {
                    filesInRequest.Add(itemMetadata.ItemFileNameWithFullPath);
                }
            }
        }

        return filesInRequest;
    }

    public const bool SHARING_DEFAULT_FILES_ALLOWED = true;
    public const string DEBUG_TAG = "[Steam Workshop]";
    /// <summary>
    /// Anchored at the start of the name and needs at least one digit between the two underscores.
    /// </summary>
    private const string WORKSHOP_ITEM_REGEX_PATTERN = "^workshop_[0-9]+_";

    private static readonly ulong[] workshopOfficialVTubeStudioUsers = new ulong[]
    {
        76561198371046548
    };
    private static readonly ulong[] workshopVerifiedUsers = new ulong[]
    {
        76561198371046548,
        76561199262077574,
        76561199059804300,
        76561198052903757,
        76561199173949691,
    };

    private const string SteamRestrictedAccountURL = "https://help.steampowered.com/en/faqs/view/71D3-35C2-AD96-AA3A";
    private const string SteamWorkshopAgreementURL = "https://steamcommunity.com/sharedfiles/workshoplegalagreement";
    private const string SteamWorkshopUploadBaseURL = "https://steamcommunity.com/sharedfiles/filedetails/?id=";

    private static readonly Regex workshopItemRegex = new Regex(WORKSHOP_ITEM_REGEX_PATTERN);

    public const string WORKSHOP_ITEM_IDENTIFIER = "workshop";
    public const int MAX_WORKSHOP_PREVIEW_SIZE_MEGABYTES = 1;
    public const int MAX_WORKSHOP_PREVIEW_SIZE_BYTES = MAX_WORKSHOP_PREVIEW_SIZE_MEGABYTES * 1024 * 1024; //1 MB (decimal - meant for network traffic and hard drive storage) = 1 million bytes; 1 MiB (binary - meant to describe computer memory) = 1024x1024 = 1048576 bytes.
    public const int MIN_WORKSHOP_PREVIEW_LEN = 200; //min. pixel length for a Steam workshop approved preview image
    public const int MAX_WORKSHOP_PREVIEW_LEN = 2500; //max. pixel length for a Steam workshop approved preview image

    //Type Tags
    public const string TAG_WORKSHOP_VTUBE_STUDIO_MODEL = "VTube Studio Model";
    public const string TAG_WORKSHOP_VTUBE_STUDIO_ITEM = "VTube Studio Item";

    //Attribution Tags
    public const string TAG_WORKSHOP_CREDITING_REQUIRED = "Crediting Required";
    public const string TAG_WORKSHOP_CREDITING_NOT_REQUIRED = "Crediting Not Required";

    //Enhancement Tags
    public const string TAG_WORKSHOP_IS_ANIMATED = "Animated";
    public const string TAG_WORKSHOP_IS_NOT_ANIMATED = "Not Animated";
    public const string TAG_WORKSHOP_LIVE2D_ITEM = "Live2D Item";
    public const string KV_V_TRUE = "True";
    public const string KV_V_FALSE = "False";
    public const string TAG_KV_WORKSHOP_ARTIST = "artist";
    public const string TAG_KV_WORKSHOP_MODELER = "rigger";
    public const string TAG_KV_WORKSHOP_ORIGINAL_FOLDER = "original_folder";
    public const string TAG_KV_WORKSHOP_MAYBE_VERIFIED = "maybe_verified";
    public const string TAG_KV_WORKSHOP_MAYBE_OFFICIAL = "maybe_official";
    public const string TAG_KV_WORKSHOP_UPLOADER_STEAM_ID = "uploader_id";
    public const string TAG_KV_WORKSHOP_TOTAL_FILE_SIZE = "total_size";
    public const string TAG_KV_ITEM_FPS = "animated_item_fps";

    /// <summary>
    /// A run of underscores wrapped in underline tags, which TextMeshPro draws as a rule.
    /// </summary>
    private const string HORIZONTAL_LINE_TMP = "<u>__________________________________________ </u>";

    /// <summary>
    /// steamText must not be null, because Replace is called on it directly.
    /// </summary>
    public static string SteamFormattingToTMP(string steamText, bool useHorizotalRule = false)
    {

        // This pass runs first because the general pass below removes lone [hr] and [/hr], which
        // would turn "[hr]  [/hr]" into two spaces instead of a rule. Only zero to five inner
        // spaces are matched; with the flag off, every rule collapses to its inner spaces.
        if (useHorizotalRule)
        {
            //first special case to replace horizontal lines (steam allows multiple mark up variants of the same hr, so we need to handle all of them):
            steamText = steamText.Replace("[hr][/hr]", HORIZONTAL_LINE_TMP)
                .Replace("[hr] [/hr]", HORIZONTAL_LINE_TMP)
                .Replace("[hr]  [/hr]", HORIZONTAL_LINE_TMP)
                .Replace("[hr]   [/hr]", HORIZONTAL_LINE_TMP)
                .Replace("[hr]    [/hr]", HORIZONTAL_LINE_TMP)
                .Replace("[hr]     [/hr]", HORIZONTAL_LINE_TMP);
        }

        //then replace all the other steam mark up with the string mate pro equivalents
        return steamText.Replace("[b]", "<b>") //[bold]
                        .Replace("[/b]", "</b>")
                        .Replace("[i]", "<i>") //[italics]
                        .Replace("[/i]", "</i>")
                        .Replace("[u]", "<u>") //[underline]
                        .Replace("[/u]", "</u>")
                        .Replace("[strike]", "<s>") //[strikethrough]
                        .Replace("[/strike]", "</s>")
                        .Replace("[h1]", "<b>") //[h1]
                        .Replace("[/h1]", "</b>")
                        .Replace("[h2]", "<b>") //[h2]
                        .Replace("[/h2]", "</b>")
                        .Replace("[h3]", "<b>") //[h3]
                        .Replace("[/h3]", "</b>")
                        .Replace("[spoiler]", "") //[spoiler]
                        .Replace("[/spoiler]", "") //[/spoiler]
                        .Replace("[noparse]", "") //[noparse]
                        .Replace("[/noparse]", "") //[/noparse]
                        .Replace("[hr]", "") //[hr]
                        .Replace("[/hr]", "") //[/hr]
                        .Replace("[list]", "") //[list]
                        .Replace("[/list]", "") //[/list]
                        .Replace("[olist]", "") //[olist]
                        .Replace("[/olist]", "") //[/olist]
                        .Replace("[code]", "<i>") //[code] unfortunately tmpro doesn't support coding formatting...
                        .Replace("[/code]", "</i>") //[/code]
                        .Replace("[*]", "   - "); //[*]                  
    }

    /// <summary>
    /// Writes the error log first and then shows the localized "live2d_item_warning_op" text in the
    /// shared InfoWindow; it returns nothing to the caller.
    /// </summary>
    public static void ShowLive2DItemWarning()
    {
        //first print an error just to be safe
        Debug.LogError(DEBUG_TAG + " Tried to download Live2D item or model from the Steam Workshop. This is currently disabled for security reasons. Will be re-enabled soon.");

        //then show an error message to help the user understand that they have done something incorrectly
        string warningMessage = L.GetString("live2d_item_warning_op");

        InfoWindow.Instance().ShowInfo(warningMessage);
    }
}
