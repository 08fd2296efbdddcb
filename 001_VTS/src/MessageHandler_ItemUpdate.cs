using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
/// <summary>
/// Host side relays shared assets. Clients report finished uploads, the host records them, and a
/// repeating loop sends each joined client the listings it has not been sent yet, at most five per
/// message.
/// </summary>
public class MessageHandler_ItemUpdate : VNetSingletonMonoBehaviour<MessageHandler_ItemUpdate>
{
    // Host state:
    // Contains assets received from all clients in the current session.
    private static List<VNetAssetShareResult> hostReceivedAssets = new List<VNetAssetShareResult>();
    // Contains state used for the automatic distribution of item data to all clients.
    private static Dictionary<ulong, List<VNetAssetShareResult>> hostAssetInfoDistributionState = new Dictionary<ulong, List<VNetAssetShareResult>>();
    /// <summary>
    /// Static and assigned only in Start, so the static GetItemsSharedWithinThisSessionBy throws a
    /// NullReferenceException if it is called before Start has run.
    /// </summary>
    private static CollabState collabState = null;

    // Client and server messages:
    public struct Message_ClientToServer_SharedAsset : NetworkMessage
    {
        public VNetAssetShareResult SharedAsset;
    }

    public struct Message_ServerToClient_NewAssetInfoForClient : NetworkMessage
    {
        public List<VNetAssetShareResult> SharedAssets;
    }

    // Sent only to the client that shared the asset.
    public struct Message_ServerToClient_ReceivedSharedAsset : NetworkMessage
    {
        public String SharedAssetID;
        public byte[] SessionID;
    }

    // Handler registration:
    public override void RegisterHandlers()
    {
        NetworkServer.RegisterHandler<Message_ClientToServer_SharedAsset>(ReceivedNewSharedAssetFromClient);
        NetworkClient.RegisterHandler<Message_ServerToClient_ReceivedSharedAsset>(ServerConfirmedSharedAsset);
        NetworkClient.RegisterHandler<Message_ServerToClient_NewAssetInfoForClient>(ReceivedNewAssetInfoFromServer);
    }

    // Handler unregistration:
    public override void UnregisterHandlers()
    {
        NetworkServer.UnregisterHandler<Message_ClientToServer_SharedAsset>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_ReceivedSharedAsset>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_NewAssetInfoForClient>();
    }

    // Monobehaviour functions:
    void Awake()
    {
        InitVNetSingleton(this);
    }

    void Start()
    {
        collabState = CollabState.Instance();
    }

    // Non-message callbacks:

    // Called by VNetModelUploadDownload after the model upload is finished.
    // Message is only sent from clients to the server.
    public bool NotifyServerAssetUploaded(VNetAssetShareResult uploadedAsset)
    {
        bool anyMessageSent = false;

        if (uploadedAsset != null)
        {
            Message_ClientToServer_SharedAsset msg = new Message_ClientToServer_SharedAsset()
            {
                SharedAsset = uploadedAsset
            };

            // Returns false when no session is active or the client is not connected, so the
            // caller can tell that the host never heard of the upload.
            if (NetworkClient.connection != null && NetworkClient.active && NetworkClient.isConnected && collabState.IsActive())
            {
                NetworkClient.Send(msg);
                anyMessageSent = true;
            }
        }

        return anyMessageSent;
    }

    // Message 1 receipt:
    void ReceivedNewSharedAssetFromClient(NetworkConnection client, Message_ClientToServer_SharedAsset asset)
    {
        // Only items owned by the sending client are accepted.
        if (asset.SharedAsset == null || client == null)
        {
            return;
        }
        ulong steamIDForClient = VNetHelper.GetSteamIDForConnectionOnServer(client);
        // For an unsigned ID, "<= 0" only matches 0. The owner check drops any asset that names a
        // different owner than the sending connection.
        if (steamIDForClient <= 0 || asset.SharedAsset.Owner != steamIDForClient)
        {
            return;
        }

        // Message for sharing this item.
        if (asset.SharedAsset != null)
        {
            // Every accepted message appends. The list is only emptied when this side leaves or
            // closes the server.
            hostReceivedAssets.Add(asset.SharedAsset);
            VNetAssetDeleter.RegisterForDeletionAfterSession(asset.SharedAsset);
        }

        // Send a message to this client only, saying their file was successfully received and will be shared with others. This is to notify the client that their upload was successful.
        if (NetworkServer.active && asset.SharedAsset != null && client != null && asset.SharedAsset.AssetID != null && asset.SharedAsset.SessionID != null)
        {
            // A confirmation is only sent when both AssetID and SessionID are set, so the client
            // may never get one for an asset that lacks either.
            Message_ServerToClient_ReceivedSharedAsset msg = new Message_ServerToClient_ReceivedSharedAsset()
            {
                SharedAssetID = asset.SharedAsset.AssetID,
                SessionID = asset.SharedAsset.SessionID
            };

            client.Send(msg);
        }
    }

    // Message 2 receipt:
    void ServerConfirmedSharedAsset(Message_ServerToClient_ReceivedSharedAsset asset)
    {
        VNetLocalItemState.Instance().ServerResponseReceivedAsset(asset.SharedAssetID, asset.SessionID);
    }

