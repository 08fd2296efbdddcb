// Stand-in for the Mirror library's NetworkReaderExtensions: reads the layout NetworkWriterExtensions writes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static partial class NetworkReaderExtensions
    {
        private static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        public const int MaxCollectionCount = 1 << 20;

        private static ReadOnlySpan<byte> Take(NetworkReader reader, int count) => reader.ReadBytesSegment(count).AsSpan();

        public static byte ReadByte(this NetworkReader reader) => Take(reader, 1)[0];
        public static sbyte ReadSByte(this NetworkReader reader) => (sbyte)ReadByte(reader);
        public static char ReadChar(this NetworkReader reader) => (char)ReadUShort(reader);
        public static bool ReadBool(this NetworkReader reader) => ReadByte(reader) != 0;
        public static short ReadShort(this NetworkReader reader) => (short)ReadUShort(reader);
        public static ushort ReadUShort(this NetworkReader reader) => BinaryPrimitives.ReadUInt16LittleEndian(Take(reader, 2));
        public static int ReadInt(this NetworkReader reader) => (int)ReadUInt(reader);
        public static uint ReadUInt(this NetworkReader reader) => BinaryPrimitives.ReadUInt32LittleEndian(Take(reader, 4));
        public static long ReadLong(this NetworkReader reader) => (long)ReadULong(reader);
        public static ulong ReadULong(this NetworkReader reader) => BinaryPrimitives.ReadUInt64LittleEndian(Take(reader, 8));
        public static float ReadFloat(this NetworkReader reader) => BitConverter.UInt32BitsToSingle(ReadUInt(reader));
        public static double ReadDouble(this NetworkReader reader) => BitConverter.UInt64BitsToDouble(ReadULong(reader));

        public static decimal ReadDecimal(this NetworkReader reader)
        {
            return new decimal(new[] { ReadInt(reader), ReadInt(reader), ReadInt(reader), ReadInt(reader) });
        }

        public static string ReadString(this NetworkReader reader)
        {
            ushort size = ReadUShort(reader);
            if (size == 0)
            {
                return null;
            }
            ArraySegment<byte> bytes = reader.ReadBytesSegment(size - 1);
            return encoding.GetString(bytes.Array, bytes.Offset, bytes.Count);
        }

        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            uint size = ReadUInt(reader);
            return size == 0 ? null : reader.ReadBytesSegment(checked((int)(size - 1))).ToArray();
        }

        public static ArraySegment<byte> ReadBytesAndSizeSegment(this NetworkReader reader)
        {
            uint size = ReadUInt(reader);
            return size == 0 ? default : reader.ReadBytesSegment(checked((int)(size - 1)));
        }

        public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(ReadFloat(reader), ReadFloat(reader));
        public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Vector4 ReadVector4(this NetworkReader reader) => new Vector4(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Vector2Int ReadVector2Int(this NetworkReader reader) => new Vector2Int(ReadInt(reader), ReadInt(reader));
        public static Vector3Int ReadVector3Int(this NetworkReader reader) => new Vector3Int(ReadInt(reader), ReadInt(reader), ReadInt(reader));
        public static Color ReadColor(this NetworkReader reader) => new Color(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Color32 ReadColor32(this NetworkReader reader) => new Color32(ReadByte(reader), ReadByte(reader), ReadByte(reader), ReadByte(reader));
        public static Quaternion ReadQuaternion(this NetworkReader reader) => new Quaternion(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Vector3? ReadVector3Nullable(this NetworkReader reader) => ReadBool(reader) ? ReadVector3(reader) : (Vector3?)null;
        public static Quaternion? ReadQuaternionNullable(this NetworkReader reader) => ReadBool(reader) ? ReadQuaternion(reader) : (Quaternion?)null;
        public static Rect ReadRect(this NetworkReader reader) => new Rect(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader), ReadFloat(reader));
        public static Plane ReadPlane(this NetworkReader reader) => new Plane(ReadVector3(reader), ReadFloat(reader));
        public static Ray ReadRay(this NetworkReader reader) => new Ray(ReadVector3(reader), ReadVector3(reader));

        public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader)
        {
            Matrix4x4 matrix = new Matrix4x4();
            for (int i = 0; i < 16; i++)
            {
                matrix[i] = ReadFloat(reader);
            }
            return matrix;
        }

        public static Guid ReadGuid(this NetworkReader reader) => new Guid(Take(reader, 16));

        public static Uri ReadUri(this NetworkReader reader)
        {
            string uri = ReadString(reader);
            return string.IsNullOrEmpty(uri) ? null : new Uri(uri);
        }

        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader)
        {
            uint netId = ReadUInt(reader);
            return netId != 0 && NetworkIdentity.spawned.TryGetValue(netId, out NetworkIdentity identity) ? identity : null;
        }

        public static NetworkBehaviour.NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
        {
            uint netId = ReadUInt(reader);
            return new NetworkBehaviour.NetworkBehaviourSyncVar(netId, netId == 0 ? 0 : ReadByte(reader));
        }

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
        {
            NetworkBehaviour.NetworkBehaviourSyncVar id = ReadNetworkBehaviourSyncVar(reader);
            if (id.netId == 0 || !NetworkIdentity.spawned.TryGetValue(id.netId, out NetworkIdentity identity))
            {
                return null;
            }
            NetworkBehaviour[] behaviours = identity.GetComponents<NetworkBehaviour>();
            return id.componentIndex < behaviours.Length ? behaviours[id.componentIndex] : null;
        }

        public static Transform ReadTransform(this NetworkReader reader) => ReadNetworkIdentity(reader)?.transform;

        public static GameObject ReadGameObject(this NetworkReader reader) => ReadNetworkIdentity(reader)?.gameObject;

        public static List<T> ReadList<T>(this NetworkReader reader)
        {
            int count = ReadInt(reader);
            if (count < 0)
            {
                return null;
            }
            if (count > MaxCollectionCount || count > reader.Remaining)
            {
                throw new EndOfStreamException("ReadList count out of range: " + count);
            }
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(reader.Read<T>());
            }
            return list;
        }

        public static T[] ReadArray<T>(this NetworkReader reader) => ReadList<T>(reader)?.ToArray();
    }
}
