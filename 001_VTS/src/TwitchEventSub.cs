/*
 * Keeps a Twitch EventSub WebSocket session open and subscribed. A once-per-second loop runs a
 * state machine driven by attemptConnection, which SetOn changes. From Disconnected or
 * ConnectionFailed, the loop tears everything down. If the token has been validated, it opens the
 * socket and starts one subscribe coroutine for each entry in SubscriptionsList, then moves to
 * Connected once every entry reports success. Each coroutine waits for the socket's session ID and
 * then POSTs a subscription request. Any failure sets ConnectionFailed, which makes the next tick
 * reconnect everything. The socket fills a concurrent queue, which Update drains on the main
 * thread only while Connected.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using TwitchEventSubPayloads;

public class TwitchEventSub : SingletonMonoBehaviour<TwitchEventSub>
{
    public const string LOG_TAG = "[TwitchEventSub]";

    /// <summary>
    /// Read only on a 429 response, so the log shows when the rate limit resets.
    /// </summary>
    private const string TWITCH_RATE_LIMIT_RESET_HEADER = "Ratelimit-Reset";
    private const long ERROR_TOO_MANY_REQUESTS = 429;

    /// <summary>
    /// The desired on/off state. Awake resets it to false, and SetOn changes it only on platforms
    /// that support Twitch.
    /// </summary>
    [SerializeField]
    private bool attemptConnection;
    /// <summary>
    /// Shared by the loop and the subscribe coroutines. The coroutines only ever set
    /// ConnectionFailed; the loop makes every other transition.
    /// </summary>
    [SerializeField]
    private TwitchEventSubConnectionState connectionState;
    public bool shouldUseLocalServerInEditor;
    public List<TwitchEventSubSubscription> SubscriptionsList;
    private TwitchEventSubWebSocket eventSubWebSocket;
    /// <summary>
    /// Created by the socket's constructor and handed back through an out parameter in Start. It
    /// stays null on platforms without Twitch support.
    /// </summary>
    private ConcurrentQueue<TwitchEvent> messageQueue;
    public List<string> MessageIDs_DEBUG = new List<string>();

    public TwitchEventSubEvents MessageEventReceivers = new TwitchEventSubEvents();

    [System.Serializable]
    public class TwitchEventSubSubscription
    {
        public TwitchEventSubEventType EventType;
        public TwitchEventSubEventVersion EventVersion;
        /// <summary>
        /// Set true only after a successful POST. It is cleared by stopConnection and at the start
        /// of each subscribe attempt. Connected requires every entry to be true.
        /// </summary>
        public bool EventSubscribed;
        /// <summary>
        /// Set when an HTTP request fails; nothing in this class clears it.
        /// </summary>
        public bool SubscriptionFailedOnce;
    }

    public static string HashedSessionShort(string sessionIDToShorten, bool doShorten)
    {
        // Null or blank IDs give an empty string.
        if (sessionIDToShorten == null || StringHelper.IsNullOrEmptyOrWhitespace(sessionIDToShorten))
        {
            return string.Empty;
        }

        // When shortening, keeps the first four hex characters of the MD5 hash in upper case. For
        // example, a hash beginning 3f2a gives "3F2A", so logs can tell sessions apart without
        // showing the full ID.
        return doShorten ? HashHelper.ComputeMD5Hash(sessionIDToShorten).Substring(0, 4).ToUpperInvariant() : sessionIDToShorten;
    }
    private void Awake()
    {
        attemptConnection = false;
        connectionState = TwitchEventSubConnectionState.Disconnected;
        InitializeSingleton(this);

        // The one-second loop only runs where Twitch is supported. Its first tick comes one second
        // after Awake.
        if (PlatformHelper.SupportsTwitch)
        {
            MessageEventReceivers.Initialize();
            InvokeRepeating(nameof(twitchEventSubLoop_OneSecond), 1, 1);
        }
    }

    private void Start()
    {
        if (PlatformHelper.SupportsTwitch)
        {
            // Created in Start, after Awake has registered the singleton and set up the event
            // receivers.
            eventSubWebSocket = new TwitchEventSubWebSocket(this, out messageQueue);
        }
    }

    public void SetOn(bool newOnStatus)
    {
        if (PlatformHelper.SupportsTwitch)
        {
            attemptConnection = newOnStatus;
        }
    }

    private void startConnection()
    {
        // Local test URLs are used only inside the editor, even when the flag is set.
        bool doingLocalServerConnection = shouldUseLocalServerInEditor && Application.isEditor;

        eventSubWebSocket.SetupWebsocketConnectionAtURL(doingLocalServerConnection ? TwitchEventSubConstants.EVENT_SUB_WEBSOCKET_URL_LOCAL : TwitchEventSubConstants.EVENT_SUB_WEBSOCKET_URL);
        eventSubWebSocket.StartWebSocketConnection(false);

        if (shouldUseLocalServerInEditor)
        {
            // Removes chat-message entries from the list itself, so they stay removed on later
            // reconnects. This check uses only the flag, not Application.isEditor.
            SubscriptionsList = SubscriptionsList.Where(x => x.EventType != TwitchEventSubEventType.Channel_Chat_Message).ToList();
        }

        foreach (TwitchEventSubSubscription subscription in SubscriptionsList)
        {
            // Each subscription gets its own coroutine, with a 15 ms delay added after the session
            // ID arrives.
            StartCoroutine(subscribeToEvent(subscription, 15));
        }
    }

    private void stopConnection()
    {
        eventSubWebSocket.StopWebSocketConnection();
        // Cancels any subscribe coroutines still pending from the previous attempt.
        StopAllCoroutines();

        foreach (TwitchEventSubSubscription subscription in SubscriptionsList)
        {
            // Clearing every flag means Connected can only be reached through fresh successes.
            subscription.EventSubscribed = false;
        }
        CancelInvoke(nameof(twitchEventSubLoop_OneSecond));
        // Restarting the repeating invoke resets its timer, so the next tick comes one second
        // after this teardown.
        InvokeRepeating(nameof(twitchEventSubLoop_OneSecond), 1, 1);
    }

    private void OnDestroy()
    {
        if (eventSubWebSocket != null)
        {
            eventSubWebSocket.StopWebSocketConnection();
        }
    }

    private void twitchEventSubLoop_OneSecond()
    {
        if (attemptConnection && connectionState == TwitchEventSubConnectionState.Connecting)
        {
            // TrueForAll returns true on an empty list, so with no subscriptions the state becomes
            // Connected on the first tick.
            System.Predicate<TwitchEventSubSubscription> predicate = sub => sub.EventSubscribed;
            if (SubscriptionsList.TrueForAll(predicate))
            {
                connectionState = TwitchEventSubConnectionState.Connected;
            }
        }

        // Tears down first, then reconnects only if the token has been validated and is longer
        // than 4 characters. Otherwise the state stays as it is, and the teardown and check repeat
        // every second.
        if (attemptConnection && (connectionState == TwitchEventSubConnectionState.Disconnected || connectionState == TwitchEventSubConnectionState.ConnectionFailed))
        {
            stopConnection();

            if (TwitchOAuthCredentials.tokenConfirmedValid && TwitchOAuthCredentials.OAuthToken != null && TwitchOAuthCredentials.OAuthToken.Length > 4)
            {
                connectionState = TwitchEventSubConnectionState.Connecting;
                startConnection();
            }
        }

        // When switched off, any state other than Disconnected tears down and becomes
        // Disconnected.
        if (!attemptConnection && connectionState != TwitchEventSubConnectionState.Disconnected)
        {
            if (connectionState == TwitchEventSubConnectionState.Connected)
            {
                connectionState = TwitchEventSubConnectionState.Disconnected;
                stopConnection();
            }
            else if (connectionState == TwitchEventSubConnectionState.Connecting)
            {
                connectionState = TwitchEventSubConnectionState.Disconnected;
                stopConnection();
            }
            else if (connectionState == TwitchEventSubConnectionState.ConnectionFailed)
            {
                connectionState = TwitchEventSubConnectionState.Disconnected;
                stopConnection();
            }
        }

        if (attemptConnection)
        {
            // The state is reported every second, but only while a connection is wanted.
            TwitchInteraction.Instance().TwitchEventSubStateUpdate(connectionState);
        }
    }

    public void ReceivedEventSubKeepalive(int setKeepalivePeriod = -1)
    {
        // Values below 10, including the default of -1, leave the stored keepalive period
        // unchanged. The keepalive itself is always forwarded.
        if (setKeepalivePeriod >= 10)
        {
            TwitchInteraction.Instance().SetKeepalivePeriod(setKeepalivePeriod);
        }

        TwitchInteraction.Instance().ReceivedEventSubKeepalive();
    }

    private IEnumerator subscribeToEvent(TwitchEventSubSubscription eventSubscriptionInfo, int millisecondDelay)
    {
        string sessionID = string.Empty;
        // Polls the socket for a session ID about once a second, at most 10 times (roughly 10.5 s
        // including the first half-second wait). Polling stops early if the connection is switched
        // off.
        int secondLimit = 10;
        int subscribeSeconds = 0;
        yield return new WaitForSeconds(0.5f);
        while (StringHelper.IsNullOrEmptyOrWhitespace(sessionID) && attemptConnection && subscribeSeconds < secondLimit)
        {
            sessionID = eventSubWebSocket.GetSessionID();
            subscribeSeconds++;
            yield return new WaitForSeconds(0.99f);
        }

        // Converts the stagger to seconds, so 15 becomes 0.015 s.
        yield return new WaitForSeconds(TimeHelper.MillisecondsToSeconds(millisecondDelay));

        // Fails if the connection was switched off, no ID arrived, or the poll counter reached its
        // limit. The counter also reaches its limit when the ID is first seen on the tenth poll.
        if (!attemptConnection || StringHelper.IsNullOrEmptyOrWhitespace(sessionID) || subscribeSeconds >= secondLimit)
        {
            Debug.LogError(LOG_TAG + " Failed to subscribe to event " + eventSubscriptionInfo.EventType + ". Reason: Disconnected before session ID was received via WebSocket.");
            connectionState = TwitchEventSubConnectionState.ConnectionFailed;
            yield break;
        }

        // Cleared before the request, so an earlier success cannot count for this attempt.
        eventSubscriptionInfo.EventSubscribed = false;

        // Event types or versions with no known string are sent as "?".
        string eventName = TwitchEventSubEvents.TryGetEventType(eventSubscriptionInfo.EventType, out string outEventType) ? outEventType : "?";
        string eventVersion = TwitchEventSubEvents.TryGetVersion(eventSubscriptionInfo.EventVersion, out string outVersion) ? outVersion : "?";
        Debug.Log(LOG_TAG + " Subscribing to Twitch EventSub event \"" + eventName + "\" (v" + eventVersion + "). Session ID: " + HashedSessionShort(sessionID, true));

        RequestObject requestObject = new RequestObject();
        string userID = TwitchOAuthCredentials.userID;

        requestObject.condition = new ConditionObject();
        requestObject.transport = new TransportObject();

        requestObject.type = eventName;
        requestObject.version = eventVersion;

        requestObject.transport.method = TwitchEventSubConstants.EVENT_SUB_METHOD_WEBSOCKET;
        // The session ID is read from the socket again here, not taken from the local copy.
        requestObject.transport.session_id = eventSubWebSocket.GetSessionID();

        // Every condition field is set to the authenticated user's ID. to_broadcaster_user_id
        // carries that ID only for raids and is an empty string otherwise.
        requestObject.condition.broadcaster_user_id = userID;
        requestObject.condition.user_id = userID;
        requestObject.condition.moderator_user_id = userID;

        if (eventSubscriptionInfo.EventType == TwitchEventSubEventType.Channel_Raid)
        {
            requestObject.condition.to_broadcaster_user_id = userID;
        }
        else
        {
            requestObject.condition.to_broadcaster_user_id = string.Empty;
        }

        // JsonUtility serializes the request objects' public fields into the JSON body.
        byte[] rawRequestObjectJSON = Encoding.UTF8.GetBytes(JsonUtility.ToJson(requestObject));

        bool doingLocalServerConnection = shouldUseLocalServerInEditor && Application.isEditor;

        UnityWebRequest request = new UnityWebRequest(doingLocalServerConnection ? TwitchEventSubConstants.EVENT_SUB_API_URL_LOCAL : TwitchEventSubConstants.EVENT_SUB_API_URL,
            TwitchEventSubConstants.EVENT_SUB_METHOD_POST);
        
        request.uploadHandler = new UploadHandlerRaw(rawRequestObjectJSON);
        request.downloadHandler = new DownloadHandlerBuffer();

        TwitchOAuthCredentials.SetTwitchAuthForRequest(request);
        TwitchOAuthCredentials.SetJSONContentType(request);

        yield return request.SendWebRequest();

        // "NULL" stands in for a missing body so the failure log stays readable.
        string fullResponse = request.downloadHandler.text ?? "NULL";

        // UnityWebRequest sets error both for network failures and for HTTP error status codes.
        if (request.error != null)
        {
            string additionalErrorInfo = string.Empty;

            if (request.responseCode == ERROR_TOO_MANY_REQUESTS)
            {
                additionalErrorInfo = " (Ratelimit-Reset: ";
                string rateLimitResetHeader = request.GetResponseHeader(TWITCH_RATE_LIMIT_RESET_HEADER);
                additionalErrorInfo += (rateLimitResetHeader != null ? rateLimitResetHeader : "NULL") + ")";
            }

            Debug.LogError("[TwitchEventSub] Failed to subscribe to event \"" + eventName + "\" (v" + eventVersion + "). Cause: \"" + request.error + "\"" + additionalErrorInfo + ". Full error response was: " + fullResponse);
            // Marks the whole connection as failed, so the next tick tears down and resubscribes
            // every entry.
            connectionState = TwitchEventSubConnectionState.ConnectionFailed;
            eventSubscriptionInfo.EventSubscribed = false;
            eventSubscriptionInfo.SubscriptionFailedOnce = true;
        }
        else
        {
            Debug.Log("[TwitchEventSub] Subscription to event \"" + eventName + "\" (v" + eventVersion + ") was successful.");
            eventSubscriptionInfo.EventSubscribed = true;
        }
    }

    private void Update()
    {
        // Messages that arrive while Connecting stay queued until every subscription has
        // succeeded.
        if (connectionState == TwitchEventSubConnectionState.Connected)
        {
            if (PlatformHelper.SupportsTwitch && messageQueue != null)
            {
                // Keeps dequeuing until the queue is empty, including items added during the
                // drain. Null payloads are dropped.
                while (!messageQueue.IsEmpty)
                {
                    if (messageQueue.TryDequeue(out TwitchEvent payload) && payload != null)
                    {
                        MessageEventReceivers.HandleEventSubMessage(payload);
                    }
                }
            }
        }
    }

    public void InjectTwitchEvent_TEST_IN_EDITOR_ONLY(TwitchEvent testTwitchEventToInject)
    {
        // Acts only in editor play mode, and only once the socket and queue exist. The event is
        // handed to the socket rather than put straight on the queue.
        if (Application.isEditor && Application.isPlaying)
        {
            if (eventSubWebSocket != null && messageQueue != null)
            {
                if (testTwitchEventToInject != null)
                {
                    eventSubWebSocket.InjectTwitchEvent_TEST_IN_EDITOR_ONLY(testTwitchEventToInject);
                }
            }
        }
    }
}
