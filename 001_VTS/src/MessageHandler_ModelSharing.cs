/*
 * Handles consent for model sharing in a VNet session. AllowModelSharing sets IsSharingAllowed and
 * remembers the session ID. On the host it lets users join, and when connected it tells the
 * server. The server's handler records the sender's Steam ID as allowed and asks
 * MessageHandler_ModelChanged to send that sender its initial state. The static per-Steam-ID table
 * is the host's view of who consented. HasSteamIDAllowedModelSharing_HostOnly reads it; it is
 * cleared when the server closes and trimmed when a client leaves.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class MessageHandler_ModelSharing : VNetSingletonMonoBehaviour<MessageHandler_ModelSharing>
{
    /// <summary>
    /// Reset to false on Awake and on each join or leave, so consent has to be given again for
    /// every connection.
    /// </summary>
    public static bool IsSharingAllowed { get; private set; } = false;

    private static Dictionary<ulong, bool> participantModelShareState = new Dictionary<ulong, bool>();

    /// <summary>
    /// Session IDs consented to so far; static and only appended to in this class, so it lasts for
    /// the life of the process.
    /// </summary>
    private static List<byte[]> allowedSessions = new List<byte[]>();

    public struct Message_ClientToServer_ModelSharing : NetworkMessage
    {
        public bool AllowSharing;//only for host to send
    }

    public override void RegisterHandlers()
    {
        NetworkServer.RegisterHandler<Message_ClientToServer_ModelSharing>(ReceivedModelSharingUpdateFromClient, true);
    }


    public override void UnregisterHandlers()
    {
        NetworkServer.UnregisterHandler<Message_ClientToServer_ModelSharing>();
    }
    void Awake()
    {
        IsSharingAllowed = false;
        this.InitVNetSingleton(this);
    }

    public void AllowModelSharing()
    {
        IsSharingAllowed = true;
        allowedSessions.Add(CollabState.Instance().GetSessionID());

        if (NetworkServer.active)
        {
            CollabState.Instance().SetUsersAllowedToJoin(true);
        }

        if (VNetHelper.IsThisClientConnectedAndAuthenticated())
        {
            NetworkClient.Send(new Message_ClientToServer_ModelSharing() { AllowSharing = true }, channelId: 0);
        }
    }
    /// <summary>
    /// Compares byte by byte against each remembered ID; a null ID or an empty history returns
    /// false.
    /// </summary>
    public bool HaveWePreviouslyAllowedModelSharingForThisSession(byte[] sessionID)
    {
        if (sessionID == null || allowedSessions == null || allowedSessions.Count == 0) return false;

        foreach(var existingSession in allowedSessions)
        {
            if (ByteHelper.CompareByteArrays(sessionID, existingSession) == true)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any sender with a non-zero Steam ID gets the initial state, whether or not AllowSharing is
    /// true. A false value does not remove an earlier true.
    /// </summary>
    void ReceivedModelSharingUpdateFromClient(NetworkConnection client, Message_ClientToServer_ModelSharing modelSharingUpdate)
    {
        ulong steamID = VNetHelper.GetSteamIDForConnectionOnServer(client);

        if (steamID > 0)
        {
            if (modelSharingUpdate.AllowSharing == true)
            {
                Debug.Log($"{VNetSingletonMonoBehaviour<MessageHandler_ModelSharing>.VNET_LOG_HEADER} Model sharing was allowed by Steam ID {steamID}.");
                participantModelShareState[steamID] = true;
            }
            MessageHandler_ModelChanged.Instance().SendInitialStateTo(steamID);
        }
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        switch (networkEvent)
        {
            case NetworkEventType.YouJoinedAsClient:
                IsSharingAllowed = false;
                this.RegisterHandlers();
                break;

            case NetworkEventType.YouLeftAsClient:
                IsSharingAllowed = false;
                this.UnregisterHandlers();
                break;

            case NetworkEventType.YouClosedAServer:
                CollabState.Instance().SetUsersAllowedToJoin(false);
                if (participantModelShareState.Count > 0) participantModelShareState.Clear();
                break;

            case NetworkEventType.AClientLeft:
                NetworkEventData_ParticipantJoinedLeft value = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
                if (participantModelShareState.ContainsKey(value.SteamID))
                {
                    participantModelShareState.Remove(value.SteamID);
                }
                break;
        }
    }

    /// <summary>
    /// Steam ID 0 and any ID not in the table count as not allowed.
    /// </summary>
    public static bool HasSteamIDAllowedModelSharing_HostOnly(ulong steamIDToCheck)
    {
        if (steamIDToCheck <= 0) return false;

        if (participantModelShareState.TryGetValue(steamIDToCheck, out bool modelSharingAllowed))
        {
            return modelSharingAllowed;
        }
        else return false;
    }
}
