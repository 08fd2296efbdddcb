/*
 * Relays text chat through the server. A client builds a message and sends it up; the server
 * restamps its time, checks it, and broadcasts it as a one-item list to every client. Each client
 * merges what it receives into a capped history list. When a new client joins, the host pushes its
 * whole stored history to that client alone, using the same server-to-client message type. Both
 * sides run messages through the same validation, which includes the local send checks, so the
 * server side also needs its own client connected and the collab active. Handlers are registered
 * on joining as a client and removed, with the history cleared, on leaving.
 */
using Mirror;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MessageHandler_Chat : VNetSingletonMonoBehaviour<MessageHandler_Chat>
{
    /// <summary>
    /// Bounds for the millisecond Unix timestamp in Time; validation requires a value strictly
    /// between the two.
    /// </summary>
    private const long MIN_TIMESTAMP_CHAT_MESSAGES = 900000000000;
    private const long MAX_TIMESTAMP_CHAT_MESSAGES = 5000000000000;

    private const int MAX_CHARACTERS_CHAT_MESSAGE = 256;
    /// <summary>
    /// Cap on the client's history; a merge that pushes the list past 50 drops the oldest entries.
    /// </summary>
    private const int MAX_NUM_MESSAGES_STORED     = 50;

    public struct Message_ClientToServer_ChatMessage : NetworkMessage
    {
        public VNetChatMessage Message;
    }

    public struct Message_ServerToClient_ChatMessage : NetworkMessage
    {
        public List<VNetChatMessage> Messages; // New messages that were recently added, or entire chat history, depending on when the message is sent from server
    }

    [SerializeField]
    private  List<VNetChatMessage> chatMessages = new List<VNetChatMessage>();

    private CollabState collabState;
    private VNetChatWindow chatWindow;

    public override void RegisterHandlers()
    {
        NetworkServer.RegisterHandler<Message_ClientToServer_ChatMessage>(ReceivedMessageFromClient);
        NetworkClient.RegisterHandler<Message_ServerToClient_ChatMessage>(ReceivedMessagesFromServer);
    }

    public override void UnregisterHandlers()
    {
        NetworkServer.UnregisterHandler<Message_ClientToServer_ChatMessage>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_ChatMessage>();
    }

    private void Awake()
    {
        InitVNetSingleton(this);
    }

    private void Start()
    {
        // These two references are only fetched on desktop platforms.
        if (PlatformHelper.IsDesktop)
        {
            collabState = CollabState.Instance();
            chatWindow  = VNetChatWindow.Instance();
        }
    }

    public static bool CanSendMessage(string msg)
    {
        // Length is measured after trimming, so a null or whitespace-only input fails, and "  hi
        // " counts as 2 characters.
        msg = msg == null ? "" : msg.Trim();

        // Also requires a connected client, a nonzero SteamID and an active collab, so a false
        // result does not only mean the text was rejected.
        return NetworkClient.active &&
               NetworkClient.isConnected &&
               msg.Length <= MAX_CHARACTERS_CHAT_MESSAGE &&
               msg.Length >= 1 &&
               !StringHelper.IsNullOrEmptyOrWhitespace(msg) &&
               SteamID > 0 &&
               CollabState.Instance().IsActive();
    }

    public bool SendChatMessage(string newChatMessage)
    {
        bool success = false;
        if (CanSendMessage(newChatMessage))
        {
            VNetChatMessage message = new VNetChatMessage();
            message.Deleted = false;
            message.SteamID = SteamID;
            message.Message = newChatMessage;
            // The client-side time only has to pass validation here; the server overwrites it on
            // arrival.
            message.Time    = TimeHelper.UnixTimestampMilliseconds();
            if (validateChatMessage(message))
            {
                Message_ClientToServer_ChatMessage chatMessage = new Message_ClientToServer_ChatMessage()
                {
                    Message = message
                };
                // Nothing is added locally; the message appears only when the server's broadcast
                // comes back to this client.
                NetworkClient.Send(chatMessage);
                success = true;
            }
        }

        return success;
    }

    private void sendAllChatMessagesToClient(ulong steamID)
    {
        // Skips this instance's own SteamID, since the host's own client already holds the
        // history.
        if (NetworkServer.active && steamID != SteamID)
        {
            NetworkConnection conn = VTSNetworkManager.Instance().GetConnectionForSteamID(steamID);
            if (conn != null && conn.isAuthenticated && conn.isReady)
            {
                // The stored list is sent as is, at most 50 entries, which stays within the
                // receiver's limit of 100.
                Message_ServerToClient_ChatMessage chatMessage = new Message_ServerToClient_ChatMessage()
                {
                    Messages = chatMessages
                };

                conn.Send(chatMessage);
            }
        }
    }

    private void ReceivedMessageFromClient(NetworkConnection client, Message_ClientToServer_ChatMessage chatMessage)
    {
        // The null check comes before SteamID is read, and the claimed SteamID must belong to the
        // connection the message arrived on, so one client cannot post under another's ID.
        if (NetworkServer.active && chatMessage.Message != null && isConnectionOfSteamID(client, chatMessage.Message.SteamID))
        {
            // Server time replaces the client's value, so ordering and the timestamp range check
            // depend on the server clock.
            chatMessage.Message.Time = TimeHelper.UnixTimestampMilliseconds();
            if (validateChatMessage(chatMessage.Message))
            {
                var broadcastMessage = new List<VNetChatMessage>();
                broadcastMessage.Add(chatMessage.Message);
                Message_ServerToClient_ChatMessage msg = new Message_ServerToClient_ChatMessage()
                {
                    Messages = broadcastMessage
                };
                // Goes to every client, the sender included, which is how the sender sees its own
                // message.
                NetworkServer.SendToAll(msg);
            }
        }
    }

    private void ReceivedMessagesFromServer(Message_ServerToClient_ChatMessage allNewChatMessages)
    {
        if (NetworkClient.active)
        {
            bool addedNewMessages = false;
            // Lists that are empty or hold 101 or more entries are ignored entirely.
            if (allNewChatMessages.Messages != null && allNewChatMessages.Messages.Count > 0 && allNewChatMessages.Messages.Count < 101)
            {
                foreach (VNetChatMessage message in allNewChatMessages.Messages)
                {
                    if (validateChatMessage(message))
                    {
                        // Each valid entry is appended without checking whether an equal one is
                        // already stored.
                        chatMessages.Add(message);
                        addedNewMessages = true;
                    }
                }

                // Sort the new full list (Oldest to newest; index 0 = oldest)
                chatMessages.Sort((VNetChatMessage messageA, VNetChatMessage messageB) => { return messageA.Time.CompareTo(messageB.Time); });

                // Only keep the last X messages
                chatMessages = chatMessages.Skip(Math.Max(0, chatMessages.Count() - MAX_NUM_MESSAGES_STORED)).ToList();

                // Sort it again, now showing the newest as the first one
                chatMessages.Sort((VNetChatMessage messageA, VNetChatMessage messageB) => { return messageB.Time.CompareTo(messageA.Time); });

                // Example: 48 stored plus 5 valid new gives 53; the ascending sort, skipping the 3
                // oldest and the descending sort leave 50 with index 0 newest. This update runs
                // even when none of the received entries passed validation.
                collabState.SetNumberOfChatMessages(chatMessages.Count);
                chatWindow.MessagesUpdated();
            }

            if (addedNewMessages)
            {
                // Only signalled when at least one received entry was valid.
                chatWindow.NewMessageArrived();
            }
        }
    }

    /// <summary>
    /// The host's own local connection is matched only to this instance's SteamID; every other
    /// sender must be the connection the network manager maps to that SteamID.
    /// </summary>
    private bool isConnectionOfSteamID(NetworkConnection client, ulong steamID)
    {
        if (client == null)
        {
            return false;
        }

        if (steamID == SteamID && client == NetworkServer.localConnection)
        {
            return true;
        }

        return VTSNetworkManager.Instance().GetConnectionForSteamID(steamID) == client;
    }

    private bool validateChatMessage(VNetChatMessage message)
    {
        // Runs CanSendMessage on the text, so the message must be 1 to 256 characters after
        // trimming and the local client must be connected with an active collab.
        return message != null &&
               message.Message != null &&
               CanSendMessage(message.Message) &&
               message.SteamID > 0 &&
               message.Time > MIN_TIMESTAMP_CHAT_MESSAGES &&
               message.Time < MAX_TIMESTAMP_CHAT_MESSAGES;
    }

    public List<VNetChatMessage> GetChatMessages()
    {
        // The field is replaced by a new list on each merge, so a reference kept from here does
        // not see later messages.
        return chatMessages;
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            UnregisterHandlers();
            // Clearing on leave keeps a later session from starting with the previous session's
            // history.
            chatMessages.Clear();
            collabState.SetNumberOfChatMessages(0);
        }
        else if (networkEvent == NetworkEventType.AClientJoined &&
                 NetworkServer.active &&
                 collabState.IsHost(SteamID))
        {
            // Only the host with an active server reaches this cast; the event data is taken to be
            // the participant type for AClientJoined.
            NetworkEventData_ParticipantJoinedLeft data = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
            if (!collabState.IsMe(data.SteamID))
            {
                // Too overly cautious? Eh, better safe than sorry
                sendAllChatMessagesToClient(data.SteamID);
            }
        }
    }
}
