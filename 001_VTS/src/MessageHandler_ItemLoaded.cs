/*
 * Keeps every participant of a networked session informed about which scene items each of the
 * others has loaded, and relays delete requests for borrowed items back to their owners. On a
 * client, StartSendingItemLoadStates sends the whole scene once, after which ItemChangeEvent
 * queues additions that Update sends after a short delay and sends removals directly. The host
 * keeps one list per Steam ID, replaces it on each initial message, patches it on single updates
 * and rebroadcasts both kinds to all clients. Clients mirror those lists for everyone but
 * themselves and hand each item's position to MessageHandler_ItemPosition, which in turn calls
 * back to refresh the host's stored positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class MessageHandler_ItemLoaded : VNetSingletonMonoBehaviour<MessageHandler_ItemLoaded> {
    /// <summary>
    /// Minimum age in seconds a newly added item must reach before Update sends its load message;
    /// an item aged 0.05 s keeps waiting, one aged 0.12 s is sent on that frame.
    /// </summary>
    public const float LOAD_SEND_DELAY_SECONDS = 0.1f;

    //============ Messages
    public struct Message_ClientToServer_ItemLoadUpdate : NetworkMessage {
        /// <summary>
        /// True for the full scene list sent once after joining, which makes the host replace the
        /// sender's whole list; false for a single add or remove, which the host applies to the
        /// existing list.
        /// </summary>
        public bool Initial;
        /// <summary>
        /// For non-initial messages sendItemUpdate puts exactly one item here, but the host loops
        /// over all of them.
        /// </summary>
        public List<VNetItemMetadata> Items;
    }
    public struct Message_ServerToClient_SingleItemLoadUpdate : NetworkMessage {
        public VNetItemMetadata Item;
    }
    public struct Message_ServerToClient_FullParticipantItemStateUpdate : NetworkMessage {
        /// <summary>
        /// Steam ID of the participant whose complete item list this is; receivers skip it when it
        /// is their own.
        /// </summary>
        public ulong Owner;
        public List<VNetItemMetadata> Items;
    }

    public struct Message_ClientToServer_RemoveItem : NetworkMessage {
        /// <summary>
        /// Steam ID of the participant whose scene holds the item; only that participant's client
        /// removes it.
        /// </summary>
        public ulong Owner;
        /// <summary>
        /// Negative IDs are rejected by both the host and the client handlers.
        /// </summary>
        public int VNetItemID;
    }
    public struct Message_ServerToClient_RemoveItem : NetworkMessage {
        public ulong Owner;
        public int VNetItemID;
    }

    //============ Member vars
    private static CollabState collabState;
    private static MessageHandler_ItemPosition itemPositionHandler;
    
    /// <summary>
    /// Items added after the initial state was sent, keyed by VNet item ID, waiting until they are
    /// older than LOAD_SEND_DELAY_SECONDS; cleared on leaving.
    /// </summary>
    private Dictionary<int, SceneItem> outstandingItemLoads = new Dictionary<int, SceneItem>();
    
    /// <summary>
    /// Flattened copy of hostLoadedItems, rebuilt after each host-side change; it is serialized so
    /// Unity shows it in the Inspector, and nothing in this class reads it.
    /// </summary>
    [SerializeField] private List<VNetItemMetadata> hostLoadedItemsList_LIST = new List<VNetItemMetadata>();
    /// <summary>
    /// Host side: item list per participant Steam ID, created by that participant's initial message
    /// and patched by its single updates.
    /// </summary>
    private Dictionary<ulong, List<VNetItemMetadata>> hostLoadedItems = new Dictionary<ulong, List<VNetItemMetadata>>();
    
    /// <summary>
    /// Flattened view of clientLoadedItems, returned by GetAllItemsCurrentlyLoadedByOtherClients.
    /// </summary>
    [SerializeField] private List<VNetItemMetadata> clientLoadedItemsList_LIST = new List<VNetItemMetadata>();
    /// <summary>
    /// Client side: item lists of other participants by Steam ID; an entry exists only once a full
    /// state for that user arrived, and single updates for users without an entry are dropped.
    /// </summary>
    private Dictionary<ulong, List<VNetItemMetadata>> clientLoadedItems = new Dictionary<ulong, List<VNetItemMetadata>>();

    /// <summary>
    /// Set once the initial scene list is sent; until then added items are not queued, because the
    /// initial scan of the scene will include them.
    /// </summary>
    private bool sentInitialState = false;
    /// <summary>
    /// Set by YouJoinedAsClient; StartSendingItemLoadStates and Update do nothing while it is
    /// false.
    /// </summary>
    private bool joined = false;

    //============ Init
    public override void RegisterHandlers() {
        NetworkServer.RegisterHandler<Message_ClientToServer_ItemLoadUpdate>(ReceivedClientItemLoadStateUpdateOnHost);
        NetworkClient.RegisterHandler<Message_ServerToClient_FullParticipantItemStateUpdate>(ReceivedFullClientItemLoadStateOnClient);
        NetworkClient.RegisterHandler<Message_ServerToClient_SingleItemLoadUpdate>(ReceivedSingleItemLoadStateUpdateOnClient);

        NetworkServer.RegisterHandler<Message_ClientToServer_RemoveItem>(ReceivedItemDeleteRequestOnHost);
        NetworkClient.RegisterHandler<Message_ServerToClient_RemoveItem>(ReceivedItemDeleteRequestOnClient);
    }

    public override void UnregisterHandlers() {
        NetworkServer.UnregisterHandler<Message_ClientToServer_ItemLoadUpdate>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_FullParticipantItemStateUpdate>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_SingleItemLoadUpdate>();

        NetworkServer.UnregisterHandler<Message_ClientToServer_RemoveItem>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_RemoveItem>();
    }

    private void Awake() {
        InitVNetSingleton(this);
    }

    private void Start() {
        // Resolved in Start rather than Awake so the other singletons have already run their own
        // Awake.
        collabState = SingletonMonoBehaviour<CollabState>.Instance();
        itemPositionHandler = SingletonMonoBehaviour<MessageHandler_ItemPosition>.Instance();
    }

    private void Update() {
        if (!joined) {
            return;
        }

        if (sentInitialState && outstandingItemLoads.Count > 0) {
            //After receiving the initial load state, items loaded by the user are sent one-by-one upon load.
            //This means you have have a case where the load order is: [initial user items -> loaded item (adding immediately) -> rest of initial items]
            //To avoid this, we wait 0.1 seconds in case there happens to be an initial item list load that arrives after a stray load.
            //This should not have any tangible effect to the overall load speed.
            foreach (KeyValuePair<int, SceneItem> outstandingLoadState in outstandingItemLoads.ToList()) {
                // An item older than the delay is sent as loaded; it is removed from the queue
                // first so it is sent only once, and iterating over a ToList() copy allows
                // removing entries inside the loop.
                if (outstandingLoadState.Value.GetItemAgeSeconds() > LOAD_SEND_DELAY_SECONDS) {
                    outstandingItemLoads.Remove(outstandingLoadState.Key);
                    sendItemUpdate(outstandingLoadState.Value, true);
                }
            }
        }
    }

    //============ Item delete
    /**
     * VNet borrowed items need special handling if deleted.
     */
    public void SendDeleteItemRequestForClient(ItemMetadata itemInfoToDelete) {
        // A null item sends nothing.
        if (itemInfoToDelete == null) {
            return;
        }
        Debug.Log($"[VNet] Sending item delete request to host for borrowed item.");
        // The host relays this to all clients; only the client whose Steam ID equals Owner deletes
        // the item with that VNetItemID.
        NetworkClient.Send(new Message_ClientToServer_RemoveItem() {
            Owner = itemInfoToDelete.VNetOwner, 
            VNetItemID = itemInfoToDelete.VNetItemID
        });
    }

    //============ Item load messages
    public void StartSendingItemLoadStates() {
        // Runs at most once per session: it needs a joined, active client and no earlier initial
        // send; leaving resets sentInitialState so the next session sends again.
        if (joined && !sentInitialState && NetworkClient.active) {
            sentInitialState = true;
            var sceneItems = ItemController.Instance().GetAllItemsInScene();
            // A null scene list is treated as empty, so a message with zero items is still sent
            // and the host still creates this user's entry.
            sceneItems ??= new List<SceneItem>();

            Debug.Log($"{CollabState.DebugLogPrefix} Sending initial item load state to host. Loaded item count: {sceneItems.Count}");
            
            var message = new Message_ClientToServer_ItemLoadUpdate {
                Items = new List<VNetItemMetadata>(),
                Initial = true,
            };
            foreach (SceneItem item in sceneItems) {
                // Every item in the scene is reported as loaded.
                VNetItemMetadata itemInfo = vNetItemMessageFromItem(item, true);
                message.Items.Add(itemInfo);
            }
            NetworkClient.Send(message);
        }
    }

    /// <summary>
    /// Builds the wire description of one scene item; loaded tells receivers whether to append it
    /// or remove entries with its ItemID.
    /// </summary>
    private VNetItemMetadata vNetItemMessageFromItem(SceneItem itemInScene, bool loaded) {
        byte[] sessionID = collabState.GetSessionID();
        ItemMetadata itemInfo = itemInScene.ItemInfo;
        VNetAssetType itemType = itemInfo.GetVNetItemType();
        VNetItemPositionState itemPositionState = itemInScene.GetVNetPositionUpdate();

        string live2DRelPath = null;
        // Only models carry a Live2D path; for other items Live2DModelRel stays null.
        if (itemInScene.ItemInfo.IsModel) {
            //The string to the Live2D model is relative to the Live2D model's directory, so we need to serialize that.
            string live2DAbsPath = itemInScene.ItemInfo.VTubeJSONFullPath;
            string live2DDirAbsPath = System.IO.Path.GetDirectoryName(live2DAbsPath);

            if (itemInfo.IsVNetBorrowed) {
                //Borrowed item path is already a relative path.
                live2DRelPath = itemInfo.VTubeJSONFullPath;
            }
            else {
                //Local folder item.
                live2DRelPath = StringHelper.NormalizeSlashes(IOHelper.MakeRelativePath(live2DDirAbsPath, live2DAbsPath));
            }
        }

        // Owner is always the sender, while FileOwner names who holds the files: the lender for a
        // borrowed item, otherwise the sender.
        ulong fileOwner = itemInfo.IsVNetBorrowed ? itemInfo.VNetFileOwner : SteamID;
        return new VNetItemMetadata() {
            SessionID = sessionID,

            ItemFileName = itemInfo.ItemFileName,
            Live2DModelRel = live2DRelPath,
            ItemDisplayName = itemInfo.ItemName,
            Owner = SteamID,
            FileOwner = fileOwner,
            
            AssetType = itemType,
            ItemID = itemInfo.VNetItemID,

            Loaded = loaded,
            Order = itemInfo.Order,
            Censor = itemInfo.IsCensored,
            FPS = itemInfo.FPS, //Optional


            Position = itemPositionState
        };
    }
    
    //============ Message received

    //ON HOST:
    private void ReceivedClientItemLoadStateUpdateOnHost(NetworkConnection client, Message_ClientToServer_ItemLoadUpdate itemLoadMessageFromClient) {
        // Ignores messages when no server is running or the connection is not authenticated; a
        // null connection counts as unauthenticated.
        if (!(client?.isAuthenticated ?? false) || !NetworkServer.active) {
            return;
        }

        // The sender is identified by its connection, not by the Owner fields inside the items.
        ulong steamID = VNetHelper.GetSteamIDForConnectionOnServer(client);
        if (itemLoadMessageFromClient.Initial) {
            // Remove before Add replaces any earlier list for this sender, since Dictionary.Add
            // throws on an existing key.
            hostLoadedItems.Remove(steamID);
            hostLoadedItems.Add(steamID, itemLoadMessageFromClient.Items);

            //Send initial/full item load update for this client to all other clients.
            var message = new Message_ServerToClient_FullParticipantItemStateUpdate() {
                Owner = steamID,
                Items = itemLoadMessageFromClient.Items
            };
            // SendToAll includes the sender; its own client drops the message because Owner is
            // itself.
            NetworkServer.SendToAll(message);

            //Send existing client items to the new client.
            foreach (KeyValuePair<ulong, List<VNetItemMetadata>> kvp in hostLoadedItems.Where(x=>x.Key != steamID)) {
                message = new Message_ServerToClient_FullParticipantItemStateUpdate() {
                    Owner = kvp.Key,
                    Items = kvp.Value
                };
                client.Send(message);
            }
        }
        else { //Single item load update
            foreach (VNetItemMetadata updatedItem in itemLoadMessageFromClient.Items) {
                if (updatedItem.Loaded) {
                    // Indexing relies on this sender's initial message having created its list; a
                    // load appends without checking for an entry with the same ItemID, while an
                    // unload removes every entry with that ItemID.
                    hostLoadedItems[steamID].Add(updatedItem);
                }
                else {
                    hostLoadedItems[steamID].RemoveAll(x => x.ItemID == updatedItem.ItemID);
                }
                
                //Send update to all other clients.
                var message = new Message_ServerToClient_SingleItemLoadUpdate() {
                    Item = updatedItem
                };
                // Each item goes out as its own message to every client, including the sender,
                // whose handler ignores it.
                NetworkServer.SendToAll(message);
            }
        }

        // Rebuilt after both branches so the Inspector copy matches hostLoadedItems.
        hostLoadedItemsList_LIST = hostLoadedItems.Values.SelectMany(x => x).ToList();
    }

    //ON CLIENT:
    private void ReceivedFullClientItemLoadStateOnClient(
            Message_ServerToClient_FullParticipantItemStateUpdate allLoadedItemsForOneClient) {
        ulong otherUserSteamID = allLoadedItemsForOneClient.Owner;
        // The local user's own list is skipped, since the local scene already holds those items.
        if (collabState.IsMe(otherUserSteamID)) {
            return;
        }

        List<VNetItemMetadata> itemsLoadedForUserOnHost = allLoadedItemsForOneClient.Items ?? new List<VNetItemMetadata>();
        foreach (VNetItemMetadata item in itemsLoadedForUserOnHost) {
            // Each item's position is passed on before the list is stored, so the position handler
            // has an entry for every listed item.
            itemPositionHandler.ItemPositionUpdated_BecauseLoadedOrUnloaded(item);
        }

        // Replaces any previous list for this user.
        clientLoadedItems.Remove(otherUserSteamID);
        clientLoadedItems.Add(otherUserSteamID, itemsLoadedForUserOnHost);
        clientLoadedItemsList_LIST = clientLoadedItems.Values.SelectMany(x => x).ToList();
    }
    private void ReceivedSingleItemLoadStateUpdateOnClient(
        Message_ServerToClient_SingleItemLoadUpdate changedItemMessage) {
        ulong otherUserSteamID = changedItemMessage.Item.Owner;
        if (collabState.IsMe(otherUserSteamID)) {
            return;
        }
        // Single updates for a user only apply once a full state for that user has arrived;
        // earlier ones are logged and dropped.
        if (!clientLoadedItems.ContainsKey(otherUserSteamID)) {
            Debug.Log($"{CollabState.DebugLogPrefix} Received item load message from Steam ID \"{otherUserSteamID}\" before fully joining the session. Ignoring.");
            return;
        }

        VNetItemMetadata updatedItem = changedItemMessage.Item;
        itemPositionHandler.ItemPositionUpdated_BecauseLoadedOrUnloaded(updatedItem);
        
        // Same rule as on the host: append on load, drop every entry with that ItemID on unload.
        if (updatedItem.Loaded) {
            clientLoadedItems[otherUserSteamID].Add(updatedItem);
        }
        else {
            clientLoadedItems[otherUserSteamID].RemoveAll(x => x.ItemID == updatedItem.ItemID);
        }

        clientLoadedItemsList_LIST = clientLoadedItems.Values.SelectMany(x => x).ToList();
    }

    //============ Item delete
    private void ReceivedItemDeleteRequestOnHost(
        NetworkConnection client, Message_ClientToServer_RemoveItem clientShouldRemoveItem) {
        
        // The request is relayed to every client after only checking for a non-zero owner and a
        // non-negative ID; the owner's own client does the removal.
        Debug.Log($"{CollabState.DebugLogPrefix} Received item delete request for item with VNet item ID {clientShouldRemoveItem.VNetItemID} and " +
                  $"Steam ID {clientShouldRemoveItem.Owner} on host. Passing on to clients.");
        if (clientShouldRemoveItem.Owner == 0 || clientShouldRemoveItem.VNetItemID < 0) {
            return;
        }
        
        var message = new Message_ServerToClient_RemoveItem {
            Owner = clientShouldRemoveItem.Owner,
            VNetItemID = clientShouldRemoveItem.VNetItemID
        };
        NetworkServer.SendToAll(message);
    }
    
    private void ReceivedItemDeleteRequestOnClient(Message_ServerToClient_RemoveItem clientShouldRemoveItem) {
        Debug.Log($"{CollabState.DebugLogPrefix} Received item delete request for item with VNet item ID {clientShouldRemoveItem.VNetItemID} and " +
                  $"Steam ID {clientShouldRemoveItem.Owner}.");
        ulong clientSteamIDForItemToRemove = clientShouldRemoveItem.Owner;
        // Acts only on the owning client: a zero owner, another user's ID or a negative item ID
        // returns without changes.
        if (clientSteamIDForItemToRemove == 0 || !collabState.IsMe(clientSteamIDForItemToRemove) || clientShouldRemoveItem.VNetItemID < 0) {
            return;
        }
        
        int vnetID = clientShouldRemoveItem.VNetItemID;

        List<SceneItem> itemsInScene = ItemController.Instance().GetAllItemsInScene();
        SceneItem itemToRemove = null;
        // Scans the whole scene without stopping at the first match, so with duplicate IDs the
        // last matching item is removed; with no match nothing happens.
        foreach (SceneItem itemInScene in itemsInScene) {
            if (itemInScene != null && itemInScene.ItemInfo.VNetItemID == vnetID) {
                itemToRemove = itemInScene;
            }
        }
        if (itemToRemove != null) {
            itemToRemove.RemoveItem(true, true, true, true);
        }
    }

    //============ Events
    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData) {
        // Handlers are registered only while joined as a client and are removed again on leaving.
        if (networkEvent == NetworkEventType.YouJoinedAsClient) {
            joined = true;
            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient) {
            joined = false;
            // Resetting sentInitialState lets the next join send a fresh initial list.
            sentInitialState = false;

            outstandingItemLoads.Clear();
            
            clientLoadedItems.Clear();
            clientLoadedItemsList_LIST.Clear();
            
            UnregisterHandlers();
        }
        else if (networkEvent == NetworkEventType.AClientLeft) {
            //On host
            var clientLeft = (NetworkEventData_ParticipantJoinedLeft) networkEventData;

            // A departed participant's items are dropped from both the host lists and the client
            // mirrors, so they also disappear from the getter.
            hostLoadedItems.Remove(clientLeft.SteamID);
            hostLoadedItemsList_LIST.RemoveAll(x => x.Owner == clientLeft.SteamID);
            
            clientLoadedItems.Remove(clientLeft.SteamID);
            clientLoadedItemsList_LIST.RemoveAll(x => x.Owner == clientLeft.SteamID);
        }
        else if (networkEvent == NetworkEventType.YouClosedAServer) {
            // Closing the server clears only host-side lists; the client mirrors are cleared by
            // YouLeftAsClient.
            hostLoadedItems.Clear();
            hostLoadedItemsList_LIST.Clear();
        }
    }
    
    //============ Item state updates
    public void ItemChangeEvent(SceneItem item, ItemController.ItemAction action) {
        // Nothing is reported for null items or item info, or when the platform is not desktop or
        // lacks Steam support.
        if (item == null || item.ItemInfo == null || !PlatformHelper.IsDesktop || !PlatformHelper.SupportsSteam) {
            return;
        }
        
        // Items for which IsAnyVNet is true are not reported.
        if (item.IsAnyVNet()) {
            return; //For now.
        }

        if (action == ItemController.ItemAction.Added) {
            // SetVNetID is called on every add, also before the initial send, so the initial list
            // carries the ID.
            item.ItemInfo.SetVNetID();
            if (sentInitialState) {
                // Queued by VNet ID; Dictionary.Add throws if that ID is already queued.
                outstandingItemLoads.Add(item.ItemInfo.VNetItemID, item);
            }
        }
        else if (action == ItemController.ItemAction.Removed) {
            //If removed before the outstanding load was sent, the user never actually sees — ignore this event.
            if (outstandingItemLoads.ContainsKey(item.ItemInfo.VNetItemID)) {
                outstandingItemLoads.Remove(item.ItemInfo.VNetItemID);
            }
            else if (sentInitialState) {
                //Standard remove case.
                sendItemUpdate(item, false);
            }
        }
    }

    private void sendItemUpdate(SceneItem item, bool added) {
        // Wraps one item in a non-initial message; added becomes Loaded, telling the host to
        // append the item or remove it by ItemID.
        VNetItemMetadata itemInfo = vNetItemMessageFromItem(item, added);

        var message = new Message_ClientToServer_ItemLoadUpdate {
            Initial = false, 
            Items = new List<VNetItemMetadata> {itemInfo}
        };
        NetworkClient.Send(message);
    }

    //============ 
    public void UpdateInitialPositionStateForLoadedItem(ulong owner, VNetItemPositionState newItemPositionState) {
        // Host side: called for every position a client sends; does nothing for owners without an
        // initial list yet.
        if (hostLoadedItems.Count == 0 || !hostLoadedItems.ContainsKey(owner)) {
            return;
        }
        // Despite its name, allItems holds the one stored item with this ItemID, or null;
        // overwriting its Position makes a client that joins later receive the latest position in
        // its full state.
        VNetItemMetadata allItems = hostLoadedItems[owner].FirstOrDefault(x => x.ItemID == newItemPositionState.ItemID);
        if (allItems != null) {
            allItems.Position = newItemPositionState;
        }
        hostLoadedItemsList_LIST = hostLoadedItems.Values.SelectMany(x => x).ToList();
    }
    
    //============ Getters
    public List<VNetItemMetadata> GetAllItemsCurrentlyLoadedByOtherClients() {
        // Returns the field itself, not a copy; since updates assign a new list to it, a reference
        // kept by a caller stops following later additions.
        return clientLoadedItemsList_LIST;
    }
}
