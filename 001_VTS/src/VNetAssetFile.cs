using System;
using System.IO;

/// <summary>
/// One file of a shared collab asset: its path in the asset, its storage ID, the keys to decrypt it,
/// and its content raw, compressed and encrypted. Only path, IDs and keys travel over the network.
/// </summary>
[Serializable]
public class VNetAssetFile
{
    public string RelativeFilePath;
    public byte[] FileID;
    public byte[] SoundID;
    public byte[] AESEncryptionKey;
    public byte[] AESEncryptionIV;
    public byte[] AESEncryptionSessionIV;

    [NonSerialized] public string FullFilePath;
    [NonSerialized] public byte[] FileContentRaw;
    [NonSerialized] public byte[] FileContentCompressed;
    [NonSerialized] public byte[] FileContentEncrypted;

    /// <summary>
    /// Leaves FileContentRaw null when the file cannot be read.
    /// </summary>
    public void ReadFromDiskLocal()
    {
        try
        {
            FileContentRaw = File.ReadAllBytes(FullFilePath);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
        {
            FileContentRaw = null;
        }
    }

    /// <summary>
    /// A new random ID names the file in storage, so each upload gets its own object.
    /// </summary>
    public void GenerateFileID()
    {
        FileID = CryptoHelper.GetRandomBytesLength16Crypto();
    }

    public void UnloadAll()
    {
        FileContentRaw = null;
        FileContentCompressed = null;
        FileContentEncrypted = null;
    }
}
