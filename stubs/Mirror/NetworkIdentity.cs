// Stand-in for the Mirror library's NetworkIdentity: the network id and ownership of a spawned object.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public partial class NetworkIdentity : MonoBehaviour
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public uint netId;
        public bool isServer;
        public bool isClient;
        public bool isLocalPlayer;
        public NetworkConnection connectionToClient;
    }
}
