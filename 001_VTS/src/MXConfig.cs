/*
 * Gathers fixed settings for the tracker link: the local ports and loopback address, landmark and
 * blendshape counts, confidence limits, and log prefixes. It also holds the folder and file names
 * that MXDownloadChecker combines into paths under the tracker base folder.
 */
using UnityEngine;

public class MXConfig {

    public const int MX_RECEIVE_PORT = 9140;
    public const int MX_SEND_PORT = 9160;
    public const int MX_ERROR_UDP_START = - 100000;

    public const string MX_SEND_IP = "127.0.0.1"; // any point of the current PC

    public const int MX_NUM_BLENDSHAPES = 53;
    /// <summary>
    /// MXLandmarkVisualizer creates one dot per landmark and expects the landmark list to hold
    /// twice this many floats, an x and a y for each.
    /// </summary>
    public const int MX_NUM_LANDMARKS = 126;

    public const int MX_LANDMARK_ARRAY_SIZE = 254;


    public const float MX_CONFIDENCE_MAX = 43;

    public const float MX_CONFIDENCE_THRESHOLD = 0.333333f;

    public static string TAG = "[NVIDIA-Broadcast]";
    public static string TAG_REMOTE = "[Remote-Log]";

    public static string MX_TRACKER_WIKI_URL = "https://github.com/CalleLin/VTubeStudio/wiki/NVIDIA-Webcam-Tracker";
    public static string MX_TRACKER_WIKI_URL_FINETUNING = "https://github.com/CalleLin/VTubeStudio/wiki/NVIDIA-Webcam-Tracker#finetuning-and-calibration";


    public const string MX_TRACKER_BASE_FOLDER_NAME = "MXTracker";
    public const string MX_TRACKER_EXECUTABLE_NAME = "ExpressionApp.exe";
    /// <summary>
    /// This is the relative form with a backslash separator; MXDownloadChecker combines the plain
    /// name below with Path.Combine instead.
    /// </summary>
    public const string MX_TRACKER_MODEL_FOLDER_NAME = ".\\models";
    public const string MX_TRACKER_MODEL_FOLDER_NAME_SIMPLE = "models";
    public const string MX_TRACKER_MODEL_ORIGINAL = "face_model2.nvf";
    public const string MX_TRACKER_MODEL_NEW = "face_model3.nvf";

    public const string MX_TRACKER_FOLDER_V1 = "v1";
    public const string MX_TRACKER_FOLDER_V2 = "v2";


    public const string NVIDIA_TRACKER_DLC_SIZE = "4 GB";
    public const string NVIDIA_TRACKER_DLC_URL = "https://store.steampowered.com/app/2178540/VTube_Studio__NVIDIA_Broadcast_Tracker/";


}
