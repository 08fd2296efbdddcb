using Mirror;
using UnityEngine;

// a GameObject for Mirror to create and destroy when players connect and disconnect
public class CollabPlayerObject : NetworkBehaviour
{
	[SyncVar]
	[SerializeField]
	private ulong ownSteamID;
	
	public override void OnStartClient()
	{
		if( base.isServer )
		{
			// On the server, a remote player's connection address is parsed as its Steam ID. This
			// throws if the address is not numeric. The host's own object uses its own ID.
			ownSteamID = isLocalPlayer ? SingletonMonoBehaviour< CollabState >.Instance().GetOwnSteamID() : ulong.Parse( connectionToClient.address );
			
			// send the entire alive/dead list of users to just this one user when it first joins the server.
			// covers the edge case of user apparently connecting but not actually sending any data after connect to activate the server disconnect callback for this user
			// the user will appear in server user list, and appear connected, but will be dead and can't send data
			SingletonMonoBehaviour< MessageHandler_CollabParticipantUpdate >.Instance().SendCurrentlyInvitedUserListToClient( connectionToClient );
		}

		base.OnStartClient();
	}

	/// <summary>
	/// Runs for every player object that stops on this client, reporting its synced Steam ID as
	/// disconnected.
	/// </summary>
	public override void OnStopClient()
	{
		VTSNetworkManager.Instance().NotifyDisconnected( ownSteamID );
		base.OnStopClient();
	}
}
