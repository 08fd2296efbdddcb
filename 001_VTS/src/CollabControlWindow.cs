/*
 * Window that lists the collab participants and the session controls. Start caches the singletons
 * and the stop-button texts, hides the template row, and starts with the window off and the
 * session inactive. SetUsers rebuilds one CollabControlClient per invited user under ClientArea
 * and keys them by Steam ID in a static dictionary. The per-user setters forward network updates
 * to the matching row and ignore IDs without a row. A static `on` flag tracks visibility so
 * WindowActive works without an instance. Awake deactivates the object on platforms without Steam
 * support.
 */
using InfoWindowNamespace;
using Lean.Gui;
using Mirror.Authenticators;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollabControlWindow : VNetSingletonMonoBehaviour<CollabControlWindow>
{
    private static bool on = false;

    private static CollabState collabState;
    private static VNetOrderController orderController;

    private static string STOP_BUTTON_HOST_TEXT = string.Empty;
    private static string STOP_BUTTON_CLIENT_TEXT = string.Empty;


    public RectTransform MainWindowPanel;
    public LeanWindow BaseWindow;

    public CircleButtonController CircleButtons;
    public VTubeStudioModelSelection ModelSelection;

    public LeanButtonData ExitCollabButton;

    public GameObject SessionActiveControls;

    public RawImage BaseBackground;
    public Animator MultiplayerSetupTopAnimator;
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI MultiplayerSetupTopText;

    public TextMeshProUGUI StartCollabFirstText;

    public CollabControlClientArea ClientArea;
    public CollabControlClient ClientTemplate;

    private static Dictionary<ulong, CollabControlClient> clientEntries = new Dictionary<ulong, CollabControlClient>();


    private void Awake()
    {
        if (BaseBackground != null)
        {
            // Destroying the RawImage component removes only that component, not its GameObject.
            Destroy(BaseBackground);
            BaseBackground = null;
        }

        InitVNetSingleton(this);

        // The singleton is registered before the platform check, so it exists even when the window
        // is disabled.
        if (!PlatformHelper.SupportsSteam)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    private void Start()
    {
        collabState = SingletonMonoBehaviour<CollabState>.Instance();
        orderController = SingletonMonoBehaviour<VNetOrderController>.Instance();

        STOP_BUTTON_HOST_TEXT = L.GetString("coll_b_server_stop");
        STOP_BUTTON_CLIENT_TEXT = L.GetString("coll_b_client_stop");

        ClientTemplate.gameObject.SetActive(false);

        initWindow();
        SetSessionActive(false);
    }

    private void initWindow()
    {
        // The canvas group starts fully transparent, and the rect is stretched to the parent's
        // full width.
        GetComponent<CanvasGroup>().alpha = 0f;
        disableWindow();

        RectTransform mainWindowRect = (RectTransform)transform;
        mainWindowRect.SetLeft(0f);
        mainWindowRect.SetRight(0f);
    }

    /// <summary>
    /// Opening the window also hides the circle buttons and the model bar immediately, then
    /// refreshes the status text.
    /// </summary>
    private void enableWindow()
    {
        VNetLog.I("Showing collab control window.");

        on = true;
        BaseWindow.TurnOn();
        CircleButtons.HideCircleButtons();
        ModelSelection.HideModelBarImmediately();

        updateStatusText();
    }

    private void disableWindow()
    {
        VNetLog.I("Hiding collab control window.");

        // The chat window is only touched where Steam is supported, matching the check in Awake.
        if (PlatformHelper.SupportsSteam)
        {
            SingletonMonoBehaviour<VNetChatWindow>.Instance().SetWindowVisible(false);
        }

        on = false;
        BaseWindow.TurnOff();
    }

    public void Show()
    {
        if (!on)
        {
            enableWindow();
        }
    }

    public void Hide()
    {
        if (on)
        {
            disableWindow();
        }
    }

    private void Update()
    {
        if (PlatformHelper.SupportsSteam)
        {
            if (on)
            {
                updateState();
            }
        }
    }

    public override void RegisterHandlers()
    {
        
    }

    public override void UnregisterHandlers()
    {
        
    }

    public override void NetworkEventCallback(NetworkEventType networkEventType, NetworkEventData networkEventData)
    {
        // Leaving as a client or closing a server clears the row lookup. The row objects
        // themselves are destroyed on the next SetUsers call.
        if (networkEventType == NetworkEventType.YouLeftAsClient || networkEventType == NetworkEventType.YouClosedAServer)
        {
            clientEntries.Clear();
        }

        updateStatusText();
    }

    public void UserKicked(ulong kickedSteamID)
    {
        updateStatusText();
    }

    /// <summary>
    /// Needs collabState, which is set in Start, because the stop button text depends on whether
    /// the user is host or client.
    /// </summary>
    public void SetSessionActive(bool sessionActive)
    {
        MultiplayerSetupTopAnimator.SetBool("active", sessionActive);
        SessionActiveControls.SetActive(sessionActive);
        ExitCollabButton.gameObject.SetActive(sessionActive);
        StartCollabFirstText.gameObject.SetActive(!sessionActive);

        if (sessionActive)
        {
            string buttonText = collabState.GetOwnUserType() == CollabParticipantType.Host ? STOP_BUTTON_HOST_TEXT : STOP_BUTTON_CLIENT_TEXT;
            ExitCollabButton.SetButtonText(buttonText);
        }

        ClientArea.gameObject.SetActive(sessionActive);
    }

    public void SetSessionTimeText(string timeString)
    {
        MultiplayerSetupTopText.SetText(timeString ?? string.Empty);
    }

    private void updateState()
    {
        
    }

    private void updateStatusText()
    {
        bool isActive = collabState.IsActive();

        int joinedUsers = isActive ? collabState.GetJoinedUserCount() : 0;
        int totalUsers = isActive ? collabState.GetUserCount() : 0;

        // While active, the format string gets joined and total counts (for example 2 and 3);
        // otherwise a fixed heading is shown.
        StatusText.text = isActive ? string.Format(L.GetString("coll_control_users_joined"), joinedUsers, totalUsers) : L.GetString("coll_control_window_h");
    }

    public static bool WindowActive()
    {
        return on;
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, so the old rows still exist while the new
    /// ones are added. A Steam ID that appears twice in invitedUsers makes Dictionary.Add throw.
    /// </summary>
    public void SetUsers(List<VTSNetAuthenticator.SteamIDUserName> invitedUsers)
    {
        clientEntries.Clear();

        foreach (CollabControlClient entry in ClientArea.GetComponentsInChildren<CollabControlClient>())
        {
            Destroy(entry.gameObject);
        }

        foreach (var user in invitedUsers)
        {
            // Each clone is activated before Initialize so it has run Awake, which sets the static
            // collabState that Initialize uses.
            CollabControlClient newEntry = Instantiate(ClientTemplate, ClientArea.gameObject.transform);
            newEntry.gameObject.SetActive(true);
            newEntry.Initialize(user.SteamID);

            clientEntries.Add(user.SteamID, newEntry);
        }
    }

    public void SetConnected(ulong steamID, bool isConnected)
    {
        if (clientEntries.TryGetValue(steamID, out CollabControlClient clientEntry))
        {
            clientEntry.SetConnected(isConnected);
        }
    }

    public void SetName(ulong steamID, string nickName)
    {
        if (clientEntries.TryGetValue(steamID, out CollabControlClient clientEntry))
        {
            clientEntry.SetName(nickName);
        }
    }

    public void SetPing(ulong steamID, int ping)
    {
        if (clientEntries.TryGetValue(steamID, out CollabControlClient clientEntry))
        {
            clientEntry.SetPing(ping);
        }
    }

    public void SetUploadingDownloading(ulong steamID, bool isUploading, bool isDownloading, VNetAssetUploadDownloadProgress uploadProgress, VNetAssetUploadDownloadProgress downloadProgress)
    {
        if (clientEntries.TryGetValue(steamID, out CollabControlClient clientEntry))
        {
            clientEntry.SetUploadingDownloading(isUploading, isDownloading, uploadProgress, downloadProgress);
        }
    }

    public void UserChangedModel(ulong steamID, VNetParticipantLoadedModel currentModelForUser)
    {
        if (clientEntries.TryGetValue(steamID, out CollabControlClient clientEntry))
        {
            clientEntry.ModelChangedForUser();
        }
    }

    public VNetModelPositionControlType GetRequestedModelControlTypeForUser(ulong steamID)
    {
        if (clientEntries.TryGetValue(steamID, out CollabControlClient clientEntry))
        {
            return clientEntry.GetRequestedControlType();
        }

        // Users without a row default to the owner controlling the position.
        return VNetModelPositionControlType.OwnerControlsPosition;
    }


    public void OrderButtonClicked()
    {
        // The order selector only opens while a session is active.
        if (collabState.IsActive())
        {
            orderController.ShowOrderSelector(true);
        }
    }

    public void ShowGeneralMultiplayerConfig()
    {
        Hide();
        SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>.Instance().ShowWindow(true);
    }

    public void ShowBufferHelp()
    {
        // Builds a heading at 115% size from an emphasised title and a subtitle, followed by the
        // explanation and the value texts, each separated by a blank line.
        string longText = StringHelper.SizePercent(StringHelper.Emphasis(L.GetString("coll_data_buffer_m_m_secs")) + "  " + L.GetString("coll_data_seconds_par"), 115)
            + "\n\n"
            + L.GetString("coll_data_buffer_secs_explanation")
            + "\n\n"
            + L.GetString("coll_data_buffer_secs_values");

        InfoWindow.Instance().ShowInfo(longText, null, false, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }
}
