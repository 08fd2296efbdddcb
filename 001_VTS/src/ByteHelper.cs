using System;
using UnityEngine;

public static class ByteHelper
{
    public static string HexStringFromByteArray(byte[] bytes)
    {
        return bytes == null ? null : Convert.ToHexString(bytes).ToLowerInvariant();
    }

    public static byte[] ByteArrayFromHexString(string hex)
    {
        return hex == null ? null : Convert.FromHexString(hex);
    }

    public static bool CompareByteArrays(byte[] a, byte[] b)
    {
        if (a == null || b == null)
        {
            return a == b;
        }
        return a.AsSpan().SequenceEqual(b);
    }

    public static byte[] ConcatByteArray(this byte[] a, byte[] b)
    {
        a ??= Array.Empty<byte>();
        b ??= Array.Empty<byte>();
        byte[] result = new byte[a.Length + b.Length];
        Buffer.BlockCopy(a, 0, result, 0, a.Length);
        Buffer.BlockCopy(b, 0, result, a.Length, b.Length);
        return result;
    }

    public static bool IsValid32ByteArray(byte[] bytes)
    {
        return bytes != null && bytes.Length == 32;
    }

    /// <summary>
    /// Index of the first occurrence of the pattern, -1 if none.
    /// </summary>
    public static int SearchForPatternInByteArray(byte[] data, byte[] pattern)
    {
        if (data == null || pattern == null || pattern.Length == 0)
        {
            return -1;
        }
        return data.AsSpan().IndexOf(pattern);
    }

    public static float BytesToKilobytes(long bytes)
    {
        return bytes / 1024f;
    }

    public static float BytesToMegabytes(long bytes)
    {
        return bytes / (1024f * 1024f);
    }

    public static float BytesToKilobits(long bytes)
    {
        return bytes * 8f / 1000f;
    }

    public static long KilobytesToBytes(long kilobytes)
    {
        return kilobytes * 1024L;
    }

    public static float KilobytesToMegabytes(float kilobytes)
    {
        return kilobytes / 1024f;
    }

    public static long MegabytesToBytes(this float megabytes)
    {
        return (long)(megabytes * 1024f * 1024f);
    }

    public static float MegabytesToGigabytes(float megabytes)
    {
        return megabytes / 1024f;
    }

    public static int ReadInt(byte[] buffer, ref int offset)
    {
        int value = BitConverter.ToInt32(buffer, offset);
        offset += sizeof(int);
        return value;
    }

    public static float ReadFloat(byte[] buffer, ref int offset)
    {
        float value = BitConverter.ToSingle(buffer, offset);
        offset += sizeof(float);
        return value;
    }

    public static double ReadDouble(byte[] buffer, ref int offset)
    {
        double value = BitConverter.ToDouble(buffer, offset);
        offset += sizeof(double);
        return value;
    }

    public static Vector3 ReadVector3(byte[] buffer, ref int offset)
    {
        return new Vector3(ReadFloat(buffer, ref offset), ReadFloat(buffer, ref offset), ReadFloat(buffer, ref offset));
    }

    public static Vector4 ReadVector4(byte[] buffer, ref int offset)
    {
        return new Vector4(ReadFloat(buffer, ref offset), ReadFloat(buffer, ref offset), ReadFloat(buffer, ref offset), ReadFloat(buffer, ref offset));
    }
}
