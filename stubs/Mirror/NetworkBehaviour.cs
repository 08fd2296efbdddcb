// Stand-in for the Mirror library's NetworkBehaviour: a component of a spawned object, told when it starts and
// stops on the server and the client.
using System;
using UnityEngine;

namespace Mirror
{
    public partial class NetworkBehaviour : MonoBehaviour
    {
        public struct NetworkBehaviourSyncVar
        {
            public uint netId;
            public byte componentIndex;

            public NetworkBehaviourSyncVar(uint netId, int componentIndex)
            {
                this.netId = netId;
                this.componentIndex = (byte)componentIndex;
            }
        }

        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();

        public uint netId => netIdentity != null ? netIdentity.netId : 0;

        public bool isServer => netIdentity != null && netIdentity.isServer;

        public bool isClient => netIdentity != null && netIdentity.isClient;

        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;

        public NetworkConnection connectionToClient => netIdentity?.connectionToClient;

        public int ComponentIndex => Array.IndexOf(GetComponents<NetworkBehaviour>(), this);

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
