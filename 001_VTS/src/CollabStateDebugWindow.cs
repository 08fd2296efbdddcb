/*
 * Debug overlay for the collab state, toggled by holding Q and pressing W on Steam-capable
 * platforms. While it is on, it rebuilds its text every frame. The text has one block per
 * participant slot with name, shortened Steam ID, ping, file count, model and position control. It
 * also shows the session ID, open time and FPS, and the numbered order list from
 * MessageHandler_Order.
 */
using TMPro;
using UnityEngine;

public class CollabStateDebugWindow : MonoBehaviour
{
    /// <summary>
    /// Indentation used to align the per-user detail lines under each heading.
    /// </summary>
    private const string SPACE = "        ";
    public RectTransform MainWindowPanel;
    public Lean.Gui.LeanWindow BaseWindow;
    public TextMeshProUGUI GeneralInfoText;
    public TextMeshProUGUI OrderInfoText;
    public TextMeshProUGUI[] TextUsers;
    private CollabState collabState;
    private bool on;

    /// <summary>
    /// Static handle for Instance(); set in Awake, so the last instance to wake is the one
    /// returned.
    /// </summary>
    private static CollabStateDebugWindow instance;

    #region Initialization

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        collabState = SingletonMonoBehaviour<CollabState>.Instance();
        initWindow();
    }

    private void initWindow()
    {
        // Starts invisible and turned off, then the SetLeft/SetRight helpers are called with 0 on
        // the window's RectTransform.
        GetComponent<CanvasGroup>().alpha = 0;
        disableWindow();

        var rect = (RectTransform)transform;
        rect.SetLeft(0);
        rect.SetRight(0);
    }

    private void enableWindow()
    {
        on = true;
        BaseWindow.TurnOn();
    }

    private void disableWindow()
    {
        on = false;
        BaseWindow.TurnOff();
    }

    #endregion

    #region State Update

    private void Update()
    {
        if (PlatformHelper.SupportsSteam)
        {
            // Q must be held while W is pressed in the same frame; each such press flips the
            // window state.
            if (Input.GetKey(KeyCode.Q) && Input.GetKeyDown(KeyCode.W))
            {
                if (on)
                    disableWindow();
                else
                    enableWindow();
            }

            if (on)
                updateState();
        }
    }

    public void Show()
    {
        // Show does nothing when no collab is active.
        if (!collabState.IsActive())
            return;
        if (!on)
            enableWindow();
    }

    public void Hide()
    {
        if (on)
            disableWindow();
    }

    public static CollabStateDebugWindow Instance()
    {
        return instance;
    }

    private void updateState()
    {
        var ownParticipant = collabState.GetOwnParticipant();
        var participants = SingletonMonoBehaviour<CollabState>.Instance().GetParticipants();
        // Indexes participants and TextUsers from 0 to 5, so both must hold at least six entries,
        // one per slot.
        for (int i = 0; i < 6; i++)
        {
            var participant = participants[i];
            var entry = TextUsers[i];

            // Reference comparison against the participant found by this user's Steam ID.
            bool isMe = ownParticipant == participant;

            var textPortion = string.Empty;

            bool connected = participant.IsConnected();
            Color stateColor = connected ? Colors.Color.CollabStateDebugConnected : Colors.Color.CollabStateDebugDisconnected;
            var steamID = participant.GetSteamID();

            string fullSteamID = steamID.ToString();
            // IDs shorter than 8 characters, such as 0 for an empty slot, show as "NULL"; longer
            // ones keep only their first 4 and last 2 characters.
            string userID = fullSteamID.Length < 8 ? "NULL" : StringHelper.ShowFirstXAndLastY(fullSteamID, 4, 2);

            string positionControlString = participant.GetLoadedModelPositionControlType() == VNetModelPositionControlType.YouControlPosition ? "You control position" : "Owner controls position";
            // Later assignments override earlier ones: disconnected shows a blank, connected and
            // local shows "This is you", and otherwise the model's control type decides.
            positionControlString = connected ? positionControlString : " "; // Hides this when disconnected.
            positionControlString = connected && isMe ? "This is you" : positionControlString;

            textPortion += $"<b>({participant.GetEntryID()}) {participant.GetUserType()}:</b> " + (isMe ? "<b>[YOU]</b> " : " ") + participant.GetName() +
                          $"\n{SPACE}SteamID:  " + userID +
                          $"\n{SPACE}Ping:     " + participant.GetPing() +
                          $"\n{SPACE}Files:    " + participant.GetSharedFileCount() +
                          $"\n{SPACE}Model:    " + participant.GetLoadedModelName() +
                          $"\n{SPACE}Control:  " + positionControlString;

            // The whole block is colored by connection state.
            textPortion = textPortion.GetInColor(stateColor);

            entry.text = textPortion;
        }
        
        var allSessionIDChars = ByteHelper.HexStringFromByteArray(collabState.GetSessionID());
        // Hex strings that are missing or shorter than 16 characters show "NULL"; otherwise the
        // first 8 and last 2 characters are shown after "0x".
        string sessionID = allSessionIDChars == null || allSessionIDChars.Length < 16 ? "NULL" : "0x" + StringHelper.ShowFirstXAndLastY(allSessionIDChars, 8, 2);
        GeneralInfoText.text = "<b>ID:</b> " + sessionID + "        Active: " + collabState.IsActive() +
                               "\nTime: " + collabState.GetSessionOpenSecondsStringFormatted() +
                               "\nFPS: " + collabState.GetFPS();

        var orderInfo = "";
        // Orders are numbered from 1 in the order GetOrders returns them.
        int j = 1;
        foreach (var order in MessageHandler_Order.GetOrders())
        {
            orderInfo += $"({j}) {order}\n";
            j++;
        }

        OrderInfoText.text = orderInfo;
    }

    #endregion
}
