/*
 * Fills byte arrays from the platform's cryptographic random number generator, with shortcuts for
 * 16 and 32 bytes.
 */
using System.Security.Cryptography;

public static class CryptoHelper
{
    public const string TAG = "[Cryptography]";

    public static byte[] GetRandomBytesCrypto(int byteCount)
    {
        using (var rng = RandomNumberGenerator.Create())
        {
            // A count of zero or less still yields one random byte.
            byteCount = byteCount < 1 ? 1 : byteCount;
            var randomBytes = new byte[byteCount];
            rng.GetBytes(randomBytes, 0, byteCount);
            return randomBytes;
        }
    }

    public static byte[] GetRandomBytesLength32Crypto()
    {
        return GetRandomBytesCrypto(32);
    }

    public static byte[] GetRandomBytesLength16Crypto()
    {
        return GetRandomBytesCrypto(16);
    }
}
