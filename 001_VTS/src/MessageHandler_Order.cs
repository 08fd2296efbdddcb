/*
 * Maintains the order of session participants as lists of Steam IDs, where a participant's index
 * is its order number. A client asks to be moved with SetUserToFront. The server moves that ID to
 * index 0 and broadcasts the whole list, and each client replaces its copy and notifies
 * VNetModelLoader. A second list serves item mode and is reordered only on the server through
 * VNetModelMovedInItemMode. GetOrderForSteamID_FixedOrder defers to VNetOrderController instead.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;

public class MessageHandler_Order : VNetSingletonMonoBehaviour<MessageHandler_Order>
{
    public const int ORDER_DEFAULT = 0;//0 is the order of the host

    /// <summary>
    /// Index equals order; static, so shared by all callers and replaced wholesale by SetOrders.
    /// </summary>
    private static List<ulong> userOrders = new List<ulong>();
    private static List<ulong> userOrders_ItemMode = new List<ulong>();

    public struct Message_ClientToServer_Order : NetworkMessage
    {
        public ulong PlayerID;
    }
    public struct Message_ServerToClient_Order : NetworkMessage
    {
        public List<ulong> PlayerIDs;//in order from lowest to highest
    }

    public override void RegisterHandlers()
    {
        NetworkClient.RegisterHandler<Message_ServerToClient_Order>(receivedOrderUpdateFromServer, true);
        NetworkServer.RegisterHandler<Message_ClientToServer_Order>(receivedOrderUpdateFromClients, true);
    }
    public override void UnregisterHandlers()
    {
        NetworkClient.UnregisterHandler<Message_ServerToClient_Order>();
        NetworkServer.UnregisterHandler<Message_ClientToServer_Order>();
    }

    private void Awake()
    {
        this.InitVNetSingleton(this);
    }

    /// <summary>
    /// Ignored unless the client is active and the message carries a list.
    /// </summary>
    void receivedOrderUpdateFromServer(Message_ServerToClient_Order orderUpdateMessage)
    {
        if (NetworkClient.active)
        {
            if (orderUpdateMessage.PlayerIDs != null)
            {
                SetOrders(orderUpdateMessage.PlayerIDs);
                VNetModelLoader.Instance().OrdersUpdated();
            }
        }
    }
    /// <summary>
    /// The ID comes from the connection, not from PlayerID in the message, so a client can only
    /// move itself. Example: with [A, B, C], a request from C gives [C, A, B], which is sent to
    /// every client. An unknown ID is logged and nothing is sent.
    /// </summary>
    void receivedOrderUpdateFromClients(NetworkConnection client, Message_ClientToServer_Order orderUpdateMessage)
    {
        if (NetworkServer.active == true)
        {
            ulong steamID = VNetHelper.GetSteamIDForConnectionOnServer(client);

            if (steamID > 0 && userOrders.Contains(steamID))
            {
                userOrders.Remove(steamID);
                userOrders.Insert(0, steamID);

                NetworkServer.SendToAll(new Message_ServerToClient_Order()
                {
                    PlayerIDs = userOrders
                }, 0, false);
            }
            else
            {
                UnityEngine.Debug.LogError($"{VNetSingletonMonoBehaviour<MessageHandler_Order>.VNET_LOG_HEADER} Invalid client order update: user ID {steamID} unknown or invalid.");
            }
        }
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        switch (networkEvent)
        {
            case NetworkEventType.YouJoinedAsClient:
                this.RegisterHandlers();
                break;

            case NetworkEventType.YouLeftAsClient:
                userOrders.Clear();
                userOrders_ItemMode.Clear();
                this.UnregisterHandlers();
                break;

            // After a server closes, the order is rebuilt from CollabState's added Steam IDs, in
            // the order that call returns them.
            case NetworkEventType.YouClosedAServer:
                userOrders.Clear();
                userOrders_ItemMode.Clear();

                SetOrders(CollabState.Instance().AddedSteamIDs());
                break;
        }
    }

    /// <summary>
    /// Linear search: with [A, B, C], B gives 1. Unknown IDs, ID 0 and an empty list all give 0,
    /// the same as the front.
    /// </summary>
    public static int GetOrderForSteamID(ulong steamID)
    {
        if (steamID > 0 && userOrders != null && userOrders.Count > 0)
        {
            for (int a = 0; a < userOrders.Count; ++a)
            {
                if (userOrders[a] == steamID)
                {
                    return a;
                }
            }
        }
        return 0;
    }
    public static int GetOrderForSteamID_ItemMode(ulong steamID)
    {
        if (steamID > 0 && userOrders_ItemMode != null && userOrders_ItemMode.Count > 0)
        {
            for (int a = 0; a < userOrders_ItemMode.Count; ++a)
            {
                if (userOrders_ItemMode[a] == steamID)
                {
                    return a;
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// ID 0 and negative results, which mean no model, both map to 0.
    /// </summary>
    public static int GetOrderForSteamID_FixedOrder(ulong steamID)
    {
        if (steamID <= 0) return 0;

        int order = VNetOrderController.GetOrderForParticipant(steamID);

        if (order < 0) return 0;//order -1 means no model

        return order;
    }

    /// <summary>
    /// 0 stands for this user's own ID. Nothing is sent unless the client is active, and the server
    /// decides the outcome.
    /// </summary>
    public static void SetUserToFront(ulong steamID = 0)
    {
        if (steamID == 0) steamID = SteamID;

        if (NetworkClient.active) NetworkClient.Send(new Message_ClientToServer_Order() { PlayerID = steamID }, channelId: 0);
    }

    /// <summary>
    /// Stores a copy, so later changes to the passed list do not alter the stored order.
    /// </summary>
    public static void SetOrders(List<ulong> steamIDsInOrder)
    {
        userOrders = steamIDsInOrder.ToList();
    }

    public static void SetOrders_ItemMode(List<ulong> steamIDsInOrder) 
    {
         userOrders_ItemMode = steamIDsInOrder.ToList();
    }

    /// <summary>
    /// Returns the stored list itself, not a copy.
    /// </summary>
    public static List<ulong> GetOrders() 
    {
        return userOrders;
    }

    /// <summary>
    /// Server only, and only for IDs already in the item-mode list; the list is reordered here
    /// without being broadcast.
    /// </summary>
    public static void VNetModelMovedInItemMode(ulong movedItemModelSteamID)
    {
        if (NetworkServer.active == true)
        {
            if (movedItemModelSteamID > 0 && userOrders_ItemMode.Contains(movedItemModelSteamID))
            {
                userOrders_ItemMode.Remove(movedItemModelSteamID);
                userOrders_ItemMode.Insert(0, movedItemModelSteamID);
            }
        }
    }
}
