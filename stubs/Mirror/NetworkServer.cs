// Stand-in for the Mirror library's NetworkServer: connections, message handlers and player objects of the
// host; transport events are queued and handled when the NetworkManager pumps them each frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public static partial class NetworkServer
    {
        private static readonly Dictionary<ushort, (Action<NetworkConnection, NetworkReader> handle, bool requireAuthentication)> handlers =
            new Dictionary<ushort, (Action<NetworkConnection, NetworkReader>, bool)>();
        private static readonly ConcurrentQueue<(NetworkConnection connection, byte[] data)> incoming = new ConcurrentQueue<(NetworkConnection, byte[])>();
        private static uint nextNetId;
        private static int nextConnectionId;

        public static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();

        public static bool active { get; private set; }

        public static NetworkConnection localConnection { get; private set; }

        public static Action<NetworkConnection> OnConnectedEvent;
        public static Action<NetworkConnection> OnDisconnectedEvent;

        public static void Listen(int maxConnections)
        {
            NetworkMessages.EnsureReadWriters();
            active = true;
            RegisterHandler<ReadyMessage>((conn, msg) => conn.isReady = true);
            RegisterHandler<AddPlayerMessage>((conn, msg) => NetworkManager.singleton?.OnServerAddPlayer(conn));
            RegisterHandler<NetworkPingMessage>((conn, msg) => conn.Send(new NetworkPongMessage { clientTime = msg.clientTime, serverTime = NetworkTime.localTime }), false);
        }

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[NetworkMessages.GetId<T>()] = ((conn, reader) => handler(conn, reader.Read<T>()), requireAuthentication);
        }

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage
        {
            handlers.Remove(NetworkMessages.GetId<T>());
        }

        public static void SendToAll<T>(T message, int channelId = Channels.Reliable, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            if (!active)
            {
                return;
            }
            foreach (NetworkConnection conn in new List<NetworkConnection>(connections.Values))
            {
                if (!sendToReadyOnly || conn.isReady)
                {
                    conn.Send(message, channelId);
                }
            }
        }

        internal static NetworkConnection ConnectLocal(Action<byte[]> toClient, Action disconnectClient)
        {
            NetworkConnection conn = null;
            conn = new NetworkConnection(0, "localhost", toClient, () => Enqueue(conn, null));
            localConnection = conn;
            Enqueue(conn, Array.Empty<byte>());
            return conn;
        }

        internal static NetworkConnection ConnectRemote(string address, Action<byte[]> toPeer, Action closePeer)
        {
            NetworkConnection conn = null;
            conn = new NetworkConnection(++nextConnectionId, address, toPeer, () =>
            {
                closePeer();
                Enqueue(conn, null);
            });
            Enqueue(conn, Array.Empty<byte>());
            return conn;
        }

        // data: empty = connected, null = disconnected, else a packed message.
        internal static void Enqueue(NetworkConnection conn, byte[] data)
        {
            incoming.Enqueue((conn, data));
        }

        internal static void Pump()
        {
            while (active && incoming.TryDequeue(out var next))
            {
                NetworkConnection conn = next.connection;
                if (next.data == null)
                {
                    RemoveConnection(conn);
                }
                else if (next.data.Length == 0)
                {
                    connections[conn.connectionId] = conn;
                    OnConnectedEvent?.Invoke(conn);
                }
                else if (connections.ContainsKey(conn.connectionId))
                {
                    Handle(conn, next.data);
                }
            }
        }

        private static void Handle(NetworkConnection conn, byte[] data)
        {
            NetworkReader reader = new NetworkReader(data);
            if (!NetworkMessages.UnpackId(reader, out ushort id) || !handlers.TryGetValue(id, out var handler))
            {
                Debug.LogWarning("[Mirror] Unknown message id " + id + " from " + conn + ", disconnecting.");
                conn.Disconnect();
                return;
            }
            if (handler.requireAuthentication && !conn.isAuthenticated)
            {
                Debug.LogWarning("[Mirror] Message from unauthenticated " + conn + ", disconnecting.");
                conn.Disconnect();
                return;
            }
            try
            {
                handler.handle(conn, reader);
            }
            catch (Exception e) when (e is System.IO.EndOfStreamException || e is InvalidOperationException || e is OverflowException || e is ArgumentException)
            {
                Debug.LogError("[Mirror] Failed to read message from " + conn + ": " + e.Message);
                conn.Disconnect();
            }
        }

        private static void RemoveConnection(NetworkConnection conn)
        {
            if (connections.Remove(conn.connectionId))
            {
                OnDisconnectedEvent?.Invoke(conn);
                if (conn == localConnection)
                {
                    localConnection = null;
                }
            }
        }

        public static void AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>() ?? player.AddComponent<NetworkIdentity>();
            identity.netId = ++nextNetId;
            identity.connectionToClient = conn;
            identity.isServer = true;
            identity.isClient = NetworkClient.active;
            identity.isLocalPlayer = conn == localConnection;
            conn.identity = identity;
            NetworkIdentity.spawned[identity.netId] = identity;
            foreach (NetworkBehaviour behaviour in player.GetComponents<NetworkBehaviour>())
            {
                behaviour.OnStartServer();
                if (identity.isClient)
                {
                    behaviour.OnStartClient();
                }
            }
        }

        public static void DestroyPlayerForConnection(NetworkConnection conn)
        {
            NetworkIdentity identity = conn?.identity;
            if (identity == null)
            {
                return;
            }
            conn.identity = null;
            NetworkIdentity.spawned.Remove(identity.netId);
            foreach (NetworkBehaviour behaviour in identity.GetComponents<NetworkBehaviour>())
            {
                if (identity.isClient)
                {
                    behaviour.OnStopClient();
                }
                behaviour.OnStopServer();
            }
            UnityEngine.Object.Destroy(identity.gameObject);
        }

        public static void Shutdown()
        {
            if (!active)
            {
                return;
            }
            foreach (NetworkConnection conn in new List<NetworkConnection>(connections.Values))
            {
                if (conn != localConnection)
                {
                    conn.disconnect();
                }
                RemoveConnection(conn);
            }
            active = false;
            handlers.Clear();
            localConnection = null;
            while (incoming.TryDequeue(out _))
            {
            }
        }
    }
}
