// Stand-in for the Mirror library's message packing: a message is its ushort id (a stable hash of the type's
// full name) followed by the fields as the registered Writer<T> writes them. The project's GeneratedNetworkCode
// registers those writers and readers; it is looked up by name so this file builds without it.
using System;
using System.Collections.Generic;

namespace Mirror
{
    public static partial class NetworkMessages
    {
        private static bool initialized;

        public static void EnsureReadWriters()
        {
            if (!initialized)
            {
                initialized = true;
                typeof(NetworkMessages).Assembly.GetType("Mirror.GeneratedNetworkCode")?.GetMethod("InitReadWriters")?.Invoke(null, null);
            }
        }

        public static ushort GetId<T>() => GetId(typeof(T));

        public static ushort GetId(Type type)
        {
            int hash = 23;
            foreach (char c in type.FullName)
            {
                hash = hash * 31 + c;
            }
            return (ushort)(hash ^ (hash >> 16));
        }

        public static void Pack<T>(T message, NetworkWriter writer) where T : struct, NetworkMessage
        {
            writer.WriteUShort(GetId<T>());
            writer.Write(message);
        }

        public static byte[] Pack<T>(T message) where T : struct, NetworkMessage
        {
            NetworkWriter writer = new NetworkWriter();
            Pack(message, writer);
            return writer.ToArray();
        }

        public static bool UnpackId(NetworkReader reader, out ushort messageId)
        {
            messageId = 0;
            if (reader.Remaining < 2)
            {
                return false;
            }
            messageId = reader.ReadUShort();
            return true;
        }

        public static bool TryUnpack<T>(byte[] data, out T message) where T : struct, NetworkMessage
        {
            NetworkReader reader = new NetworkReader(data);
            message = default;
            if (!UnpackId(reader, out ushort id) || id != GetId<T>())
            {
                return false;
            }
            message = reader.Read<T>();
            return true;
        }
    }
}
