// Stand-in for TwitchLib.Communication (outside library): the websocket connection the chat client talks IRC over.
// Runs on the WebSocketSharp package; the address is a setting (Address) so runs and tests point it at 127.0.0.1.
using System;
using WebSocketSharp;

namespace TwitchLib.Communication.Models
{
    public partial class ClientOptions
    {
        public int MessagesAllowedInPeriod { get; set; } = 100;
        public TimeSpan ThrottlingPeriod { get; set; } = TimeSpan.FromSeconds(30);
    }
}

namespace TwitchLib.Communication.Interfaces
{
    public interface IClient
    {
        event Action Opened;
        event Action<string> MessageReceived;
        event Action<string> Failed;
        event Action Closed;
        bool IsConnected { get; }
        void Open();
        void Send(string line);
        void Close();
    }
}

namespace TwitchLib.Communication.Events
{
}

namespace TwitchLib.Communication.Clients
{
    using TwitchLib.Communication.Interfaces;
    using TwitchLib.Communication.Models;

    public partial class WebSocketClient : IClient
    {
        /// The chat server's address; the environment variable TWITCH_CHAT_WS overrides the default.
        public static string Address = Environment.GetEnvironmentVariable("TWITCH_CHAT_WS") ?? "wss://irc-ws.chat.twitch.tv:443";

        public ClientOptions Options { get; }
        private WebSocket socket;

        public event Action Opened;
        public event Action<string> MessageReceived;
        public event Action<string> Failed;
        public event Action Closed;

        public WebSocketClient(ClientOptions options = null)
        {
            Options = options ?? new ClientOptions();
        }

        public bool IsConnected => socket != null && socket.ReadyState == WebSocketState.Open;

        public void Open()
        {
            socket = new WebSocket(Address);
            socket.OnMessage += (s, e) =>
            {
                foreach (string line in e.Data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    MessageReceived?.Invoke(line);
                }
            };
            socket.OnError += (s, e) => Failed?.Invoke(e.Message);
            socket.OnClose += (s, e) => Closed?.Invoke();
            // Opened is raised once Connect has returned, not from OnOpen: websocket-sharp on .NET loses a reply that
            // arrives while its OnOpen handlers still run.
            WebSocket opening = socket;
            System.Threading.Tasks.Task.Run(() =>
            {
                opening.Connect();
                if (opening.ReadyState == WebSocketState.Open)
                {
                    Opened?.Invoke();
                }
            });
        }

        public void Send(string line)
        {
            if (IsConnected)
            {
                socket.Send(line);
            }
        }

        public void Close()
        {
            WebSocket closing = socket;
            System.Threading.Tasks.Task.Run(() => closing?.Close());
        }
    }
}
