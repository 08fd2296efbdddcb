/*
 * Shows a localized backup reminder window at most once per calendar month on desktop platforms.
 * Start caches the InfoWindow singleton and, 7.43 seconds later, checks two things in
 * ConfigManager: whether reminders are enabled, and whether the stored month differs from the
 * current one. If both hold, it stores the month and shows the window 0.3 seconds after that. The
 * window's OK button raises openModelFolderEventID, which InfoWindowCallback matches to open the
 * storage base folder in the file browser.
 */
using System;
using EditorCools;
using UnityEngine;

public class ModelBackupReminder : MonoBehaviour
{

    private const string LOG_TAG = "[ModelBackupReminder]";
    
    private static InfoWindowNamespace.InfoWindow info;

    private bool doBackupReminder = true;

    private string openModelFolderEventID = ItemSelectionWindow.EventID("BackupOpenModelFolderEvent");

    void Start()
    {
        info = InfoWindowNamespace.InfoWindow.Instance();

        if (PlatformHelper.IsDesktop && doBackupReminder)
        {
            // delay on purpose
            Invoke("showBackupWarningIfNotAlreadyShownThisMonth", 7.43F);
        }
    }

    private void showBackupWarningIfNotAlreadyShownThisMonth()
    {
        if (!ConfigManager.GetBool(ConfigManager.C_DO_BACKUP_REMINDER, true))
        {
            return;
        }

        DateTime now = DateTime.Now;
        int thisMonth = DateTime.Now.Month;
        string thisMonthShort = now.ToString("MMM");
        // Only the month number 1 to 12 is stored, without the year, so a reminder last shown in
        // March is skipped in a later March if the app did not run in any month between. The
        // default -1 never equals a month, so a first run always shows it.
        if (ConfigManager.GetInt(ConfigManager.C_LAST_BACKUP_WARN_MONTH, -1) != thisMonth)
        {
            Debug.Log(LOG_TAG + " No backup reminder was shown this month (" + thisMonthShort + "). Showing warning now.");
            Invoke("showWarningNow", 0.3F);
            // The month is saved before the delayed window appears, so it counts as shown even if
            // the app closes within those 0.3 seconds.
            ConfigManager.SetInt(ConfigManager.C_LAST_BACKUP_WARN_MONTH, thisMonth);
        }
        else
        {
            Debug.Log(LOG_TAG + " Backup reminder was already shown this month (" + thisMonthShort + "). Will show again next month.");
        }
    }

    private void showWarningNow()
    {
        string bullet = StringHelper.Bold("·");
        string bulletIndent = "    " + bullet;

        string windowTitle = L.GetString("bup_r_reminder_h");

        string line1 = StringHelper.GetInColor(L.GetString("bup_r_line_1"), Colors.Color.TextInvalidRed);
        string line2 = L.GetString("bup_r_line_2");

        string reason1 = StringHelper.EmphasisNonBold(bulletIndent + L.GetString("bup_r_reason_1"));
        string reason2 = StringHelper.EmphasisNonBold(bulletIndent + L.GetString("bup_r_reason_2"));
        string reason3 = StringHelper.EmphasisNonBold(bulletIndent + L.GetString("bup_r_reason_3"));

        string service1 = StringHelper.EmphasisNonBold(L.GetString("bup_r_service_1"));
        string service2 = StringHelper.EmphasisNonBold(L.GetString("bup_r_service_2"));
        string service3 = StringHelper.EmphasisNonBold(L.GetString("bup_r_service_3"));
        // The bup_r_folders string is a format with placeholders {0} to {2} for the three
        // emphasized service names.
        string line4 = string.Format(L.GetString("bup_r_folders"), service1, service2, service3);

        // The first line is drawn at 160 percent size and the rest at 110 percent.
        string windowContent =
                String.Empty +
                StringHelper.SizePercent(line1, 160) +
                StringHelper.SizePercent("\n\n" + line2 + "\n\n" + reason1 + "\n" + reason2 + "\n" + reason3 + "\n\n", 110) +
                StringHelper.SizePercent(line4, 110);

        // Appends seven newlines ending in a zero-size dot below the text.
        string addLines = StringHelper.RepeatString("\n", 7, "") + StringHelper.ZeroSizeDot();

        info.ShowInfo(windowContent + addLines,
                eventId: openModelFolderEventID,
                okButtonOnly: false,
                cancelAvailable: false,
                stanceIndex: -1,
                okText: "open_model_folder",
                cancelText: null,
                cancelWorksAsCloseWithoutCancelEvent: false,
                useNoGoIconInsteadOfWarning: true,
                retainWindowBackground: true,
                appendTitle: windowTitle,
                alwaysShowOnTopOfWindowIDs: null,
                alwaysShowOnTopOfEventIDs: null,
                addShadow: false,
                placementIdentifier:"ok_b_1"
                );
    }

    public void InfoWindowCallback(string eventID)
    {
        if (PlatformHelper.IsDesktop && eventID.Equals(openModelFolderEventID))
        {
            OpenFolder.OpenInFileBrowser(IOHelper.GetStorageBasePath());
        }
    }

    [Button]
    private void testWarning()
    {
        if (PlatformHelper.PlayingAndInEditor())
        {
            // Shows the window directly, skipping the enabled check and leaving the stored month
            // unchanged.
            showWarningNow();
        }
    }
}
