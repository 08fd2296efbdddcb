using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Hashes as lowercase hex strings, and random IDs.
/// </summary>
public static class HashHelper
{
    public static string ComputeMD5Hash(string text)
    {
        return ComputeMD5Hash(Encoding.UTF8.GetBytes(text ?? string.Empty));
    }

    public static string ComputeMD5Hash(byte[] data)
    {
        return Convert.ToHexString(MD5.HashData(data ?? Array.Empty<byte>())).ToLowerInvariant();
    }

    public static byte[] ComputeMD5HashBytes(string text)
    {
        return MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
    }

    public static string ComputeSha1Hash(byte[] data, bool upperCase = false)
    {
        string hex = Convert.ToHexString(SHA1.HashData(data ?? Array.Empty<byte>()));
        return upperCase ? hex : hex.ToLowerInvariant();
    }

    public static string ComputeSha256Hash(string text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
    }

    public static string ComputeSha256Hash(byte[] data)
    {
        return Convert.ToHexString(SHA256.HashData(data ?? Array.Empty<byte>())).ToLowerInvariant();
    }

    /// <summary>
    /// Hashes on a worker thread; null if the data is null or the algorithm unknown.
    /// </summary>
    public static Task<byte[]> HashAsync(byte[] data, HashAlgorithmName algorithm)
    {
        return Task.Run(() =>
        {
            if (data == null)
            {
                return null;
            }
            using IncrementalHash hash = IncrementalHash.CreateHash(algorithm);
            hash.AppendData(data);
            return hash.GetHashAndReset();
        });
    }

    public static string GetRandomUUID(bool withoutDashes = false)
    {
        return Guid.NewGuid().ToString(withoutDashes ? "N" : "D");
    }
}
