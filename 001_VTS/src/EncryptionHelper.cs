using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class EncryptionHelper
{
    /// <summary>
    /// AES for small texts kept on this device: the key is derived from the device ID, every
    /// text gets a fresh IV, written in front of the cipher text, all as Base64.
    /// </summary>
    public class SimpleAes : IDisposable
    {
        private readonly Aes aes = Aes.Create();

        public SimpleAes()
        {
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(DeviceIDHelper.GetDeviceID("SimpleAes")));
        }

        public string Encrypt(string plainText)
        {
            aes.GenerateIV();
            using MemoryStream output = new MemoryStream();
            output.Write(aes.IV, 0, aes.IV.Length);
            using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                crypto.Write(data, 0, data.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        public string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] iv = new byte[aes.BlockSize / 8];
            Array.Copy(data, iv, iv.Length);
            using ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, iv);
            byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            return Encoding.UTF8.GetString(plain);
        }

        public void Dispose()
        {
            aes.Dispose();
        }
    }
}
