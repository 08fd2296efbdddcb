/*
 * Gives a joining client the list of invited participants and drives what happens once their
 * details are loaded. The server sends CollabState's added SteamIDs to one ready, authenticated
 * connection. The client drops zero, its own and the host's IDs and asks SteamFriendSelector to
 * load the rest; userLoaded fills one UI entry per user and doneLoadingAllUsers runs at the end.
 * That final step either re-allows model sharing for a session already accepted, shows the join
 * prompt, or stops the collab. Handlers are registered on joining as a client and removed on
 * leaving.
 */
using Mirror;
using System.Collections.Generic;

public class MessageHandler_CollabParticipantUpdate : VNetSingletonMonoBehaviour<MessageHandler_CollabParticipantUpdate>
{
    public struct Message_ServerToClient_Participants : NetworkMessage
    {
        public List<ulong> PlayerIDs;
    }

    public MultiplayerSetupWindow MultiplayerWindow;

    public override void RegisterHandlers()
    {
        NetworkClient.RegisterHandler<Message_ServerToClient_Participants>(ReceivedParticipantUpdateFromServer);
    }

    public override void UnregisterHandlers()
    {
        NetworkClient.UnregisterHandler<Message_ServerToClient_Participants>();
    }

    private void Awake()
    {
        InitVNetSingleton(this);
    }

    public void SendCurrentlyInvitedUserListToClient(NetworkConnection clientConnection)
    {
        if (NetworkServer.active && clientConnection != null && clientConnection.isReady && clientConnection.isAuthenticated)
        {
            List<ulong> userIDs = CollabState.Instance().AddedSteamIDs();
            Message_ServerToClient_Participants sendMessage = new Message_ServerToClient_Participants()
            {
                PlayerIDs = userIDs
            };

            clientConnection.Send(sendMessage);
        }
    }

    private void ReceivedParticipantUpdateFromServer(Message_ServerToClient_Participants participantUpdateMessage)
    {
        ulong mySteamID   = SteamID;
        ulong myHostSteamID = CollabState.Instance().GetHostSteamID();

        List<ulong> playerIDs = new List<ulong>();
        // Add everyone except myself and the host
        if(!NetworkServer.active && participantUpdateMessage.PlayerIDs != null && participantUpdateMessage.PlayerIDs.Count > 0)
        {
            foreach(ulong playerID in participantUpdateMessage.PlayerIDs)
            {
                if (playerID > 0 && !playerID.Equals(mySteamID) && !playerID.Equals(myHostSteamID))
                {
                    playerIDs.Add(playerID);
                }
            }
        }

        foreach (ulong playerID in playerIDs)
        {
            UnityEngine.Debug.Log($"[VNet] Unknown additional participant. Loading details for Steam ID {playerID}");
        }

        // The query is started even when playerIDs is empty.
        SteamFriendSelector.Instance().QueryLastSessionUserInfo(doneLoadingAllUsers, playerIDs, false, userLoaded);
    }

    private void userLoaded(bool success, int userCounter, VTubeStudioSteamUser loadedUser)
    {
        UnityEngine.Debug.Log($"[VNet] Loaded details for Steam ID {loadedUser.SteamID}: {loadedUser.CurrentName}");
        // Example: the first loaded user arrives with counter 0 and fills
        // CollabParticipantUIEntries[2].
        userCounter += 2; // First one is host, second one me (Invited users start at 2)
        CollabState.Instance().CollabParticipantUIEntries[userCounter].SetInfoFromUser(loadedUser);
    }

    private void doneLoadingAllUsers(bool success)
    {
        // A session previously accepted skips the prompt and turns model sharing on directly.
        bool allowedToContinue = MessageHandler_ModelSharing.Instance().HaveWePreviouslyAllowedModelSharingForThisSession(CollabState.Instance().GetSessionID());
        bool fullyJoinedBefore = CollabState.Instance().GetUserFullyJoinedASessionBefore();

        if (allowedToContinue)
        {
            UnityEngine.Debug.Log("[VNet] Done getting all collab participant info. You joined this session before, so you will not be asked to allow model/item sharing again.");
            MessageHandler_ModelSharing.Instance().AllowModelSharing();
        }
        else
        {
            UnityEngine.Debug.Log("[VNet] Done getting all collab participant info. Asking user if model/items should be shared. If not, exit collab.");
            // The prompt is shown when the setup window is open or the user has never fully joined
            // a session; only when the window is hidden and a full join happened before does the
            // collab stop.
            if (MultiplayerSetupWindow.WindowActive() || !fullyJoinedBefore)
            {
                MultiplayerJoinInfo.Instance().ShowWindow();
            }
            else
            {
                UnityEngine.Debug.Log("[VNet] Done getting all collab participant info but VNet collab setup window is currently hidden and we never joined this collab before. Will not join collab.");
                MultiplayerWindow.StopCollabNowAndExit();
            }
        }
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
}
