/*
 * Drives the multiplayer collab setup window: it shows and hides the window, restores the last
 * saved session from configuration, and starts or stops a networked session through
 * VTSNetworkManager. Awake schedules a delayed restore of the saved session plus repeating status
 * and DLC-button refreshes. Start caches the shared CollabState singleton, which most methods then
 * read without null checks. The host/client toggle, participant entries, password, nickname and
 * FPS inputs feed into updateStartStopButton, which decides whether Start or Stop is clickable and
 * which tooltip explains why not. Update handles closing with Escape and, for clients, a bounded
 * automatic reconnect after a disconnect.
 */
using VTS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lean.Gui;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity component on the setup window's GameObject; most of its fields are inspector-assigned UI
/// references.
/// </summary>
public class MultiplayerSetupWindow : MonoBehaviour
{
    /// <summary>
    /// When true, the GameObject is deactivated after initialization and 2 s after Clicked_Hide,
    /// and reactivated whenever the window is shown again.
    /// </summary>
    public bool DEACTIVATE;

    /// <summary>
    /// Shown in both the top bar and the collab control window while no session is active, and for
    /// clients during the first 3 seconds of a session.
    /// </summary>
    private const string SESSION_TIME_ZERO = "00:00:00";

    public LeanWindow BaseWindow;

    public RectTransform MainWindowPanel;

    public CircleButtonController CircleButtonMainMenu;

    /// <summary>
    /// Enabled while a session is active to cover the setup controls; disabled in Awake, in
    /// loadSavedSession and whenever updateStartStopButton finds no active session.
    /// </summary>
    public List<GameObject> SessionActiveClickBlockers;

    public MultiplayerPasswordInput PasswordInput;

    public TextMeshProUGUI DataFPSText;

    public TextMeshProUGUI DataFPSMinText;

    public TextMeshProUGUI DataFPSMaxText;

    public TextMeshProUGUI StatusText;

    public TextMeshProUGUI NetcodeVersionText;

    public LeanButtonData StartButton;

    public LeanButtonData StopButton;

    public GenericSlider MultiplayerFPSSlider;

    public LeanToggle ClientHostToggle;

    public GameObject temp_button_CANCEL;

    public GameObject temp_button_NET;

    public GameObject temp_button_NET2;

    /// <summary>
    /// Active while this user is a client (HostToggleToggled sets it to the inverse of the host
    /// state), so only a host can move the data FPS slider.
    /// </summary>
    public GameObject FPSSliderClickBlocker;

    public Animator MultiplayerSetupTopAnimator;

    public TextMeshProUGUI MultiplayerSetupTopText;

    public CollabControlWindow CollabControl;

    public GameObject SettingsButton;

    public VNetDLCButton CollabDLCPurchaseButton;

    public MultiplayerAnimation MultiplayerBackgroundAnimation;

    public SimpleTooltip StartButtonTooltip;

    /// <summary>
    /// Counts automatic reconnects; Update stops retrying once it reaches 3, and it is reset to 0
    /// by manual start or leave and once a client has joined.
    /// </summary>
    private int connectionAttempts;

    /// <summary>
    /// Set for clients at the end of startCollabNow; Update clears it before each retry, so one
    /// disconnect triggers at most one retry until startCollabNow sets it again.
    /// </summary>
    private bool clientTryToReconnectWhenDisconnected;

    /// <summary>
    /// True for 2.15 s after a Start click; blocks repeated clicks, and Update treats a disconnect
    /// inside this window as a rejection rather than retrying.
    /// </summary>
    private volatile bool startClickCooldownActive;

    /// <summary>
    /// Six saved Steam IDs from configuration, one per slot, with 0 for an empty, unparsable or
    /// duplicate entry; passed to the Steam friend query on first show.
    /// </summary>
    private List<ulong> lastUsers = new List<ulong>();

    /// <summary>
    /// Static so WindowActive can report visibility to other code without an instance.
    /// </summary>
    private static bool setupWindowVisible;

    private static CollabState collabState;

    private bool lastSessionRead;

    /// <summary>
    /// Stays false until the Steam user query succeeds; after that, showing the window skips the
    /// query and opens directly.
    /// </summary>
    private bool lastSessionInitialized;

    /// <summary>
    /// Suppresses closing with Escape while a connection starts or the config window opens;
    /// allowHidingWithEscape clears it 0.5 s later.
    /// </summary>
    private bool closeBlocked;

    /// <summary>
    /// Set at the end of loadSavedSession; until then FPS slider changes are neither saved to
    /// config nor used to refresh the buttons, so the restore's own slider update does not write
    /// back.
    /// </summary>
    private bool initialized;

    private string dlcNotPurchasedString;

    private string dlcPurchasedString;

    /// <summary>
    /// Ensures the failure to confirm the DLC purchase is logged only once.
    /// </summary>
    private bool loggedNonPurchase;

