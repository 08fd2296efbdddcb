// Stand-in for the Mirror library's NetworkAuthenticator: the base the project's authenticator derives from.
using System;
using UnityEngine;

namespace Mirror
{
    public abstract partial class NetworkAuthenticator : MonoBehaviour
    {
        public Action<NetworkConnection> OnServerAuthenticated;
        public Action OnClientAuthenticated;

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

        public abstract void OnServerAuthenticate(NetworkConnection conn);

        public abstract void OnClientAuthenticate();

        protected void ServerAccept(NetworkConnection conn)
        {
            OnServerAuthenticated?.Invoke(conn);
        }

        protected void ServerReject(NetworkConnection conn)
        {
            conn.Disconnect();
        }

        protected void ClientAccept()
        {
            OnClientAuthenticated?.Invoke();
        }

        protected void ClientReject()
        {
            NetworkClient.connection?.Disconnect();
        }
    }
}
