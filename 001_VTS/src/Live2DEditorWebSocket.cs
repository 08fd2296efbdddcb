using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using VTS.Unity;

namespace VTS.Core
{
    /// <summary>
    /// Request/response link to the Live2D Cubism Editor over a websocket: each request gets a RequestId that the
    /// answer carries back; event notifications are routed by method name. Callbacks run in Tick.
    /// </summary>
    public class Live2DEditorWebSocket : IDisposable
    {
        private const float REQUEST_TIMEOUT_SECONDS = 10f;

        private WebSocketSharpImpl socket;
        private NewtonsoftJsonUtilityImpl json;
        private UnityLive2EditorAPILoggerImpl logger;
        private string ip = "127.0.0.1";
        private int port = 22033;
        private float clock;
        private readonly Dictionary<string, PendingRequest> pending = new Dictionary<string, PendingRequest>();
        private readonly Dictionary<string, Action<string>> eventHandlers = new Dictionary<string, Action<string>>();

        private class PendingRequest
        {
            public float SentAt;
            public Action<string> OnResponse;
            public Action<Live2DEditorErrorData> OnError;
        }

        public void Initialize(WebSocketSharpImpl socket, NewtonsoftJsonUtilityImpl json, UnityLive2EditorAPILoggerImpl logger)
        {
            this.socket = socket;
            this.json = json;
            this.logger = logger;
        }

        public void SetIPAddress(string ip)
        {
            this.ip = ip;
        }

        public void SetPort(int port)
        {
            this.port = port;
        }

        public void Connect(Action onConnect, Action onDisconnect, Action<Exception> onError)
        {
            socket.Start($"ws://{ip}:{port}", onMessage, onConnect, onDisconnect, onError);
        }

        public void Send<TRequest, TResponse, TEvent>(TRequest request, Action<TResponse> onSuccess, Action<Live2DEditorErrorData> onError, Action<TEvent> onEvent = null)
            where TRequest : Live2DEditorMessage
            where TResponse : Live2DEditorMessage
            where TEvent : Live2DEditorMessage, new()
        {
            request.RequestId = Guid.NewGuid().ToString("N");
            if (request.Timestamp == 0)
            {
                request.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }

            pending[request.RequestId] = new PendingRequest
            {
                SentAt = clock,
                OnResponse = text => onSuccess?.Invoke(json.FromJson<TResponse>(text)),
                OnError = onError
            };

            if (onEvent != null && typeof(TEvent) != typeof(TRequest))
            {
                eventHandlers[new TEvent().Method] = text => onEvent(json.FromJson<TEvent>(text));
            }

            socket.Send(json.ToJson(request));
        }

        public void Tick(float deltaTime)
        {
            clock += deltaTime;
            socket?.Tick();

            List<string> expired = new List<string>();
            foreach (KeyValuePair<string, PendingRequest> request in pending)
            {
                if (clock - request.Value.SentAt > REQUEST_TIMEOUT_SECONDS)
                {
                    expired.Add(request.Key);
                }
            }

            expired.ForEach(id => pending.Remove(id));
        }

        private void onMessage(string text)
        {
            JObject message;
            try
            {
                message = JObject.Parse(text);
            }
            catch (Exception)
            {
                logger.LogError("Received a message that is not JSON.");
                return;
            }

            string type = (string)message["Type"];
            string requestId = (string)message["RequestId"];
            if (type == Live2DEditorMessage.TYPE_EVENT)
            {
                if (eventHandlers.TryGetValue((string)message["Method"] ?? string.Empty, out Action<string> handler))
                {
                    handler(text);
                }

                return;
            }

            if (requestId == null || !pending.TryGetValue(requestId, out PendingRequest request))
            {
                return;
            }

            pending.Remove(requestId);
            if (type == Live2DEditorMessage.TYPE_ERROR)
            {
                request.OnError?.Invoke(json.FromJson<Live2DEditorErrorData>(text));
            }
            else
            {
                request.OnResponse(text);
            }
        }

        public void Dispose()
        {
            pending.Clear();
            eventHandlers.Clear();
            socket?.Stop();
            socket = null;
        }
    }
}
