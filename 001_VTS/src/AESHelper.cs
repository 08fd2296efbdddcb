/*
 * Encrypts and decrypts byte arrays with AES using a 256-bit key. Each direction works either in
 * one TransformFinalBlock call or by streaming through AsyncAES when doAsync is set. EncryptBytes
 * makes a fresh IV on each call and returns it with a copy of the key and the ciphertext, and
 * DecryptBytes needs that same key and IV back. Both pass the key through ensureCorrectKeyLength,
 * so a key of any length is padded with zeros or cut to the size the algorithm reports.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

public static class AESHelper
{
    //// Private Variables

    private const int AES_KEY_SIZE_BITS = 256;

    //// Public Types

    public struct AESEncryptedBytes
    {
        public byte[] Key;
        public byte[] InitializationVector;
        public byte[] EncryptedBytes;
    }

    //// Public Methods

    public static async Task<AESEncryptedBytes> EncryptBytes(byte[] plainBytes, byte[] key, bool doAsync)
    {
        if (key == null || plainBytes == null)
        {
            // A null key or null input returns a struct whose three arrays are all null instead of
            // throwing.
            return default(AESEncryptedBytes);
        }

        using (var aes = Aes.Create())
        {
            aes.KeySize = AES_KEY_SIZE_BITS;
            // The IV is random on each call, so encrypting the same bytes twice gives different
            // ciphertext, and the IV must be kept with it.
            aes.GenerateIV();
            aes.Key = ensureCorrectKeyLength(aes, key);

            var encryptor = aes.CreateEncryptor();

            byte[] encryptedBytes;
            if (doAsync)
            {
                encryptedBytes = await AsyncAES.EncryptAsync(plainBytes, encryptor);
            }
            else
            {
                encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            }

            return new AESEncryptedBytes()
            {
                InitializationVector = aes.IV.ToArray(),
                Key = key.ToArray(),
                EncryptedBytes = encryptedBytes
            };
        }
    }

    public static async Task<byte[]> DecryptBytes(byte[] encrypted, byte[] key, byte[] initializationVector, bool doAsync)
    {
        if (key == null || initializationVector == null)
        {
            return null;
        }

        using (var aes = Aes.Create())
        {
            aes.KeySize = AES_KEY_SIZE_BITS;

            var decryptor = aes.CreateDecryptor(ensureCorrectKeyLength(aes, key), initializationVector);

            byte[] decryptedBytes;
            if (doAsync)
            {
                decryptedBytes = await AsyncAES.DecryptAsync(encrypted, decryptor);
            }
            else
            {
                decryptedBytes = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
            }

            return decryptedBytes;
        }
    }

    //// Private Methods

    private static byte[] ensureCorrectKeyLength(SymmetricAlgorithm algorithm, byte[] keyBytes)
    {
        // Generate a key once to find out the key length the algorithm expects
        algorithm.GenerateKey();
        // With KeySize 256 the generated key is 32 bytes. A 16-byte key is copied into a 32-byte
        // array whose last 16 bytes stay zero, and a 40-byte key keeps only its first 32.
        int expectedLength = algorithm.Key.Length;

        if (keyBytes.Length != expectedLength)
        {
            var resizedKey = new byte[expectedLength];
            Array.Copy(keyBytes, resizedKey, Math.Min(keyBytes.Length, resizedKey.Length));
            keyBytes = resizedKey;
        }

        return keyBytes;
    }
}
