/*
 * Relays item movements between participants: each client sends positions of its own items that
 * report a needed sync, the host collects the latest position per sender and item, and then sends
 * every connected client the positions of all other senders. The two public entry points,
 * SendItemUpdateToServer on clients and SendItemUpdatesToClients on the host, are not called
 * within this class. Received positions, and positions carried in load messages from
 * MessageHandler_ItemLoaded, are stored under an owner-and-item key that GetPositionFor reads. The
 * host also pushes each received position into MessageHandler_ItemLoaded so full item lists sent
 * to newcomers carry current positions.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class MessageHandler_ItemPosition : VNetSingletonMonoBehaviour<MessageHandler_ItemPosition> {

    //============ Messages
    public struct Message_ClientToServer_ItemPosition : NetworkMessage {
        /// <summary>
        /// Positions of the sender's own items whose sync check returned true.
        /// </summary>
        public List<VNetItemPositionState> ItemPositions;
    }
    public struct Message_ServerToClient_ItemPositionsUpdated : NetworkMessage {
        /// <summary>
        /// Parallel lists: Users[n] owns every position in ItemPositions[n].
        /// </summary>
        public List<ulong> Users;
        public List<List<VNetItemPositionState>> ItemPositions;
    }

    //============ Member vars
    private CollabState collabState;
    private MessageHandler_ItemLoaded itemLoadManager;
    /// <summary>
    /// Host side: pending positions per sender Steam ID, keyed by item ID so only the newest
    /// position per item survives until the next distribution empties them.
    /// </summary>
    private Dictionary<ulong, Dictionary<int, VNetItemPositionState>> positionUpdatesFromClients_HOST = new Dictionary<ulong, Dictionary<int, VNetItemPositionState>>();
    /// <summary>
    /// Client side: last known position per other user's item, keyed as owner and item ID joined by
    /// an underscore, e.g. owner 42 and item 7 give "42_7"; serialized for display in the
    /// Inspector.
    /// </summary>
    [SerializeField] private SerializableDictionary<string, VNetItemPositionState> positionUpdatesFromClients_CLIENT = new SerializableDictionary<string, VNetItemPositionState>();
    
    //============ Init

    public override void RegisterHandlers() {
        NetworkServer.RegisterHandler<Message_ClientToServer_ItemPosition>(ReceivedItemPositionUpdateFromClientOnHost);
        NetworkClient.RegisterHandler<Message_ServerToClient_ItemPositionsUpdated>(ReceivedItemPositionUpdateFromHostOnClients);
    }
    public override void UnregisterHandlers() {
        NetworkServer.UnregisterHandler<Message_ClientToServer_ItemPosition>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_ItemPositionsUpdated>();
    }
    private void Awake() {
        InitVNetSingleton(this);
    }
    private void Start() {
        itemLoadManager = SingletonMonoBehaviour<MessageHandler_ItemLoaded>.Instance();
        collabState = SingletonMonoBehaviour<CollabState>.Instance();
    }

    //============ Load/Unload events
    public void SendItemUpdateToServer() {
        if (NetworkClient.active && NetworkClient.isConnected) {
            //Prior to packaging any position changes, verify with each SceneItem that it should check for a position update.
            //Then, prepare it (if necessary).
            itemPositionCheck();
        }
    }

    public void SendItemUpdatesToClients() {
        // Only runs on a process that is both an active server and a connected client.
        if (NetworkServer.active && NetworkClient.isConnected) {
            //Send updates as necessary
            distributeItemUpdatesToClients();
        }
    }

    //============ Events
    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData) {
        if (networkEvent == NetworkEventType.YouJoinedAsClient) {
            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient) {
            UnregisterHandlers();
            
            positionUpdatesFromClients_HOST.Clear();
            positionUpdatesFromClients_CLIENT.Clear();
        }
        else if (networkEvent == NetworkEventType.AClientLeft) {
            //On host
            ulong clientSteamID = ((NetworkEventData_ParticipantJoinedLeft) networkEventData).SteamID;
            positionUpdatesFromClients_HOST.Remove(clientSteamID); //Stop sending this user's positions to remaining clients.
        }
    }

    //============ Message Send

    //ON CLIENT
    private void itemPositionCheck() {
        //Get items that have moved.
        List<SceneItem> allItems = ItemController.Instance().GetAllItemsInScene();
        // No items in the scene, or no moved items, means no message is sent.
        if (allItems == null || allItems.Count == 0) {
            return;
        }
        // The predicate also resets each item's sync state, so it must run once per check; ToList
        // forces that now instead of again on Count and on the loop below.
        List<SceneItem> movedItems = allItems.Where(
            item => item.checkIfVNetPositionSyncIsRequiredAndResetSyncState()).ToList();

        int numMovedItems = movedItems.Count;
        if (numMovedItems == 0) {
            return;
        }

        var message = new Message_ClientToServer_ItemPosition() {
            ItemPositions = new List<VNetItemPositionState>()
        };
        foreach (SceneItem ItemInfo in movedItems) {
            VNetItemPositionState itemPosition = ItemInfo.GetVNetPositionUpdate();
            message.ItemPositions.Add(itemPosition);
        }

        NetworkClient.Send(message);
    }
    
    //ON HOST
    private void ReceivedItemPositionUpdateFromClientOnHost(NetworkConnection client, Message_ClientToServer_ItemPosition itemPositionUpdateFromClient) {
        // The sender is identified from its connection, and that ID overwrites the Owner of each
        // received position.
        ulong steamID = VNetHelper.GetSteamIDForConnectionOnServer(client);

        // The first update from a sender creates its dictionary.
        if (!positionUpdatesFromClients_HOST.TryGetValue(steamID, out Dictionary<int, VNetItemPositionState> itemUpdateDictionaryForClient)) {
            itemUpdateDictionaryForClient = new Dictionary<int, VNetItemPositionState>();
            positionUpdatesFromClients_HOST.Add(steamID, itemUpdateDictionaryForClient);
        }

        for (int k = 0; k < itemPositionUpdateFromClient.ItemPositions.Count; k++) {
            VNetItemPositionState itemPositionUpdate = itemPositionUpdateFromClient.ItemPositions[k];
            int itemID = itemPositionUpdate.ItemID;
            itemPositionUpdate.Owner = steamID;
            // A later position for the same item before the next distribution replaces the earlier
            // one.
            itemUpdateDictionaryForClient[itemID] = itemPositionUpdate;

            itemLoadManager.UpdateInitialPositionStateForLoadedItem(steamID, itemPositionUpdate);
        }
    }
    
    //ON HOST
    private void distributeItemUpdatesToClients() {
        // Each eligible user gets one message listing every other sender, including senders whose
        // dictionary is currently empty, so a message can carry empty lists.
        foreach (KeyValuePair<ulong, NetworkConnection> client in VTSNetworkManager.Instance().GetConnectedUsers()) {
            ulong connectedUserSteamID = client.Key;
            NetworkConnection networkConnection = client.Value;

            // Skips zero IDs, missing connections, and connections that are not ready or not
            // authenticated.
            if (connectedUserSteamID > 0 && networkConnection != null && networkConnection.isReady &&
                networkConnection.isAuthenticated) {

                //The server doesn't have the item model (animation, etc.), so trusts the sending client for item positions.
                //Clients handle applying item updates
                var message = new Message_ServerToClient_ItemPositionsUpdated() {
                    Users = new List<ulong>(),
                    ItemPositions = new List<List<VNetItemPositionState>>()
                };
                //positionUpdatesFromClients_HOST: KEY = OwnerSteamID, VALUE = { KEY = ItemID, VALUE = ItemPositionState }
                
                //different owner:
                foreach (KeyValuePair<ulong, Dictionary<int, VNetItemPositionState>> itemUpdateDictPerUser in positionUpdatesFromClients_HOST
                    .Where(user=>user.Key != connectedUserSteamID)) {
                    ulong itemOwner = itemUpdateDictPerUser.Key;
                    Dictionary<int, VNetItemPositionState> itemPositionsForUser = itemUpdateDictPerUser.Value;
                    message.Users.Add(itemOwner);
                    message.ItemPositions.Add(itemPositionsForUser.Values.ToList());
                }
                
                networkConnection.Send(message);
            }
        }

        //Clear messages every time to ensure that only real-time updates are sent along.
        foreach (KeyValuePair<ulong, NetworkConnection> connectedUser in VTSNetworkManager.Instance().GetConnectedUsers()) {
            // The clearing runs once per connected user, the first pass emptying every dictionary;
            // with no connected users nothing is cleared and the positions wait for the next call.
            foreach (KeyValuePair<ulong,Dictionary<int,VNetItemPositionState>> cosmeticChanges in positionUpdatesFromClients_HOST) {
                cosmeticChanges.Value.Clear();
            }
        }
    }

    private void ReceivedItemPositionUpdateFromHostOnClients(Message_ServerToClient_ItemPositionsUpdated receivedItemPositionUdpdateForAllClients) {
        // Walks the parallel lists by index; an owner with an empty list changes nothing.
        int userCount = receivedItemPositionUdpdateForAllClients.Users.Count;
        for (int n = 0; n < userCount; n++) {
            ulong otherClientSteamID = receivedItemPositionUdpdateForAllClients.Users[n];
            List<VNetItemPositionState> otherClientUpdatedItemPositions = receivedItemPositionUdpdateForAllClients.ItemPositions[n];
            for (int m = 0; m < otherClientUpdatedItemPositions.Count; m++) {
                VNetItemPositionState itemUpdate = otherClientUpdatedItemPositions[m];
                int itemID = itemUpdate.ItemID;
                string itemUpdateDictKey = $"{otherClientSteamID}_{itemID}";
                // Owner is stamped from the matching Users entry before the position is stored.
                itemUpdate.Owner = otherClientSteamID;
                positionUpdatesFromClients_CLIENT[itemUpdateDictKey] = itemUpdate;
                otherClientItemUpdated(itemUpdate);
            }
        }
    }

    //============ 
    public void ItemPositionUpdated_BecauseLoadedOrUnloaded(VNetItemMetadata updatedItem) {
        // Called by MessageHandler_ItemLoaded for each item in full lists and single updates,
        // loaded or unloaded, so the cache also keeps the position sent with an unload.
        string itemUpdateDictKey = $"{updatedItem.Owner}_{updatedItem.ItemID}";
        updatedItem.Position.Owner = updatedItem.Owner;
        positionUpdatesFromClients_CLIENT[itemUpdateDictKey] = updatedItem.Position;
        otherClientItemUpdated(updatedItem.Position);
    }

    private void otherClientItemUpdated(VNetItemPositionState itemUpdate) {
    }
    
    //============ Getters
    public VNetItemPositionState? GetPositionFor(VNetItemMetadata item) {
        // Uses the same key format as the cache; returns null when no position was ever stored for
        // that owner and item.
        string itemUpdateDictKey = $"{item.Owner}_{item.ItemID}";
        if (positionUpdatesFromClients_CLIENT.TryGetValue(itemUpdateDictKey, out VNetItemPositionState value)) {
            return value;
        }

        return null;
    }
}
