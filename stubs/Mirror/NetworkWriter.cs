// Stand-in for the Mirror library's NetworkWriter: a growing byte buffer that the Write extensions fill.
using System;

namespace Mirror
{
    public partial class NetworkWriter
    {
        private byte[] buffer = new byte[64];

        public int Position;

        public void Reset()
        {
            Position = 0;
        }

        public void WriteBytes(byte[] bytes, int offset, int count)
        {
            if (Position + count > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Position + count));
            }
            Buffer.BlockCopy(bytes, offset, buffer, Position, count);
            Position += count;
        }

        public void Write<T>(T value)
        {
            NetworkMessages.EnsureReadWriters();
            if (Writer<T>.write == null)
            {
                throw new InvalidOperationException("No writer for " + typeof(T));
            }
            Writer<T>.write(this, value);
        }

        public ArraySegment<byte> ToArraySegment()
        {
            return new ArraySegment<byte>(buffer, 0, Position);
        }

        public byte[] ToArray()
        {
            byte[] copy = new byte[Position];
            Buffer.BlockCopy(buffer, 0, copy, 0, Position);
            return copy;
        }
    }

    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;
    }
}
