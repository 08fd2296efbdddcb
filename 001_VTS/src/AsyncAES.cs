/*
 * Runs an ICryptoTransform over a whole byte array through a CryptoStream backed by memory
 * streams, writing for encryption and reading for decryption, and returns the transformed bytes.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

public static class AsyncAES
{
    public static async Task<byte[]> EncryptAsync(byte[] data, ICryptoTransform encryptor)
    {
        using (var memoryStream = new MemoryStream())
        {
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                await cryptoStream.WriteAsync(data, 0, data.Length);
                // Writes the final padded block before the buffer is read; without it the last
                // block would be missing from the result.
                cryptoStream.FlushFinalBlock();
                return memoryStream.ToArray();
            }
        }
    }

    public static async Task<byte[]> DecryptAsync(byte[] data, ICryptoTransform encryptor)
    {
        using (var input = new MemoryStream(data))
        {
            using (var cryptoStream = new CryptoStream(input, encryptor, CryptoStreamMode.Read))
            {
                using (var output = new MemoryStream())
                {
                    await cryptoStream.CopyToAsync(output);
                    return output.ToArray();
                }
            }
        }
    }
}
