/*
 * Parses chat input that starts with "/" into a command word and whitespace-separated arguments,
 * then runs it. VNetChatWindow calls ExecuteCommand first and posts text as chat only when it
 * returns false. Two case-insensitive commands exist: "disconnect <steamID>", host only, which
 * looks up the Mirror connection through VTSNetworkManager and disconnects it, and "leave", which
 * calls the setup window's leave handler. Failures and unknown commands are only written to the
 * Unity log.
 */
using Mirror;
using System;
using UnityEngine;


[Serializable]
public class VNetChatCommands : VNetSingletonMonoBehaviour<VNetChatCommands>
{

	private CollabState collabState;
	public MultiplayerSetupWindow VNetSetupWindow;


	public override void RegisterHandlers() { }
	public override void UnregisterHandlers() { }

	void Awake()
	{
		InitVNetSingleton( this );
	}
	void Start()
	{
		collabState = SingletonMonoBehaviour< CollabState >.Instance();
	}
	
	/// <summary>
	/// Returns false only for null or text not starting with "/" after trimming. Every slash line
	/// returns true, even when it fails or is unknown, so it is never posted as chat.
	/// </summary>
	public bool ExecuteCommand( string chatMessage )
	{
		if( chatMessage == null || !chatMessage.Trim().StartsWith( "/" ) )
		{
			return false;
		}
		
		// parse into command and args
		string[] parts = chatMessage.Trim().Remove( 0, 1 ).Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
		// The number of arguments after the command word: "/disconnect 123" gives parts
		// ["disconnect", "123"] and numparts 1.
		int numparts = parts.Length - 1;
		// "/" alone, or "/" followed only by spaces or tabs, leaves no parts.
		if( parts.Length == 0 )
		{
			UnityEngine.Debug.LogError( "[VNet] Unknown empty command: \"" + chatMessage + "\"" );
			return true;
		}

		string command = parts[ 0 ];
		bool success = false;

		// DISCONNECT user command
		if( command.Equals( "disconnect", StringComparison.OrdinalIgnoreCase ) )
		{
			if( NetworkServer.active )
			{
				ulong steamID;
				// Needs exactly one argument that parses as ulong; anything else leaves success
				// false and logs the failure below.
				if( numparts == 1 && ulong.TryParse( parts[ 1 ], out steamID ) )
				{
					// disconnect a user from SteamID on host
					NetworkConnection conn = VTSNetworkManager.Instance().GetConnectionForSteamID( steamID );
					if( conn != null )
					{
						UnityEngine.Debug.Log( $"{LogHelper.VNetPrefix} Disconnecting user with ID {steamID}" );
						conn.Disconnect();
					}
					else
					{
						UnityEngine.Debug.LogError( $"{LogHelper.VNetPrefix} No user with ID {steamID} is currently in the collab. Ignoring disconnect command." );
					}
					// Counts as success even when no connection was found, so only the "no user"
					// error is logged in that case.
					success = true;
				}
			}
			else
			{
				UnityEngine.Debug.LogError( $"{LogHelper.VNetPrefix} Only host can use \"disconnect\" command." );
			}
			if( !success )
			{
				UnityEngine.Debug.LogError( "[VNet] Failed to execute \"disconnect\" command: \"" + chatMessage + "\"" );
			}
		}
		// LEAVE collab server as any user command
		else if( command.Equals( "leave", StringComparison.OrdinalIgnoreCase ) )
		{
			// Requires an active Mirror client, an active control window and an active collab
			// state together.
			if( NetworkClient.active && CollabControlWindow.WindowActive() && collabState.IsActive() )
			{
				UnityEngine.Debug.Log( $"{LogHelper.VNetPrefix} Leaving active VNet collab session." );
				VNetSetupWindow.Clicked_Button_Leave_CollabControl();
			}
			else
			{
				UnityEngine.Debug.LogError( $"{LogHelper.VNetPrefix} Cannot leave VNet collab session because none is currently active." );
			}
		}
		// unknown command
		else
		{
			UnityEngine.Debug.LogError( "[VNet] Unknown command: \"" + chatMessage + "\"" );
		}
		return true;
	}
	
	public override void NetworkEventCallback( NetworkEventType networkEventType , NetworkEventData networkEventData ) { }
}
