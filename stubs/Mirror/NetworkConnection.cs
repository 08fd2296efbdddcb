// Stand-in for the Mirror library's NetworkConnection: one end of a link, sending packed messages through the
// link the transport gave it (the host's local link or an in-process peer).
using System;

namespace Mirror
{
    public partial class NetworkConnection
    {
        public readonly int connectionId;
        public string address;
        public bool isAuthenticated;
        public bool isReady;
        public NetworkIdentity identity;
        public object authenticationData;

        internal readonly Action<byte[]> deliver;
        internal readonly Action disconnect;

        internal NetworkConnection(int connectionId, string address, Action<byte[]> deliver, Action disconnect)
        {
            this.connectionId = connectionId;
            this.address = address;
            this.deliver = deliver;
            this.disconnect = disconnect;
        }

        public void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            deliver(NetworkMessages.Pack(message));
        }

        public void Disconnect()
        {
            isReady = false;
            disconnect();
        }

        public override string ToString() => "connection(" + connectionId + ")";
    }
}
