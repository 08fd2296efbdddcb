/*
 * Keeps a per-user text log of the Steam Workshop content used on desktop builds, with the newest
 * entries at the top. Start trims the log to its first 5000 lines and prepends a session header.
 * After that, ModelLoaded and ItemAdded pull a Workshop ID out of a loaded model or an added item
 * and pass it to tryAddCredits, which drops repeats and then either queries details through
 * WorkshopAccess or writes an entry without details. infoQueryDoneCallback formats the entry, and
 * prependCreditingFile rewrites the file with that entry on top. AskOpenCreditingFile and
 * OnItemSelectionEventOver form a yes/no round trip that opens the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class WorkshopCreditingManager : MonoBehaviour
{
    /// <summary>
    /// Unity serializes public fields, so these two can be set in the inspector; tryAddCredits and
    /// AskOpenCreditingFile use them without a null check.
    /// </summary>
    public WorkshopAccessManager WorkshopAccess;
    public ItemSelectionWindow SelectionWindow;

    private const string WORKSHOP_CREDITS_FILE_NAME = "workshop_credits.txt";
    /// <summary>
    /// Applied only once per run, in Start, so the file can grow past this count during a session.
    /// </summary>
    private const int WORKSHOP_CREDITS_MAX_LINES = 5000;
    private const string DIVIDER = "--------------------";

    /// <summary>
    /// Tags the yes/no question from AskOpenCreditingFile so that OnItemSelectionEventOver can
    /// recognise its answer among other selection events.
    /// </summary>
    private string showCreditingFileEventID = ItemSelectionWindow.EventID("ShowSteamWorkshopCreditingFile");
    /// <summary>
    /// Static and empty until Start runs on a desktop platform; every read and write below uses
    /// whatever value it holds at that moment.
    /// </summary>
    private static string workshopCreditsFilePath = string.Empty;

    private static WorkshopCreditingManager instance = null;
    /// <summary>
    /// Holds the IDs already handled in this run only; it is not saved, so the same content is
    /// logged again in a later session.
    /// </summary>
    private List<ulong> addedItemsThisSession = new List<ulong>();

    private void Awake()
    {
        // The last instance to run Awake wins; Instance() returns null before any Awake.
        instance = this;
    }

    private void Start()
    {
        if (!PlatformHelper.IsDesktop) { return; } //only works on PC

        string creditsFolder = IOHelper.GetWorkshopCreditsFolderPath();
        IOHelper.CreateFolderIfItDoesntExist(creditsFolder);
        workshopCreditsFilePath = Path.Combine(creditsFolder, WORKSHOP_CREDITS_FILE_NAME);

        //make sure the credits file doesn't grow too much:
        if (IOHelper.CheckIfFileExists(workshopCreditsFilePath))
        {
            try
            {
                // Because new entries are prepended, keeping the first lines keeps the newest
                // entries and drops the oldest from the end; lines are rejoined with "\n".
                string trimmedContent = string.Join("\n", File.ReadLines(workshopCreditsFilePath).Take(WORKSHOP_CREDITS_MAX_LINES));
                IOHelper.WriteTextFile(workshopCreditsFilePath, trimmedContent);
            }
            catch
            {
                WorkshopHelper.LogError("Failed to read/write Steam Workshop crediting file: " + workshopCreditsFilePath);
            }
        }

        // Written after the trim so it lands on top; entries added later in the session are
        // prepended above it, so each session reads newest first under its own header.
        string workshopCreditsCommentForThisSession = DIVIDER + " [VTube Studio Started: " + TimeHelper.GetLongDateString() + "] " + DIVIDER;
        prependCreditingFile(workshopCreditsCommentForThisSession);
    }

    public static WorkshopCreditingManager Instance() { return instance; }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        if (!PlatformHelper.IsDesktop) { return; } //only works on PC

        if (loadedModel != null && loadedModel.ModelJSON != null)
        {
            // A missing ID (null) or one that does not parse as an unsigned number is ignored
            // silently.
            string modelWorkshopID = WorkshopUploadRestrictedFileChecker.GetWorkshopModelID(loadedModel.ModelJSON);
            if (modelWorkshopID != null)
            {
                ulong modelID;
                if (ulong.TryParse(modelWorkshopID, out modelID) == true)
                {
                    tryAddCredits(modelID);
                }
            }
        }
    }

    public void ItemAdded(SceneItem item, ItemController.ItemAction action)
    {
        if (!PlatformHelper.IsDesktop) { return; } //only works on PC

        // Items for which IsAnyVNet returns true are never credited.
        if (item == null || item.ItemInfo == null || item.IsAnyVNet())
        {
            return;//nothing to add.
        }

        // Only the Added action counts; every other action is ignored.
        if (action == ItemController.ItemAction.Added && item.ItemInfo.ItemFileName != null)
        {
            string itemWorkshopID = WorkshopUploadRestrictedFileChecker.GetWorkshopItemID(item.ItemInfo.ItemFileName);
            if (itemWorkshopID != null)
            {
                ulong itemID;
                if (ulong.TryParse(itemWorkshopID, out itemID) == true)
                {
                    tryAddCredits(itemID);
                }
            }
        }
    }

    private void tryAddCredits(ulong workshopItemID)
    {
        // Zero is ignored and never recorded.
        if (workshopItemID == 0) { return; }
        if (addedItemsThisSession == null) { return; }
        if (addedItemsThisSession.Contains(workshopItemID)) { return; }

        // The ID is recorded before the query starts, so a second call while the query is still
        // pending does nothing, and a failed or skipped query is not retried in this session.
        addedItemsThisSession.Add(workshopItemID); //so we won't add it again

        if (!PlatformHelper.IsDesktop || !SteamManager.SteamAvailable(true))
        {
            WorkshopHelper.LogError($"Tried to query Workshop file details for content with ID {workshopItemID} but failed because user " +
                $"is not logged in on Steam. Will still write info to credits file but without details.");
            // The callback is called directly with null info, which writes the URL-only entry.
            infoQueryDoneCallback(workshopItemID, null); //still attempt to write the item to the crediting file, but without any details
            return;
        }

        WorkshopAccess.GetInfoAsync(workshopItemID, infoQueryStartedCallback, infoQueryDoneCallback);
    }

    private void infoQueryStartedCallback()
    {
    }

    private void infoQueryDoneCallback(ulong workshopItemID, VTubeStudioSteamWorkshopItem workshopItemInfo)
    {
        // Example with full details: "Used Steam Workshop content with ID 42", then indented "-
        // Name:", "- URL:" and, when they are not blank, "- Artist:" and "- Modeler:" lines.
        string itemCreditingInfo = $"Used Steam Workshop content with ID {workshopItemID}";

        if (workshopItemInfo == null)
        {
            itemCreditingInfo += "\n   - URL: " + WorkshopHelper.GetWorkshopLinkFor(workshopItemID);
            itemCreditingInfo += "\n   - Steam is not running, offline or not logged in. No other details available.";
            prependCreditingFile(itemCreditingInfo);
            return;
        }

        // Content that does not require crediting writes nothing, but its ID stays in
        // addedItemsThisSession, so it is not queried again.
        if (!workshopItemInfo.CreditingRequired)
        {
            return;
        }

        itemCreditingInfo += "\n   - Name: " + workshopItemInfo.WorkshopItem.Title;
        itemCreditingInfo += "\n   - URL: " + WorkshopHelper.GetWorkshopLinkFor(workshopItemID);

        if (workshopItemInfo.ArtistOriginal != null && !StringHelper.IsNullOrEmptyOrWhitespace(workshopItemInfo.ArtistOriginal)) //can be an empty string without throwing exception
        {
            itemCreditingInfo += "\n   - Artist: " + workshopItemInfo.ArtistOriginal;
        }

        if (workshopItemInfo.ModelerOriginal != null && !StringHelper.IsNullOrEmptyOrWhitespace(workshopItemInfo.ModelerOriginal)) //can be an empty string without throwing exception
        {
            itemCreditingInfo += "\n   - Modeler: " + workshopItemInfo.ModelerOriginal;
        }

        prependCreditingFile(itemCreditingInfo);
    }

    /// <summary>
    /// Reads the whole file and rewrites it with the new text, three newlines (two blank lines) and
    /// the old text, so each call costs time in proportion to the file size. Failures are logged
    /// and not rethrown.
    /// </summary>
    private void prependCreditingFile(string newContent)
    {
        try
        {
            string existingContent = string.Empty;

            if (IOHelper.CheckIfFileExists(workshopCreditsFilePath))
            {
                existingContent = IOHelper.ReadTextFile(workshopCreditsFilePath);
            }

            IOHelper.WriteTextFile(workshopCreditsFilePath, newContent + "\n\n\n" + existingContent);
        }
        catch
        {
            WorkshopHelper.LogError("Failed to read/write Steam Workshop crediting file: " + workshopCreditsFilePath);
        }
    }

    public void AskOpenCreditingFile()
    {
        if (!PlatformHelper.IsDesktop) { return; }

        // Shown to the user only: the folder name plus a backslash plus the file name, not the
        // full path that openCreditingFile opens.
        string creditsFileFullPath = IOHelper.WorkshopCreditsFolderName + @"\" + WORKSHOP_CREDITS_FILE_NAME;
        string questionStr = string.Format(L.GetString("open_content_crediting_file_are_you_sure"), creditsFileFullPath);
        SelectionWindow.ShowForResult(showCreditingFileEventID, questionStr, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO);
    }

    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        // Opens the file only for a successful answer to this manager's own question.
        if (success && eventID.Equals(showCreditingFileEventID))
        {
            openCreditingFile();
        }
    }

    private void openCreditingFile()
    {
        if (!PlatformHelper.IsDesktop) { return; }

        if (IOHelper.CheckIfFileExists(workshopCreditsFilePath))
        {
            // Passes the local file path to Application.OpenURL so the system opens it; if the
            // file is missing, nothing happens.
            Application.OpenURL(workshopCreditsFilePath);
        }
    }
}
