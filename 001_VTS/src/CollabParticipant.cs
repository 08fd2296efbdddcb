/*
 * Holds the state of one collab user slot: the assigned Steam user, a connection flag, ping and
 * upload/download flags. It pushes changes to the CollabParticipantUIEntry passed in at
 * construction. Assigning a user clears the connection and transfer flags. SetConnected resets
 * ping and transfer state and, when a Steam ID is known, reports to the collab control window.
 * Shared-file count, loaded model name and position control type are looked up by Steam ID from
 * VNetAssetDeleter and VNetModelLoader rather than stored here.
 */
using System;
using Colors;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// NOT a mirror sync object, marshalled separately.
// stores information about a user currently participating in a collab session
[Serializable]
public class CollabParticipant
{
	[SerializeField]
	private int entryID = -1;
	public int GetEntryID()
	{
		return entryID;
	}
	
	[SerializeField]
	private bool hasUser;
	
	[SerializeField]
	private bool isConnected;
	
	[SerializeField]
	private int order = -1;
	
	[SerializeField]
	private ulong steamID;
	public ulong GetSteamID()
	{
		return steamID;
	}
	
	[SerializeField]
	private int ping = -1;
	
	[SerializeField]
	private CollabParticipantType userType = CollabParticipantType.Host;
	/// <summary>
	/// Not marked for serialization, so it is set only through the constructor; SetPing and
	/// SetUploadingDownloading dereference it.
	/// </summary>
	private CollabParticipantUIEntry ownUI;
	private bool uploading;
	private bool downloading;
	public bool HasUser()
	{
		return hasUser;
	}
	
	[SerializeField]
	private VTubeStudioSteamUser participant;

	public CollabParticipant( int entryID , CollabParticipantType userType , CollabParticipantUIEntry ownUI )
	{
		this.entryID = entryID;
		this.userType = userType;
		this.ownUI = ownUI;
	}

	public void SetFromSteamUser( VTubeStudioSteamUser user )
	{
		participant = user;
		hasUser = user != null;
		isConnected = false;
		// steamID becomes 0 for an empty slot, and SetConnected relies on that 0 to skip notifying
		// the control window; the casts through long and back keep the bits unchanged.
		steamID = ( ulong )( hasUser ? ( long )user.SteamID : 0 );
		
		uploading = false;
		downloading = false;
	}

	public CollabParticipantType GetUserType()
	{
		return userType;
	}

	public string GetName()
	{
		if( !hasUser )
		{
			// Placeholder name for an empty slot; participant is not touched, so a null user is
			// never dereferenced here.
			return "-";
		}
		
		return participant.CurrentName;
	}

	public bool IsConnected()
	{
		return isConnected;
	}

	public void SetConnected( bool isConnected )
	{
		this.isConnected = isConnected;
		// Every connect or disconnect resets ping to -1, which the UI entry shows as "-" with the
		// offline colour, and clears both transfer flags.
		SetPing( -1 );
		SetUploadingDownloading( false , false );
		
		if( steamID != 0 )
		{
			SingletonMonoBehaviour< CollabControlWindow >.Instance().SetConnected( steamID , isConnected );
		}
	}

	public VTubeStudioSteamUser GetUser()
	{
		return participant;
	}

	public int GetPing()
	{
		return ping;
	}

	public void SetPing( int ping )
	{
		this.ping = ping;
		ownUI.SetPing( ping );
	}

	public int GetSharedFileCount()
	{
		return VNetAssetDeleter.GetFileCountFor( steamID );
	}
	
	public string GetLoadedModelName()
	{
		return VNetModelLoader.GetLoadedModelNameFor( steamID );
	}

	public VNetModelPositionControlType GetLoadedModelPositionControlType()
	{
		return VNetModelLoader.GetModelPositionControlTypeForUser( steamID );
	}
	
	public void SetUploadingDownloading( bool isUploading , bool isDownloading )
	{
		bool diffU = uploading != isUploading;
		bool diffD = downloading != isDownloading;
		
		uploading = isUploading;
		downloading = isDownloading;

		// The UI is updated only on an actual change: setting (false, false) again makes no call,
		// while going to (true, false) makes one.
		if( diffU || diffD )
		{
			ownUI.SetUploadingDownloading( uploading , downloading );
		}
	}
}
