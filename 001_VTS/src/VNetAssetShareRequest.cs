using System;
using System.Collections.Generic;

/// <summary>
/// What to upload: the asset on disk, its identity and session, and how to compress and encrypt it.
/// The share pipeline fills Files and the outcome flags; ShareDoneCallback gets the result.
/// </summary>
public class VNetAssetShareRequest
{
    public string FullFilePath;
    public string AssetID;
    public string AssetLoadID;
    public string AssetName;
    public int AssetRegion;
    public ulong SteamID;
    public byte[] SessionID;
    public VNetAssetType AssetType;
    public VNetCompressor AssetCompressor;
    public VNetEncryptor AssetEncryptor;
    public Action<VNetAssetShareResult> ShareDoneCallback;
    public List<VNetAssetFile> Files = new List<VNetAssetFile>();
    public bool UploadInvalid;
    public bool UploadSuccess;

    public VNetAssetShareRequest(string fullFilePath, string assetID, string assetLoadID, string assetName, int assetRegion, ulong steamID, byte[] sessionID,
        VNetAssetType assetType, VNetCompressor assetCompressor, VNetEncryptor assetEncryptor, Action<VNetAssetShareResult> shareDoneCallback)
    {
        FullFilePath = fullFilePath;
        AssetID = assetID;
        AssetLoadID = assetLoadID;
        AssetName = assetName;
        AssetRegion = assetRegion;
        SteamID = steamID;
        SessionID = sessionID;
        AssetType = assetType;
        AssetCompressor = assetCompressor;
        AssetEncryptor = assetEncryptor;
        ShareDoneCallback = shareDoneCallback;
    }

    public bool IsValid()
    {
        return !string.IsNullOrWhiteSpace(FullFilePath) && AssetID != null && AssetCompressor != null && AssetEncryptor != null &&
            ShareDoneCallback != null && SessionID != null && SessionID.Length == 32;
    }
}
