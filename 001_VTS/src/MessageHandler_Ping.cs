/*
 * Collects each collab participant's round-trip ping and asset upload/download state on the server
 * and rebroadcasts the whole table to every client. On joining as a client, NetworkEventCallback
 * registers both message handlers and starts distributePingLoop on a repeating timer. On each tick
 * a connected client sends its own Message_ClientToServer_Ping, and an instance that is also the
 * server broadcasts a Message_ServerToClient_Ping built from the four per-participant
 * dictionaries. ReceivedPingFromClient fills those dictionaries on the server, and
 * ReceivedPingsFromServer pushes each row into CollabState and CollabControlWindow on every
 * client. Leaving stops the timer and the handlers, and a departing client's records are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class MessageHandler_Ping : VNetSingletonMonoBehaviour<MessageHandler_Ping>
{
    /// <summary>
    /// Mirrors participantPings.Count after every server-side update or removal. It is serialized
    /// so it can be watched in the Inspector.
    /// </summary>
    [SerializeField]
    private int participantPingCounter = 0;

    //States to retain on the client
    private Dictionary<ulong, int> participantPings = new();

    /// <summary>
    /// Holds the last upload/download state byte reported by each participant, keyed by the same
    /// steam ID as participantPings. Like the ping records and the two progress dictionaries, it is
    /// written only by ReceivedPingFromClient on the server and cleared per participant when
    /// AClientLeft arrives.
    /// </summary>
    private Dictionary<ulong, byte> participantUploadDownloadStates = new();

    /// <summary>
    /// Holds the largest current upload per participant, or null when that client reported no valid
    /// upload.
    /// </summary>
    private Dictionary<ulong, VNetAssetUploadDownloadProgress>
        participantUploadProgressDetails = new();

    private Dictionary<ulong, VNetAssetUploadDownloadProgress>
        participantDownloadProgressDetails = new();

    /// <summary>
    /// Both collab references are assigned in Start only when PlatformHelper.IsDesktop is true, and
    /// otherwise stay null.
    /// </summary>
    private CollabState collabState;
    private CollabControlWindow collabControlWindow;

    #region Network messages

    //All messages must be dumb data only - no functionality, only serializable types.

    public struct Message_ClientToServer_Ping : NetworkMessage
    {
        /// <summary>
        /// The client's measured client-server-client ping in milliseconds.
        /// </summary>
        public int Ping;
        public byte UploadDownloadState;
        public VNetAssetUploadDownloadProgress UploadStateDetails;  //For when UploadDownloadState is Uploading or UploadingAndDownloading
        public VNetAssetUploadDownloadProgress DownloadStateDetails;  //For when UploadDownloadState is Downloading or UploadingAndDownloading
    };
    public struct Message_ServerToClient_Ping : NetworkMessage
    {
        /// <summary>
        /// All six lists are read by index, so entry i of each list is taken to describe
        /// PlayerIDs[i]. ReceivedPingsFromServer requires Ping and UploadDownloadState to match
        /// PlayerIDs in length, and it skips nicknames when their count differs.
        /// </summary>
        public List<ulong> PlayerIDs;
        public List<string> Nicknames;
        public List<int> Ping;
        public List<byte> UploadDownloadState;  //See VNetUserAssetUploadDownloadState
        public List<VNetAssetUploadDownloadProgress> UploadStateDetails; //For when UploadDownloadState is Uploading or UploadingAndDownloading
        public List<VNetAssetUploadDownloadProgress> DownloadStateDetails; //For when UploadDownloadState is Downloading or UploadingAndDownloading
    };

    #endregion

    #region Message handling

    /// <summary>
    /// Called from NetworkEventCallback on YouJoinedAsClient, so the handlers exist only while in a
    /// collab. The server handler only receives messages when this instance is also running a
    /// server.
    /// </summary>
    public override void RegisterHandlers()
    {
        //Let server get Message_ClientToServer_Ping messages
        NetworkServer.RegisterHandler<Message_ClientToServer_Ping>(ReceivedPingFromClient);

        //Let clients get Message_ServerToClient_Ping messages
        NetworkClient.RegisterHandler<Message_ServerToClient_Ping>(ReceivedPingsFromServer);
    }
    public override void UnregisterHandlers()
    {
        //Let server get Message_ClientToServer_Ping messages
        NetworkServer.UnregisterHandler<Message_ClientToServer_Ping>();

        //Let clients get Message_ServerToClient_Ping messages
        NetworkClient.UnregisterHandler<Message_ServerToClient_Ping>();
    }
    void Awake()
    {
        base.InitVNetSingleton(this);
    }
    void Start()
    {
        // On non-desktop platforms the collab references are never set.
        if (PlatformHelper.IsDesktop)
        {
            collabState = SingletonMonoBehaviour<CollabState>.Instance();
            collabControlWindow = SingletonMonoBehaviour<CollabControlWindow>.Instance();
        }
    }

    /// <summary>
    /// Runs one ping exchange immediately, outside the repeating timer, but only while the collab
    /// is active.
    /// </summary>
    public void ForcePingNow()
    {
        if (collabState.IsActive())
        {
            distributePingLoop();
        }
    }
    /// <summary>
    /// Called by InvokeRepeating every 0.73 s after joining, and by ForcePingNow. On a host both
    /// branches run in the same tick: the host sends its own report as a client message and also
    /// broadcasts the table collected so far.
    /// </summary>
    private void distributePingLoop()
    {
        if (VNetHelper.IsThisClientConnectedAndAuthenticated())
        {
            int ping = VNetHelper.PingMilliseconds_ClientServerClient();

            var assetUploadDownloadState = VNetShare.CurrentUploadDownloadStateForThisUser();
            // true asks for the biggest upload and false for the biggest download; an invalid
            // result is sent as null.
            var uploadClaxon = VNetShare.GetBiggestUploadOrDownloadForThisUser(true);
            var downloadClaxon = VNetShare.GetBiggestUploadOrDownloadForThisUser(false);

            NetworkClient.Send<Message_ClientToServer_Ping>(
                new Message_ClientToServer_Ping
                {
                    Ping = ping,
                    UploadDownloadState = (byte)assetUploadDownloadState,
                    UploadStateDetails = uploadClaxon.IsValid ? uploadClaxon : null,
                    DownloadStateDetails = downloadClaxon.IsValid ? downloadClaxon : null
                });
        }

        // Only the server fills the participant dictionaries, so only the server broadcasts them.
        if (NetworkServer.active)
        {
            // The third argument makes Mirror send only to ready connections. Each list comes from
            // enumerating a separate dictionary, and receivers pair the lists purely by index.
            NetworkServer.SendToAll(new Message_ServerToClient_Ping
            {
                Nicknames = getNicknames(participantPings.Keys.ToList()),
                PlayerIDs = participantPings.Keys.ToList(),
                Ping = participantPings.Values.ToList(),
                UploadDownloadState = participantUploadDownloadStates.Values.ToList(),
                UploadStateDetails = participantUploadProgressDetails.Values.ToList(),
                DownloadStateDetails = participantDownloadProgressDetails.Values.ToList()
            }, Channels.Reliable, true);
        }
    }
    /// <summary>
    /// Looks up one nickname per ID in input order, so the result lines up with the ID list. A null
    /// list yields an empty list, which ReceivedPingsFromServer ignores because its count no longer
    /// matches.
    /// </summary>
    private List<string> getNicknames(List<ulong> steamIDs)
    {
        List<string> updatedNicknames = new List<string>();
        if (steamIDs != null)
        {
            foreach (ulong steamID in steamIDs)
            {
                updatedNicknames.Add(SteamNameDatabase.GetNicknameForSteamID(steamID));
            }
        }
        return updatedNicknames;
    }

    void ReceivedPingFromClient(
        Mirror.NetworkConnection client,
        Message_ClientToServer_Ping ping)
    {
        // Reports whose connection maps to 0 are ignored. Otherwise every field overwrites the
        // previous record for that ID, so the dictionaries hold only each participant's latest
        // report.
        ulong steamID = VNetHelper.GetSteamIDForConnectionOnServer(client);

        //Whenever a client reports a ping update, update all host's records for that client
        if (steamID > 0)
        {
            participantPings[steamID] = ping.Ping;
            participantUploadDownloadStates[steamID] = ping.UploadDownloadState;
            participantUploadProgressDetails[steamID] = ping.UploadStateDetails;
            participantDownloadProgressDetails[steamID] = ping.DownloadStateDetails;
        }

        //Wire to HUD
        participantPingCounter = participantPings.Count;
    }

    /// <summary>
    /// Runs on every client, the host's own client included, each time the server broadcasts.
    /// </summary>
    void ReceivedPingsFromServer(Message_ServerToClient_Ping allPingsMessage)
    {
        // The Ping and state lists must be present and match PlayerIDs in length; if not, the
        // whole message is ignored.
        if (allPingsMessage.Ping != null
            && allPingsMessage.PlayerIDs != null
            && allPingsMessage.Ping.Count == allPingsMessage.PlayerIDs.Count
            && allPingsMessage.UploadDownloadState != null
            && allPingsMessage.UploadDownloadState.Count == allPingsMessage.PlayerIDs.Count)
        {
            for (int iPingerID = 0;
                 iPingerID < allPingsMessage.PlayerIDs.Count;
                 iPingerID++)
            {
                ulong steamIDForPing = allPingsMessage.PlayerIDs[iPingerID];
                collabState.SetPing(
                    steamIDForPing,
                    allPingsMessage.Ping[iPingerID]);

                collabControlWindow.SetPing(
                    steamIDForPing,
                    allPingsMessage.Ping[iPingerID]);

                //The nickname for the client at iPingerID may have changed - make sure we update it
                if (allPingsMessage.Nicknames != null
                    && allPingsMessage.Nicknames.Count == allPingsMessage.PlayerIDs.Count)
                {
                    SteamNameDatabase.RegisterKnownNickname(steamIDForPing, allPingsMessage.Nicknames[iPingerID]);
                    collabControlWindow.SetName(steamIDForPing, allPingsMessage.Nicknames[iPingerID]);
                }

                // The byte is clamped to 0..3 before the enum cast, so an out-of-range value such
                // as 7 is treated as 3.
                VNetUserAssetUploadDownloadState uploadDownloadState
                    = (VNetUserAssetUploadDownloadState)(byte)
                        ((int)allPingsMessage.UploadDownloadState[iPingerID]).ClampBetween(0, 3);

                // bSending is true only for UploadingAndDownloading. Uploading covers Uploading
                // and UploadingAndDownloading, and downloading covers Downloading and
                // UploadingAndDownloading.
                bool bSending = uploadDownloadState == VNetUserAssetUploadDownloadState.UploadingAndDownloading;
                bool bUploading = uploadDownloadState == VNetUserAssetUploadDownloadState.UploadingAndDownloading ||
                                  uploadDownloadState == VNetUserAssetUploadDownloadState.Uploading;
                bool bDownloading = bSending || uploadDownloadState == VNetUserAssetUploadDownloadState.Downloading;

                // Either entry may be null when that participant reported no valid transfer.
                VNetAssetUploadDownloadProgress uploadProgress = allPingsMessage.UploadStateDetails[iPingerID];
                VNetAssetUploadDownloadProgress downloadProgress = allPingsMessage.DownloadStateDetails[iPingerID];

                collabState.SetUploadingDownloading(steamIDForPing, bUploading, bDownloading);
                collabControlWindow.SetUploadingDownloading(steamIDForPing, bUploading, bDownloading, uploadProgress, downloadProgress);

                //We received a message about this participant, that means their data is flowing normally.
                CollabParticipant updatedPingParticipant = SingletonMonoBehaviour<CollabState>.Instance().GetParticipantBySteamID(steamIDForPing);
                // Only participants that CollabState knows and currently marks as not connected
                // trigger NotifyConnected; unknown IDs are passed over.
                if (updatedPingParticipant != null && !updatedPingParticipant.IsConnected())
                {
                    VTSNetworkManager.Instance().NotifyConnected(steamIDForPing);
                }
            }
        }
    }

    public override void NetworkEventCallback(
        NetworkEventType networkEvent,
        NetworkEventData networkEventData)
    {
        //This just handles services that only start while in a collab
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            RegisterHandlers();
            // The first tick comes after 1 s, then one every 0.73 s until YouLeftAsClient cancels
            // the timer.
            InvokeRepeating(nameof(distributePingLoop), 1f, 0.73f);
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            UnregisterHandlers();
            CancelInvoke(nameof(distributePingLoop));
        }
        else if (networkEvent == NetworkEventType.AClientLeft)
        {
            // The leaving participant's SteamID is removed from all four dictionaries, so the next
            // broadcast no longer lists them.
            var participantData = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
            if (participantPings.ContainsKey(participantData.SteamID))
            {
                participantPings.Remove(participantData.SteamID);
            }
            if (participantUploadDownloadStates.ContainsKey(participantData.SteamID))
            {
                participantUploadDownloadStates.Remove(participantData.SteamID);
            }
            if (participantUploadProgressDetails.ContainsKey(participantData.SteamID))
            {
                participantUploadProgressDetails.Remove(participantData.SteamID);
            }
            if (participantDownloadProgressDetails.ContainsKey(participantData.SteamID))
            {
                participantDownloadProgressDetails.Remove(participantData.SteamID);
            }

            //Wire to HUD
            participantPingCounter = participantPings.Count;
        }
    }


    #endregion
}
