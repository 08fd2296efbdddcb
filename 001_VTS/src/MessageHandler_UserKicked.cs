using Mirror;
using UnityEngine;

/// <summary>
/// Server-side broadcast and client-side handling of a participant being kicked from the collab
/// session.
/// </summary>
public class MessageHandler_UserKicked : VNetSingletonMonoBehaviour<MessageHandler_UserKicked>
{
    public MultiplayerSetupWindow MultiplayerWindow;

    public struct Message_ServerToClient_UserKicked : NetworkMessage
    {
        public ulong KickedUser;
    }

    public override void RegisterHandlers()
    {
        NetworkClient.RegisterHandler<Message_ServerToClient_UserKicked>(ReceivedUserKickedMessage, true);
    }

    public override void UnregisterHandlers()
    {
        NetworkClient.UnregisterHandler<Message_ServerToClient_UserKicked>();
    }
    

    private void Awake()
    {
        InitVNetSingleton(this);
    }


    public void NotifyClientsUserKicked(ulong kickedUserID)
    {
        // A SteamID of 0 is treated as "no user". Only the server broadcasts.
        if (!kickedUserID.Equals(0) && NetworkServer.active)
        {
            NetworkServer.SendToAll(new Message_ServerToClient_UserKicked()
            {
                KickedUser = kickedUserID,
            });
        }
    }


    private void ReceivedUserKickedMessage(Message_ServerToClient_UserKicked removedParticipantMessage)
    {
        //Receive on members two scenarios:
        // Me getting kicked by the host, or another member being kicked.

        //If I'm the one getting kicked, exit the previous collab session.

        //Otherwise, just remove the user from the collaborator list.

        ulong mySteamID = SteamID;
        // The host's own ID is read here so that the host entry is never removed from the
        // participant UI.
        ulong hostSteamID = SingletonMonoBehaviour<CollabState>.Instance().GetHost().GetSteamID();
        ulong kickedUser = removedParticipantMessage.KickedUser;

        bool isMe = mySteamID.Equals(kickedUser);

        UnityEngine.Debug.Log($"{LOG_TAG} Collab participant kicked: {kickedUser}");

        // Other members are removed from the local lists; neither this client nor the host is
        // removed here.
        if (!isMe && !hostSteamID.Equals(kickedUser))
        {
            //Remove the user from the UI instance I have
            foreach (var uiEntry in SingletonMonoBehaviour<CollabState>.Instance().GetParticipantUIEntries())
            {
                uiEntry.RemoveIfUserWithThisSteamID(kickedUser);
            }

            SingletonMonoBehaviour<CollabControlWindow>.Instance().UserKicked(kickedUser);
        }

        // Only the kicked client leaves the session. Everyone else stays connected.
        if (isMe)
        {
            //Me getting kicked
            MultiplayerWindow.StopCollabNowAndExit();
        }
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            //Register handlers that only apply to the client
            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            //Unregister handlers that only apply to the client
            UnregisterHandlers();
        }
    }
}
