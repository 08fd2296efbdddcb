using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using WebSocketSharp;

/// <summary>
/// Owns the socket, parses raw messages on the socket thread and hands typed events to the main
/// thread through messageQueue.
/// </summary>
[Serializable]
public class TwitchEventSubWebSocket
{
    private WebSocket ws;

    private TwitchEventSub twitchEventSub;
    /// <summary>
    /// Sockets replaced during a reconnect are kept here so they stay open until the new session's
    /// welcome arrives, then closed together.
    /// </summary>
    private readonly List<WebSocket> oldWS = new();
    private string webSocketSessionID = string.Empty;

    // For free-threaded onWebSocketMessage
    private static UnityMainThreadDispatcher mainThreadDispatcher;

    /// <summary>
    /// Handed out by the constructor as its out parameter, so the caller and this class share one
    /// queue instance; never replace it.
    /// </summary>
    private ConcurrentQueue<TwitchEventSubPayloads.TwitchEvent> messageQueue =
        new ConcurrentQueue<TwitchEventSubPayloads.TwitchEvent>();
    /// <summary>
    /// Stores MD5 hashes of recent message IDs for duplicate detection; touched from the socket
    /// thread.
    /// </summary>
    private HashSet<string> messageIDs = new HashSet<string>();

    // Keepalive seconds gets set when we receive a welcome message.
    private static volatile int keepaliveSeconds = 10;

    /// <summary>
    /// The dispatcher is fetched once and shared by all instances, since callbacks from the socket
    /// thread may not touch Unity directly.
    /// </summary>
    public TwitchEventSubWebSocket(
        TwitchEventSub twitchEventSub,
        out ConcurrentQueue<TwitchEventSubPayloads.TwitchEvent> webSocketQueue
    )
    {
        webSocketQueue = messageQueue;
        this.twitchEventSub = twitchEventSub;

        if (mainThreadDispatcher == null)
            mainThreadDispatcher = UnityMainThreadDispatcher.Instance();
    }

    /// <summary>
    /// Routes logging from socket threads to the main thread; the action is silently dropped if no
    /// dispatcher exists.
    /// </summary>
    private static void logThread(Action action)
    {
        if (action != null && mainThreadDispatcher != null)
            mainThreadDispatcher.Enqueue(action);
    }

    public string GetSessionID()
    {
        return webSocketSessionID;
    }

    public void SetupWebsocketConnectionAtURL(string webSocketURL)
    {
        // Set up a Twitch-specific websocket connection for importing event sub messages.
        if (ws != null)
        {
            ws.Close();
            ws = null;
        }

        ws = new WebSocket(UnityEngine.Networking.UnityWebRequest.Redirected(webSocketURL));
        // Limits the connection to TLS 1.2; a ws:// address (the local server) has no TLS settings.
        if (ws.IsSecure)
            ws.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;

        ws.OnMessage += OnMessage;
        ws.OnOpen += OnOpen;
        ws.OnError += OnError;
        ws.OnClose += OnClose;
    }

    /// <summary>
    /// The current socket is parked rather than closed, so no events are lost while the new
    /// connection is set up.
    /// </summary>
    private void reconnectWebSocket(string reconnectionURL)
    {
        if (ws != null && ws.IsAlive)
            oldWS.Add(ws);

        logThread(() =>
        {
            Debug.Log(
                $"{TwitchEventSub.LOG_TAG} Reconnecting at new URL: {reconnectionURL}"
            );
        });
        // Cleared first so SetupWebsocketConnectionAtURL does not close the socket just parked in
        // oldWS.
        ws = null;
        SetupWebsocketConnectionAtURL(reconnectionURL);
        StartWebSocketConnection(true);
    }

