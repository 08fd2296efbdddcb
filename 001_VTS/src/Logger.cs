/*
 * Captures every Unity log message, keeps the newest ones in memory for an on-screen debug window,
 * and appends each one to a timestamped text file. Awake forces the invariant culture, rotates old
 * log files, hooks HandleLog into Application.logMessageReceived and schedules UpdateLogWindow.
 * HandleLog passes each entry to printLog, which formats it and sets the logUpdated flag, and to
 * saveLog, which appends it to the file. UpdateLogWindow redraws FPS and uptime on its ticks, but
 * it rebuilds the log text only when logUpdated is set, applying the static text filter and
 * error-only flag that the UI handlers change and, on desktop, store in config. Startup also logs
 * device, disk-space and runtime details, and static helpers let background threads log by handing
 * the call to the main thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.Win32;

using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

using SimpleDiskUtils;
using TMPro;

public class Logger : MonoBehaviour
{
    /// <summary>
    /// Not const because Awake can change it; the same value names the new file and selects which
    /// files DeleteOldLogs counts.
    /// </summary>
    private string LOG_FILE_EXTENSION = ".txt";

    public const string LOG_TAG = "[Logger]";
    /// <summary>
    /// The FromThread helpers prepend this and a space when addThreadPrefix is true, marking
    /// messages that came from other threads.
    /// </summary>
    private const string THREAD_LOG_PREFIX = "[T]";

    private const string LOG_TAG_STARTUP = "[Startup]";
    private const string LOG_TAG_UPTIME = "[Uptime]";

    private const string DEVICE_INFO_TAG = "[DeviceInfo]";

    private const string LOG_TAG_REDIST = "[VCRedistCheck]";

    private const bool STARTUP_LOG_DO_THREAD_LOG_WARN_AND_ERROR = false;
    public InfoWindowNamespace.InfoWindow Info;
    public TMP_InputField FilterInput;

    public GameObject ErrorOnlyObject;
    public TextMeshProUGUI debugText;
    public TextMeshProUGUI fpsText;
    public TextMeshProUGUI uptimeText;
    public FPSCalculator fpsCalculator;
    public Animator debugWindowAnimator;

    public ConfigTab_General generalConfig;

    public TextMeshProUGUI VersionText;
    public RawImage LogButtonImage;
    public CanvasGroup ErrorOnlyFilterButton;

    /// <summary>
    /// Threshold in whole gigabytes; LogFreeSpace warns when free space is below GB_WARNING * 1024
    /// + 10 megabytes, that is below 1034 MB.
    /// </summary>
    private const int GB_WARNING = 1;

    private const string LOG_NAME_PREFIX = "application_log";
    /// <summary>
    /// UpdateLogWindow stops once it has appended more than this many matching entries;
    /// DeleteOldLogs also derives its keep count from it (32 / 2 = 16 files).
    /// </summary>
    private const int MAX_LINES_IN_LOG_WINDOW = 32;
    /// <summary>
    /// Cap on logEntries; printLog drops the oldest entry once the list grows past it.
    /// </summary>
    private const int MAX_LINES_LOG_SAVED = 4096;
    /// <summary>
    /// Rate of the repeating UpdateLogWindow call: 1f / 13 gives an interval of about 0.077
    /// seconds.
    /// </summary>
    private const int LOG_UPDATES_PER_SECOND = 13;

    /// <summary>
    /// Shared scratch buffer: printLog builds one entry in it and UpdateLogWindow builds the whole
    /// window text, and each clears it after use, so the two must not interleave.
    /// </summary>
    private StringBuilder logBuilder = new StringBuilder();
    /// <summary>
    /// Newest entry is at index 0; UpdateLogWindow walks the list in this order, so the window
    /// lists the most recent messages first.
    /// </summary>
    private List<LogEntry> logEntries = new List<LogEntry>();

    /// <summary>
    /// Dirty flag set whenever entries or filters change; UpdateLogWindow rebuilds the text only
    /// while it is true and then resets it.
    /// </summary>
    private bool logUpdated = false;
    /// <summary>
    /// Reassigned by every saveLog call, which opens, writes and closes the file for each message.
    /// </summary>
    private StreamWriter logWriter;
    private string logFilePath;

    private bool debugWindowShown = false;

    /// <summary>
    /// Keeps LogWriteFailed from scheduling the failure dialog more than once per run.
    /// </summary>
    private bool shownFailedToWrite = false;

    /// <summary>
    /// Assigned at the end of Awake, after the startup logging, so it is still unset during those
    /// earlier steps.
    /// </summary>
    public static Logger Instance { get; private set; }

    /// <summary>
    /// When true, saveLog returns at once and messages reach only the in-memory list and the
    /// window.
    /// </summary>
    public bool SkipWritingLogToFile { get; set; }

    private void Awake()
    {
        SetCulture();

        if (Application.isEditor)
        {
            // Editor sessions get their own extension; because this runs before DeleteOldLogs,
            // rotation in the editor filters on the changed extension.
            LOG_FILE_EXTENSION += "2";
        }

        // rotate old log
        DeleteOldLogs();

        // create log file
        DateTime now = DateTime.Now;

        // Day, month, year, hour, minute and second joined without zero padding, so sorting the
        // names as text does not follow time; DeleteOldLogs orders by file creation time instead
        // of by name.
        string timestampSlug = now.Day + "_" + now.Month + "_" + now.Year + "-" + now.Hour + "_" + now.Minute + "_" + now.Second;

        string logFolderPath = IOHelper.GetLogFolderPath();
        logFilePath = Path.Combine(logFolderPath, LOG_NAME_PREFIX + "_" + timestampSlug + LOG_FILE_EXTENSION);

        try
        {
            IOHelper.CreateFolderIfItDoesntExist(logFolderPath);
            // Two starts within the same second produce the same name; deleting an existing file
            // means this run starts with an empty log instead of appending to the old one.
            IOHelper.DeleteIfExists(logFilePath);
        }
        catch (Exception) // SystemExceptions # UnathorizedAccessException, IOException, ArgumentException
        {
            // Failed to start log, ignore; most likely the storage permission was not granted.
            LogWriteFailed();
        }

        // Marks the window dirty so the first scheduled UpdateLogWindow draws the entries logged
        // below.
        logUpdated = true;

        // From here on every Debug.Log call on the main thread, including the startup messages
        // that follow, passes through HandleLog into the list and the file.
        Application.logMessageReceived += HandleLog;
        // First call after one second, then every 1/13 second; the method is found by its name, so
        // renaming UpdateLogWindow breaks the timer.
        InvokeRepeating("UpdateLogWindow", 1f, 1f / LOG_UPDATES_PER_SECOND);

        if (Application.isEditor)
        {
            Debug.Log(LOG_TAG_STARTUP + " Starting app (Editor-Mode, v" + Application.version + ")");
        }
        else
        {
            Debug.Log(LOG_TAG_STARTUP + " Starting app (v" + Application.version + ")");
        }

        Debug.Log(LOG_TAG_STARTUP + " Current time: " + now);

        Debug.Log(LOG_TAG_UPTIME + " Starting uptime monitoring...");

        // Must run from Awake on the main thread so that SynchronizationContext.Current is the
        // main-thread context that later off-thread logging posts to.
        initThreadLogger();

        LogDeviceType();

        logInstalledVCRuntimes();

        Instance = this;
    }

    private void Start()
    {
        VersionText.text = "v" + Application.version;

        LogFreeSpace();
        if (PlatformHelper.IsDesktop)
        {
            // Restores the previous filter a few seconds after startup; loadLastLogFilterSettings
            // repeats the desktop check itself.
            Invoke(nameof(loadLastLogFilterSettings), 4.72f); // Load last configured log session config
        }
    }

    private void loadLastLogFilterSettings()
    {
        if (PlatformHelper.IsDesktop)
        {
            // Both stored values are read up front because ToggleErrorOnlyFilter goes through
            // FilterUpdateDone, which rewrites the stored filter from the input field before the
            // saved one is put back.
            string lastFilter = ConfigManager.GetString(ConfigManager.C_LOGGER_LAST_FILTER);
            bool lastShowOnlyErrorLogs = ConfigManager.GetBool(ConfigManager.C_LOGGER_LAST_ERROR_ONLY);

            if (lastShowOnlyErrorLogs)
            {
                Debug.Log("[Logger] The \"error-only\" log filter was left on last time. Turning it on again.");
                ToggleErrorOnlyFilter();
            }

            // A missing stored value becomes the empty string, so hasLastFilter is false and
            // nothing is restored into the field.
            filter = lastFilter == null ? string.Empty : lastFilter.Trim();
            bool hasLastFilter = StringHelper.IsNotNullOrEmpty(filter);

            if (hasLastFilter)
            {
                Debug.Log("[Logger] Setting previous log filter: \"" + filter + "\".");
                // Fills the field without raising its change events, then FilterUpdateDone applies
                // the filter and stores it.
                FilterInput.SetTextWithoutNotify(filter);
                FilterUpdateDone();
            }
        }
    }

    private void SetCulture()
    {
        // WARNING - VERY IMPORTANT PART BELOW
        // Set the language to English, this is important for the whole app
        // because we use the current culture (language) for almost all things, like
        // string formatting, string comparison, string trimming, parsing floats etc etc...
        // Some language cannot be parsed. So only use English/Invariant.
        // IF YOU REMOVE THIS YOU WILL FATALLY ROOT THE WHOLE APP BECAUSE THEN
        // WE USE THE LANGUAGE THE DEVICE USES!!!

        //      ► DO NOT TOUCH THIS! ◄

        // WARNING - VERY IMPORTANT PART ABOVE

        L.culture = CultureInfo.CurrentCulture;

        // The device culture has been saved in L.culture just above; from here on parsing and
        // formatting use the invariant culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;

        // The Default* properties cover threads created later, such as the background thread
        // started in initThreadLogger, while the Thread.CurrentThread setters cover the calling
        // thread.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Will rotate the logs, keeping the newest n amount of logs. (n = MAX_LINES_IN_LOG_WINDOW / 2)
    /// </summary>
    private bool DeleteOldLogs()
    {
        // delete old logs, if there are too many
        try
        {
            string logPathString = IOHelper.GetLogFolderPath();
            // Only files with the current extension whose path contains the log prefix count as
            // logs.
            IEnumerable<string> oldLogsUnordered = IOHelper
                .GetFilesWithExtensionInFolder(logPathString, LOG_FILE_EXTENSION, false)
                .ToList()
                .Where((fileName) => fileName.Contains(LOG_NAME_PREFIX));

            int oldLogCount = oldLogsUnordered.Count();

            // Keeps 32 / 2 = 16 files; for example, 20 matching files give deleteLogCountLeft = 4,
            // so the four oldest are removed. The current run's file is written only afterwards,
            // so up to 17 can exist once startup is done.
            int keepLogCount = MAX_LINES_IN_LOG_WINDOW / 2;
            int deleteLogCountLeft = oldLogCount - keepLogCount;
            if (deleteLogCountLeft > 0)
            {
                // Sorts oldest first by creation time, so the loop deletes from the old end and
                // stops when enough are gone.
                IOrderedEnumerable<string> oldLogsOrdered = oldLogsUnordered.OrderBy(oldLogName => File.GetCreationTime(oldLogName)); // oldest to newest log

                foreach (string oldLogtFilename in oldLogsOrdered)
                {
                    // HandleLog is not registered yet when this runs, so these notices go only to
                    // Unity's own log, not to the log file or the window.
                    Debug.Log(LOG_TAG_STARTUP + " Deleting old log file: " + Path.GetFileName(oldLogtFilename));
                    File.Delete(oldLogtFilename);

                    deleteLogCountLeft--;
                    if (deleteLogCountLeft <= 0)
                    {
                        break;
                    }
                }
            }

        }
        catch (Exception) // SystemExceptions # UnathorizedAccessException, IOException, ArgumentException
        {
            // Any exception stops the rotation part-way; Awake ignores the return value, so
            // startup carries on.
            return false;
        }

        return true;
    }
    private void LogDeviceType()
    {
        string proc_type = "Unknown";
        // Case-insensitive search for "ARM" in the processor name using the invariant comparer;
        // bitness comes from the process, so a 32-bit build on a 64-bit CPU reports ARM or x86.
        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(SystemInfo.processorType, "ARM", CompareOptions.IgnoreCase) >= 0)
        {
            // probably an arm processor
            if (Environment.Is64BitProcess)
            {
                proc_type = "ARM64";
            }
            else
            {
                proc_type = "ARM";
            }
        }
        else
        {
            if (Environment.Is64BitProcess)
            {
                proc_type = "x86_64";
            }
            else
            {
                proc_type = "x86";
            }
        }

        bool running_win = PlatformHelper.IsWindows;
        // RTX support is inferred only from "rtx" appearing in the lower-cased GPU name on
        // Windows, and the result is stored in PlatformHelper.SupportsRTX.
        bool is_rtx = running_win && SystemInfo.graphicsDeviceName != null && SystemInfo.graphicsDeviceName.ToLowerInvariant().Contains("rtx");

        PlatformHelper.SupportsRTX = (running_win && PlatformHelper.IsDesktop) && is_rtx;

        Debug.Log("[Startup] [DeviceInfo] Unity version: " + Application.unityVersion);

        Debug.Log("[Startup] [DeviceInfo] Device: " + SystemInfo.deviceModel);
        Debug.Log("[Startup] [DeviceInfo] OS: " + SystemInfo.operatingSystem);
        Debug.Log("[Startup] [DeviceInfo] Current time zone name: " + TimeZoneInfo.Local.StandardName);
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " Current .NET Framework version: " + Environment.Version);
        Debug.Log("[Startup] [DeviceInfo] Processor: " + SystemInfo.processorType + " (" + proc_type + ")");
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " System memory: " + SystemInfo.systemMemorySize + " MB");
        Debug.Log("[Startup] [DeviceInfo] GPU: " + SystemInfo.graphicsDeviceName);
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " Graphics API: " + SystemInfo.graphicsDeviceType);
        Debug.Log("[Startup] [DeviceInfo] Graphics API version: " + SystemInfo.graphicsDeviceVersion);
        Debug.Log("[Startup] [DeviceInfo] RTX supported: " + (PlatformHelper.SupportsRTX ? "yes" : "no") + ", GPU is \"" + SystemInfo.graphicsDeviceName + "\"");
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " Graphics memory: " + SystemInfo.graphicsMemorySize + " MB");
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " Maximum texture size: " + SystemInfo.maxTextureSize + "x" + SystemInfo.maxTextureSize + " pixel");
        Debug.Log("[Startup] [DeviceInfo] UVs start at top: " + StringHelper.YesNo(SystemInfo.graphicsUVStartsAtTop, false));
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " Running as 64-bit process: " + Environment.Is64BitProcess);
        // SystemInfo.batteryLevel reports -1 when no battery is available; the -0.99999 threshold
        // treats that float as equal to -1.
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " Battery level: " + SystemInfo.batteryLevel + (SystemInfo.batteryLevel <= -0.99999 ? " (no battery)" : ""));
        // The current quality index is also used to index QualitySettings.names, so the level's
        // name is printed.
        Debug.Log(LOG_TAG_STARTUP + " " + DEVICE_INFO_TAG + " Quality level: Level " + QualitySettings.GetQualityLevel() + " (\"" + QualitySettings.names[QualitySettings.GetQualityLevel()] + "\") " + "with aniso set to \"" + QualitySettings.anisotropicFiltering + "\"");

        if (PlatformHelper.IsMac)
        {
            Debug.Log("[Startup] [DeviceInfo] M1 check: " + PlatformHelper.armMacCheckResult);
            Debug.Log("[Startup] [DeviceInfo] [MacOS CPU Check] " + PlatformHelper.supportedInstructionsMacOS);
            // An ARM Mac is reported as lacking AVX whatever the MacSupportsAVX flag says.
            if (PlatformHelper.IsMacWithARM || !PlatformHelper.MacSupportsAVX)
            {
                Debug.Log("[Startup] [DeviceInfo] [MacOS CPU Check] This Mac doesn't seem to support the AVX CPU instruction set.");
            }
            else
            {
                Debug.Log("[Startup] [DeviceInfo] [MacOS CPU Check] This Mac supports the AVX CPU instruction set.");
            }
        }
    }

    /// <summary>
    /// Will warn the user if the storage space has become very low.
    /// </summary>
    private void LogFreeSpace()
    {
        if (PlatformHelper.IsDesktop)
        {
            // -1 marks an unknown value; it stays -1 when no drive matches on Windows or on any
            // other desktop platform besides Mac, which leads to the failure warning below.
            int avSpaceMB = -1;
            string where = "";
            if (PlatformHelper.IsWindows)
            {
                foreach (string driveName in DiskUtils.GetDriveNames())
                {
                    // Slashes are normalized on both sides and the comparison ignores case, so the
                    // root of the storage path matches its drive entry whichever slash style or
                    // letter case the drive list uses.
                    string basePath = Path.GetPathRoot(IOHelper.GetStorageBasePath()).Replace("/", "\\");
                    if (StringHelper.IsNotNullOrEmpty(basePath) && basePath.Equals(driveName.Replace("/", "\\"), StringComparison.OrdinalIgnoreCase))
                    {
                        where = " (" + basePath + ")";
                        avSpaceMB = DiskUtils.CheckAvailableSpace(basePath);
                        break;
                    }
                }
            }
            else if (PlatformHelper.IsMac)
            {
                avSpaceMB = DiskUtils.CheckAvailableSpace("C:/");
            }

            if (avSpaceMB != -1)
            {
                // Worked example: 1000 MB gives 1000 / 1024 = 0.9766, printed as "0.98", and
                // because 1000 < 1 * 1024 + 10 = 1034 it triggers the warning and the dialog.
                string space = ((float)avSpaceMB / 1024).ToString("0.##");
                if (avSpaceMB < GB_WARNING * 1024 + 10)
                {
                    Debug.LogWarning("[Startup] Free disk space on the drive VTube Studio is on" + where + ": " + space + " GB. " + string.Format($"Showing warning because this is less than {GB_WARNING} GB."));
                    Info.ShowInfo(string.Format(L.GetString("not_enough_space_left_w"), GB_WARNING.ToString()), null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
                }
                else
                {
                    Debug.Log("[Startup] Free disk space on the drive VTube Studio is on" + where + ": " + space + " GB." + " No warning required.");
                }
            }
            else
            {
                Debug.LogWarning("[Startup] Failed to get available disk space.");
            }
        }
    }

    /// <summary>
    /// Receives the messages Unity delivers through logMessageReceived on the main thread; the
    /// FromThread helpers re-issue off-thread messages on the main thread so that they reach this
    /// handler.
    /// </summary>
    private void HandleLog(string message, string stackTrace, LogType level)
    {
        // ignore null message
        if (message == null) return;

        LogEntry log = new LogEntry(DateTime.Now, level, message, stackTrace);
        // Exceptions get their stack trace appended to the message, so it shows in the window and
        // is written to the file; other levels keep the trace only in the entry's stackTrace
        // field.
        if (level == LogType.Exception)
        {
            log.message += "\n\n Stacktrace: " + stackTrace;
        }

        // The totals count the raw message length, before any stack trace is appended.
        logLinesTotal++;
        logCharsTotal += message.Length;

        printLog(log);
        saveLog(log);
    }

    private void printLog(LogEntry log)
    {
        // Picks the color tag by level: errors and exceptions share one color, warnings get
        // another, and all other levels, including Assert, a third.
        string c = "<color=#";
        switch (log.level)
        {
            case LogType.Error:
                c += "bb0909ff";
                break;
            case LogType.Exception:
                c += "bb0909ff";
                break;
            case LogType.Warning:
                c += "d59a07ff";
                break;
            default:
                c += "111111ff";
                break;
        }
        c += ">";

        logBuilder.Clear();
        logBuilder.Append("<b><color=#aa2233ff>");
        logBuilder.Append(log.formattedTime);
        logBuilder.Append("</color></b> ");
        logBuilder.Append(c);
        logBuilder.Append(log.message);
        logBuilder.Append("</color>\n");
        // The finished display string is cached on the entry, so UpdateLogWindow only concatenates
        // and never reformats.
        log.formattedDisplayMessage = logBuilder.ToString();
        logEntries.Insert(0, log);

        logBuilder.Clear();

        // New entries go to the front, and each insert can push the list at most one over the cap,
        // so removing the last entry restores the limit.
        if (logEntries.Count > MAX_LINES_LOG_SAVED)
        {
            logEntries.RemoveAt(logEntries.Count - 1);
        }

        logUpdated = true;
    }

    private void saveLog(LogEntry log)
    {
        // Returns before touching the file when SkipWritingLogToFile is set.
        if (SkipWritingLogToFile) return;
        try
        {
            // The file is opened, written and closed for each message, so each line is written out
            // right away. If the file cannot be written, every call fails here and LogWriteFailed
            // runs again, but its dialog is shown only once.
            logWriter = File.AppendText(logFilePath);
            logWriter.WriteLine(log.formattedTime + " " + log.message);
            logWriter.Close();
        }
        catch (Exception) // SystemExceptions # UnathorizedAccessException, IOException, ArgumentException
        {
            // Will happen, possibly denied via Android storage permissions.
            LogWriteFailed();
        }

    }

    /// <summary>
    /// Runs on the repeating timer and directly from FilterUpdated. The FPS label is refreshed on
    /// every call, the uptime text only when a new whole second has passed, and the log text only
    /// when logUpdated is set.
    /// </summary>
    private void UpdateLogWindow()
    {
        // FPS
        fpsText.SetText(fpsCalculator.GetFPSString() + " FPS");

        // uptime
        uptimeSeconds = Time.realtimeSinceStartup;
        // In the editor while playing, the serialized uptimeAddSeconds_DEBUG offset, clamped to
        // 0..2000000000 seconds, is added to the real uptime.
        if (Application.isEditor && Application.isPlaying) uptimeSeconds += uptimeAddSeconds_DEBUG.ClampBetween(0, 2000000000);
        int cSecond = Mathf.FloorToInt(uptimeSeconds);
        if (cSecond > lastRecordedSecond)
        {
            // The exact-equality test fires only if some call sees cSecond at exactly 600.
            if (!didTenMinuteLog && cSecond == 60 * 10)
            {
                didTenMinuteLog = true;
                Debug.Log("[Uptime] VTube Studio has been running for 10 minutes.");
            }

            lastRecordedSecond = cSecond;
            // Days are first clamped to 0..100 so that values above 99 can be flagged, then to
            // 0..99 for display; from 100 days on the label shows INFINITY.
            int cDays = Mathf.FloorToInt(uptimeSeconds / 24f / 3600f).ClampBetween(0, 100);
            bool uptimeExceedsLimit = cDays > 99;
            cDays = cDays.ClampBetween(0, 99);
            int cHour = Mathf.FloorToInt(uptimeSeconds / 3600f);
            // Worked example: uptimeSeconds = 93784 gives cDays = 1, cHour = 26 total hours,
            // cHour2 = floor(7384 / 3600) = 2, cMinute = 3 and cSecond2 = 4, so the label reads
            // "01:02:03:04".
            int cHour2 = Mathf.FloorToInt(uptimeSeconds % 86400f / 3600f);
            int cMinute = Mathf.FloorToInt(uptimeSeconds % 3600 / 60f);
            int cSecond2 = Mathf.FloorToInt(uptimeSeconds % 60);
            string uptimeSlug = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", cDays, cHour2, cMinute, cSecond2);
            // Logs once for each new total hour; cHour counts hours since start, while cHour2 is
            // the hour within the current day.
            if (cHour > lastRecordedHour)
            {
                lastRecordedHour = cHour;
                string daysSlug = cDays <= 0 ? "" : $"{cDays} day{cDays.Plural()} and ";
                // cHour2 is 0 only at a whole-day boundary, so the restart hint is logged at hours
                // 24, 48 and 72.
                if (cHour2 == 0)
                {
                    if (cDays == 1 || cDays == 2 || cDays == 3)
                    {
                        string daySlug = "a day";
                        if (cDays == 2) daySlug = "two days";
                        else if (cDays == 3) daySlug = "three days";
                        Debug.Log("[Uptime] VTube Studio has been running for more than " + daySlug + " You should restart the app now to prevent excessive memory buildup.");
                    }
                }
                if (uptimeExceedsLimit)
                {
                    Debug.Log("[Uptime] VTube Studio has been running for " + " " + "<INFINITY>" + " " + " hours. Perhaps it is time time to restart the app.");
                }
                else
                {
                    Debug.Log(LOG_TAG_UPTIME + " VTube Studio has been running for " + daysSlug + cHour2 + " hour" + cHour2.Plural() + ". Total uptime: " + uptimeSlug);
                }
            }

            uptimeText.text = uptimeExceedsLimit ? "INFINITY" : uptimeSlug;
        }

        // log
        if (logUpdated)
        {
            string f = string.Empty;
            // Collapses runs of whitespace to one space, so "a   b" filters for "a b"; matching
            // ignores case.
            if (doFilter && filter != null) f = Regex.Replace(filter.Trim(), @"\s+", " "); // remove duplicated whitespaces

            int i = 0;
            foreach (LogEntry log in logEntries)
            {
                // Entries with a null message are never shown, and an entry must pass both the
                // text filter and the error-only filter.
                bool incLog = log.message != null;
                if (doFilter && incLog)
                {
                    if (!log.message.Contains(f, StringComparison.OrdinalIgnoreCase))
                    {
                        incLog = false;
                    }
                }
                if (showOnlyErrorLogs && incLog)
                {
                    // Error-only mode keeps only Exception, Error and Assert entries.
                    if (log.level != LogType.Exception && log.level != LogType.Error && log.level != LogType.Assert)
                    {
                        incLog = false;
                    }
                }

                if (incLog)
                {
                    logBuilder.AppendLine(log.formattedDisplayMessage);


                    i++;
                    // The count is checked after incrementing, so up to 33 matching entries
                    // (MAX_LINES_IN_LOG_WINDOW + 1) are appended.
                    if (i > MAX_LINES_IN_LOG_WINDOW)
                    {
                        break;
                    }
                }
            }

            debugText.SetText(logBuilder);

            // Clearing the builder leaves it empty for printLog, which shares it.
            logBuilder.Clear();

            logUpdated = false;
        }
    }

    /// <summary>
    /// Flips the static error-only flag, updates the button's opacity and the indicator object,
    /// then re-applies the filter state and, on desktop, stores it through FilterUpdateDone.
    /// </summary>
    public void ToggleErrorOnlyFilter()
    {
        showOnlyErrorLogs = !showOnlyErrorLogs;
        if (showOnlyErrorLogs)
        {
            ErrorOnlyFilterButton.alpha = 1f;
            ErrorOnlyObject.SetActive(true);
        }
        else
        {
            ErrorOnlyFilterButton.alpha = 0.43f;
            ErrorOnlyObject.SetActive(false);
        }

        FilterUpdateDone();
    }

    /// <summary>
    /// Called when editing of the filter is finished. It trims the input field, writes the trimmed
    /// text back without raising change events, applies it through FilterUpdated and, on desktop,
    /// stores both the filter text and the error-only flag in config.
    /// </summary>
    public void FilterUpdateDone()
    {
        string processed = FilterInput.text.Trim();
        FilterInput.SetTextWithoutNotify(processed);
        FilterUpdated();


        if (PlatformHelper.IsDesktop)
        {
            ConfigManager.SetString(ConfigManager.C_LOGGER_LAST_FILTER, processed);
            ConfigManager.SetBool(ConfigManager.C_LOGGER_LAST_ERROR_ONLY, showOnlyErrorLogs);
        }
    }

    public void FilterUpdated()
    {
        // Copies the raw input into the static filter, trims and lower-cases it, marks the log
        // dirty and redraws at once instead of waiting for the next timer tick.
        filter = FilterInput.text;
        doFilter = (filter != null || !StringHelper.IsNullOrEmptyOrWhitespace(filter)) ? true : false;
        filter = doFilter ? StringHelper.TrimAndLower(filter) : string.Empty;
        logUpdated = true;
        UpdateLogWindow();
    }

    /// <summary>
    /// Toggles the debug window. While CloseDebugAndLockForOneSecond has blocked the log button
    /// (raycastTarget false), the request always ends with the window hidden.
    /// </summary>
    public void ToggleDebug()
    {
        if (!LogButtonImage.raycastTarget)
        {
            debugWindowShown = false;
        }
        else
        {
            debugWindowShown = !debugWindowShown;
        }

        // When PlatformHelper.SupportsSteam and IsDesktop are both true, opening does not show the
        // window directly; it asks a yes/no question and askShowLogs opens the window on Yes. The
        // collab question is used only when a session is active, was joined more than a second ago
        // and the app has run for more than 14 seconds; otherwise the general question about
        // sensitive information is asked.
        if (debugWindowShown && PlatformHelper.SupportsSteam && PlatformHelper.IsDesktop)
        {
            CollabState collab = CollabState.Instance();
            YesNo yn = YesNo.Instance();

            if (collab != null && yn != null && collab.IsActive() && collab.GetSessionJoinedSeconds() > 1 && Time.time > 14)
            {
                yn.Ask(askShowLogs, L.GetString("coll_open_logs_m_are_you_sure"));
                // debugWindowShown stays false until the answer arrives, so toggling again asks
                // again.
                debugWindowShown = false;
                return;
            }
            else if (PlatformHelper.IsDesktop)
            {
                yn.Ask(askShowLogs, L.GetString("logs_sensitive_info_m"));
                debugWindowShown = false;
                return;
            }
        }

        // The animator's "show" bool drives the actual opening and closing.
        debugWindowAnimator.SetBool("show", debugWindowShown);
    }

    /// <summary>
    /// Callback for the yes/no prompt; only Yes opens the window, and any other answer leaves it
    /// closed.
    /// </summary>
    private void askShowLogs(YesNoResult showLogsResult)
    {
        if (showLogsResult == YesNoResult.Yes)
        {
            debugWindowShown = true;
            debugWindowAnimator.SetBool("show", debugWindowShown);
        }
    }

    /// <summary>
    /// Only closes; does nothing if the window is already hidden.
    /// </summary>
    public void CloseDebug()
    {
        if (debugWindowShown)
        {
            ToggleDebug();
        }
    }

    /// <summary>
    /// Closes the window if it is open and blocks the log button's raycasts for one second;
    /// ToggleDebug treats that blocked state as a request to hide.
    /// </summary>
    public void CloseDebugAndLockForOneSecond()
    {
        if (debugWindowShown)
        {
            ToggleDebug();
        }

        // disable object for one second to make sure the button is not clicked if
        // they close it again so fast that the repeat activated the button again.
        LogButtonImage.raycastTarget = false;
        // The method is looked up by its name, so renaming activateButtonDelayed would leave the
        // button blocked.
        Invoke("activateButtonDelayed", 1f);
    }

    private void activateButtonDelayed()
    {
        LogButtonImage.raycastTarget = true;
    }

    private void LogWriteFailed()
    {
        // On Android this might happen if the storage permission is not granted, which is possible
        // via an error in the app which might incorrectly claim the storage permission is already granted.
        // Causing the storage permission to be granted and saved, while the system process still running
        // does think this app does not have the storage permission.
        // As a result the log cannot be written, because Android forces the permission for our app to re-ask for the storage
        // permission. The quickest way to fix this appears to be to restart the app, letting the perimission be re-asked properly.
        if (!shownFailedToWrite && !Application.isEditor)
        {
            shownFailedToWrite = true;
            Invoke(nameof(ShowTextBox), 6); // Give the older log messages a chance to write to the previous log file.
        }
    }

    private void ShowTextBox()
    {
        Info.ShowInfo(L.GetString("log_write_failed"), null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    /// <summary>
    /// A null source means no prefix; otherwise the message is prefixed with the source in
    /// brackets, e.g. Log("Net", "ok") logs "[Net] ok".
    /// </summary>
    public static void Log(string source, string logString)
    {
        UnityEngine.Debug.Log((source == null ? string.Empty : ("[" + source + "] ")) + logString);
    }

    public static void LogWarning(string source, string logString)
    {
        UnityEngine.Debug.LogWarning((source == null ? string.Empty : ("[" + source + "] ")) + logString);
    }

    public static void LogError(string source, string logString)
    {
        UnityEngine.Debug.LogError((source == null ? string.Empty : ("[" + source + "] ")) + logString);
    }

    /// <summary>
    /// Returns the totals that HandleLog has accumulated in static fields since the class was
    /// loaded.
    /// </summary>
    public static long GetTotalCurrentLogLines()
    {
        return logLinesTotal;
    }

    public static long GetTotalCurrentLogChars()
    {
        return logCharsTotal;
    }

    /// <summary>
    /// Runs only when doRedistCheck is true. For each listed runtime DLL in the system directory,
    /// it logs the file version with its family label, or "Not found".
    /// </summary>
    private static void logInstalledVCRuntimes()
    {
        if (!doRedistCheck) return;
        string system32 = Environment.SystemDirectory;

        string[] dlls =
        {
            "vcruntime140.dll",
            "vcruntime140_1.dll",
            "vcruntime140_2.dll",
            "msvcp140.dll"
        };

        foreach (string file in dlls)
        {
            string fullPath = Path.Combine(system32, file);

            if (File.Exists(fullPath))
            {
                string version =
                    FileVersionInfo.GetVersionInfo(fullPath).FileVersion ?? "Unknown";

                Debug.Log(LOG_TAG_STARTUP + LOG_TAG_REDIST + " " + file + " => " + version + " (" + mapToRedistFamily(version) + ")");
            }
            else
            {
                Debug.Log(LOG_TAG_STARTUP + LOG_TAG_REDIST + " " + file + " => Not found");
            }
        }
    }

    private static string mapToRedistFamily(string version)
    {
        if (string.IsNullOrWhiteSpace(version))
            return "Unknown";

        // Worked example: "14.29.30133.0" parses to Major 14 and Minor 29, which is below 30 but
        // at least 20, giving the 14.2x label; a string that does not parse returns "Unknown".
        if (Version.TryParse(version, out Version v))
        {
            if (v.Major == 14)
            {
                if (v.Minor >= 30) return "VC++ 2022 (14.3x)";
                if (v.Minor >= 20) return "VC++ 2019 (14.2x)";
                if (v.Minor >= 10) return "VC++ 2017 (14.1x)";
                return "VC++ 2015 (14.0)";
            }

            if (v.Major == 12) return "VC++ 2013 (12.x)";
            if (v.Major == 11) return "VC++ 2012 (11.x)";
            if (v.Major == 10) return "VC++ 2010 (10.x)";
        }

        return "Unknown";
    }

    /// <summary>
    /// Thread Logging
    /// </summary>

    private static SynchronizationContext unitySyncContest;
    /// <summary>
    /// Filled by the FromThread helpers the first time the synchronization context is missing, then
    /// reused.
    /// </summary>
    private static UnityMainThreadDispatcher mainThreadDispatcher;
    private static bool doRedistCheck = false;
    /// <summary>
    /// Static filter state shared by the UI handlers and UpdateLogWindow; filter holds the trimmed,
    /// lower-cased text.
    /// </summary>
    private static bool doFilter = false;
    private static string filter = string.Empty;

    private static bool showOnlyErrorLogs = false;

    /// <summary>
    /// Running totals updated by HandleLog and read by GetTotalCurrentLogLines and
    /// GetTotalCurrentLogChars.
    /// </summary>
    private static long logLinesTotal = 0;
    private static long logCharsTotal = 0;

    /// <summary>
    /// Captures the main thread's SynchronizationContext, then starts one background thread that
    /// only logs a test message through LogFromThread, exercising the off-thread route at startup.
    /// </summary>
    private static void initThreadLogger()
    {
        Debug.Log(LOG_TAG + " Trying to get SynchronizationContext for logging from non-main threads.");
        unitySyncContest = null;

        // Needs to be called from the main thread:
        if (unitySyncContest == null)
        {
            // Called from Awake, so Current is the context of Unity's main thread; a null result
            // leaves only the dispatcher and direct-log fallbacks.
            unitySyncContest = SynchronizationContext.Current;
            if (unitySyncContest == null)
            {
                Debug.LogWarning(LOG_TAG + " No SynchronizationContext found. Off-thread logging may not be run on the main thread.");
            }
            else
            {
                Debug.Log(LOG_TAG + " Successfully acquired SynchronizationContext.");
            }
        }

        // Test the SynchronizationContext from a non-main/unity thread:
        Thread helloWorldThread = new Thread(() => LogFromThread(LOG_TAG + " Logging from background thread! Level: Info.", true));
        helloWorldThread.Start();
    }

    /// <summary>
    /// Tries three routes in order: post to the captured context, enqueue on the main-thread
    /// dispatcher (fetched once and cached), or, if neither exists, call Debug.Log on the current
    /// thread. A null message is logged as "NULL", and the prefix turns "text" into "[T] text".
    /// </summary>
    public static void LogFromThread(string message, bool addThreadPrefix = true)
    {
        if (message == null) message = "NULL";
        if (addThreadPrefix) message = THREAD_LOG_PREFIX + " " + message;

        if (unitySyncContest != null)
        {
            // Post something to the SynchronizationContext:
            unitySyncContest.Post((_) => Debug.Log(message), null);
        }
        else if (mainThreadDispatcher != null || (mainThreadDispatcher = UnityMainThreadDispatcher.Instance()))
        {
            mainThreadDispatcher.Enqueue(() => Debug.Log(message));
        }
        else
        {
            Debug.Log(message);
        }
    }

    /// <summary>
    /// Same routing as LogFromThread, ending in Debug.LogWarning.
    /// </summary>
    public static void LogWarningFromThread(string message, bool addThreadPrefix = true)
    {
        if (message == null) message = "NULL";
        if (addThreadPrefix) message = THREAD_LOG_PREFIX + " " + message;

        if (unitySyncContest != null)
        {
            // Post something to the SynchronizationContext:
            unitySyncContest.Post((_) => Debug.LogWarning(message), null);
        }
        else if (mainThreadDispatcher != null || (mainThreadDispatcher = UnityMainThreadDispatcher.Instance()))
        {
            mainThreadDispatcher.Enqueue(() => Debug.LogWarning(message));
        }
        else
        {
            Debug.LogWarning(message);
        }
    }

    /// <summary>
    /// Same routing as LogFromThread, ending in Debug.LogError.
    /// </summary>
    public static void LogErrorFromThread(string message, bool addThreadPrefix = true)
    {
        if (message == null) message = "NULL";
        if (addThreadPrefix) message = THREAD_LOG_PREFIX + " " + message;

        if (unitySyncContest != null)
        {
            // Post something to the SynchronizationContext:
            unitySyncContest.Post((_) => Debug.LogError(message), null);
        }
        else if (mainThreadDispatcher != null || (mainThreadDispatcher = UnityMainThreadDispatcher.Instance()))
        {
            mainThreadDispatcher.Enqueue(() => Debug.LogError(message));
        }
        else
        {
            Debug.LogError(message);
        }
    }

    /// <summary>
    /// Thread Loggin End
    /// </summary>

    public class LogEntry
    {
        /// <summary>
        /// Data for one log message; printLog fills formattedDisplayMessage, and saveLog writes
        /// formattedTime followed by message.
        /// </summary>
        public DateTime time;
        public LogType level;
        public string message;
        public string formattedDisplayMessage;
        public string formattedTime;
        public string stackTrace;


        public LogEntry(DateTime time, LogType level, string message, string stackTrace)
        {
            this.time = time;
            this.message = message;
            this.level = level;
            this.stackTrace = stackTrace;
            // Two-digit hours, minutes and seconds, e.g. 9:05:03 becomes "[09:05:03]".
            formattedTime = string.Format("[{0:D2}:{1:D2}:{2:D2}]", time.Hour, time.Minute, time.Second);
        }
    }

    /// <summary>
    /// Uptime offset in seconds, set in the inspector and applied by UpdateLogWindow only in the
    /// editor.
    /// </summary>
    [SerializeField]
    private int uptimeAddSeconds_DEBUG = 0;
    /// <summary>
    /// The last whole second and total hour already handled, so the uptime text and the hourly log
    /// are produced once for each change.
    /// </summary>
    private int lastRecordedSecond = 0;
    private int lastRecordedHour = 0;
    private float uptimeSeconds = 0f;
    /// <summary>
    /// Ensures the ten-minute message is logged at most once.
    /// </summary>
    private bool didTenMinuteLog = false;
}
