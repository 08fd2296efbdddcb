// Stand-in for the Mirror library's NetworkReader: reads what a NetworkWriter wrote, failing past the end.
using System;
using System.IO;

namespace Mirror
{
    public partial class NetworkReader
    {
        private readonly ArraySegment<byte> data;

        public int Position;

        public NetworkReader(byte[] bytes) : this(new ArraySegment<byte>(bytes))
        {
        }

        public NetworkReader(ArraySegment<byte> segment)
        {
            data = segment;
        }

        public int Remaining => data.Count - Position;

        public ArraySegment<byte> ReadBytesSegment(int count)
        {
            if (count < 0 || count > Remaining)
            {
                throw new EndOfStreamException("ReadBytesSegment out of range: " + count + " of " + Remaining);
            }
            ArraySegment<byte> result = new ArraySegment<byte>(data.Array, data.Offset + Position, count);
            Position += count;
            return result;
        }

        public T Read<T>()
        {
            NetworkMessages.EnsureReadWriters();
            if (Reader<T>.read == null)
            {
                throw new InvalidOperationException("No reader for " + typeof(T));
            }
            return Reader<T>.read(this);
        }
    }

    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;
    }
}
