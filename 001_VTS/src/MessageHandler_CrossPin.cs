/*
 * Relays requests to pin one participant's item onto another participant's model. A client sends
 * the pin data to the server, which checks its fields and that the named sender owns the
 * connection, then broadcasts it to all clients. Each client acts only on requests whose Receiver
 * is its own SteamID and passes them to the cross-pinning controller. Handlers for both directions
 * are registered when joining as a client and removed on leaving.
 */
using UnityEngine;
using Mirror;

public class MessageHandler_CrossPin : VNetSingletonMonoBehaviour<MessageHandler_CrossPin>
{
    [System.Serializable]
    public class VNetCrossPinData
    {
        public ulong          Sender;
        public ulong          Receiver;
        public int            VNetItemID;
        public string         ReceiverModelID;
        public VNetItemPinData PinData;
    }

    public struct Message_ClientToServer_CrossPin : NetworkMessage
    {
        public VNetCrossPinData CrossPin;
    }

    public struct Message_ServerToClient_CrossPin : NetworkMessage
    {
        public VNetCrossPinData CrossPin;
    }

    /// <summary>
    /// Fetched once in Start and used for every accepted request.
    /// </summary>
    private static VNetItemCrossPinningController crossPinController;

    public override void RegisterHandlers()
    {
        NetworkClient.RegisterHandler<Message_ServerToClient_CrossPin>(receivedCrossPinRequestFromServer);
        NetworkServer.RegisterHandler<Message_ClientToServer_CrossPin>(receivedCrossPinRequestFromClient);
    }

    public override void UnregisterHandlers()
    {
        NetworkClient.UnregisterHandler<Message_ServerToClient_CrossPin>();
        NetworkServer.UnregisterHandler<Message_ClientToServer_CrossPin>();
    }

    private void Awake()
    {
        InitVNetSingleton(this);
    }

    private void Start()
    {
        crossPinController = VNetItemCrossPinningController.Instance();
    }

    public bool SendCrossPin(VNetCrossPinData crossPinData)
    {
        // Returns false without sending when no collab is active, no client is running or the data
        // is incomplete.
        if (!CollabState.Instance().IsActive() || !NetworkClient.active ||
            !checkCrossPinDataValid(crossPinData))
        {
            return false;
        }

        Message_ClientToServer_CrossPin crossPinMessage = new Message_ClientToServer_CrossPin()
        {
            CrossPin = crossPinData
        };
        NetworkClient.Send(crossPinMessage);
        return true;
    }

    private void receivedCrossPinRequestFromClient(NetworkConnection client, Message_ClientToServer_CrossPin crossPinMessage)
    {
        // Validation runs before the ownership check, so a null CrossPin is rejected before Sender
        // is read; Sender must match the connection the request came from.
        if (!NetworkServer.active || !checkCrossPinDataValid(crossPinMessage.CrossPin) ||
            !isConnectionOfSteamID(client, crossPinMessage.CrossPin.Sender))
        {
            return;
        }

        // The same data object is relayed unchanged; Receiver is not checked against connected
        // participants here.
        Message_ServerToClient_CrossPin msg = new Message_ServerToClient_CrossPin()
        {
            CrossPin = crossPinMessage.CrossPin
        };
        NetworkServer.SendToAll(msg); // CAREFUL #1 WITH SELF
    }

    private void receivedCrossPinRequestFromServer(Message_ServerToClient_CrossPin crossPinMessage)
    {
        // Every client gets the broadcast, the sender included, so filtering on Receiver is what
        // keeps the pin with its intended target.
        if (!NetworkClient.active || !checkCrossPinDataValidAndForMe(crossPinMessage.CrossPin))
        {
            return;
        }

        receivedValidCrossPin(crossPinMessage.CrossPin);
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
        }
    }

    private bool checkCrossPinDataValid(VNetCrossPinData crossPinData)
    {
        // Because Sender and Receiver are unsigned, the <= 0 tests only reject 0. Item ID 0 is
        // allowed and negatives are not, and ReceiverModelID must hold a non-whitespace character.
        if (crossPinData == null ||
            crossPinData.ReceiverModelID == null || StringHelper.IsNullOrEmptyOrWhitespace(crossPinData.ReceiverModelID) ||
            crossPinData.PinData == null ||
            crossPinData.Sender <= 0 ||
            crossPinData.Receiver <= 0 ||
            crossPinData.VNetItemID < 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The host's local connection counts only for this instance's SteamID; any other sender must
    /// be the connection the network manager maps to that ID.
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

    private bool checkCrossPinDataValidAndForMe(VNetCrossPinData crossPinData)
    {
        // Receiver must equal this instance's SteamID exactly.
        if (crossPinData == null || !checkCrossPinDataValid(crossPinData) || !crossPinData.Receiver.Equals(SteamID))
        {
            return false;
        }

        return true;
    }

    private void receivedValidCrossPin(VNetCrossPinData crossPin)
    {
        Debug.Log($"[VNet] Received cross-pin request from {crossPin.Sender} for their item with ID {crossPin.VNetItemID}. Will attempt cross-pin.");
        // Whether the pin actually happens is up to the controller; this handler only logs and
        // forwards.
        crossPinController.TryCrossPin(crossPin);
    }
}
