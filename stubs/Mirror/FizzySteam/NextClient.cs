// Stand-in for FizzySteam's NextClient: the byte counters of the client side, and a Steam peer that joins the
// in-process host by its Steam ID (what a collab participant's machine would be). A peer sends and receives
// packed messages as bytes.
using System.Collections.Concurrent;

namespace Mirror.FizzySteam
{
    public partial class NextClient
    {
        public static int UpBytes;
        public static int DownBytes;

        private NetworkConnection serverSide;

        public readonly ulong SteamID;
        public readonly ConcurrentQueue<byte[]> Received = new ConcurrentQueue<byte[]>();

        public bool Connected { get; private set; }

        private NextClient(ulong steamID)
        {
            SteamID = steamID;
        }

        public static NextClient JoinLocalHost(ulong steamID)
        {
            if (!NetworkServer.active)
            {
                return null;
            }
            NextClient peer = new NextClient(steamID) { Connected = true };
            peer.serverSide = NetworkServer.ConnectRemote(steamID.ToString(), data =>
            {
                NextServer.UpBytes += data.Length;
                peer.Received.Enqueue(data);
            }, () => peer.Connected = false);
            return peer;
        }

        public void Send(byte[] data)
        {
            if (Connected)
            {
                NextServer.DownBytes += data.Length;
                NetworkServer.Enqueue(serverSide, data);
            }
        }

        public void Send<T>(T message) where T : struct, NetworkMessage => Send(NetworkMessages.Pack(message));

        public void Disconnect()
        {
            if (Connected)
            {
                serverSide.Disconnect();
            }
        }
    }
}
