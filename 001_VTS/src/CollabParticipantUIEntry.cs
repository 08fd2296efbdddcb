/*
 * A MonoBehaviour for one row of the collab user list. Initialize creates the row's
 * CollabParticipant and passes itself in, so the model can push ping and transfer changes back
 * here. Row state is shown through Animator bools and text fields. Assigning or removing a user
 * goes through SetInfoFromUser, which updates the model and the visuals, then reports to
 * CollabState with the previous Steam ID. Picking a user opens SteamFriendSelector, whose callback
 * userSelectionOver applies the choice. Most methods dereference participant, so Initialize must
 * run first.
 */
using VTS;
using System.Collections.Generic;
using Colors;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollabParticipantUIEntry : MonoBehaviour
{
	private int entryID = -1;

	public SignalQualityIndicator SignalQuality;
	public TextMeshProUGUI UserNameText;
	public TextMeshProUGUI PingText;
	public TextMeshProUGUI FPSText;
	
	public RawImage UserProfilePic;
	public Texture2D DefaultProfilePic;

	public Animator EntryAnimator;
	public Image OnlineOfflineImage;
	
	[SerializeField][Range( -1 , 1000 )]
	private int currentPing;
	[SerializeField][Range( -1 , 60 )]
	private int currentFPS;
	
	private const string MS = "ms";
	private const string FPS = "FPS";

	private CollabParticipantType userType;

	[SerializeField]
	private CollabParticipant participant;
	public void SetPing( int ping )
	{
		currentPing = ping;
		
		// A negative ping shows "-" and the offline colour. Otherwise the value goes through
		// ClampBetween( 0 , 9999 ) for display only, while the raw value is stored and passed to
		// the signal indicator.
		bool disconnectedIndicator = ping < 0;
		PingText.text = disconnectedIndicator ? "-" : $"{currentPing.ClampBetween( 0 , 9999 )} {MS}";
		OnlineOfflineImage.color = disconnectedIndicator ? Colors.Color.VNetUserOffline : Colors.Color.VNetUserOnline;
		SignalQuality.SetStrengthFromPing( currentPing );
	}
	
	public void SetFPS( int fps )
	{
		currentFPS = fps;
		// Same scheme as ping: a negative FPS shows "-", and other values go through ClampBetween(
		// 0 , 60 ) before display.
		FPSText.text = currentFPS < 0 ? "-" : $"{currentFPS.ClampBetween( 0 , 60 )} {FPS}";
	}

	/// <summary>
	/// A Client row is made removable and a Host row settable; any other type gets neither. The
	/// final SetPing( -1 ) makes the row start out showing offline.
	/// </summary>
	public CollabParticipant Initialize( int entryCounter , CollabParticipantType participantType )
	{
		entryID = entryCounter;
		
		gameObject.name = $"User_{entryCounter}";
		this.userType = participantType;
		participant = new CollabParticipant( entryID , this.userType , this );
		
		EntryAnimator.SetBool( "showFPS" , false );
		EntryAnimator.SetBool( "host" , participantType == CollabParticipantType.Host );
		EntryAnimator.SetBool( "you" , false );
		SetRemovable( participantType == CollabParticipantType.Client );
		SetSettable( participantType == CollabParticipantType.Host );

		SetPing( -1 );
		
		return participant;
	}

	public void SetRemovable( bool removable )
	{
		EntryAnimator.SetBool( "removable" , removable );
	}

	public void SetSettable( bool settable )
	{
		EntryAnimator.SetBool( "settable" , settable );
	}

	public bool HasUser()
	{
		return participant.HasUser();
	}

	public bool UserConnected()
	{
		return participant.HasUser() && participant.IsConnected();
	}

	public CollabParticipant GetParticipantIfConnected()
	{
		// The null check covers calls made before Initialize has created the participant.
		if( participant == null || !participant.HasUser() || !participant.IsConnected() )
		{
			return null;
		}
		return participant;
	}


	public int GetPing()
	{
		return currentPing;
	}
	
	public void SetUploadingDownloading( bool isUploading , bool isDownloading )
	{
		EntryAnimator.SetBool( "uploading" , isUploading );
		EntryAnimator.SetBool( "downloading" , isDownloading );
		EntryAnimator.SetBool( "uploadingOrDownloading" , isUploading | isDownloading );
	}

	public void SetInfoFromUser( VTubeStudioSteamUser user )
	{
		// The old ID is captured before SetFromSteamUser overwrites it, and is 0 if the slot was
		// empty, so CollabState.UserChanged can tell which user left the slot.
		ulong oldSteamID = (ulong)( participant.HasUser() ? ( long )participant.GetSteamID() : 0 );
		
		participant.SetFromSteamUser( user );
		if( user == null )
		{
			UserNameText.text = string.Empty;
			UserProfilePic.texture = DefaultProfilePic;
			EntryAnimator.SetBool( "active" , false );
			EntryAnimator.SetBool( "you" , false );
		}
		else
		{
			UserNameText.text = user.CurrentName;
			UserProfilePic.texture = user.ProfilePicLoaded ? user.ProfilePic : DefaultProfilePic;
			EntryAnimator.SetBool( "active" , true );
			EntryAnimator.SetBool( "you" , user.SteamUser.IsMe );
		}
		// Only the animator is reset here; the participant's own transfer flags were already
		// cleared by SetFromSteamUser.
		SetUploadingDownloading( false , false );

		SingletonMonoBehaviour< CollabState >.Instance().UserChanged( entryID , user , oldSteamID );
	}

	public void RemoveIfHasNonFriendEntry()
	{
		if( participant.HasUser() )
		{
			// Clears the slot when the assigned user is not a Steam friend; empty slots are left
			// alone.
			if( !participant.GetUser().SteamUser.IsFriend )
			{
				RemoveClicked();
			}
		}
	}

	public void RemoveIfUserWithThisSteamID( ulong steamID )
	{
		if( participant.HasUser() )
		{
			Friend friend = participant.GetUser().SteamUser;
			// Matches on the raw value of the friend's Steam ID; a match clears the slot through
			// the same path as the remove button.
			if( friend.Id.Value.Equals( steamID ) )
			{
				RemoveClicked();
			}
		}
	}

	public void RemoveClicked()
	{
		// Clearing reuses SetInfoFromUser, so CollabState is told about the removal with the old
		// Steam ID.
		SetInfoFromUser( null );
	}
	
	public void SelectUserClicked()
	{
		// With Steam unavailable, an info popup is shown and the selector is never opened.
		if( !SteamManager.SteamAvailable( true ) )
		{
			InfoWindowNamespace.InfoWindow.Instance()
				.ShowInfo( L.GetString( "steam_conn_k_failed" ) , null , false , true , -1 , "m_inf_b_1" , null , false , false , false , null , null , null , null , false , "ok_b_1" );
			return;
		}
		
		List< ulong > usersToExclude = SingletonMonoBehaviour< CollabState >.Instance().AddedSteamIDs(); // exclude any "selected" users that are waiting on connetion already in the state machine, or the call will fail silently with no popup
		bool iAmHost = SingletonMonoBehaviour< CollabState >.Instance().GetOwnUserType() == CollabParticipantType.Host;
		// userSelectionOver is the callback that receives the result once the selector closes.
		SingletonMonoBehaviour< SteamFriendSelector >.Instance().SelectSteamFriend(userSelectionOver, usersToExclude , iAmHost);
		if( iAmHost )
		{
			InfoWindowNamespace.InfoWindow.Instance()
				.ShowInfo( L.GetString( "coll_host_who_info" ) , null , true , false , -1 , "m_inf_b_1" , null , false , false , false , null , null , null , null , false , "ok_b_1" );
		}
	}

	private void userSelectionOver( bool clickedOK , VTubeStudioSteamUser selectedStemUser )
	{
		// Cancelling or returning no user leaves the slot unchanged and sends no warning.
		if( clickedOK && selectedStemUser != null )
		{
			SetInfoFromUser( selectedStemUser );
			
			// maybe send warn message to any connected users
			SingletonMonoBehaviour< CollabState >.Instance().WarnTooManyUsers();
		}
	}
}
