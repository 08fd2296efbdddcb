// Stand-in for the Mirror library's NetworkManager: starts and stops host/client, runs authentication, creates
// the player object, and pumps the in-process transport once a frame.
using UnityEngine;

namespace Mirror
{
    public partial class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public bool autoCreatePlayer = true;
        public GameObject playerPrefab;
        public NetworkAuthenticator authenticator;

        public virtual void Awake()
        {
            singleton = this;
        }

        protected void LateUpdate()
        {
            NetworkServer.Pump();
            NetworkClient.Pump();
        }

        // The statics outlive the manager: its end drops server, client and spawned objects without callbacks.
        public virtual void OnDestroy()
        {
            if (singleton != this)
            {
                return;
            }
            singleton = null;
            NetworkServer.OnConnectedEvent = null;
            NetworkServer.OnDisconnectedEvent = null;
            NetworkClient.OnConnectedEvent = null;
            NetworkClient.OnDisconnectedEvent = null;
            NetworkClient.Shutdown();
            NetworkServer.Shutdown();
            NetworkIdentity.spawned.Clear();
        }

        public void StartHost()
        {
            singleton = this;
            StartServerInternal();
            NetworkClient.OnConnectedEvent = OnClientConnectInternal;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
            NetworkClient.ConnectHost();
            authenticator?.OnStartClient();
            OnStartClient();
        }

        public void StartServer()
        {
            singleton = this;
            StartServerInternal();
        }

        private void StartServerInternal()
        {
            NetworkServer.OnConnectedEvent = OnServerConnectInternal;
            NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
            NetworkServer.Listen(maxConnections);
            authenticator?.OnStartServer();
            OnStartServer();
        }

        public void StartClient()
        {
            singleton = this;
            NetworkClient.OnConnectedEvent = OnClientConnectInternal;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
            NetworkClient.Connect(networkAddress);
            authenticator?.OnStartClient();
            OnStartClient();
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            authenticator?.OnStopServer();
            OnStopServer();
            foreach (NetworkIdentity identity in new System.Collections.Generic.List<NetworkIdentity>(NetworkIdentity.spawned.Values))
            {
                NetworkServer.DestroyPlayerForConnection(identity.connectionToClient);
            }
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            if (!NetworkClient.active)
            {
                return;
            }
            authenticator?.OnStopClient();
            OnStopClient();
            bool wasConnected = NetworkClient.isConnected;
            NetworkConnection conn = NetworkClient.connection;
            NetworkClient.Disconnect();
            NetworkClient.Shutdown();
            if (wasConnected)
            {
                OnClientDisconnect(conn);
            }
        }

        private void OnServerConnectInternal(NetworkConnection conn)
        {
            if (authenticator != null)
            {
                authenticator.OnServerAuthenticated = OnServerAuthenticated;
                authenticator.OnServerAuthenticate(conn);
            }
            else
            {
                OnServerAuthenticated(conn);
            }
        }

        private void OnServerAuthenticated(NetworkConnection conn)
        {
            conn.isAuthenticated = true;
            OnServerConnect(conn);
        }

        private void OnClientConnectInternal()
        {
            if (authenticator != null)
            {
                authenticator.OnClientAuthenticated = OnClientAuthenticated;
                authenticator.OnClientAuthenticate();
            }
            else
            {
                OnClientAuthenticated();
            }
        }

        private void OnClientAuthenticated()
        {
            NetworkClient.connection.isAuthenticated = true;
            OnClientConnect(NetworkClient.connection);
        }

        private void OnClientDisconnectInternal()
        {
            NetworkConnection conn = NetworkClient.connection;
            StopClient();
            OnClientDisconnect(conn);
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            if (playerPrefab == null || conn.identity != null)
            {
                return;
            }
            GameObject player = Instantiate(playerPrefab);
            player.SetActive(true);
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            NetworkClient.Ready();
            if (autoCreatePlayer)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }
    }
}
