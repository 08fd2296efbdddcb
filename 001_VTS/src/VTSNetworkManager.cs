/*
 * Runs the collab session over Mirror with a Steam transport, as host or client, and broadcasts
 * session events to registered receivers. StartSession checks Steam, sets authenticator
 * credentials from CollabState, then hosts or joins using the host's Steam ID as the network
 * address. On the server, OnServerConnect and OnServerDisconnect keep connectionsBySteamID and
 * connectedUsersList together. NotifyConnected and NotifyDisconnected update CollabState, show
 * notifications and broadcast AClientJoined or AClientLeft. Client callbacks and StopSession send
 * YouJoinedAsClient, YouLeftAsClient, YouHostedAServer or YouClosedAServer to the static receiver
 * list.
 */
using Mirror;
using Mirror.Authenticators;
using Mirror.FizzySteam;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VTSNetworkManager : NetworkManager
{
    private const string LOG_T = "[VNet]";

    /// <summary>
    /// Set in Awake. Instance() returns null before that.
    /// </summary>
    private static VTSNetworkManager instance;

    public VTSNetAuthenticator Authentication;
    public CollabState CollabState;
    public CollabNotification CollabNotif;
    public MultiplayerSetupWindow MultiplayerWindow;
    public FizzyFacepunch FacepunchSteamTransport;

    /// <summary>
    /// Both are set by StartSession. StopSession relies on isHost to choose the host or client
    /// teardown.
    /// </summary>
    private bool isHost = false;
    private ulong hostSteamID = 0;

    private Dictionary<ulong, NetworkConnection> connectionsBySteamID = new Dictionary<ulong, NetworkConnection>();

    [SerializeField]
    private List<ConnectionInfo> connectedUsersList = new List<ConnectionInfo>();

    private static List<IVTubeStudioNetworkEventReceiver> networkEventReceivers = new List<IVTubeStudioNetworkEventReceiver>();

    public static VTSNetworkManager Instance() => instance;

    public override void Awake()
    {
        instance = this;

        // The Steam transport is enabled and initialized only on desktop.
        if (PlatformHelper.IsDesktop)
        {
            FacepunchSteamTransport.enabled = true;
            FacepunchSteamTransport.AwakeFacepunch();
        }
    }

    public static void AddNetworkEventReceiver(IVTubeStudioNetworkEventReceiver receiver) => networkEventReceivers.Add(receiver);

    public override void OnServerConnect(NetworkConnection conn)
    {
        bool isLocalHost = SteamHelper.ParticipantIsLocalhost(conn);
        // The local host connection uses your own Steam ID, while a remote connection's address is
        // its Steam ID as text. That text is trimmed, lowercased and parsed, so "123" becomes 123,
        // and non-numeric text throws.
        ulong conSteamID = ulong.Parse(StringHelper.TrimAndLower(isLocalHost ? SteamManager.GetSteamUserID().ToString() : conn.address));

        Debug.Log($"{LOG_T} User (ID={conn.connectionId}) connected to server. Steam ID is {conSteamID}{(isLocalHost ? " (you)" : "")}.");

        // The indexer replaces an earlier connection stored under the same Steam ID, while the
        // list gains a new entry on every connect.
        connectionsBySteamID[conSteamID] = conn;
        connectedUsersList.Add(new ConnectionInfo(conn, conn.connectionId, conn.address, isLocalHost, conSteamID));
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        // The player is destroyed before the authentication check, so rejected connections are
        // cleaned up too.
        NetworkServer.DestroyPlayerForConnection(conn);

        if (!conn.isAuthenticated)
        {
            Debug.Log($"{LOG_T} Unauthenticated client was rejected.");
            return;
        }

        int foundIndex = -1;
        ConnectionInfo foundConnection = null;
        foreach (var connectionInfo in connectedUsersList)
        {
            // Matches on connection ID. foundIndex keeps -1 when nothing matches, which skips the
            // removal below.
            if (conn.connectionId >= 0 && conn.connectionId == connectionInfo.ConnectionID)
            {
                foundIndex = conn.connectionId;
                foundConnection = connectionInfo;
            }
        }

        if (foundIndex != -1 && foundConnection != null)
        {
            connectionsBySteamID.Remove(foundConnection.SteamID);
            connectedUsersList.Remove(foundConnection);

            bool isLocalHost = foundConnection.IsLocalhost;
            Debug.Log($"{LOG_T} User (ID={conn.connectionId}) disconnected from to server. " + 
                      $"Steam ID is {foundConnection.SteamID}{(isLocalHost ? " (you)" : "")}.");
        }
    }

    public void NotifyConnected(ulong steamID)
    {
        // Your own ID gets no join notification, but CollabState and the receivers are still
        // updated.
        if (!steamID.Equals((ulong)SteamManager.GetSteamUserID()))
        {
            string userName = SteamNameDatabase.GetNicknameForSteamID(steamID);
            CollabNotif.TriggerNotification(CollabNotificationType.Joined, userName);
        }

        CollabState.UserConnectionStateChanged(steamID, true);

        var eventData = new NetworkEventData_ParticipantJoinedLeft { Joined = true, SteamID = steamID };
        Debug.Log($"{LOG_T} Notifying all components that a new user has connected.");
        foreach (var receiver in networkEventReceivers)
            receiver.NetworkEventCallback(NetworkEventType.AClientJoined, eventData);
    }

    public void NotifyDisconnected(ulong steamID)
    {
        bool isOwnSteamID = steamID.Equals((ulong)SteamManager.GetSteamUserID());
        CollabState.UserConnectionStateChanged(steamID, false);
        string userName = SteamNameDatabase.GetNicknameForSteamID(steamID);
        // For your own ID, a null name is passed to the leave notification.
        CollabNotif.TriggerNotification(CollabNotificationType.ClientLeft, (isOwnSteamID ? null : userName));

        var eventData = new NetworkEventData_ParticipantJoinedLeft { Joined = false, SteamID = steamID };
        Debug.Log($"{LOG_T} Notifying all components that a user has disconnected.");
        foreach (var receiver in networkEventReceivers)
            receiver.NetworkEventCallback(NetworkEventType.AClientLeft, eventData);
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        // Mirror's base handling runs first, and only then are the notification, session flag and
        // receivers updated.
        base.OnClientConnect(conn);

        CollabNotif.TriggerNotification(CollabNotificationType.Connected, null);
        CollabState.SetJoinedSession(true);

        foreach (var receiver in networkEventReceivers)
            receiver.NetworkEventCallback(NetworkEventType.YouJoinedAsClient, null);
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);

        CollabNotif.TriggerNotification(CollabNotificationType.Disconnected, null);
        MultiplayerJoinInfo.Instance().HideWindowIfShown();
        MultiplayerWindow.AllowNextConnection();
        CollabState.SetJoinedSession(false);

        foreach (var receiver in networkEventReceivers)
            receiver.NetworkEventCallback(NetworkEventType.YouLeftAsClient, null);
    }

    public void StartSession()
    {
        VNetHelper.SessionStateChanged();

        // Stops before any session state is set and exits the collab UI when Steam is unsupported
        // or unavailable.
        if (!PlatformHelper.SupportsSteam || !SteamManager.SteamAvailable(true))
        {
            MultiplayerWindow.StopCollabNowAndExit();
            Debug.LogError($"{LOG_T} Failed to initialize collab session. Is Steam running and connected?");
            return;
        }

        string nickname = NicknameInput.GetNickname();
        // Credentials are set before host or client start, so the authenticator has them when the
        // first connection arrives.
        Authentication.SetCredentials(nickname, CollabState.GetPassword(), CollabState.GetParticipants());

        string ownSteamID = (SteamManager.GetSteamUserID() + "");
        var host = CollabState.GetHost();
        string hostName = host.GetName();
        hostSteamID = host.GetSteamID();
        isHost = CollabState.GetOwnUserType() == CollabParticipantType.Host;

        Debug.Log($"{LOG_T} Starting multiplayer session as " + (isHost ? "host" : $"client, connecting to host \"{hostName}\"") + ". " + 
            $"{(isHost ? $"Maximum session time is {45} hours. " : "")}" +
            $"Own Steam ID: {ownSteamID}");

        // Marked active before starting, so receivers reacting to host or join see an active
        // session.
        CollabState.SetActive(true);

        if (isHost)
            HostCollabSession();
        else
            JoinCollabSession();
    }

    private void JoinCollabSession()
    {
        CollabNotif.TriggerNotification(CollabNotificationType.Connecting, null);

        Debug.Log($"{LOG_T} Attempting to join collab. Host Steam ID: {hostSteamID}");
        // With the Steam transport, the address is the host's Steam ID as text.
        networkAddress = $"{hostSteamID}";
        StartClient();
    }

    private void HostCollabSession()
    {
        // A new session ID is generated, and receivers hear YouHostedAServer before StartHost
        // runs.
        CollabState.GenerateNewSessionID();
        CollabNotif.TriggerNotification(CollabNotificationType.StartedCollab, null);

        Debug.Log($"{LOG_T} Attempting to start collab as host.");
        foreach (var receiver in networkEventReceivers)
            receiver.NetworkEventCallback(NetworkEventType.YouHostedAServer, null);

        StartHost();
    }

    public void StopSession()
    {
        Debug.Log($"{LOG_T} Ending multiplayer session as " + (isHost ? "host" : "client") + ".");
        VNetHelper.SessionStateChanged();

        //Server here.
        if (isHost)
        {
            Debug.Log($"{LOG_T} Leaving and shutting down server.");

            foreach (var receiver in networkEventReceivers)
                receiver.NetworkEventCallback(NetworkEventType.YouClosedAServer, null);

            StopHost();

            CollabNotif.TriggerNotification(CollabNotificationType.StoppedCollab, null);
        }
        //Client here.
        else
        {
            Debug.Log($"{LOG_T} Shutting down client.");

            foreach (var receiver in networkEventReceivers) //Just cleanup.
                receiver.NetworkEventCallback(NetworkEventType.YouLeftAsClient, null);

            StopClient();

            CollabNotif.TriggerNotification(CollabNotificationType.Disconnected, null);
        }
    }

    /// <summary>
    /// Returns null for ID 0 or an ID with no stored connection.
    /// </summary>
    public NetworkConnection GetConnectionForSteamID(ulong steamID) => steamID != 0 && connectionsBySteamID.ContainsKey(steamID) ? 
        connectionsBySteamID[steamID] : null;

    /// <summary>
    /// Returns the live dictionary, so changes made by a caller change this manager's state.
    /// </summary>
    public Dictionary<ulong, NetworkConnection> GetConnectedUsers() => connectionsBySteamID;

    public void UserRemoved(ulong kickedSteamID)
    {
        // The authenticator is told first, then the local notification is shown, and finally
        // clients are informed of the kick.
        Authentication.UserWasKicked(kickedSteamID);
        string userName = SteamNameDatabase.GetNicknameForSteamID(kickedSteamID);
        CollabNotif.TriggerNotification(CollabNotificationType.Kicked, userName);

        MessageHandler_UserKicked.Instance().NotifyClientsUserKicked(kickedSteamID);
    }
}