    private void Update()
    {
        // Escape closes the window only when it is visible and no join info, friend selection
        // request or general config window is open and closing is not blocked.
        if (setupWindowVisible
            && PlatformHelper.SupportsSteam
            && Input.GetKey(KeyCode.Escape)
            && !MultiplayerJoinInfo.IsShown()
            && !SingletonMonoBehaviour<SteamFriendSelector>.Instance().RequestActive()
            && !closeBlocked
            && !MultiplayerGeneralConfigWindow.IsShown())
        {
            disableWindow();
        }

        // Reconnect only applies to a client whose network client is neither active nor connected,
        // and never while the app is quitting.
        if (clientTryToReconnectWhenDisconnected
            && !NetworkClient.active
            && !NetworkClient.isConnected
            && !collabState.ThisUserIsHost()
            && !VNetAssetDeleter.IsQuitting())
        {
            // A disconnect within the click cooldown is treated as a rejection: retrying is
            // abandoned and the likely causes are logged.
            if (startClickCooldownActive)
            {
                clientTryToReconnectWhenDisconnected = false;
                Debug.LogError("[VNet] You tried to connect to a session but were instantly disconnected/rejected. This usually happens because you tried to connect with the wrong password. It can also happen because you're not invited to the collab session or because the host has a different version of VTube Studio (your version is " + Application.version + ").");
            }
            else if (connectionAttempts < 3)
            {
                // Up to three retries: with attempts at 0, 1 and 2 a retry runs; at 3 the else
                // branch just clears the flag. The flag is cleared first so later frames do not
                // start another retry while this one is pending.
                connectionAttempts++;
                clientTryToReconnectWhenDisconnected = false;
                retryConnection();
            }
            else
            {
                // Retry budget used up; no further automatic reconnects until a manual start
                // resets the counter.
                clientTryToReconnectWhenDisconnected = false;
            }
        }
    }

    /// <summary>
    /// Fire-and-forget wrapper so the synchronous Update can start the asynchronous session start.
    /// </summary>
    private async void retryConnection()
    {
        await startCollabNow();
    }

    private void Awake()
    {
        // On platforms without Steam the network buttons are destroyed, the cancel button moves up
        // 220 units into their space, and the window deactivates before any timers are scheduled.
        if (!PlatformHelper.SupportsSteam)
        {
            temp_button_CANCEL.GetComponent<RectTransform>().anchoredPosition += new Vector2(0f, 220f);
            Destroy(temp_button_NET);
            Destroy(temp_button_NET2);
            gameObject.SetActive(false);
            return;
        }

        SessionActiveClickBlockers.ForEach(x => x.SetActive(false));

        // Binds the FPS slider to the multiplayer FPS config key.
        MultiplayerFPSSlider.Initialize("Slider_Data_Multiplayer_FPS", ConfigManager.C_MULTIPLAYER_FPS, false, false);

        // Timers: the saved session is restored at 5 s, status refresh starts at 6.2 s and repeats
        // every 0.2 s, after the restore, and the DLC button is checked from 4.3 s every 1.55 s.
        Invoke(nameof(loadSavedSession), 5f);
        InvokeRepeating(nameof(updateCurrentStatus), 6.2f, 0.2f);
        InvokeRepeating(nameof(updateDLCButton), 4.3f, 1.55f);
    }

    private void Start()
    {
        // Cached in a static field; most methods dereference it without a null check, so this must
        // run before they are called.
        collabState = SingletonMonoBehaviour<CollabState>.Instance();

        initWindow();

        // Built once here and reused by updateCurrentStatus on every refresh.
        dlcNotPurchasedString = string.Format(L.GetString("coll_m_status_dlc_no"), 10);
        dlcPurchasedString = L.GetString("coll_m_status_dlc_yes");
    }

    private void initWindow()
    {
        // The 10 and 60 labels match the FPS bounds used in DataFPSSliderValueChanged.
        NetcodeVersionText.text = "VNet  Version  1.7";
        DataFPSMinText.text = 10.ToString();
        DataFPSMaxText.text = 60.ToString();

        // Starts invisible and turned off; the window only appears through
        // ShowNetworkMultiplayerSetupWindow.
        GetComponent<CanvasGroup>().alpha = 0f;

        disableWindow();

        // Zero left and right offsets stretch the window horizontally across its parent.
        RectTransform theView = (RectTransform)transform;
        theView.SetLeft(0f);
        theView.SetRight(0f);

        if (DEACTIVATE)
        {
            gameObject.SetActive(false);
        }
    }

