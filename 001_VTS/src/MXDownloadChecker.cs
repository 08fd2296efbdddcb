/*
 * Decides whether the external tracker is installed by inspecting its folders on disk, and shows a
 * notice when it is not. The singleton runs the check in Start and keeps the result in
 * trackerReady. MaxineTrackerReady repeats the check and refreshes that field, while the static
 * TrackerFilesValid and HasV3Model repeat the disk checks without touching it. Every check returns
 * false on platforms other than Windows.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Net.Sockets;
using System.Net.WebSockets;
using UnityEngine.UI;
using System.Text;
using System.IO;
using InfoWindowNamespace;

public class MXDownloadChecker : SingletonMonoBehaviour<MXDownloadChecker> {

    /// <summary>
    /// Static, so the V3 model line is logged only on the first check in the process, however often
    /// the check repeats.
    /// </summary>
    static bool hasLoggedV3ModelCheck = false;

    static List<string> checkFiles_Normal = new List<string>() {
        "ExpressionApp.exe"
    };

    /// <summary>
    /// File names required inside the models folder. The list is empty, so that check passes as
    /// long as the folder exists.
    /// </summary>
    static List<string> checkFiles_Models = new List<string>() {
    };

    static string checkFile_Models_V3Model = "face_model3.nvf";


    /// <summary>
    /// Serialized so the last result shows in the Inspector; only MaxineTrackerReady writes it.
    /// </summary>
    [SerializeField] private bool trackerReady = false;


    void Awake() {
        InitializeSingleton(this);
    }

    void Start() {
        MaxineTrackerReady();
    }

    public bool MaxineTrackerReady() {
        trackerReady = checkTrackerDownloaded();
        return trackerReady;
    }


    public void WarnNotDownloaded() {
        // The download size is passed as the only format argument, so the localized text shows it
        // where its placeholder sits.
        string message = string.Format(L.GetString("warning_nvidia_rtx_dlc", null), MXConfig.NVIDIA_TRACKER_DLC_SIZE);
        InfoWindow.Instance().ShowInfo(message, MXConfig.NVIDIA_TRACKER_DLC_URL, false, true);
        Debug.LogError(MXConfig.TAG + " NVIDIA Broadcast tracker was started but the free DLC isn't downloaded/installed. Stopping.");
    }


    ///Check if the tracker downloaded
    private static bool checkTrackerDownloaded() {
        if (!PlatformHelper.IsWindows) {
            Debug.Log(MXConfig.TAG + " NVIDIA Broadcast tracker not available. Can only be used on Windows.");
            return false;
        }
        string trackerPath = Path.Combine(IOHelper.GetMXTrackerPath(), MXConfig.MX_TRACKER_FOLDER_V1);
        string trackerModelPath = Path.Combine(trackerPath, MXConfig.MX_TRACKER_MODEL_FOLDER_NAME_SIMPLE);
        if (!Directory.Exists(trackerPath) || !Directory.Exists(trackerModelPath)) {
            Debug.Log(MXConfig.TAG + " NVIDIA Broadcast tracker not installed. Tracker directory or model directory not found.");
            return false;
        }

        // Counts files in the v1 folder and all its subfolders; fewer than ten counts as a missing
        // install.
        var files = Directory.GetFiles(trackerPath, "*", SearchOption.AllDirectories);
        if (files.Length < 10) {
            Debug.Log(string.Format("{0} NVIDIA Broadcast tracker not installed. Found only {1} files in directory.", MXConfig.TAG, files.Length));
            return false;
        }

        // The V3 result is only logged here and does not change whether the tracker counts as
        // installed.
        bool hasModelV3 = checkNewTrackingModelInstalled();
        if (!hasLoggedV3ModelCheck) {
            hasLoggedV3ModelCheck = true;
            Debug.Log(MXConfig.TAG + " NVIDIA Broadcast tracker V3 model is" + (hasModelV3 ? " " : " NOT ") + "installed.");
        }

        foreach (var f in checkFiles_Normal) {
            string path = Path.Combine(trackerPath, f);
            if (!File.Exists(path)) {
                Debug.Log(MXConfig.TAG + " NVIDIA Broadcast tracker not installed. Missing file: " + path);
                return false;
            }
        }

        foreach (var f in checkFiles_Models) {
            string path = Path.Combine(trackerModelPath, f);
            if (!File.Exists(path)) {
                Debug.Log(MXConfig.TAG + " NVIDIA Broadcast tracker not installed. Missing file: " + path);
                return false;
            }
        }

        Debug.Log(MXConfig.TAG + " NVIDIA Broadcast tracker is installed.");
        return true;
    }

    ///Check if the tracking model V3 is installed
    private static bool checkNewTrackingModelInstalled() {
        if (!PlatformHelper.IsWindows) return false;

        // The V3 model is looked up in the v2 folder's models subfolder, apart from the v1 install
        // checked above.
        string trackerPath = Path.Combine(IOHelper.GetMXTrackerPath(), MXConfig.MX_TRACKER_FOLDER_V2);
        string trackerModelPath = Path.Combine(trackerPath, MXConfig.MX_TRACKER_MODEL_FOLDER_NAME_SIMPLE);

        if (!Directory.Exists(trackerPath) || !Directory.Exists(trackerModelPath)) return false;
        string path = Path.Combine(trackerModelPath, checkFile_Models_V3Model);
        if (!File.Exists(path)) return false;

        return true;
    }




    public static bool TrackerFilesValid() {
        return checkTrackerDownloaded();
    }

    public static bool HasV3Model() {
        return checkNewTrackingModelInstalled();
    }







}