    public void StartWebSocketConnection(bool isReconnection)
    {
        logThread(() =>
        {
            Debug.Log(
                $"{TwitchEventSub.LOG_TAG} Starting Twitch EventSub WebSocket {(isReconnection ? "re-" : "")}connection."
            );
        });

        // A fresh start drops queued events and dedupe state; a reconnection keeps both so the
        // handover neither loses queued events nor replays a message seen on both sockets.
        if (!isReconnection)
        {
            // Purge any existing queue data
            while (!messageQueue.IsEmpty)
                messageQueue.TryDequeue(out _);

            messageIDs.Clear();
        }

        // Requires SetupWebsocketConnectionAtURL to have run; ws is null otherwise.
        System.Threading.Tasks.Task.Run(ws.Connect);
    }

    public void StopWebSocketConnection()
    {
        // Should disconnect any web socket connections that are active.
        if (webSocketSessionID != null && webSocketSessionID.Length > 4)
        {
            Debug.Log(
                $"{TwitchEventSub.LOG_TAG} Stopping WebSocket connection with session ID {TwitchEventSub.HashedSessionShort(webSocketSessionID, true)}."
            );
        }

        int oldSockets = oldWS.Count;
        if (oldSockets > 0)
        {
            Debug.Log(
                $"{TwitchEventSub.LOG_TAG} Additionally, {oldSockets} old connection{StringHelper.Plural(oldSockets)} will be closed."
            );
        }

        while (!messageQueue.IsEmpty)
            messageQueue.TryDequeue(out _);

        webSocketSessionID = string.Empty;
        messageIDs.Clear();

        if (ws != null)
        {
            ws.Close();
            ws = null;
        }
        closeOldWebSockets();
    }

    private void closeOldWebSockets()
    {
        foreach (WebSocket sock in oldWS)
            sock.Close();
        oldWS.Clear();
    }

    private void OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
        if (e == null)
            return;

