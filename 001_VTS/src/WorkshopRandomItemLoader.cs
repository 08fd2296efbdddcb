/*
 * Loads one random Workshop item, either when the trigger flag is set in the Update loop or on a
 * direct LoadRandomItem call. LoadRandomItem refuses unless it runs on desktop, initialization is
 * done, Steam is available, no window is open and no load is running. It then either asks through
 * ItemSelectionWindow and waits for OnItemSelectionEventOver, or starts the download at once. The
 * static itemLoadCurrentlyActive flag covers the whole attempt and is cleared 1.1 s after
 * completion, or at once if the user declines, so all instances share the cooldown.
 */
using System;
using Lean.Gui;
using UnityEngine;

public class WorkshopRandomItemLoader : MonoBehaviour
{
    private string randomItemLoadEventID = ItemSelectionWindow.EventID("LoadRandomSteamWorkshopItem");
    public ItemSelectionWindow SelectionWindow;

    private static bool itemLoadCurrentlyActive = false;
    private static WorkshopRandomItemLoaderConfig currentConfig = null;

    /// <summary>
    /// Static, so one "yes" answer turns the question off for every instance; initialize reloads it
    /// from config, where it defaults to true.
    /// </summary>
    private static bool askBeforeLoad = true;
    private static bool initialized = false;
    public WorkshopAccessManager SteamWorkshopAccessManager;
    public WorkshopUploadDownloadSelection WorkshopUploadDownload;

    public bool trigger = false;
    void Update()
    {
        if (trigger)
        {
            trigger = false;
            LoadRandomItem();
        }
    }

    private void Start()
    {
        if (!PlatformHelper.IsDesktop)
            return;

        // Config is read 4.45 s after Start; until then initialized is false, and LoadRandomItem
        // and OnItemSelectionEventOver do nothing.
        Invoke("initialize", 4.45f);
    }

    private void initialize()
    {
        askBeforeLoad = ConfigManager.GetBool(ConfigManager.C_ASK_LOAD_RANDOM_ITEM_WORKSHOP, true);
        initialized = true;
    }

    public static bool CurrentlyLoadingItem()
    {
        return initialized && itemLoadCurrentlyActive;
    }

    public bool LoadRandomItem(WorkshopRandomItemLoaderConfig config = null)
    {
        if (!PlatformHelper.IsDesktop)
        {
            WorkshopHelper.LogError("Tried to load random Steam Workshop item on mobile. Ignoring.");
            return false;
        }

        if (!initialized)
        {
            WorkshopHelper.LogError("Tried to load random Steam Workshop item but initialization is not done yet. Ignoring.");
            return false;
        }

        if (!SteamManager.SteamAvailable(true))
        {
            WorkshopHelper.LogError("Tried to load random Steam Workshop item but Steam is currently offline or user is not logged in.");
            return false;
        }

        if (WorkshopHelper.WorkshopActive() || !LeanWindow.NoWindowActive())
        {
            WorkshopHelper.LogError("Tried to load random Steam Workshop item but a window is open. Ignoring.");
            return false;
        }

        if (itemLoadCurrentlyActive)
        {
            WorkshopHelper.LogError("Tried to load random Steam Workshop item but previous loading process is still active. Ignoring.");
            return false;
        }


        WorkshopHelper.Log("Attempting to load a random Steam Workshop item.");
        itemLoadCurrentlyActive = true;

        // Stored statically because, on the confirmation path, OnItemSelectionEventOver starts the
        // download later with this config; a null argument gets default settings.
        currentConfig = (config != null) ? config : new WorkshopRandomItemLoaderConfig();
        
        if (askBeforeLoad)
        {
            SelectionWindow.ShowForResult(randomItemLoadEventID, L.GetString("load_random_item_are_you_sure"), null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO, true);
        }
        else
        {
            startRandomItemDownload(currentConfig);
        }

        return true;
    }

    private async void startRandomItemDownload(WorkshopRandomItemLoaderConfig config)
    {
        await SteamWorkshopAccessManager.DownloadRandomWorkshopItem(config, randomDownloadProgressCallback, randomDownloadDoneCallback);
    }

    private void randomDownloadDoneCallback(bool success, VTubeStudioSteamWorkshopItem loadedItem)
    {
        if (success && (loadedItem != null))
        {
            WorkshopUploadDownload.AddDownloadedItemToVTubeStudioAndLoadIntoScene(loadedItem);
        }

        // Runs whether or not the load succeeded, so a failed attempt also holds the 1.1 s
        // cooldown.
        Invoke("allowNextDownload", 1.1f);
    }

    private void randomDownloadProgressCallback(float progress)
    {
        
    }

    private void allowNextDownload()
    {
        itemLoadCurrentlyActive = false;
    }

    // For event: Can I load a random item?
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (!initialized)
            return;

        if (randomItemLoadEventID.Equals(eventID))
        {
            if (success)
            {
                // The first confirmed load turns the question off and saves that choice.
                if (askBeforeLoad)
                {
                    askBeforeLoad = false;
                    ConfigManager.SetBool(ConfigManager.C_ASK_LOAD_RANDOM_ITEM_WORKSHOP, false);
                }

                startRandomItemDownload(currentConfig);
            }
            else
            {
                // Declining ends the attempt at once, with no cooldown.
                itemLoadCurrentlyActive = false;
            }
        }
    }

    public bool IsCooldownOver()
    {
        return !itemLoadCurrentlyActive;
    }
}