    private void loadSavedSession()
    {
        // Restores the saved data FPS (default 50): it is mapped from the 10 to 60 range onto
        // slider positions and clamped to 0..SliderRange before being set without user
        // interaction.
        int fpsValue = ConfigManager.GetInt(ConfigManager.C_MULTIPLAYER_FPS, 50);
        int sliderPos = (int)(MathExtensions.MapAndClamp(fpsValue, 10f, 60f, 0f, 1f) * MultiplayerFPSSlider.SliderRange + 10f);
        int sliderPosClamped = Mathf.Clamp((int)sliderPos, 0, MultiplayerFPSSlider.SliderRange);
        MultiplayerFPSSlider.SetValueManual(sliderPosClamped);
        // The FPS handler gets the saved config value directly, not a value read back from the
        // slider.
        SingletonMonoBehaviour<MessageHandler_FPS>.Instance().HostDataFPSChanged(fpsValue);

        SessionActiveClickBlockers.ForEach(x => x.SetActive(false));
        StatusText.text = "";

        // A saved type of 0 selects client; any other value selects host.
        int userType = ConfigManager.GetInt(ConfigManager.C_MULTIPLAYER_TYPE, 0);
        // Saved participant IDs are stored as strings, defaulting to "0".
        string u_1_string = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_USER_1, 0.ToString());
        string u_2_string = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_USER_2, 0.ToString());
        string u_3_string = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_USER_3, 0.ToString());
        string u_4_string = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_USER_4, 0.ToString());
        string u_5_string = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_USER_5, 0.ToString());
        string u_6_string = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_USER_6, 0.ToString());

        // A missing or unparsable ID becomes 0.
        ulong u_1 = u_1_string != null && ulong.TryParse(u_1_string, out ulong u_1_res) ? u_1_res : 0;
        ulong u_2 = u_2_string != null && ulong.TryParse(u_2_string, out ulong u_2_res) ? u_2_res : 0;
        ulong u_3 = u_3_string != null && ulong.TryParse(u_3_string, out ulong u_3_res) ? u_3_res : 0;
        ulong u_4 = u_4_string != null && ulong.TryParse(u_4_string, out ulong u_4_res) ? u_4_res : 0;
        ulong u_5 = u_5_string != null && ulong.TryParse(u_5_string, out ulong u_5_res) ? u_5_res : 0;
        ulong u_6 = u_6_string != null && ulong.TryParse(u_6_string, out ulong u_6_res) ? u_6_res : 0;

        // A non-zero ID already in the list is stored as 0, so the list gets six entries and each
        // real ID appears once. Example: saved IDs 5, 5, 7 give 5, 0, 7.
        lastUsers.Add(u_1_string != null && u_1 != 0 && !lastUsers.Contains(u_1) ? u_1 : 0);
        lastUsers.Add(u_2_string != null && u_2 != 0 && !lastUsers.Contains(u_2) ? u_2 : 0);
        lastUsers.Add(u_3_string != null && u_3 != 0 && !lastUsers.Contains(u_3) ? u_3 : 0);
        lastUsers.Add(u_4_string != null && u_4 != 0 && !lastUsers.Contains(u_4) ? u_4 : 0);
        lastUsers.Add(u_5_string != null && u_5 != 0 && !lastUsers.Contains(u_5) ? u_5 : 0);
        lastUsers.Add(u_6_string != null && u_6 != 0 && !lastUsers.Contains(u_6) ? u_6 : 0);

        // HostToggleToggled is called directly so the role is saved and the participant slots are
        // cleared and laid out for it.
        if (userType == 0)
        {
            ClientHostToggle.On = false;
            HostToggleToggled(false);
        }
        else
        {
            ClientHostToggle.On = true;
            HostToggleToggled(true);
        }

        // Both buttons are forced off after the toggle's refresh and stay off until the next
        // updateStartStopButton call.
        StartButton.SetButtonActive(false);
        StopButton.SetButtonActive(false);

        // From here on, FPS slider changes are saved and refresh the buttons.
        lastSessionRead = true;
        lastSessionInitialized = false;
        initialized = true;
    }

    public static bool WindowActive()
    {
        return setupWindowVisible;
    }

    /// <summary>
    /// Asks for confirmation if a session is active, was joined more than 1 second ago and the app
    /// has run for over 14 s; otherwise opens at once.
    /// </summary>
    public void ClickedShowWindowButton()
    {
        if (PlatformHelper.SupportsSteam && PlatformHelper.IsDesktop)
        {
            YesNo yesNo = SingletonMonoBehaviour<YesNo>.Instance();
            if (collabState != null
                && yesNo != null
                && collabState.IsActive()
                && collabState.GetSessionJoinedSeconds() > 1
                && Time.time > 14f)
            {
                yesNo.Ask(askShowWindowDuringCollabResult, L.GetString("coll_open_setup_m_are_you_sure"));
                return;
            }
        }

        ShowNetworkMultiplayerSetupWindow();
    }

    private void askShowWindowDuringCollabResult(YesNoResult showSetupWindowResult)
    {
        // Visibility is checked again because the window may have been opened while the dialog was
        // up.
        if (showSetupWindowResult == YesNoResult.Yes && !setupWindowVisible && PlatformHelper.SupportsSteam)
        {
            ShowNetworkMultiplayerSetupWindow();
        }
    }

    public void ShowNetworkMultiplayerSetupWindow()
    {
        if (!PlatformHelper.SupportsSteam)
        {
            return;
        }

        // The maintenance warning is shown before Steam availability is checked.
        SingletonMonoBehaviour<SteamStatusChecker>.Instance().ShowSteamMaintenanceWarning();

        // If Steam is unavailable the user gets a generic error and the detailed reason goes to
        // the log.
        if (!SteamManager.SteamAvailable(true))
        {
            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("steam_conn_k_failed"));

            SteamAvailability steamAvailability = SteamManager.GetSteamAvailability();
            string debugLogMessage = "[SteamManager] Could not open VNet Multiplayer setup window because Steam is unavailable. Reason: ";
            switch (steamAvailability)
            {
                // Reached when the second query reports Available although the first check failed.
                case SteamAvailability.Available:
                    debugLogMessage += "Steam client valid and online. Please try opening the window again.";
                    break;
                case SteamAvailability.PlatformNotSupported:
                    debugLogMessage += "This platform does not support Steam.";
                    break;
                case SteamAvailability.StartedWithoutSteam:
                    debugLogMessage += "VTube Studio was started without Steam.";
                    break;
                case SteamAvailability.SteamClientInvalid:
                    debugLogMessage += "Steam client is invalid. Try restarting Steam.";
                    break;
                case SteamAvailability.SteamClientValidButNotLoggedIn:
                    debugLogMessage += "Steam client is valid but you are logged out or offline. " +
                                       "Try restarting your PC and Steam and make sure your Steam profile doesn't have any corrupted parts, such as a deleted profile picture or banned display name.";
                    break;
                default:
                    debugLogMessage += "???";
                    break;
            }

            Debug.Log(debugLogMessage);
            return;
        }

        Debug.Log("[SteamManager] Steam availability check: Steam client valid, logged in and online.");

        // Refreshes the DLC button and hides the collab control window before opening.
        updateDLCButton();
        SingletonMonoBehaviour<CollabControlWindow>.Instance().Hide();

        // Calls while already visible do nothing further.
        if (!setupWindowVisible)
        {
            MultiplayerBackgroundAnimation?.NetworkWindowOpenStateChanged(true);
            // Cancels a deactivation still pending from a recent Clicked_Hide, so a reopened
            // window is not switched off 2 s later.
            CancelInvoke(nameof(DeactivateGameObject));

            if (DEACTIVATE)
            {
                gameObject.SetActive(true);
            }

            // Set before the asynchronous Steam query so repeated clicks do not start a second
            // query; loadUserInfoFromSteamServers resets it if the query fails.
            setupWindowVisible = true;

            if (!lastSessionInitialized)
            {
                // First show: queries Steam for the saved users. loadUserInfoFromSteamServers
                // receives the overall result and InitialUserSelectedInSpot fills each slot.
                SingletonMonoBehaviour<SteamFriendSelector>.Instance().QueryLastSessionUserInfo(loadUserInfoFromSteamServers, lastUsers, true, InitialUserSelectedInSpot);
            }
            else
            {
                enableWindow();
            }
        }
    }

    /// <summary>
    /// On success marks the session as loaded, stores this user, lays out the slots and opens the
    /// window; on failure shows an error and clears visibility so the next click retries.
    /// </summary>
    private void loadUserInfoFromSteamServers(bool success)
    {
        if (success)
        {
            lastSessionInitialized = true;

            collabState.SetOwnUser(SteamManager.GetUserDetails());

            sanitizeCurrentData();

            enableWindow();
        }
        else
        {
            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("steam_conn_k_failed"));

            setupWindowVisible = false;
        }
    }

    /// <summary>
    /// Lays out the slots by role: a host holds slot 0, and a client holds slot 1 with slot 0 left
    /// for the host. With clear=true every slot is emptied first. The client branch indexes slot 1,
    /// so at least two entries are required.
    /// </summary>
    private void sanitizeCurrentData(bool clear = false)
    {
        List<CollabParticipantUIEntry> userList = collabState.GetParticipantUIEntries();

        if (clear)
        {
            userList.ForEach(x => x.RemoveClicked());
        }

        if (collabState.GetOwnUserType() == CollabParticipantType.Host)
        {
            // This user is placed in slot 0 and locked against removal or change.
            userList[0].RemoveClicked();
            userList[0].SetInfoFromUser(collabState.GetOwnUser());
            userList[0].SetRemovable(false);
            userList[0].SetSettable(false);

            for (int i = 1; i < userList.Count; i++)
            {
                CollabParticipantUIEntry entry = userList[i];
                userList[i].SetRemovable(true);
                userList[i].SetSettable(true);
                // The other host slots stay editable, and RemoveIfHasNonFriendEntry is applied to
                // each.
                entry.RemoveIfHasNonFriendEntry();
            }
        }
        else if (collabState.GetOwnUserType() == CollabParticipantType.Client)
        {
            // A client sits in slot 1, locked.
            userList[1].RemoveClicked();
            userList[1].SetInfoFromUser(collabState.GetOwnUser());
            userList[1].SetRemovable(false);
            userList[1].SetSettable(false);

            for (int i = 0; i < userList.Count; i++)
            {
                CollabParticipantUIEntry entry = userList[i];
                if (i == 0)
                {
                    userList[i].SetRemovable(true);
                    userList[i].SetSettable(true);
                    entry.RemoveIfHasNonFriendEntry();
                }

                // A client setup holds only the host and this user, so slots 2 and above are
                // emptied and locked.
                if (i >= 2)
                {
                    entry.RemoveClicked();
                    userList[i].SetRemovable(false);
                    userList[i].SetSettable(false);
                }
            }
        }

        updateStartStopButton();
    }

    /// <summary>
    /// Steam lookup callback for one slot: a failed lookup clears the slot by passing null, and an
    /// out-of-range index is only logged.
    /// </summary>
    private void InitialUserSelectedInSpot(bool success, int spot, VTubeStudioSteamUser selectedUser)
    {
        if (spot < collabState.CollabParticipantUIEntries.Count)
        {
            collabState.CollabParticipantUIEntries[spot].SetInfoFromUser(success ? selectedUser : null);
        }
        else
        {
            Debug.LogError(string.Format("{0} Invalid list user index: {1}", "[VNet]", spot));
        }

        updateStartStopButton();
    }

    public void Clicked_Hide()
    {
        disableWindow();
        // Deactivation is delayed by 2 s and is cancelled if the window is reopened first.
        Invoke(nameof(DeactivateGameObject), 2f);
    }

    public void Clicked_Config()
    {
        // Blocks Escape-closing for 0.5 s while the config window opens; Update also checks
        // whether that window is shown.
        closeBlocked = true;
        Invoke(nameof(allowHidingWithEscape), 0.5f);
        SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>.Instance().ShowWindow(false);
    }

    private void DeactivateGameObject()
    {
        if (DEACTIVATE)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the main-menu buttons, hides the password if it is valid, turns on the window and
    /// blur, then schedules the warning at 0.3 s and the too-many-users check at 0.43 s.
    /// </summary>
    private void enableWindow()
    {
        CircleButtonMainMenu.HideCircleButtons();
        PasswordInput.HidePasswordIfValid();

        // Set again here because this also runs from the asynchronous Steam callback.
        setupWindowVisible = true;

        BaseWindow.TurnOn();

        SingletonMonoBehaviour<UIBlurState>.Instance().StartBlur();

        Invoke(nameof(showWarning), 0.3f);
        Invoke(nameof(showWarningTooManyUsers), 0.43f);
    }

    private void showWarning()
    {
        string helpURL = @"https://github.com/CalleLin/VTubeStudio/wiki/Multiplayer";
        // Warning title at 132% size with emphasis, followed by the welcome and info texts.
        string toShow = StringHelper.SizePercent(StringHelper.EmphasisNonBold(L.GetString("c_warning_g")), 132) + "\n\n\n" +
                        L.GetString("coll_warning_p_welcome_v") + "\n\n" +
                        L.GetString("coll_warning_p_info") + "\n";

        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(toShow, helpURL, true);
    }

    private void showWarningTooManyUsers()
    {
        SingletonMonoBehaviour<CollabState>.Instance().WarnTooManyUsers();
    }

    /// <summary>
    /// Turns the window off and cancels the pending warnings so a quick close does not pop them up;
    /// the GameObject stays active.
    /// </summary>
    private void disableWindow()
    {
        setupWindowVisible = false;
        BaseWindow.TurnOff();

        SingletonMonoBehaviour<UIBlurState>.Instance().StopBlur();
        MultiplayerBackgroundAnimation?.NetworkWindowOpenStateChanged(false);
        CancelInvoke(nameof(showWarning));
        CancelInvoke(nameof(showWarningTooManyUsers));
    }

    public void DataFPSSliderValueChanged(string sliderName, int newValue, float percentage)
    {
        int min = 10;
        int max = 60;

        // Maps the 0..1 slider percentage linearly onto 10..60 and truncates. Example: 0.5 gives
        // 10 + 0.5 * 50 = 35; 0.99 gives 59.5, truncated to 59.
        int newFPSRoundedInt = MathExtensions.ClampBetween((int)(min + percentage * (max - min)), min, max);

        DataFPSText.text = newFPSRoundedInt.ToString();

        // The FPS handler is notified even before initialization; only the config write and button
        // refresh wait for it.
        SingletonMonoBehaviour<MessageHandler_FPS>.Instance().HostDataFPSChanged(newFPSRoundedInt);

        if (initialized)
        {
            ConfigManager.SetInt(ConfigManager.C_MULTIPLAYER_FPS, newFPSRoundedInt);
            updateStartStopButton();
        }
    }

    /// <summary>
    /// Drag start and end are handled like any value change.
    /// </summary>
    public void DataFPSSliderDragStartedOrEnded(string sliderName, bool dragStarted, int newValue, float percentage)
    {
        DataFPSSliderValueChanged(sliderName, newValue, percentage);
    }

    public async void Clicked_Button_Start()
    {
        if (!startClickCooldownActive)
        {
            // A 2.15 s cooldown: clicks during it return at once. CancelInvoke keeps a single
            // pending end timer.
            startClickCooldownActive = true;
            CancelInvoke(nameof(endStartClickCooldownNow));
            Invoke(nameof(endStartClickCooldownNow), 2.15f);
        }
        else
        {
            return;
        }

        bool hasMC = collabState.ThisUserHasDLC();

        // A user with the DLC may always join; a user without it may join unless
        // IsFreeUserWithExpiredCollabTime(6) reports the free time as used up.
        bool allowedToJoin = hasMC || !collabState.IsFreeUserWithExpiredCollabTime(6);

        // Users allowed in without the DLC still see the DLC information.
        if (allowedToJoin && !hasMC)
        {
            informUserVNetDLC();
        }

        if (setupWindowVisible && StartButton.IsClickable() && allowedToJoin)
        {
            // A manual start resets the counter so the reconnect logic gets its full three
            // retries.
            connectionAttempts = 0;
            await startCollabNow();
        }
        else if (!allowedToJoin)
        {
            WarnFreeCollabTimeOver();
        }
    }

    private void endStartClickCooldownNow()
    {
        startClickCooldownActive = false;
    }

    private async Task startCollabNow()
    {
        // Blocks Escape and disables both buttons while the status check runs behind a progress
        // window.
        closeBlocked = true;

        StartButton.SetButtonActive(false);
        StopButton.SetButtonActive(false);

        string labelInternet = StringHelper.SizePercent(L.GetString("internet_conn"), 120);
        ProgressWindow.Instance().StartProgressWindow(labelInternet, ProgressWindow.ProgressWindowType.Special_1);
        ProgressWindow.Instance().SetProgress(0.4f);

        // Short delays around the status check, which runs between progress values 0.4 and 1.
        await Task.Delay(10);
        VNetStatusID status = await SingletonMonoBehaviour<VNetStatusChecker>.Instance().RunvNetStatusUpdateAsync(true, true);

        ProgressWindow.Instance().SetProgress(1f);

        await Task.Delay(10);
        ProgressWindow.Instance().QuitProgressWindow();

        // Only a None status starts the session; any other result leaves it inactive, and the
        // buttons are refreshed below.
        if (status == VNetStatusID.None)
        {
            collabState.SetActive(true);

            // The session password follows this user's role, while file encryption uses the client
            // password field.
            collabState.SetPassword(PasswordInput.GetPasswordForUserType(collabState.GetOwnUserType()));
            collabState.SetPasswordForFileEncryption(PasswordInput.GetPasswordForUserType(CollabParticipantType.Client));
            VTSNetworkManager.Instance().StartSession();
        }

        // Set for clients whether or not the session started, so Update's reconnect logic handles
        // a failed start as a disconnect.
        clientTryToReconnectWhenDisconnected = !collabState.ThisUserIsHost();

        updateStartStopButton();
        // Escape-closing is allowed again 0.5 s after the attempt.
        Invoke(nameof(allowHidingWithEscape), 0.5f);
    }

    public void Clicked_Button_Leave()
    {
        if (setupWindowVisible && StopButton.IsClickable())
        {
            connectionAttempts = 0;
            StopCollabNowAndExit();
        }
    }

    /// <summary>
    /// Leave triggered from the collab control window; it checks that window's exit button instead
    /// of this one's.
    /// </summary>
    public void Clicked_Button_Leave_CollabControl()
    {
        if (CollabControlWindow.WindowActive() && CollabControl.ExitCollabButton.IsClickable())
        {
            connectionAttempts = 0;
            StopCollabNowAndExit();
        }
    }

    private void allowHidingWithEscape()
    {
        closeBlocked = false;
    }

    public void StopCollabNowAndExit()
    {
        // Cleared before stopping so Update does not treat this disconnect as one to retry.
        clientTryToReconnectWhenDisconnected = false;

        VTSNetworkManager.Instance().StopSession();
        AllowNextConnection();
    }

    public void WarnFreeCollabTimeOver()
    {
        // Free-time-over title at 116% with emphasis, followed by the DLC information and its
        // store page.
        string ti = StringHelper.SizePercent(StringHelper.EmphasisNonBold(L.GetString("coll_vnet_free_dlc_time_over")), 116);
        string te = string.Format(L.GetString("coll_vnet_dlc_information_m"), 10);
        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(ti + "\n\n\n" + te + "\n", "https://store.steampowered.com/app/2384550/", false, false);
    }

    private void informUserVNetDLC()
    {
        string te = string.Format(L.GetString("coll_vnet_dlc_information_m"), 10);
        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(te + "\n", "https://store.steampowered.com/app/2384550/", false, false);
    }

    /// <summary>
    /// Marks the session inactive, lays out the slots again, shows every participant as
    /// disconnected and refreshes the buttons.
    /// </summary>
    public void AllowNextConnection()
    {
        collabState.SetActive(false);

        sanitizeCurrentData();
        markAllAsDisconnected();
        updateStartStopButton();
    }

    public void markAllAsDisconnected()
    {
        foreach (CollabParticipantUIEntry entry in collabState.CollabParticipantUIEntries)
        {
            entry.SetFPS(0);
            // A ping of -1 marks a participant as disconnected; updateCurrentStatus counts a
            // client's joined users as those with ping >= 0.
            entry.SetPing(-1);
        }
    }

    public void HostToggleToggled(bool newState)
    {
        // true selects host; the role is saved, and every slot is emptied because slot ownership
        // differs between roles.
        collabState.SetOwnUserType(newState ? CollabParticipantType.Host : CollabParticipantType.Client);
        ConfigManager.SetInt(ConfigManager.C_MULTIPLAYER_TYPE, (int) collabState.GetOwnUserType());

        sanitizeCurrentData(true);

        if (collabState.GetOwnUserType() == CollabParticipantType.Host)
        {
            StartButton.SetButtonText(L.GetString("coll_b_server_start"));
            StopButton.SetButtonText(L.GetString("coll_b_server_stop"));
        }
        else
        {
            StartButton.SetButtonText(L.GetString("coll_b_client_start"));
            StopButton.SetButtonText(L.GetString("coll_b_client_stop"));
        }

        // Only the host sets the data FPS, so the slider is blocked for clients.
        FPSSliderClickBlocker.SetActive(!newState);
        updateStartStopButton();
    }

    public void UsersUpdated()
    {
        updateStartStopButton();
    }

    public void PasswordUpdated(string newPass, bool valid)
    {
        updateStartStopButton();
    }

    public void NicknameUpdated(string newNickname, bool valid)
    {
        updateStartStopButton();
    }

    /// <summary>
    /// Both buttons and the tooltip are reset first, then set again from the session state.
    /// </summary>
    private void updateStartStopButton()
    {
        List<CollabParticipantUIEntry> userList = collabState.GetParticipantUIEntries();

        StartButton.SetButtonActive(false);
        StopButton.SetButtonActive(false);
        StartButtonTooltip.enabled = false;

        // Active session: only Stop is enabled, slot 0 is locked, other slots can only be removed
        // by a host, and the setup controls are covered.
        if (collabState.IsActive())
        {
            StartButton.SetButtonActive(false);
            StopButton.SetButtonActive(true);

            userList[0].SetRemovable(false);
            userList[0].SetSettable(false);

            bool isHost = collabState.GetOwnUserType() == CollabParticipantType.Host;
            for (int i = 1; i < userList.Count; i++)
            {
                userList[i].SetRemovable(isHost);
                userList[i].SetSettable(false);
            }

            SessionActiveClickBlockers.ForEach(x => x.SetActive(true));

            StartButtonTooltip.enabled = true;
            StartButtonTooltip.SetTooltipDataSource(showToolTip_Active);
        }
        else
        {
            // No session: a client may edit slot 0 (the host) and a host may edit slots 1 and up.
            SessionActiveClickBlockers.ForEach(x => x.SetActive(false));

            bool isClient = collabState.GetOwnUserType() == CollabParticipantType.Client;
            userList[0].SetRemovable(isClient);
            userList[0].SetSettable(isClient);

            bool isHost = collabState.GetOwnUserType() == CollabParticipantType.Host;
            for (int i = 1; i < userList.Count; i++)
            {
                userList[i].SetRemovable(isHost);
                userList[i].SetSettable(isHost);
            }

            int fpsValue = MessageHandler_FPS.GetFPS();
            // Accepts 5 to 69 FPS, which covers the slider's 10 to 60 range.
            bool validFPS = fpsValue >= 5 && fpsValue < 70;
            bool validPassword = PasswordInput.IsPasswordValid();
            bool validNickname = NicknameInput.IsNicknameValid();
            bool allUsersHaveNames = usersReadyToStart();

            // Start needs valid FPS, password and nickname plus a complete participant list.
            if (validFPS && validPassword && validNickname && allUsersHaveNames)
            {
                StartButton.SetButtonActive(true);
                StopButton.SetButtonActive(false);
            }
            else
            {
                // Input problems take priority in the tooltip; otherwise it names what is missing
                // for this role.
                if (!validFPS || !validPassword || !validNickname)
                {
                    StartButtonTooltip.enabled = true;
                    StartButtonTooltip.SetTooltipDataSource(showToolTip_UserPass);
                }
                else
                {
                    if (isHost)
                    {
                        StartButtonTooltip.enabled = true;
                        StartButtonTooltip.SetTooltipDataSource(showToolTip_NoPeopleAdded);
                    }
                    else
                    {
                        StartButtonTooltip.enabled = true;
                        StartButtonTooltip.SetTooltipDataSource(showToolTip_NoHostSelected);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks participant data, not the UI entries. Host: slot 0 must be this user, at least one
    /// other slot filled, and every filled slot a friend that is not this user. Client: slot 1 must
    /// be this user, slot 0 a friend that is not this user, and slots 2 and up empty. Example: host
    /// slots [me, friend A, empty, non-friend B] fail because of B.
    /// </summary>
    private bool usersReadyToStart()
    {
        List<CollabParticipant> users = SingletonMonoBehaviour<CollabState>.Instance().GetParticipants();
        bool fullCast = true;
        if (collabState.GetOwnUserType() == CollabParticipantType.Host)
        {
            if (users[0] == null || !users[0].HasUser() || !users[0].GetUser().SteamUser.IsMe)
            {
                fullCast = false;
            }
            else
            {
                int joinedUsers = 0;
                for (int i = 1; i < users.Count; i++)
                {
                    if (users[i] != null && users[i].HasUser())
                    {
                        joinedUsers++;
                        if (users[i].GetUser().SteamUser.IsMe || !users[i].GetUser().SteamUser.IsFriend)
                        {
                            fullCast = false;
                        }
                    }
                }

                if (joinedUsers == 0)
                {
                    fullCast = false;
                }
            }
        }
        else if (collabState.GetOwnUserType() == CollabParticipantType.Client)
        {
            if (users[1] == null || !users[1].HasUser() || !users[1].GetUser().SteamUser.IsMe)
            {
                fullCast = false;
            }
            else
            {
                if (users[0] == null || !users[0].HasUser() || users[0].GetUser().SteamUser.IsMe || !users[0].GetUser().SteamUser.IsFriend)
                {
                    fullCast = false;
                }
                else
                {
                    for (int i = 2; i < users.Count; i++)
                    {
                        if (users[i] != null && users[i].HasUser())
                        {
                            fullCast = false;
                        }
                    }
                }
            }
        }

        return fullCast;
    }

    /// <summary>
    /// Runs every 0.2 s: updates the top bar, the collab control window and the status text with
    /// session time, participant counts and DLC status.
    /// </summary>
    private void updateCurrentStatus()
    {
        _ = StatusText.text;
        string dlcStatus = collabState.ThisUserHasDLC() ? dlcPurchasedString : dlcNotPurchasedString;
        bool isHost = collabState.GetOwnUserType() == CollabParticipantType.Host;

        if (!collabState.IsActive())
        {
            MultiplayerSetupTopAnimator.SetBool("active", false);

            CollabControl.SetSessionActive(false);

            StatusText.text = L.GetString("coll_m_status_disconnected") + "\n" + dlcStatus;
            MultiplayerSetupTopText.SetText(SESSION_TIME_ZERO);
            CollabControl.SetSessionTimeText(SESSION_TIME_ZERO);
        }
        else
        {
            MultiplayerSetupTopAnimator.SetBool("active", true);
            CollabControl.SetSessionActive(true);

            if (isHost)
            {
                string timeString = collabState.GetSessionOpenSecondsStringFormatted();
                MultiplayerSetupTopText.SetText(timeString);
                CollabControl.SetSessionTimeText(timeString);
            }
            else
            {
                // A client shows 00:00:00 until the session has been open for more than 3 seconds.
                string timeString = collabState.GetSessionOpenSeconds() > 3 ? collabState.GetSessionOpenSecondsStringFormatted() : SESSION_TIME_ZERO;
                MultiplayerSetupTopText.SetText(timeString);
                CollabControl.SetSessionTimeText(timeString);
            }

            int totalUsers = collabState.GetUserCount();
            int joinedUsers = collabState.GetJoinedUserCount();

            if (isHost)
            {
                StatusText.text = string.Format(L.GetString("coll_m_status_connected_h"), joinedUsers, totalUsers) + "\n" + dlcStatus;
            }
            else
            {
                if (collabState.GetJoinedSession())
                {
                    // A client recounts joined users as filled entries with a non-negative ping;
                    // connectionAttempts resets once the session is joined.
                    joinedUsers = collabState.GetParticipantUIEntries().Count(p => p.HasUser() && p.GetPing() >= 0);
                    StatusText.text = string.Format(L.GetString("coll_m_status_connected_c"), joinedUsers, totalUsers) + "\n" + dlcStatus;
                    connectionAttempts = 0;
                }
                else
                {
                    StatusText.text = L.GetString("coll_m_status_connecting") + "\n" + dlcStatus;
                }
            }

            // A hosted session is stopped after 162000 seconds, which is 162000 / 3600 = 45 hours,
            // the figure in the messages.
            if (isHost && NetworkServer.active && collabState.GetSessionOpenSeconds() > 162000)
            {
                string errorMessage = string.Format(L.GetString("coll_status_shutdown_limit_r"), 45);
                Debug.Log(string.Format("{0} Your hosted collab session was shut down: Time limit reached ({1} hours). Feel free to start a new session.",
                                        "[VNet]", 45));
                InfoWindowNamespace.InfoWindow.Instance().ShowInfo(errorMessage);
                VTSNetworkManager.Instance().StopSession();
            }
        }
    }

    private void updateDLCButton()
    {
        // Once the purchase is confirmed, the purchase button is destroyed and the repeating check
        // is cancelled.
        if (VNetDLCButton.ConfirmedPurchased && CollabDLCPurchaseButton != null)
        {
            Debug.Log("[VNet] VNet Collab DLC confirmed as purchased. Deleting VNet DLC button.");
            Destroy(CollabDLCPurchaseButton.gameObject);
            CollabDLCPurchaseButton = null;
            
            if (IsInvoking(nameof(updateDLCButton)))
                CancelInvoke(nameof(updateDLCButton));
        }
        else if (CollabDLCPurchaseButton != null && !CollabDLCPurchaseButton.UpdateButtonState() && !loggedNonPurchase)
        {
            loggedNonPurchase = true;
            Debug.Log("[VNet] Could not confirm VNet Collab DLC as purchased.");
        }
    }

    /// <summary>
    /// Shows the region selection help text in the info window without a link.
    /// </summary>
    public void RegionHelpClicked()
    {
        Debug.Log("[VNet] User clicked region help button.");
        string regionInfo = L.GetString("coll_vnet_select_region_up") + "\n\n" + L.GetString("coll_help_mm_upload_region");
        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(regionInfo, null, false, false);
    }

    /// <summary>
    /// The tooltip texts are passed to SetTooltipDataSource as callbacks rather than as fixed
    /// strings.
    /// </summary>
    private string showToolTip_Active()
    {
        return L.GetString("coll_button_warning_active");
    }

    private string showToolTip_UserPass()
    {
        return L.GetString("coll_button_warning_user_pass");
    }

    private string showToolTip_NoHostSelected()
    {
        return L.GetString("coll_button_warning_join");
    }

    private string showToolTip_NoPeopleAdded()
    {
        return L.GetString("coll_button_warning_host");
    }
}
