using System;
using System.Collections.Concurrent;
using VTS.Unity;
using WebSocketSharp;

namespace VTS.Core
{
    /// <summary>
    /// Websocket client of the Live2D Cubism Editor link. Socket callbacks arrive on other threads; they are queued
    /// and handed on in Tick on the main thread.
    /// </summary>
    public class WebSocketSharpImpl
    {
        private readonly UnityLive2EditorAPILoggerImpl logger;
        private readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();
        private WebSocket socket;

        public WebSocketSharpImpl(UnityLive2EditorAPILoggerImpl logger)
        {
            this.logger = logger;
        }

        public bool IsConnected
        {
            get { return socket != null && socket.ReadyState == WebSocketState.Open; }
        }

        public void Start(string url, Action<string> onMessage, Action onConnect, Action onDisconnect, Action<Exception> onError)
        {
            socket = new WebSocket(url);
            socket.OnOpen += (sender, e) => pending.Enqueue(onConnect);
            socket.OnMessage += (sender, e) => pending.Enqueue(() => onMessage(e.Data));
            socket.OnClose += (sender, e) => pending.Enqueue(onDisconnect);
            socket.OnError += (sender, e) => pending.Enqueue(() => onError(e.Exception ?? new Exception(e.Message)));
            System.Threading.Tasks.Task.Run(() => socket.Connect());
        }

        public void Send(string message)
        {
            if (IsConnected)
            {
                socket.Send(message);
            }
            else
            {
                logger.LogWarning("Tried to send a message while not connected.");
            }
        }

        public void Tick()
        {
            while (pending.TryDequeue(out Action action))
            {
                action?.Invoke();
            }
        }

        public void Stop()
        {
            WebSocket closing = socket;
            socket = null;
            if (closing != null && closing.ReadyState != WebSocketState.Closed)
            {
                System.Threading.Tasks.Task.Run(() => closing.Close());
            }
        }
    }
}
