/*
 * Plain data holder with no methods: it carries the item type and action, the existing workshop
 * item or the new model or scene item, the folders and files to upload, and the descriptive
 * metadata, with references starting as null and counts and flags as zero or false.
 */
using System.Collections.Generic;

public class NewWorkshopItemWindowRequest
{
    public VTubeStudioSteamWorkshopItemType ItemType;
    public VTubeStudioSteamWorkshopItemAction WorkshopAction;

    public VTubeStudioSteamWorkshopItem ExistingWorkshopItem = null;
    public VTubeStudioModel NewVTubeStudioModel = null;
    public SceneItem NewVTubeStudioItem = null;

    public int LoadedItemCount = 0;
    public List<string> AllFoldersInUpload = new List<string>();
    /// <summary>
    /// Each entry pairs a string with a preload database entry ID; both upload lists start empty
    /// rather than null, so callers can add to them directly.
    /// </summary>
    public List<System.Tuple<string, SelfDownloadingImagePreloadDatabaseEntryID>> AllFilesInUpload = new List<System.Tuple<string, SelfDownloadingImagePreloadDatabaseEntryID>>();

    public string Name = null;
    public string IconURL = null;
    public string Artist = null;
    public string Modeler = null;
    public string OriginalFolderName = null;
    public bool Verified = false;
    public bool Official = false;
    public string Description = null;
    public bool CreditingRequired = false;
    public bool ItemIsAnimated = false;
    public bool ItemIsLive2D = false;
    public ulong UploaderSteamID = 0;
    public bool IncludeFilesForUpdates = false;
    public long TotalUploadSizeBytes = 0;
}
