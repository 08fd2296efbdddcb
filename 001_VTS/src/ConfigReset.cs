/*
 * Lets the user pick one of two resets from a selection window and then carries it out.
 * ResetConfig builds a two-entry list and opens the window under a fixed event ID.
 * OnItemSelectionEventOver ignores callbacks with any other ID and acts on the selected index. The
 * message reset hands off to InfoWindow, while the full reset deletes prefs and several JSON files
 * from the config folder, then blocks input and quits the app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using InfoWindowNamespace;

internal class ConfigReset : MonoBehaviour
{
    public ItemSelectionWindow itemSelectionWindow;
    public ConfigTab_General generalConfig;
    /// <summary>
    /// This event ID is shared by ResetConfig and OnItemSelectionEventOver; selection callbacks
    /// carrying any other ID are ignored.
    /// </summary>
    private string ConfigResetSelectionEventID = ItemSelectionWindow.EventID("SelectConfigResetTypeEvent");

    private const string DEBUG_TAG = "[ConfigReset]";

    public void ResetConfig()
    {
        Debug.Log("[ConfigReset] Config reset requested. Asking user which config to reset.");

        List<ItemSelectionWindowEntry> itemsList = new List<ItemSelectionWindowEntry>();

        // The IDs checked in OnItemSelectionEventOver follow the order entries are added here:
        // messages first (0), general config second (1). Keep the two in step if entries are
        // reordered or added.
        ItemSelectionWindowEntry resetMessages = new ItemSelectionWindowEntry();
        resetMessages.title = L.GetString("reset_config_messages");
        resetMessages.subTitle = L.GetString("for_all_languages");
        resetMessages.selectable = true;
        resetMessages.preSelected = false;
        itemsList.Add(resetMessages);

        ItemSelectionWindowEntry resetGeneralConfig = new ItemSelectionWindowEntry();
        resetGeneralConfig.title = L.GetString("reset_config_general");
        resetGeneralConfig.subTitle = L.GetString("models_not_modified_m");
        resetGeneralConfig.selectable = true;
        resetGeneralConfig.preSelected = false;
        itemsList.Add(resetGeneralConfig);

        string infoMessage = L.GetString("reset_config_which");

        itemSelectionWindow.ShowForResult(ConfigResetSelectionEventID, infoMessage, itemsList, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (eventID.Equals(ConfigResetSelectionEventID))
        {
            if (success)
            {
                if (selectedID == 0)
                {
                    Debug.Log("[ConfigReset] Resetting \"do not show again\" status for message boxes. This is done by deleting the \"do_not_show_again_messages.json\" file.");
                    resetDoNotShowAgainStatusForAllMessagesAndLanguages();
                    return;
                }

                if (selectedID == 1)
                {
                    Debug.Log("[ConfigReset] Resetting global VTube Studio config. This will delete the \"vts_config.json\" file and will the require a restart.");
                    resetAllSettingsDeleteConfigFile();
                    return;
                }
            }
            else
            {
                Debug.Log("[ConfigReset] Canceled config reset.");
            }
        }
    }

    private void resetDoNotShowAgainStatusForAllMessagesAndLanguages()
    {
        InfoWindow.Instance().ResetIgnoredMessages();
    }

    private void resetAllSettingsDeleteConfigFile()
    {
        // Any exception in these steps skips the rest, including the quit, and is only logged. For
        // example, a failure in FileBasedPrefs.DeleteAll leaves all four JSON files in place and
        // the app running.
        try
        {
            string configFolderPath = IOHelper.GetConfigFolderPath();

            FileBasedPrefs.DeleteAll();

            string webcamCalibrationConfigPath = Path.Combine(configFolderPath, "webcam_calibration.json");
            IOHelper.DeleteIfExists(webcamCalibrationConfigPath);

            string itemsInSceneConfigPath = Path.Combine(configFolderPath, "items_in_scene.json");
            IOHelper.DeleteIfExists(itemsInSceneConfigPath);

            string itemDefaultsConfigPath = Path.Combine(configFolderPath, "item_defaults.json");
            IOHelper.DeleteIfExists(itemDefaultsConfigPath);

            string savedVTSControllerSettingsPath = Path.Combine(configFolderPath, "vts_controller_settings.json");
            IOHelper.DeleteIfExists(savedVTSControllerSettingsPath);

            // This removes the stored Twitch OAuth key too; PlayerPrefs.Save then writes the
            // deletion before the quit is scheduled.
            PlayerPrefs.DeleteKey(TwitchOAuthCredentials.CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY);

            PlayerPrefs.Save();

            int quitAfterDelaySeconds = 2;
            Debug.Log(string.Format("{0} Done resetting all config. Will quit in {1} seconds...", DEBUG_TAG, quitAfterDelaySeconds));
            // The log says 2 seconds, but the quit helper is given 2 + 0.121 = 2.121 seconds.
            AppQuitHelper.BlockInputAndQuitAppInSeconds(quitAfterDelaySeconds + 0.121f);
        }
        catch
        {
            Debug.LogError("[ConfigReset] Failed to reset global config.");
        }
    }
}
