/*
 * Manages the app's Steam connection. At Awake it decides whether to run without Steam, from the
 * command line or an editor flag; otherwise it relaunches through Steam when required or
 * initializes the Steamworks API, and quits if that throws. Delayed calls then log the webcam DLC
 * status and show a notice when a beta branch is active. The static no-Steam flag set here drives
 * IsStartedWithSteam, SteamAvailable and GetSteamAvailability for other callers. Webcam DLC
 * ownership is mirrored into a device-bound PlayerPrefs key that answers the ownership question in
 * no-Steam mode, and Steam is shut down when the component is disabled.
 */
using System;
using System.IO;
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public const string LOG_TAG = "[SteamManager]";

    private const string MAIN_BRANCH_NAME = "main";

    public bool activateNoSteamModeInEditor;

    /// <summary>
    /// Static and written only in Awake; until Awake runs it reads false, so the Steam checks treat
    /// the app as started with Steam.
    /// </summary>
    private static bool noSteamModeActive;
    /// <summary>
    /// Set from outside through UserDetailsLoaded; null until that happens.
    /// </summary>
    private static VTubeStudioSteamUser userDetails;

    public const uint VTubeStudioAppID = 1325860u;

    private const uint openSeeFaceWebcamDLCAppID = 1520620u;
    private const uint vNetDLCAppID = 2384550u;

    /// <summary>
    /// PlayerPrefs key built in Awake by keyForDLC; its presence records that the webcam DLC was
    /// seen installed on this device.
    /// </summary>
    private string openSeeFaceWebcamDLCOfflineKey;

    /// <summary>
    /// Cached ownership. Once true, GotOSFWebcamDLC returns true without asking Steam again for the
    /// rest of the session.
    /// </summary>
    private bool openSeeFaceWebcamDLCStatus;

    public const string steamPageURL = "https://store.steampowered.com/app/1325860/VTube_Studio/";
    public const string webcamDLCPageURL = "https://store.steampowered.com/app/1520620/";
    public const string vNetDLCPageURL = "https://store.steampowered.com/app/2384550/";


    public static bool IsStartedWithSteam() {
        return PlatformHelper.IsDesktop && !noSteamModeActive;
    }

    /// <summary>
    /// Requires desktop, no no-Steam mode and a valid client; the logon check applies only when
    /// loggedInRequired is true.
    /// </summary>
    public static bool SteamAvailable(bool loggedInRequired = false) {
        return PlatformHelper.IsDesktop && IsStartedWithSteam() && SteamClient.IsValid && (!loggedInRequired || (loggedInRequired && SteamClient.IsLoggedOn));
    }

    /// <summary>
    /// Checks run from broadest to narrowest and the first failure is returned. For example, a
    /// valid client that is not logged on yields SteamClientValidButNotLoggedIn.
    /// </summary>
    public static SteamAvailability GetSteamAvailability() {
        if (!PlatformHelper.SupportsSteam) {
            return SteamAvailability.PlatformNotSupported;
        }

        if (!IsStartedWithSteam()) {
            return SteamAvailability.StartedWithoutSteam;
        }

        if (!SteamClient.IsValid) {
            return SteamAvailability.SteamClientInvalid;
        }

        if (!SteamClient.IsLoggedOn) {
            return SteamAvailability.SteamClientValidButNotLoggedIn;
        }

        return SteamAvailability.Available;
    }

    void Awake() {
        // Scheduled before the try block, so the beta check is queued no matter how the
        // initialization below turns out.
        Invoke("betaCheck", 5.81f);

        try {
            noSteamModeActive = CommandLineArgs.StartedInNoSteamMode();

            // In the editor the inspector flag can force no-Steam mode on top of the command-line
            // result, but it cannot turn that mode off.
            if (Application.isEditor && activateNoSteamModeInEditor) {
                noSteamModeActive = true;
            }

            // Built before the Steam branch, so the offline key also exists in no-Steam mode.
            openSeeFaceWebcamDLCOfflineKey = keyForDLC(openSeeFaceWebcamDLCAppID);


            if (!noSteamModeActive) {
                // With a matching license file present, the relaunch check is skipped and the API
                // is initialized directly.
                if (!GotStartOutsideLicense()) {
                    // A true result means the process has to be started through Steam instead; a
                    // built player quits, and Awake returns before Init.
                    if (SteamClient.RestartAppIfNecessary(VTubeStudioAppID)) {
                        Debug.LogError("[SteamManager] Steam not running. Please start VTube Studio through Steam (online- or offline-mode).");
                        if (!Application.isEditor) {
                            Application.Quit();
                        }
                        return;
                    }

                    Debug.Log($"{LOG_TAG} Initializing Steamworks API for ID {VTubeStudioAppID}.");
                    SteamClient.Init(VTubeStudioAppID, true);
                } else {
                    Debug.Log($"{LOG_TAG} External license accepted. Starting outside of Steam, trying to initialize Steamworks API for ID {VTubeStudioAppID}.");
                    SteamClient.Init(VTubeStudioAppID, true);
                }
            } else {
                Debug.LogWarning("[SteamManager] \"No-Steam-Mode\" is active. App will not register with Steam or contact any Steam APIs.");
            }
        } catch (System.Exception e) {
            // Any exception from the command-line check, key building or Steam init calls Quit; in
            // the editor Quit is ignored and execution continues.
            Debug.LogError($"[SteamManager] Failed to initialize Steamworks API. Is Steam running? Reason: {e.StackTrace}");
            Application.Quit();
        }

        // The DLC status check is deferred 2.2 seconds; in no-Steam mode it reads only the
        // PlayerPrefs key.
        Invoke("initialDLCCheck", 2.2f);
    }

    public static void UserDetailsLoaded(VTubeStudioSteamUser loadedUserDetails) {
        userDetails = loadedUserDetails;
    }

    public static VTubeStudioSteamUser GetUserDetails() {
        return userDetails;
    }

    /// <summary>
    /// Key format is sd_&lt;id&gt;_&lt;device id&gt;, where the device part is the DeviceIDHelper
    /// result for the DLC ID string, so the stored flag is tied to both this device and this DLC.
    /// </summary>
    string keyForDLC(uint dlcID) {
        string dlcIDString = dlcID.ToString();

        return "sd_" + dlcID.ToString() + "_" + DeviceIDHelper.GetDeviceID(dlcIDString);
    }

    void initialDLCCheck() {
        bool webcamDLCVal = GotOSFWebcamDLC();
        Debug.Log("[SteamManager] Webcam DLC status: " + (webcamDLCVal ? "purchased" : "not purchased"));
    }

    /// <summary>
    /// Shows the info window only in a built player and only when Steam reports a non-blank beta
    /// name. Branch names containing _old_ in any letter case get an extra hint.
    /// </summary>
    void betaCheck() {
        if (PlatformHelper.SupportsSteam) {
            string betaBranchInfo = GetSteamBranchSanitized();

            if (!IsOnBetaBranch()) {
                Debug.Log($"[SteamManager] [SteamBetaCheck] You are not currently on a beta branch. Branch is \"{betaBranchInfo}\".");
            } else {
                // We are on a beta branch. Lets leave a beta hint.
                string githubLink = "https://github.com/CalleLin/VTubeStudio/wiki/Restore-old-VTS-Versions";
                string infoString = string.Format(L.GetString("beta_steam_branch_info_a"), betaBranchInfo); ;
                string versionInfo = string.Format(L.GetString("vts_version_info_text"), Application.version);
                string oldVersionInfo = L.GetString("beta_steam_branch_info_b");
                

                // For example, a branch named Beta_OLD_1 lowercases to beta_old_1 and matches.
                bool onOldBranch = betaBranchInfo.ToLowerInvariant().Contains("_old_");

                // The message is the branch line, the version line, a blank line, and then either
                // the old-branch hint or a newline.
                string combinedMessage = $"{infoString} {versionInfo} \n\n{(onOldBranch ? oldVersionInfo : "\n")}";

                Debug.Log($"[SteamManager] [SteamBetaCheck] You are currently on the beta branch \"{betaBranchInfo}\". Your VTube Studio version is \"{Application.version}\".");

                if (onOldBranch) {
                    Debug.Log("[SteamManager] [SteamBetaCheck] This is an old VTube Studio version. It is recommended to return to the current public version as soon as you can.");
                }

                if (!Application.isEditor) {
                    InfoWindowNamespace.InfoWindow.Instance().ShowInfo(combinedMessage, githubLink, false, false, -1, "m_inf_b_1");
                }
            }
        }
    }

    /// <summary>
    /// Skips when no client is valid or the DLC is already reported installed. InstallDlc only
    /// requests the install, so the outcome is not known here.
    /// </summary>
    void InstallOpenSeeFaceWebcamDLC() {
        if (!SteamClient.IsValid || GotOSFWebcamDLC()) {
            return;
        }

        Debug.Log($"[SteamManager] Installing OpenSeeFace Webcam Tracking DLC...");
        Steamworks.SteamApps.InstallDlc(openSeeFaceWebcamDLCAppID);
        Debug.Log($"[SteamManager] Done installing DLC. Status unknown.");
    }

    /// <summary>
    /// Any non-blank beta name counts as a beta branch; an empty name or a failed query means the
    /// main branch.
    /// </summary>
    public bool IsOnBetaBranch() {
        return PlatformHelper.SupportsSteam && !GetSteamBranchRaw().IsNullOrEmptyOrWhitespace();
    }

    public string GetSteamBranchRaw() {
        if (!PlatformHelper.SupportsSteam) {
            return string.Empty;
        }

        string betaBranchRaw = string.Empty;

        try {
            // Any exception while reading the beta name is treated as not being on a beta branch.
            betaBranchRaw = SteamApps.CurrentBetaName;
        } catch {
            betaBranchRaw = string.Empty;
        }

        return betaBranchRaw;
    }

    /// <summary>
    /// Returns "main" when not on a beta branch, otherwise the beta name with surrounding
    /// whitespace trimmed.
    /// </summary>
    public string GetSteamBranchSanitized() {
        if (!IsOnBetaBranch()) {
            return MAIN_BRANCH_NAME.Trim();
        }

        return GetSteamBranchRaw().Trim();
    }

    /// <summary>
    /// False unless a desktop Steam platform has a valid client that reports the multiplayer DLC
    /// installed; no offline record is kept for this DLC.
    /// </summary>
    public bool GotVNetMultiplayerDLC() {
        bool gotDLC = false;
        if (PlatformHelper.IsDesktop && PlatformHelper.SupportsSteam && Steamworks.SteamClient.IsValid) {
            gotDLC = false || SteamApps.IsDlcInstalled(vNetDLCAppID);
        }

        return gotDLC;
    }

    /// <summary>
    /// A cached true returns at once. With Steam, the client's installed state is returned, and a
    /// newly seen install is cached and written to the PlayerPrefs key. In no-Steam mode the key's
    /// presence decides. For example, a session that saw the DLC installed stores the key, and a
    /// later no-Steam launch on the same device returns true.
    /// </summary>
    public bool GotOSFWebcamDLC() {
        if (openSeeFaceWebcamDLCStatus) {
            return true;
        }

        if (!noSteamModeActive) {
            bool oldDLCStatus = SteamClient.IsValid && SteamApps.IsDlcInstalled(openSeeFaceWebcamDLCAppID);

            if (openSeeFaceWebcamDLCStatus != oldDLCStatus) {
                Debug.Log("[SteamManager] Local DLC status changed: " + oldDLCStatus);

                openSeeFaceWebcamDLCStatus = oldDLCStatus;

                if (openSeeFaceWebcamDLCStatus) {
                    PlayerPrefs.SetInt(openSeeFaceWebcamDLCOfflineKey, 1);
                } else if (PlayerPrefs.HasKey(openSeeFaceWebcamDLCOfflineKey)) {
                    PlayerPrefs.DeleteKey(openSeeFaceWebcamDLCOfflineKey);
                }
            }

            return oldDLCStatus;
        }

        openSeeFaceWebcamDLCStatus = PlayerPrefs.HasKey(openSeeFaceWebcamDLCOfflineKey);
        return openSeeFaceWebcamDLCStatus;
    }

    /// <summary>
    /// Shutdown is called whenever this component is disabled, whichever mode Awake chose.
    /// </summary>
    void OnDisable() {
        SteamClient.Shutdown();
    }

    /// <summary>
    /// Returns the default SteamId when Steam is not available; being logged on is not required.
    /// </summary>
    public static SteamId GetSteamUserID() {
        if (!SteamAvailable()) {
            return default(SteamId);
        }

        return SteamClient.SteamId;
    }

    /// <summary>
    /// Returns true only when vts_license_ex.txt in the storage base path contains the MD5 hash of
    /// the app ID's decimal string. A missing file, other content, or any exception during reading
    /// or hashing yields false.
    /// </summary>
    private bool GotStartOutsideLicense() {
        try {
            string filePath = Path.Combine(IOHelper.GetStorageBasePath(), "vts_license_ex.txt");
            if (IOHelper.CheckIfFileExists(filePath)) {
                string licenseString = filePath != null ? IOHelper.ReadTextFile(filePath) : string.Empty;
                string expectedAppIDHash = HashHelper.ComputeMD5Hash(VTubeStudioAppID.ToString());
                if (licenseString.Contains(expectedAppIDHash)) {
                    return true;
                }
            }
        } catch (Exception) {
            return false;
        }

        return false;
    }
}
