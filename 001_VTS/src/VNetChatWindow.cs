/*
 * Drives the collab chat panel. It shows messages from MessageHandler_Chat, sends what is typed in
 * ChatField, and controls the panel, its open button and the unread indicator. Network join and
 * leave events switch it between in-session and out-of-session states, resetting cooldowns and
 * starting or stopping a repeating check of the open button. Outgoing text goes to
 * VNetChatCommands first and is sent as chat only if it is not a command. Whether anything may be
 * shown depends on canShowChatWindowRightNow, which reads session timings and user counts from
 * CollabState.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class VNetChatWindow : VNetSingletonMonoBehaviour<VNetChatWindow>
{
	public TMP_InputField ChatField;
	public TextMeshProUGUI ChatText;
	public GameObject SendButton;
	public GameObject NewMessageIndicator;
	public Animator ChatBoxAnimator;
	public LeanButton ChatBoxButton;
	public Scrollbar ChatScrollbar;
	public GameObject NoMessagesGameObject;

	private CollabState collabState;
	private MessageHandler_Chat chatMessageHandler;
	private VNetChatCommands chatCommands;
	
	/// <summary>
	/// Counts further messages dispatched while a 3-second cooldown window is pending;
	/// chatCooldownActive resets it when the window ends.
	/// </summary>
	private int messageCooldownCounter;
	private bool userSpamming;

	private bool inSession;
	private bool shown;
	
	public override void RegisterHandlers() { }
	public override void UnregisterHandlers() { }

	void Awake()
	{
		InitVNetSingleton( this );
	}
	
	void Start()
	{
		chatMessageHandler = SingletonMonoBehaviour< MessageHandler_Chat >.Instance();
		chatCommands = SingletonMonoBehaviour< VNetChatCommands >.Instance();
		collabState = SingletonMonoBehaviour< CollabState >.Instance();
		
		clearMessages();
		setSendButton( false );
		checkOpenChatWindowButton();
		
		SetWindowVisible( false );
		setNewMessageArrived( false );
		
		ChatField.onSubmit.AddListener( enterPressedInChatWindow );
		
		// Input is capped at 84 characters.
		ChatField.characterLimit = 84;
	}

	public void ToggleWindowOnOff()
	{
		setNewMessageArrived( false );
		SetWindowVisible( !shown );
	}

	public void SetWindowVisible( bool visible )
	{
		if( !PlatformHelper.SupportsSteam )
		{
			return;
		}

		bool prevShown = shown;
		// Hiding is always applied; showing is applied only when canShowChatWindowRightNow allows
		// it, otherwise shown keeps its old value and nothing is logged.
		if( !visible || ( visible && canShowChatWindowRightNow() ) )
		{
			ChatBoxAnimator.SetBool( "visible" , visible );

			shown = visible;
			if( shown )
			{
				scrollUpDelayed();
			}
		}

		if( shown != prevShown )
		{
			if( shown )
			{
				Debug.Log( $"{LogHelper.VNetPrefix} Showing VNet chat window." );
			}
			else
			{
				Debug.Log( $"{LogHelper.VNetPrefix} Hiding VNet chat window." );
			}
		}
	}

	void checkOpenChatWindowButton()
	{
		bool active = PlatformHelper.SupportsSteam && canShowChatWindowRightNow();
		ChatBoxButton.gameObject.SetActive( active );
	}

	public void MessagesUpdated()
	{
		List< VNetChatMessage > messages = chatMessageHandler.GetChatMessages();
		// A null or empty list shows the placeholder and empties the text instead of building an
		// empty string.
		if( messages == null || messages.Count == 0 )
		{
			NoMessagesGameObject.SetActive( true );
			clearMessages();
			return;
		}
		else if( messages.Count >= 1 )
		{
			NoMessagesGameObject.SetActive( false );
		}
		string chatText = string.Empty;
		foreach( VNetChatMessage message in messages )
		{
			chatText += chatMessageToString( message );
		}
		ChatText.text = chatText;
	}

	private static string chatMessageToString( VNetChatMessage message )
	{
		string userName = SteamNameDatabase.GetNicknameForSteamID( message.SteamID );
		string chatMessage = message.Message;
		// Time is read as Unix milliseconds and shown as local hours:minutes.
		string date = DateTimeOffset.FromUnixTimeMilliseconds( message.Time ).LocalDateTime.ToString( "HH:mm" );
		return $"<color=#878787>[{date}]</color> {StringHelper.EmphasisNonBold( userName )}{StringHelper.SizePercent( "<br> " , 24 )}\n{chatMessage}{StringHelper.SizePercent( "\n\n" , 80 )}";
	}

	public void SendChatMessageInTextField()
	{
		string textToSend = ChatField.text;
		// Strips a single trailing newline only; further trailing newlines remain.
		if( textToSend.EndsWith( "\n" ) )
		{
			textToSend = textToSend.Remove( textToSend.Length - 1 );
		}

		bool messageOK = MessageHandler_Chat.CanSendMessage( textToSend );
		
		// Rejected input stays in the field, and focus is returned so the user can keep typing.
		if( userSpamming || !messageOK || !inSession )
		{
			ChatField.Select();
			ChatField.ActivateInputField();
			return;
		}
		
		setNewMessageArrived( false );

		// Commands take precedence, so a "/" line is never posted as chat, but it still counts
		// toward the cooldown below.
		bool messageDispatched = chatCommands.ExecuteCommand( textToSend ) || sendChatMessage( textToSend );

		ChatField.text = string.Empty;
		
		ChatField.Select();		
		ChatField.ActivateInputField();
		
		if( messageDispatched )
		{
			scrollUpDelayed();

			float cooldownTime = 3f;
			int cooldownLimit = 14;
			float cooldownLockoutTime = 2f;
			// Trace: the first dispatch schedules chatCooldownActive in 3 s. Each further dispatch
			// before it fires adds one to the counter. The 15th increment, which is the 16th
			// message in that window, exceeds 14 and locks sending for 2 s until allowChatAgain
			// runs.
			if( IsInvoking( "chatCooldownActive" ) )
			{
				messageCooldownCounter++;
				if( messageCooldownCounter > cooldownLimit )
				{
					userSpamming = true;
					setSendButton( false );
					Invoke( "allowChatAgain" , cooldownLockoutTime );
				}
			}
			else
			{
				Invoke( "chatCooldownActive" , cooldownTime );
			}	
		}
	}

	public void clearMessages()
	{
		NoMessagesGameObject.SetActive( true );
		ChatText.text = string.Empty;
	}
	
	private void enterPressedInChatWindow( string text )
	{
		SendChatMessageInTextField();
	}

	public bool sendChatMessage( string messageToSend )
	{
		return messageToSend != null &&
		       !StringHelper.IsNullOrEmptyOrWhitespace( messageToSend ) &&
		       chatMessageHandler.SendChatMessage( messageToSend );
	}
	
	void allowChatAgain()
	{
		setSendButton( true );
		userSpamming = false;
	}

	void chatCooldownActive()
	{
		messageCooldownCounter = 0;
	}

	void setSendButton( bool sendButtonState )
	{
		// also grey out button color
		SendButton.GetComponent< Button >().interactable = sendButtonState;
		// Besides disabling the button, its alpha drops from 0.9 to 0.35 while sending is blocked.
		SendButton.GetComponent< CanvasGroup >().alpha = sendButtonState ? 0.9f : 0.35f;
	}
	
	public override void NetworkEventCallback( NetworkEventType networkEventType , NetworkEventData networkEventData )
	{
		if( networkEventType == NetworkEventType.YouJoinedAsClient )
		{
			clearMessages();
			
			CancelInvoke( "allowChatAgain" );
			CancelInvoke( "chatCooldownActive" );
			
			// The button depends on elapsed session time and user count, so it is rechecked after
			// 3 s and then every 2.23 s, as well as immediately.
			InvokeRepeating( "checkOpenChatWindowButton" , 3f , 2.23f );
			checkOpenChatWindowButton();
			
			setNewMessageArrived( false );
			userSpamming = false;
			inSession = true;
			ChatField.text = string.Empty;
			
			setSendButton( true );
		}
		else if( networkEventType == NetworkEventType.YouLeftAsClient )
		{
			clearMessages();
			
			CancelInvoke( "allowChatAgain" );
			CancelInvoke( "chatCooldownActive" );
			CancelInvoke( "checkOpenChatWindowButton" );
			
			checkOpenChatWindowButton();
			
			setNewMessageArrived( false );
			
			// The button is forced off after the check, whatever the check decided.
			ChatBoxButton.gameObject.SetActive( false );
			SetWindowVisible( false );
			
			userSpamming = false;
			inSession = false;
			
			ChatField.text = string.Empty;
			
			setSendButton( false );
		}
	}

	public void NewMessageArrived()
	{
		// don't trigger unread message indicator while window is shown or has just been opened or closed
		if( !shown && canShowChatWindowRightNow() )
		{
			// With no CollabState yet, no unread indicator is ever shown.
			if( collabState != null )
			{
				// don't trigger unread message indicator if window has been open for less than N seconds since join
				if( collabState.GetSessionJoinedSeconds() > 4.5f )
				{
					setNewMessageArrived( true );
				}
			}
		}
	}

	void setNewMessageArrived( bool newMessageArrived )
	{
		NewMessageIndicator.gameObject.SetActive( newMessageArrived );
	}

	private bool canShowChatWindowRightNow()
	{
		bool hasOtherUsers = false;
		// All of these must hold before user counts are even checked: a desktop platform with
		// Steam, an active collab, more than 2.86 s since joining and more than 3 s since the
		// session opened.
		bool showChatButtonMinimumTimeOK = PlatformHelper.IsDesktop && PlatformHelper.SupportsSteam && collabState != null && collabState.IsActive() && collabState.GetSessionJoinedSeconds() > 2.86f && collabState.GetSessionOpenSeconds() > 3f;
		if( !showChatButtonMinimumTimeOK )
		{
			return false;
		}
		
		// check has required amount of connected users. want at least 1 if host, otherwise 2
		if( collabState.ThisUserIsHost() )
		{
			hasOtherUsers = collabState.GetJoinedUserCount() >= 1;
		}
		else
		{
			hasOtherUsers = collabState.GetJoinedUserCount() >= 2;
		}
		
		return hasOtherUsers;
	}

	private void scrollUpDelayed()
	{
		StartCoroutine( scrollUp() );
	}
	
	IEnumerator scrollUp()
	{
		// The scrollbar value is set only after two end-of-frame waits, not at the moment of the
		// call.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		ChatScrollbar.value = 1f;
	}
}
