// Stand-in for the TelepathyVTS library's Client: connects in the background, then sends and receives framed messages.
using System;
using System.Net.Sockets;
using System.Threading;

namespace TelepathyVTS
{
    public partial class Client : Common
    {
        private TcpClient tcp;
        private volatile bool connecting;

        public bool Connecting => connecting;

        public bool Connected => tcp != null && tcp.Client != null && tcp.Connected && !connecting;

        public void Connect(string ip, int port, bool noDelay = true)
        {
            if (Connecting || Connected)
            {
                return;
            }
            connecting = true;
            TcpClient connection = new TcpClient { NoDelay = noDelay };
            tcp = connection;
            new Thread(() =>
            {
                try
                {
                    connection.Connect(ip, port);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is ArgumentException)
                {
                    connecting = false;
                    receiveQueue.Enqueue(new Message(0, EventType.Disconnected, null));
                    connection.Close();
                    return;
                }
                connecting = false;
                receiveQueue.Enqueue(new Message(0, EventType.Connected, null));
                ReceiveLoop(0, connection);
            }) { IsBackground = true }.Start();
        }

        public bool Send(byte[] data)
        {
            return Connected && SendFrame(tcp.GetStream(), data);
        }

        public void Disconnect()
        {
            if (tcp != null)
            {
                tcp.Close();
                connecting = false;
            }
        }
    }
}
