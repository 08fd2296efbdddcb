// Stand-in for the Mirror library's NetworkWriterExtensions: little-endian primitives; strings as a ushort
// size+1 (0 = null) then UTF-8; byte arrays as a uint size+1 (0 = null); lists and arrays as an int count (-1 = null).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static partial class NetworkWriterExtensions
    {
        private static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        private static void Put(NetworkWriter writer, Span<byte> bytes)
        {
            writer.WriteBytes(bytes.ToArray(), 0, bytes.Length);
        }

        public static void WriteByte(this NetworkWriter writer, byte value) => Put(writer, stackalloc byte[] { value });
        public static void WriteSByte(this NetworkWriter writer, sbyte value) => WriteByte(writer, (byte)value);
        public static void WriteChar(this NetworkWriter writer, char value) => WriteUShort(writer, value);
        public static void WriteBool(this NetworkWriter writer, bool value) => WriteByte(writer, (byte)(value ? 1 : 0));
        public static void WriteShort(this NetworkWriter writer, short value) => WriteUShort(writer, (ushort)value);
        public static void WriteInt(this NetworkWriter writer, int value) => WriteUInt(writer, (uint)value);
        public static void WriteLong(this NetworkWriter writer, long value) => WriteULong(writer, (ulong)value);
        public static void WriteFloat(this NetworkWriter writer, float value) => WriteUInt(writer, BitConverter.SingleToUInt32Bits(value));
        public static void WriteDouble(this NetworkWriter writer, double value) => WriteULong(writer, BitConverter.DoubleToUInt64Bits(value));

        public static void WriteUShort(this NetworkWriter writer, ushort value)
        {
            Span<byte> b = stackalloc byte[2];
            BinaryPrimitives.WriteUInt16LittleEndian(b, value);
            Put(writer, b);
        }

        public static void WriteUInt(this NetworkWriter writer, uint value)
        {
            Span<byte> b = stackalloc byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(b, value);
            Put(writer, b);
        }

        public static void WriteULong(this NetworkWriter writer, ulong value)
        {
            Span<byte> b = stackalloc byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(b, value);
            Put(writer, b);
        }

        public static void WriteDecimal(this NetworkWriter writer, decimal value)
        {
            foreach (int part in decimal.GetBits(value))
            {
                WriteInt(writer, part);
            }
        }

        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null)
            {
                WriteUShort(writer, 0);
                return;
            }
            byte[] bytes = encoding.GetBytes(value);
            if (bytes.Length >= ushort.MaxValue)
            {
                throw new IndexOutOfRangeException("NetworkWriter.WriteString: string too long: " + bytes.Length);
            }
            WriteUShort(writer, (ushort)(bytes.Length + 1));
            writer.WriteBytes(bytes, 0, bytes.Length);
        }

        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] value)
        {
            if (value == null)
            {
                WriteUInt(writer, 0);
                return;
            }
            WriteBytesAndSizeSegment(writer, new ArraySegment<byte>(value));
        }

        public static void WriteBytesAndSizeSegment(this NetworkWriter writer, ArraySegment<byte> value)
        {
            WriteUInt(writer, checked((uint)value.Count + 1u));
            if (value.Count > 0)
            {
                writer.WriteBytes(value.Array, value.Offset, value.Count);
            }
        }

        public static void WriteVector2(this NetworkWriter writer, Vector2 value)
        {
            WriteFloat(writer, value.x);
            WriteFloat(writer, value.y);
        }

        public static void WriteVector3(this NetworkWriter writer, Vector3 value)
        {
            WriteFloat(writer, value.x);
            WriteFloat(writer, value.y);
            WriteFloat(writer, value.z);
        }

        public static void WriteVector4(this NetworkWriter writer, Vector4 value)
        {
            WriteFloat(writer, value.x);
            WriteFloat(writer, value.y);
            WriteFloat(writer, value.z);
            WriteFloat(writer, value.w);
        }

        public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value)
        {
            WriteInt(writer, value.x);
            WriteInt(writer, value.y);
        }

        public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value)
        {
            WriteInt(writer, value.x);
            WriteInt(writer, value.y);
            WriteInt(writer, value.z);
        }

        public static void WriteColor(this NetworkWriter writer, Color value)
        {
            WriteFloat(writer, value.r);
            WriteFloat(writer, value.g);
            WriteFloat(writer, value.b);
            WriteFloat(writer, value.a);
        }

        public static void WriteColor32(this NetworkWriter writer, Color32 value)
        {
            WriteByte(writer, value.r);
            WriteByte(writer, value.g);
            WriteByte(writer, value.b);
            WriteByte(writer, value.a);
        }

        public static void WriteQuaternion(this NetworkWriter writer, Quaternion value)
        {
            WriteFloat(writer, value.x);
            WriteFloat(writer, value.y);
            WriteFloat(writer, value.z);
            WriteFloat(writer, value.w);
        }

        public static void WriteVector3Nullable(this NetworkWriter writer, Vector3? value)
        {
            WriteBool(writer, value.HasValue);
            if (value.HasValue)
            {
                WriteVector3(writer, value.Value);
            }
        }

        public static void WriteQuaternionNullable(this NetworkWriter writer, Quaternion? value)
        {
            WriteBool(writer, value.HasValue);
            if (value.HasValue)
            {
                WriteQuaternion(writer, value.Value);
            }
        }

        public static void WriteRect(this NetworkWriter writer, Rect value)
        {
            WriteFloat(writer, value.x);
            WriteFloat(writer, value.y);
            WriteFloat(writer, value.width);
            WriteFloat(writer, value.height);
        }

        public static void WritePlane(this NetworkWriter writer, Plane value)
        {
            WriteVector3(writer, value.normal);
            WriteFloat(writer, value.distance);
        }

        public static void WriteRay(this NetworkWriter writer, Ray value)
        {
            WriteVector3(writer, value.origin);
            WriteVector3(writer, value.direction);
        }

        public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value)
        {
            for (int i = 0; i < 16; i++)
            {
                WriteFloat(writer, value[i]);
            }
        }

        public static void WriteGuid(this NetworkWriter writer, Guid value)
        {
            byte[] bytes = value.ToByteArray();
            writer.WriteBytes(bytes, 0, bytes.Length);
        }

        public static void WriteUri(this NetworkWriter writer, Uri value)
        {
            WriteString(writer, value?.ToString());
        }

        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value)
        {
            WriteUInt(writer, value == null ? 0u : value.netId);
        }

        public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
        {
            if (value == null || value.netIdentity == null)
            {
                WriteUInt(writer, 0);
                return;
            }
            WriteUInt(writer, value.netIdentity.netId);
            WriteByte(writer, (byte)value.ComponentIndex);
        }

        public static void WriteTransform(this NetworkWriter writer, Transform value)
        {
            WriteNetworkIdentity(writer, value == null ? null : value.GetComponent<NetworkIdentity>());
        }

        public static void WriteGameObject(this NetworkWriter writer, GameObject value)
        {
            WriteNetworkIdentity(writer, value == null ? null : value.GetComponent<NetworkIdentity>());
        }

        public static void WriteList<T>(this NetworkWriter writer, List<T> list)
        {
            if (list == null)
            {
                WriteInt(writer, -1);
                return;
            }
            WriteInt(writer, list.Count);
            foreach (T item in list)
            {
                writer.Write(item);
            }
        }

        public static void WriteArray<T>(this NetworkWriter writer, T[] array)
        {
            WriteList(writer, array == null ? null : new List<T>(array));
        }
    }
}
