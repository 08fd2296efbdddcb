/*
 * Manages one Twitch session for a Unity scene: it reads the saved OAuth token, validates it,
 * opens a TwitchLib chat client and then turns on the EventSub component. Chat events drive the
 * emote dropper, the chat-fly display and hotkey triggers, and moderation events clear fly
 * messages. Connection progress is tracked in twitchConnectionState, which goes Disconnected,
 * Connecting, ChatClientConnected, BothConnected, or ConnectionFailed on errors, and every change
 * is reported to the hotkey trigger config. A repeating keepalive check compares the last
 * keepalive or chat message time against the period; when it is overdue and the status endpoint
 * answers, the login toggle is switched off and back on to reconnect.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lean.Gui;
using InfoWindowNamespace;
using UnityEngine;
using TwitchLib.Client;
using TwitchLib.Client.Events;
using TwitchLib.Client.Extensions;
using TwitchLib.Client.Models;
using TwitchLib.Communication.Events;
using Debug = UnityEngine.Debug;

/// <summary>
/// Unity component reached through the static Instance(); Awake must run before other code calls
/// it.
/// </summary>
public class TwitchInteraction : MonoBehaviour
{
	public const int TWITCH_INTERACTION_VERSION = 2;
	public const string LOG_TAG = "[TwitchInteraction]";

	public const string VTS_OFFICIAL_TWITCH_USERNAME = "vtubestudio"; // Not pretty. this is for hotkey triggers - message from VTS = special hotkey triggers.
	public const string VTS_OFFICIAL_TWITCH_USER_ID = "659832010"; // Currently not used but may be useful in the future
	public const string VTS_OFFICIAL_TWITCH_USERNAME_DISPLAY = "VTubeStudio"; // Not pretty. emote drops are not sent when this user messages in the chat.

	/// <summary>
	/// Serialized so the current connection state shows in the inspector; written only through
	/// setState so the hotkey config is notified.
	/// </summary>
	[SerializeField] private TwitchConnectionState twitchConnectionState;
	public TwitchConnectionState GetState()
	{
		return twitchConnectionState;
	}

	private TwitchClient client;
	private TwitchEventSub twitchEventSub = null;
	private TwitchHotkeyTriggerConfig twitchHotkeyTrigger = null;

	/// <summary>
	/// Set in Awake, so the last instance to wake wins; Instance() returns null before any Awake.
	/// </summary>
	private static TwitchInteraction _instance;

	/// <summary>
	/// Static and shared; SetKeepalivePeriod keeps it between 10 and 600.
	/// </summary>
	private static int keepalivePeriodSeconds = 10;

	/// <summary>
	/// Unix seconds; -1 until resetKeepalive or any keepalive source sets it.
	/// </summary>
	private static long lastKeepalive = -1; // The timestamp when the last keepalive was received

	/// <summary>
	/// True only inside the 60-second window opened by clickedReconnectNow; okClicked or
	/// autoLogInTimeOver close it.
	/// </summary>
	private bool autoLogIn = false;

	/// <summary>
	/// Each flag lets its auto-reconnect log line print once; LogInOut clears both so each new
	/// login can log again.
	/// </summary>
	private bool hasShownLog_AutoReconnect_Failed = false;
	private bool hasShownLog_AutoReconnect_Success = false;

	public void Awake()
	{
		_instance = this;

		Debug.Log($"{TwitchInteraction.LOG_TAG} Current VTube Studio Twitch interaction version is {TWITCH_INTERACTION_VERSION}.");

		// On platforms without Twitch, twitchHotkeyTrigger stays null and the invalidated-token
		// warning is never scheduled.
		if (PlatformHelper.SupportsTwitch)
		{
			twitchHotkeyTrigger = SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance();
			if (TwitchOAuthCredentials.ShouldNotifyUserThatOkenWasClearedOnStartup())
			{
				// Delayed by 5.6 seconds through Unity Invoke instead of shown at once during
				// Awake.
				Invoke(nameof(WarnUserTwitchCredentialsInvalidated), 5.6f);
			}
		}

		setState(TwitchConnectionState.Disconnected);
	}

	/// <summary>
	/// Removes the stored account, turns the Twitch interaction setting off, then shows an info
	/// window whose okClicked and clickedReconnectNow callbacks decide whether auto-login is armed.
	/// </summary>
	public void WarnUserTwitchCredentialsInvalidated()
	{
		TwitchConfigUI.RemoveLoginAccount();
		ConfigManager.SetBool(ConfigManager.C_TWITCH_INTERACTION_ON, false);
		string eventReport = "warnUserTwitchCredentialsInvalidated_InfoClickedEvent";
		InfoWindow.Instance()
			.ShowInfo(L.GetString("twitch_auth_invalid_reconnect")
			, eventReport
			, false
			, true
			, -1
			, "general_reconnect_a"
			, null
			, false
			, false
			, false
			, null
			, null
			, okClicked
			, clickedReconnectNow
			, false
			, "ok_b_1"
		);

		Debug.Log($"{TwitchInteraction.LOG_TAG} Twitch user credentials invalidated. Will ask user to log in again.");
	}

	/// <summary>
	/// Requests a fresh token, drops the old account, closes the info window, and arms autoLogIn
	/// for 60 seconds so AutoLogInIfRequested can switch the login toggle on when it is called.
	/// </summary>
	private void clickedReconnectNow()
	{
		TwitchConfigUI.RequestToken();
		TwitchConfigUI.InteractedWithCooldownUI();
		TwitchConfigUI.RemoveLoginAccount();
		InfoWindow.Instance().OKPressed();
		autoLogIn = true;
		Invoke(nameof(autoLogInTimeOver), 60);
	}

	private void autoLogInTimeOver()
	{
		autoLogIn = false;
	}

	private void okClicked()
	{
		autoLogIn = false;
	}

	/// <summary>
	/// Does nothing unless the auto-login window is open; leaves the toggle alone if it is already
	/// on.
	/// </summary>
	public void AutoLogInIfRequested()
	{
		if (autoLogIn)
		{
			LeanToggle toggle = TwitchConfigUI.TwitchLoginOnOffToggle;
			if (!toggle.On)
			{
				toggle.TurnOn();
			}
		}
	}

	private void setState(TwitchConnectionState newState)
	{
		twitchConnectionState = newState;
		// twitchHotkeyTrigger is set only in Awake and only when Twitch is supported. If not,
		// it stays null and the notification is skipped.
		twitchHotkeyTrigger?.TwitchStatusChanged();
	}

	/// <summary>
	/// twitchEventSub is fetched here and stays null where Twitch is unsupported; Disconnect uses
	/// the null-conditional call for that case.
	/// </summary>
	private void Start()
	{
		if (PlatformHelper.SupportsTwitch)
		{
			twitchEventSub = SingletonMonoBehaviour<TwitchEventSub>.Instance();
		}
	}

	public static TwitchInteraction Instance()
	{
		return _instance;
	}

	#region CONNECTION

	/// <summary>
	/// Always tears down the old client and resets state first, so calling with on=true also
	/// restarts a live session; Connect is async void and returns before connecting, and
	/// resetKeepalive starts or stops the watchdog to match.
	/// </summary>
	public void LogInOut(bool on)
	{
		hasShownLog_AutoReconnect_Failed = false;
		hasShownLog_AutoReconnect_Success = false;

		Disconnect();
		setState(TwitchConnectionState.Disconnected);
		if (on)
		{
			setState(TwitchConnectionState.Connecting);
			Connect();
		}
		resetKeepalive(on);
	}

	/// <summary>
	/// Async void, so callers cannot await or observe failures; with no saved token it falls back
	/// to Disconnected and never starts the chat client.
	/// </summary>
	public async void Connect()
	{
		await Task.Delay(20);

		TwitchOAuthCredentials.OAuthToken = PlayerPrefs.GetString(TwitchOAuthCredentials.CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY, string.Empty);
		if (!string.IsNullOrEmpty(TwitchOAuthCredentials.OAuthToken))
		{
			await ValidateSavedToken_GetUserInfo_LoadProfilePic();

			startConnectionToTwitchAPIs();
		}
		else
		{
			setState(TwitchConnectionState.Disconnected);
			Debug.Log($"{LOG_TAG} No Twitch OAuth token saved.");
		}

		await Task.Delay(20);
	}

	/// <summary>
	/// Validates the saved token and loads user info without opening the chat client.
	/// </summary>
	public async void OnlyLoadUserInfo()
	{
		await ValidateSavedToken_GetUserInfo_LoadProfilePic();
	}

	/// <summary>
	/// Reads the token from PlayerPrefs again and trims it; the token itself is never logged, only
	/// its censored form.
	/// </summary>
	public async Task ValidateSavedToken_GetUserInfo_LoadProfilePic()
	{
		await Task.Delay(20);

		TwitchOAuthCredentials.OAuthToken = PlayerPrefs.GetString(TwitchOAuthCredentials.CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY, string.Empty);
		if (!string.IsNullOrEmpty(TwitchOAuthCredentials.OAuthToken))
		{
			TwitchOAuthCredentials.OAuthToken = TwitchOAuthCredentials.OAuthToken.Trim();
			string censored = StringHelper.Censor(TwitchOAuthCredentials.OAuthToken);
			Debug.Log($"{LOG_TAG} Attempting to connect to Twitch with token {censored}");
			await TwitchOAuthTokenValidator.ValidateOAuthAsync(TwitchOAuthCredentials.OAuthToken);

			await Task.Delay(20);
		}
		else
		{
			setState(TwitchConnectionState.Disconnected);
			Debug.Log($"{LOG_TAG} No Twitch OAuth token saved.");
		}

		await Task.Delay(20);
	}

	/// <summary>
	/// Starts by calling Disconnect, which resets state to Disconnected, then returns early unless
	/// OAuthReady holds (token, user name and ID set, time remaining and confirmed valid).
	/// </summary>
	private async void startConnectionToTwitchAPIs()
	{
		Disconnect(fromUser: false);
		await Task.Delay(20);

		if (!TwitchOAuthCredentials.OAuthReady())
		{
			return;
		}

		SingletonMonoBehaviour<ExtraEmoteChecker>.Instance().InitializeForTwitchID(TwitchOAuthCredentials.userID, true, true, true);
		Debug.Log($"{LOG_TAG} Token is valid and ready to be used. Connecting to Twitch APIs for user \"{TwitchOAuthCredentials.userName}\" with ID {TwitchOAuthCredentials.userID}.");
		// Needed again because the Disconnect call above reset the state, and
		// TwitchClientConnected only advances from Connecting.
		setState(TwitchConnectionState.Connecting);

		await Task.Delay(30);

		// Builds and connects the chat client on a thread-pool thread, off the Unity main thread.
		await Task.Run(() =>
		{
			InitTwitchChatClient();
		});

		await Task.Delay(20);

		ProfilePicFetcherTwitch.TryToGetTwitchProfilePicForCurrentOAuthUser();

		await Task.Delay(20);

		// Tells the config item found in the scene that the user has logged in.
		FindFirstObjectByType<TwitchConfigItem>().UserHasLoggedIn();

		Debug.Log($"{LOG_TAG} Finished trying to connect to Twitch APIs.");
	}

	public TwitchProfilePicFetcher ProfilePicFetcherTwitch;
	public TwitchConfigItem TwitchConfigUI;

	public void DisconnectCurrentUser()
	{
		Disconnect();
	}

	/// <summary>
	/// Creates a new client each time; the throttling options allow 750 messages per 30-second
	/// period.
	/// </summary>
	private void InitTwitchChatClient()
	{
		ConnectionCredentials credentials = new(TwitchOAuthCredentials.userName, TwitchOAuthCredentials.OAuthToken);

		TwitchLib.Communication.Clients.WebSocketClient customClient = new(new TwitchLib.Communication.Models.ClientOptions
		{
			MessagesAllowedInPeriod = 750,
			ThrottlingPeriod = TimeSpan.FromSeconds(30)
		});

		client = new(customClient);
		// Joins the channel named after the logged-in user, with '!' as both the chat and the
		// whisper command prefix.
		client.Initialize(credentials, TwitchOAuthCredentials.userName, '!', '!', true);
		client.SetConnectionCredentials(credentials);

		client.OnJoinedChannel += OnJoinedChannel;
		client.OnMessageReceived += GotChatMessage;
		client.OnMessageCleared += MessageCleared;
		client.OnUserTimedout += UserTimedOut;
		client.OnChatCleared += ChatCleared;
		client.OnUserBanned += UserBanned;

		client.OnConnectionError += TwitchClientConnectionError;
		client.OnError += ClientError;
		client.OnConnected += TwitchClientConnected;
		client.OnDisconnected += TwitchClientDisconnected;

		client.OnRaidNotification += TwitchRaid;

		client.OnGiftedSubscription += GiftSub;
		client.OnCommunitySubscription += CommunitySub;

		Debug.Log($"{LOG_TAG} Connecting Twitch chat client...");
		client.Connect();
	}

	/// <summary>
	/// Unsubscribes every handler added in InitTwitchChatClient so events from the old client no
	/// longer reach this component, then disconnects the socket only if it is still connected.
	/// </summary>
	public void Disconnect(bool fromUser = true)
	{
		setState(TwitchConnectionState.Disconnected);

		if (client != null)
		{
			Debug.Log($"{LOG_TAG} Disconnecting Twitch chat client.");

			client.OnJoinedChannel -= OnJoinedChannel;
			client.OnMessageReceived -= GotChatMessage;
			client.OnMessageCleared -= MessageCleared;
			client.OnUserTimedout -= UserTimedOut;
			client.OnChatCleared -= ChatCleared;
			client.OnUserBanned -= UserBanned;

			client.OnConnectionError -= TwitchClientConnectionError;
			client.OnError -= ClientError;
			client.OnConnected -= TwitchClientConnected;
			client.OnDisconnected -= TwitchClientDisconnected;

			client.OnRaidNotification -= TwitchRaid;

			client.OnGiftedSubscription -= GiftSub;
			client.OnCommunitySubscription -= CommunitySub;

			if (client.IsConnected)
			{
				client.Disconnect();
			}

		}
		// EventSub is switched off together with chat; the null-conditional covers platforms where
		// it was never fetched.
		twitchEventSub?.SetOn(false);
	}

	private void OnJoinedChannel(object sender, OnJoinedChannelArgs e)
	{
		Debug.Log($"{LOG_TAG} Joined Twitch chat channel: {e.Channel}");
	}

	private void OnDestroy()
	{
		Disconnect(false);
	}

	#endregion

	#region Twitch Chat

	/// <summary>
	/// Any chat client or EventSub failure lands here; the keepalive loop later decides whether to
	/// retry.
	/// </summary>
	private void ErrorWhileConnecting()
	{
		setState(TwitchConnectionState.ConnectionFailed);
	}

	private void GotChatMessage(object sender, OnMessageReceivedArgs e)
	{
		if (e == null) return;

		// Any chat message counts as proof the connection is alive, which delays the watchdog.
		ReceivedEventSubKeepalive();

		#region ParsedMessage

		bool isVtubeStudio = SpawnedTwitchMessage.CheckIsVTS(e.ChatMessage);

		// Slightly more verbose than it needs to be
		// We can keep it like this in case more logic is ever added that depends on these flags and make it less convoluted
		// But in the mean time it's also safe to do them on the worker threads
		bool isMod = e.ChatMessage.IsModerator;
		bool isBroadcaster = e.ChatMessage.IsBroadcaster;
		bool isSub = e.ChatMessage.IsSubscriber;
		bool isVip = e.ChatMessage.IsVip;
		int bits = e.ChatMessage.Bits;

		bool isArtist = isVip || SpawnedTwitchMessage.CheckArtist(e.ChatMessage);

		bool isSubscribedArtist = false;
		if (isArtist)
		{
			isSubscribedArtist = SpawnedTwitchMessage.CheckArtist(e.ChatMessage);
		}

		ParsedTwitchMessage parsedTwitchMessage = new ParsedTwitchMessage(e.ChatMessage, isVtubeStudio, isMod, isBroadcaster, isSub, isVip, isSubscribedArtist, bits);

		#endregion

		if (TwitchDropper.UserCanUse(isBroadcaster, isMod, isArtist, isSub))
		{
			int emotesDropped = 0;
			int allowedPerMessage = TwitchDropper.GetAllowedPerMessage();
			int allowedTotal = TwitchDropper.GetTotalAllowed();
			int alreadyDroppedOnScreen = TwitchDrop.TotalOnScreen();
			// Quota for this message: remaining screen capacity clamped to 0..1000, capped by the
			// per-message limit. Example: total 50, 48 on screen, per message 5 gives min(2, 5) =
			// 2; with 60 on screen it gives 0.
			int allowedCurrently = Math.Min((allowedTotal - alreadyDroppedOnScreen).ClampBetween(0, 1000), allowedPerMessage);

			foreach (var emote in e.ChatMessage.EmoteSet.Emotes)
			{
				if (emotesDropped < allowedCurrently)
				{
					// The drop roll comes before the name filter, so an emote rejected by the
					// filter does not use up the quota.
					if (TwitchDropper.RollIfDrop())
					{
						string emoteId = emote.Id;
						// Builds the emote's image address from its ID.
						string emoteIdUrlV2 = "https://static-cdn.jtvnw.net/emoticons/v2/" + emoteId + "/default/dark/3.0";

						if (TwitchDropper.IsAllowedByFilter(emote.Name))
						{
							SingletonMonoBehaviour<TwitchDropper>.Instance().DropImage(emoteIdUrlV2);
							emotesDropped++;
						}
					}
				}
			}

			// Extra emotes share the same emotesDropped counter, so both loops together never
			// exceed allowedCurrently.
			List<ExtraEmote> extraEmotes = ExtraEmoteChecker.GetEmotes(e.ChatMessage.Message, FeatureThatUsesTwitchEmotes.TwitchEmoteDropper);
			foreach (var emote in extraEmotes)
			{
				if (emotesDropped < allowedCurrently)
				{
					if (TwitchDropper.RollIfDrop())
					{
						SingletonMonoBehaviour<TwitchDropper>.Instance().DropImage(emote);
						emotesDropped++;
					}
				}
			}
		}

		if (TwitchChatFly.IsOn() && e != null && e.ChatMessage != null)
		{
			TwitchChatFly.ReceivedMessage(e.ChatMessage);
		}

		// Hotkey triggers get every parsed message, whether or not the sender may use the dropper.
		twitchHotkeyTrigger.IRC_GotTwitchChatMessage(parsedTwitchMessage);
	}

	/// <summary>
	/// Each clear handler passes exactly one of message ID, user name or channel to ClearMessages,
	/// leaving the others null.
	/// </summary>
	private void MessageCleared(object sender, OnMessageClearedArgs e)
	{
		if (e != null)
		{
			TwitchChatFly.ClearMessages(e.TargetMessageId, null, null);
		}
	}

	private void UserBanned(object sender, OnUserBannedArgs e)
	{
		if (e != null && e.UserBan != null)
		{
			TwitchChatFly.ClearMessages(null, e.UserBan.Username, null);
		}
	}

	private void UserTimedOut(object sender, OnUserTimedoutArgs e)
	{
		if (e != null && e.UserTimeout != null)
		{
			TwitchChatFly.ClearMessages(null, e.UserTimeout.Username, null);
		}
	}

	private void ChatCleared(object sender, OnChatClearedArgs e)
	{
		if (e != null)
		{
			TwitchChatFly.ClearMessages(null, null, e.Channel);
		}
	}

	#endregion

	#region Chat Client Interaction

	/// <summary>
	/// Advances only from Connecting, so a connect event arriving after Disconnect or a failure is
	/// ignored; on success it refreshes the keepalive and starts EventSub.
	/// </summary>
	private void TwitchClientConnected(object sender, OnConnectedArgs e)
	{
		Debug.Log($"{LOG_TAG} Twitch chat client connected.");

		if (twitchConnectionState == TwitchConnectionState.Connecting)
		{
			ReceivedEventSubKeepalive();

			setState(TwitchConnectionState.ChatClientConnected);
			twitchEventSub.SetOn(true);
		}
	}

	private void TwitchClientConnectionError(object sender, OnConnectionErrorArgs e)
	{
		Debug.LogError($"{LOG_TAG} Error while connecting Twitch chat client: \"{e.Error}\"");
		ErrorWhileConnecting();
	}

	private void ClientError(object sender, OnErrorEventArgs e)
	{
		Debug.LogError($"{LOG_TAG} Client error while connecting Twitch chat client: \"{e.Exception}\"");
		ErrorWhileConnecting();
	}

	private void TwitchClientDisconnected(object sender, OnDisconnectedEventArgs e)
	{
		Debug.Log($"{LOG_TAG} Twitch chat client disconnected.");
	}

	#endregion

	#region EventSub

	/// <summary>
	/// EventSub updates count only while the chat client is connected; updates arriving in any
	/// other state are ignored.
	/// </summary>
	public void TwitchEventSubStateUpdate(TwitchEventSubConnectionState state)
	{
		if (twitchConnectionState == TwitchConnectionState.ChatClientConnected)
		{
			if (state == TwitchEventSubConnectionState.Connected)
			{
				ReceivedEventSubKeepalive();

				setState(TwitchConnectionState.BothConnected);
			}
			else if (state == TwitchEventSubConnectionState.ConnectionFailed)
			{
				ErrorWhileConnecting();
			}
		}
	}

	#endregion

	#region Raids

	private void TwitchRaid(object sender, OnRaidNotificationArgs e)
	{
		twitchHotkeyTrigger.IRC_GotTwitchRaid(e);
	}

	#endregion

	#region Gift Subs

	private void GiftSub(object sender, OnGiftedSubscriptionArgs e)
	{
	}
	private void CommunitySub(object sender, OnCommunitySubscriptionArgs e)
	{
	}

	#endregion

	#region Keepalive

	/// <summary>
	/// Clamped to 10..600 seconds (3 becomes 10, 900 becomes 600); the timestamp is also reset so
	/// the new period starts counting from now.
	/// </summary>
	public void SetKeepalivePeriod(int setKeepalivePeriod)  // Sets the MUST-do keepalive period, necessary to detect when the Twitch connection has been lost, after which auto-reconnect is attempted
	{
		keepalivePeriodSeconds = setKeepalivePeriod.ClampBetween(10, 600);
		lastKeepalive = TimeHelper.UnixTimestamp();
	}

	private void resetKeepalive(bool connectionIsOn)
	{
		// Cancels first so repeated calls never stack two watchdog loops; the loop runs every 6.7
		// seconds only while the connection is on.
		CancelInvoke(nameof(checkKeepaliveLoop));
		if (connectionIsOn)
		{
			InvokeRepeating(nameof(checkKeepaliveLoop), 6.7f, 6.7f);
		}

		lastKeepalive = TimeHelper.UnixTimestamp();
	}

	public void ReceivedEventSubKeepalive()
	{
		lastKeepalive = TimeHelper.UnixTimestamp();
	}

	/// <summary>
	/// Does nothing while the login toggle is off.
	/// </summary>
	public void checkKeepaliveLoop()
	{
		if (!TwitchConfigUI.TwitchLoginOnOffToggle.On)
		{
			return;
		}

		long seenSecondsAgo = TimeHelper.UnixTimestamp() - lastKeepalive;
		// Allows two periods plus 5 seconds of silence. Example: a 10-second period gives 25, so
		// with checks every 6.7 seconds a reconnect attempt comes at most about 6.7 seconds after
		// 25 seconds of silence.
		float allowAboveSeconds = (keepalivePeriodSeconds * 2f) + 5f;
		if (seenSecondsAgo > allowAboveSeconds)
		{
			if (twitchConnectionState == TwitchConnectionState.Connecting || twitchConnectionState == TwitchConnectionState.ChatClientConnected || twitchConnectionState == TwitchConnectionState.BothConnected || twitchConnectionState == TwitchConnectionState.ConnectionFailed)
			{
				checkIfOnlineAgainAndIfSoTryReconnect();
			}
		}
	}

	/// <summary>
	/// If the status check succeeds, toggles login off and, 0.74 seconds later, back on to restart
	/// the session; otherwise marks the state ConnectionFailed, and the next overdue check tries
	/// again.
	/// </summary>
	private async void checkIfOnlineAgainAndIfSoTryReconnect()
	{
		bool online = await CheckTwitchAPIOnline("https://status.twitch.com/api/v2/status.json");
		if (online)
		{
			if (!hasShownLog_AutoReconnect_Success)
			{
				hasShownLog_AutoReconnect_Success = true;
				Debug.Log($"{LOG_TAG} System appears to be online again. Restarting login process...");
			}

			if (TwitchConfigUI.TwitchLoginOnOffToggle.On)
			{
				TwitchConfigUI.TwitchLoginOnOffToggle.TurnOff();
				Invoke(nameof(turnBackOnAfterFail), 0.74f);
			}
		}
		else
		{
			if (!hasShownLog_AutoReconnect_Failed)
			{
				hasShownLog_AutoReconnect_Failed = true;
				Debug.Log($"{LOG_TAG} System appears to be offline. Auto-login will be attempted when system comes back online.");
			}
			ErrorWhileConnecting();
		}
	}

	private void turnBackOnAfterFail()
	{
		LeanToggle toggle = TwitchConfigUI.TwitchLoginOnOffToggle;
		if (!toggle.On)
		{
			toggle.TurnOn();
		}

	}

	/// <summary>
	/// Returns false on any exception, including the 5.14-second timeout enforced both by the
	/// cancellation token and by HttpClient.Timeout.
	/// </summary>
	public static async Task<bool> CheckTwitchAPIOnline(string hostNameOrAddress)
	{
		using (HttpClient client = new())
		{
			try
			{
				float allowedSeconds = 5.14f;
				CancellationTokenSource cts = new();
				cts.CancelAfter(TimeSpan.FromSeconds(allowedSeconds));

				client.Timeout = TimeSpan.FromSeconds(allowedSeconds);

				HttpResponseMessage response;

				response = await client.GetAsync(hostNameOrAddress, HttpCompletionOption.ResponseHeadersRead, cts.Token);

				// A 404 also counts as online, because any answer from the server shows the
				// network is reachable.
				return response != null && response.IsSuccessStatusCode || response?.StatusCode == System.Net.HttpStatusCode.NotFound;
			}
			catch
			{
				return false;
			}
		}
	}

	#endregion
}