    // Message 3 receipt:
    void ReceivedNewAssetInfoFromServer(Message_ServerToClient_NewAssetInfoForClient newSharedAssetMessage)
    {
        // Fill our local collection of new unknown assets.
        if (newSharedAssetMessage.SharedAssets != null)
        {
            foreach (VNetAssetShareResult assetShareResult in newSharedAssetMessage.SharedAssets)
            {
                VNetLocalItemState.Instance().ReceivedUploadedItemInfo(assetShareResult);
            }
        }
    }

    // Loop that distributes info on new shared items.
    void itemInfoDistributionLoop()
    {
        if (!collabState.IsActive() || !NetworkServer.active)
        {
            return;
        }

        // All the assets that need to be sent to be downloaded, by each client joined.
        // Assuming MAXIMUM_DOWNLOADS_IN_SINGLE_LISTING_MESSAGE is 5:
        // CLIENT STEAM ID => LIST OF ASSETS titled [1, 2, 3, 4, 5]
        Dictionary<ulong, List<VNetAssetShareResult>> newAssetsToBeDistributed = new Dictionary<ulong, List<VNetAssetShareResult>>();
        foreach (KeyValuePair<ulong, List<VNetAssetShareResult>> kvp in hostAssetInfoDistributionState)
        {
            ulong steamIDForClient = kvp.Key;
            // A skipped client's sent list is left unchanged, so once sharing is allowed it
            // receives everything it missed.
            if(!MessageHandler_ModelSharing.HasSteamIDAllowedModelSharing_HostOnly(steamIDForClient)) continue;
            // With five per message and a 0.333 s interval, 12 pending assets reach a client as 5,
            // 5 and 2 over three ticks. Except also drops repeated entries, because it returns
            // distinct elements.
            const int MAXIMUM_DOWNLOADS_IN_SINGLE_LISTING_MESSAGE = 5;
            // Calculate remaining assets to send to this client:
            IEnumerable<VNetAssetShareResult> assetsToSend = hostReceivedAssets
                .Except(kvp.Value)
                .Where((asset) =>
                {
                    // Exclude own assets.
                    return asset.Owner != steamIDForClient;
                })
                .Take(MAXIMUM_DOWNLOADS_IN_SINGLE_LISTING_MESSAGE);
            // Nothing left to send.
            if (assetsToSend == null || assetsToSend.Count() <= 0) continue;
            // ToList fixes the selection now. The lazy query reads kvp.Value, which is appended to
            // further down.
            newAssetsToBeDistributed.Add(steamIDForClient, assetsToSend.ToList());
        }

        if (newAssetsToBeDistributed.Count > 0)
        {
            VTSNetworkManager networkManager = VTSNetworkManager.Instance();
            // Send each download listing
            foreach (KeyValuePair<ulong, List<VNetAssetShareResult>> kvp in newAssetsToBeDistributed)
            {
                ulong steamIDForClient = kvp.Key;
                List<VNetAssetShareResult> assetsToSend = kvp.Value;
                NetworkConnection conn = networkManager.GetConnectionForSteamID(steamIDForClient);
                // If there is no authenticated connection, the sent list is not advanced, so the
                // same assets are picked again on the next tick.
                if (conn != null && conn.isAuthenticated && assetsToSend != null && assetsToSend.Count > 0)
                {
                    // Add to the asset distribution state.
                    hostAssetInfoDistributionState[steamIDForClient].AddRange(assetsToSend);
                    // Asset share message.
                    Message_ServerToClient_NewAssetInfoForClient msg = new Message_ServerToClient_NewAssetInfoForClient()
                    {
                        SharedAssets = assetsToSend
                    };
                    conn.Send(msg);
                }
            }
        }
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            RegisterHandlers();

            // The loop runs on every client but returns at once unless this side is the server.
            // The first run is after 1 s, then it repeats every 0.333 s.
            InvokeRepeating(nameof(itemInfoDistributionLoop), 1f, 0.333f);
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            CancelInvoke(nameof(itemInfoDistributionLoop));

            hostReceivedAssets.Clear();
            hostAssetInfoDistributionState.Clear();

            UnregisterHandlers();
        }
        else if (networkEvent == NetworkEventType.AClientJoined)
        {
            NetworkEventData_ParticipantJoinedLeft networkEventData_ParticipantJoinedLeft = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
            // Removing first keeps Add from throwing on a rejoining ID. A rejoining client starts
            // with an empty list and is sent every asset again.
            hostAssetInfoDistributionState.Remove(networkEventData_ParticipantJoinedLeft.SteamID);
            // This list will contain information about which assets the joined client knows. New assets will be automatically sent when they become available.
            hostAssetInfoDistributionState.Add(networkEventData_ParticipantJoinedLeft.SteamID, new List<VNetAssetShareResult>());
        }
        else if (networkEvent == NetworkEventType.YouClosedAServer)
        {
            hostReceivedAssets.Clear();
            hostAssetInfoDistributionState.Clear();
        }
    }

    // Return a list of item IDs shared by the given user during the current session.
    public static List<string> GetItemsSharedWithinThisSessionBy(ulong steamID)
    {
        List<string> witness = new List<string>();
        // Outside an active hosted session this returns an empty list. An asset received twice
        // yields its ID twice.
        if (collabState.IsActive() && collabState.ThisUserIsHost() && NetworkServer.active)
        {
            foreach (VNetAssetShareResult shareResult in hostReceivedAssets)
            {
                if (shareResult != null && shareResult.Owner.Equals(steamID))
                {
                    witness.Add(shareResult.AssetID);
                }
            }
        }
        return witness;
    }
}
