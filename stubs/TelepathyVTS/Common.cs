// Stand-in for the TelepathyVTS library's shared part: messages framed by a 4-byte big-endian length over TCP,
// received on a thread per connection and queued for GetNextMessage on the main thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;

namespace TelepathyVTS
{
    public abstract partial class Common
    {
        public const int MaxMessageSize = 16 * 1024 * 1024;

        protected readonly ConcurrentQueue<Message> receiveQueue = new ConcurrentQueue<Message>();

        public int ReceiveQueueCount => receiveQueue.Count;

        public bool GetNextMessage(out Message message)
        {
            return receiveQueue.TryDequeue(out message);
        }

        protected static bool SendFrame(NetworkStream stream, byte[] data)
        {
            if (stream == null || data == null || data.Length > MaxMessageSize)
            {
                return false;
            }
            byte[] frame = new byte[4 + data.Length];
            frame[0] = (byte)(data.Length >> 24);
            frame[1] = (byte)(data.Length >> 16);
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, frame, 4, data.Length);
            try
            {
                lock (stream)
                {
                    stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected void ReceiveLoop(int connectionId, TcpClient tcp)
        {
            NetworkStream stream = tcp.GetStream();
            byte[] header = new byte[4];
            try
            {
                while (ReadExactly(stream, header))
                {
                    int size = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                    if (size < 0 || size > MaxMessageSize)
                    {
                        break;
                    }
                    byte[] data = new byte[size];
                    if (!ReadExactly(stream, data))
                    {
                        break;
                    }
                    receiveQueue.Enqueue(new Message(connectionId, EventType.Data, data));
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            tcp.Close();
            receiveQueue.Enqueue(new Message(connectionId, EventType.Disconnected, null));
        }

        private static bool ReadExactly(NetworkStream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }
    }
}
