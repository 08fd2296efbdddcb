// Stand-in for the Mirror library's NetworkClient: the local client's connection to the server and its message
// handlers. In this stand-in only the host's own client runs in-process (StartHost); joining a host in another
// process finds no Steam peer and disconnects.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public static partial class NetworkClient
    {
        private static readonly Dictionary<ushort, Action<NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkReader>>();
        private static readonly ConcurrentQueue<byte[]> incoming = new ConcurrentQueue<byte[]>();

        public static NetworkConnection connection { get; private set; }

        public static bool active { get; private set; }

        public static bool isConnected { get; private set; }

        public static bool ready { get; private set; }

        public static Action OnConnectedEvent;
        public static Action OnDisconnectedEvent;

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[NetworkMessages.GetId<T>()] = reader => handler(reader.Read<T>());
        }

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage
        {
            handlers.Remove(NetworkMessages.GetId<T>());
        }

        public static void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            if (connection == null || !isConnected)
            {
                Debug.LogError("[Mirror] NetworkClient.Send when not connected to a server.");
                return;
            }
            connection.Send(message, channelId);
        }

        internal static void ConnectHost()
        {
            NetworkMessages.EnsureReadWriters();
            active = true;
            RegisterHandler<NetworkPongMessage>(msg => NetworkTime.rtt = NetworkTime.localTime - msg.clientTime, false);
            NetworkConnection toServer = null;
            NetworkConnection serverSide = NetworkServer.ConnectLocal(data => incoming.Enqueue(data), () => incoming.Enqueue(null));
            toServer = new NetworkConnection(0, "localhost", data => NetworkServer.Enqueue(serverSide, data), () =>
            {
                NetworkServer.Enqueue(serverSide, null);
                incoming.Enqueue(null);
            });
            connection = toServer;
            incoming.Enqueue(Array.Empty<byte>());
        }

        internal static void Connect(string address)
        {
            NetworkMessages.EnsureReadWriters();
            active = true;
            connection = new NetworkConnection(0, address, data => { }, () => incoming.Enqueue(null));
            Debug.LogWarning("[Mirror] No in-process Steam peer answers at " + address + ".");
            incoming.Enqueue(null);
        }

        public static void Ready()
        {
            if (connection != null && !ready)
            {
                ready = true;
                connection.isReady = true;
                Send(new ReadyMessage());
            }
        }

        public static void AddPlayer()
        {
            Send(new AddPlayerMessage());
        }

        internal static void Pump()
        {
            while (active && incoming.TryDequeue(out byte[] data))
            {
                if (data == null)
                {
                    bool wasConnected = isConnected;
                    isConnected = false;
                    if (wasConnected || connection != null)
                    {
                        OnDisconnectedEvent?.Invoke();
                    }
                    return;
                }
                if (data.Length == 0)
                {
                    isConnected = true;
                    OnConnectedEvent?.Invoke();
                    continue;
                }
                NetworkReader reader = new NetworkReader(data);
                if (NetworkMessages.UnpackId(reader, out ushort id) && handlers.TryGetValue(id, out Action<NetworkReader> handler))
                {
                    handler(reader);
                }
                else
                {
                    Debug.LogWarning("[Mirror] Client got a message without a handler (id " + id + ").");
                }
            }
        }

        public static void Disconnect()
        {
            if (connection != null && isConnected)
            {
                connection.Disconnect();
            }
            isConnected = false;
        }

        public static void Shutdown()
        {
            active = false;
            isConnected = false;
            ready = false;
            connection = null;
            handlers.Clear();
            while (incoming.TryDequeue(out _))
            {
            }
        }
    }
}