        Debug.LogError(
            $"{TwitchEventSub.LOG_TAG} Twitch EventSub WebSocket error: {e.Message}. Exception: {e.Exception?.Message}"
        );
    }

    private void OnOpen(object sender, EventArgs e)
    {
        Debug.Log($"{TwitchEventSub.LOG_TAG} Twitch EventSub WebSocket connected.");
    }

    private void OnClose(object sender, CloseEventArgs e)
    {
        // With code 1005 a clean close will happen if the socket is still up and is closed via code.

        if (e == null)
            return;

        string wasClean = e.WasClean ? "Clean: Yes" : "Clean: No";
        if (e.Code == 1005)
        {
            Debug.Log(
                $"{TwitchEventSub.LOG_TAG} Twitch EventSub WebSocket closed with code {e.Code}. {wasClean}. Reason: Connection closed, regular shutdown."
            );
        }
        else
        {
            Debug.Log(
                $"{TwitchEventSub.LOG_TAG} Twitch EventSub WebSocket closed with code {e.Code}. {wasClean}. Reason: {e.Reason}"
            );
        }
    }

    private void OnMessage(object sender, MessageEventArgs args)
    {
        // The sender argument has null usage in this instance. The args contain both the message and the message sender.
        // Messages arrive in JSON format and can be parsed into C# Object equivalents to maintain Unity camel case naming conventions.
        // https://dev.twitch.tv/docs/eventsub/handling-websocket-events
        // Twitch message structure type, see link above.

        string m = string.Empty;
        // Prefers the raw frame bytes; the sender-as-string branch lets a caller feed a JSON
        // string directly with null args.
        if (args is { RawData: not null })
            m = Encoding.UTF8.GetString(args.RawData);
        else if (sender != null)
            m = (string)sender;

        // Parsed once loosely with Newtonsoft only to read metadata; the typed parse per message
        // type follows later.
        TwitchEventSubPayloads.WelcomeMessageObject rawTwitchSubMessage =
            Newtonsoft.Json.JsonConvert.DeserializeObject<TwitchEventSubPayloads.WelcomeMessageObject>(m);
        if (rawTwitchSubMessage == null || rawTwitchSubMessage.metadata == null || rawTwitchSubMessage.metadata.message_type == null)
            return;

        string messageId = rawTwitchSubMessage.metadata.message_id;
        string messageType = rawTwitchSubMessage.metadata.message_type;
        string subType = rawTwitchSubMessage.metadata.subscription_type;
        string timestamp = rawTwitchSubMessage.metadata.message_timestamp;
        string version = rawTwitchSubMessage.metadata.subscription_version;
        if (messageId == null)
            messageId = string.Empty;
        if (messageType == null)
            messageType = string.Empty;
        if (subType == null)
            subType = string.Empty;
        if (timestamp == null)
            timestamp = string.Empty;
        if (version == null)
            version = string.Empty;

        // Protect against bad messages, and the "same message received again" scenario
        if (
            StringHelper.IsNullOrEmpty(messageId)
            || messageId.Length > 512
        )
            return;

        // Hashing gives every stored key a fixed size regardless of ID length.
        messageId = HashHelper.ComputeMD5Hash(messageId);
        if (messageIDs.Contains(messageId))
            return;

        messageIDs.Add(messageId);
        if (Application.isEditor)
            twitchEventSub.MessageIDs_DEBUG.Add(messageId);

        // Bounds memory by wiping everything once 129 IDs are held; a message repeated just after
        // a wipe will get through again.
        if (messageIDs.Count > 128)
        {
            messageIDs.Clear();
            if (Application.isEditor)
                twitchEventSub.MessageIDs_DEBUG.Clear();
        }

        // Time, won't use it yet.
        DateTime.TryParse(timestamp, out _);

        // Handle this message in the main thread.
        TwitchEventSubEvents.TryGetMessageType(messageType, out TwitchEventSubMessageType messageTypeEnum);
        // Message types missing from the map leave the enum at its default and match none of the
        // branches below.
        bool foundEvent = TwitchEventSubEvents.TryGetEventType(subType, out TwitchEventSubEventType subTypeEnum);
        bool foundVersion = TwitchEventSubEvents.TryGetVersion(version, out TwitchEventSubEventVersion versionEnum);

        if (messageTypeEnum == TwitchEventSubMessageType.SessionWelcome)
        {
            // On connect, Twitch sends this structured message containing a session ID that can be used to connect
            // to any events we might want to consume. The other key field is the recommended keepalive timeout (check below).
            TwitchEventSubPayloads.WelcomeMessageObject welcomeMessage =
                UnityEngine.JsonUtility.FromJson<TwitchEventSubPayloads.WelcomeMessageObject>(m);
            webSocketSessionID = welcomeMessage.payload.session.id;

            int parsedKeepalive;
            // Falls back to 12 seconds when the welcome's timeout string doesn't parse.
            int newKeepAlive = int.TryParse(welcomeMessage.payload.session.keepalive_timeout_seconds, out parsedKeepalive)? parsedKeepalive : 12;
            keepaliveSeconds = newKeepAlive;

            // Counted before closeOldWebSockets runs, since the logging closure executes later on
            // the main thread after the list is cleared.
            int oldWebSocketCount = oldWS.Count;
            logThread(() =>
            {
                Debug.Log(
                    $"{TwitchEventSub.LOG_TAG} Received welcome message via Twitch EventSub WebSocket. " +
                        $"Keepalive is {keepaliveSeconds} seconds. Extracting session ID..."
                );

                if (oldWebSocketCount > 0)
                {
                    Debug.Log(
                        $"Closing {oldWebSocketCount} old WebSocket connection{StringHelper.Plural(oldWebSocketCount)}."
                    );
                }

                Debug.Log(
                    $"{TwitchEventSub.LOG_TAG} WebSocket session ID: {TwitchEventSub.HashedSessionShort(webSocketSessionID, true)}"
                );
                Debug.Log(
                    $"{TwitchEventSub.LOG_TAG} This session ID will be used to subscribe to new event notifications."
                );
            });

            // The new timeout is passed on; a keepalive message below passes -1 instead, so no new
            // timeout value is given there.
            mainThreadDispatcher.Enqueue(() =>
            {
                twitchEventSub.ReceivedEventSubKeepalive(keepaliveSeconds);
            });

            // Close any old WebSocket objects that are open
            closeOldWebSockets();
        }
        else if (messageTypeEnum == TwitchEventSubMessageType.SessionReconnect)
        {
            // If Twitch ever knows that they're going to sever this WebSocket connection, they can instruct us to begin
            // a new one. This is undocumented in the EventSub CLI.
            // This is a new connection arriving. A reconnect URL arrived and we should connect to it. The old connection will
            // stay up until twitch closes it.
            TwitchEventSubPayloads.WelcomeMessageObject reconnectMessage =
                UnityEngine.JsonUtility.FromJson<TwitchEventSubPayloads.WelcomeMessageObject>(m);

            // A missing reconnect URL is not checked here and is passed straight to a new socket.
            string reconnectURL = reconnectMessage.payload.session.reconnect_url;

            logThread(() =>
            {
                Debug.Log(
                    $"{TwitchEventSub.LOG_TAG} Received session reconnect message. Old WebSocket stays open until Twitch closes it. Will now attempt to reconnect to {reconnectURL}"
                );
            });

            reconnectWebSocket(reconnectURL);
        }
        else if (messageTypeEnum == TwitchEventSubMessageType.SessionKeepalive)
        {
            // .. and this confirms that they're still going; apparently this happens every 10s or so.
            mainThreadDispatcher.Enqueue(() =>
            {
                twitchEventSub.ReceivedEventSubKeepalive(-1);
            });
        }
        else if (messageTypeEnum == TwitchEventSubMessageType.Revocation)
        {
            // nothing about this on the documentation, ignoring.
            logThread(() =>
            {
                Debug.Log(
                    $"{TwitchEventSub.LOG_TAG} Received revocation message via WebSocket. Ignoring."
                );
            });
        }
        else if (messageTypeEnum == TwitchEventSubMessageType.Notification)
        {
            // EventSub has sent some information to us about an event. Currently we do not filter incoming events that we didn't subscribe to
            if (foundEvent && args != null)
            {
                reveivedEvent(subTypeEnum, m);
            }
        }
    }

    /// <summary>
    /// Deserializes a notification into its registered payload class and queues it; any failure is
    /// logged on the main thread and the event dropped.
    /// </summary>
    private void reveivedEvent(TwitchEventSubEventType eventType, string eventMessage)
    {
        bool processed = false;
        bool deserializeError = false;
        try
        {
            bool eventResult = TwitchEventSubEvents.TryGetPayloadType(
                eventType,
                out Type messageType
            );

            if (eventResult && messageType != null)
            {
                // JsonUtility reads the whole message into the payload class, so payload classes
                // must mirror the full message structure, not only the event body.
                TwitchEventSubPayloads.TwitchEvent t =
                    UnityEngine.JsonUtility.FromJson(eventMessage, messageType) as TwitchEventSubPayloads.TwitchEvent;
                // Set here because the JSON does not carry this field; HandleEventSubMessage
                // switches on it.
                t.eventType_internal = eventType;
                messageQueue.Enqueue(t);
                processed = true;
            }
        }
        catch (Exception)
        {
            // Failed conversion from JSON, maybe this is a new message type? No further "usable" code after this
            processed = false;
            deserializeError = true;
        }

        if (!processed)
        {
            logThread(() =>
            {
                string errorReason = (
                    deserializeError
                        ? "Exception during deserialization"
                        : "Payload structure definition not found for this type"
                );
                Debug.LogError(
                    $"{TwitchEventSub.LOG_TAG} Received message of type \"{eventType}\" but failed to deserialize. Reason: {errorReason}."
                );
            });
            return;
        }
    }

    /// <summary>
    /// Lets editor tests push an event as if received; ignored outside Play Mode in the editor, and
    /// the injected event's eventType_internal must already be set.
    /// </summary>
    public void InjectTwitchEvent_TEST_IN_EDITOR_ONLY(TwitchEventSubPayloads.TwitchEvent testTwitchEventToInject)
    {
        if (!Application.isEditor || !Application.isPlaying || messageQueue == null || testTwitchEventToInject == null)
            return;

        messageQueue.Enqueue(testTwitchEventToInject);
    }
}
