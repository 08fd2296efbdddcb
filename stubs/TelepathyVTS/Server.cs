// Stand-in for the TelepathyVTS library's Server: a TCP listener on 127.0.0.1 giving each client a connection id.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TelepathyVTS
{
    public partial class Server : Common
    {
        private TcpListener listener;
        private Thread listenerThread;
        private int nextConnectionId;
        private readonly ConcurrentDictionary<int, TcpClient> clients = new ConcurrentDictionary<int, TcpClient>();

        public bool PortWasTaken { get; private set; }

        public bool Active => listenerThread != null && listenerThread.IsAlive;

        public bool Start(int port)
        {
            if (Active)
            {
                return false;
            }
            PortWasTaken = false;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.ExclusiveAddressUse = true;
                listener.Start();
            }
            catch (SocketException e)
            {
                PortWasTaken = e.SocketErrorCode == SocketError.AddressAlreadyInUse || e.SocketErrorCode == SocketError.AccessDenied;
                listener = null;
                return false;
            }
            TcpListener started = listener;
            listenerThread = new Thread(() => AcceptLoop(started)) { IsBackground = true };
            listenerThread.Start();
            return true;
        }

        private void AcceptLoop(TcpListener acceptOn)
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = acceptOn.AcceptTcpClient();
                    tcp.NoDelay = true;
                    int id = Interlocked.Increment(ref nextConnectionId);
                    clients[id] = tcp;
                    receiveQueue.Enqueue(new Message(id, EventType.Connected, null));
                    new Thread(() =>
                    {
                        ReceiveLoop(id, tcp);
                        clients.TryRemove(id, out _);
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        public bool Send(int connectionId, byte[] data)
        {
            return clients.TryGetValue(connectionId, out TcpClient tcp) && tcp.Connected && SendFrame(tcp.GetStream(), data);
        }

        public string GetClientAddress(int connectionId)
        {
            if (clients.TryGetValue(connectionId, out TcpClient tcp))
            {
                try
                {
                    return ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                }
            }
            return "";
        }

        public bool Disconnect(int connectionId)
        {
            if (clients.TryRemove(connectionId, out TcpClient tcp))
            {
                tcp.Close();
                return true;
            }
            return false;
        }

        public void Stop()
        {
            if (!Active)
            {
                return;
            }
            listener.Stop();
            listenerThread.Join(1000);
            listenerThread = null;
            foreach (TcpClient tcp in clients.Values)
            {
                tcp.Close();
            }
            clients.Clear();
        }
    }
}
