using System;

/// <summary>
/// What to download: a shared asset as its owner announced it, the session it belongs to, and how to
/// decrypt and decompress its files. DownloadDoneCallback gets the asset with the files' content.
/// </summary>
public class VNetAssetDownloadRequest
{
    public VNetAssetShareResult DownloadedAsset;
    public byte[] SessionID;
    public VNetAssetType AssetType;
    public VNetCompressor AssetCompressor;
    public VNetEncryptor AssetEncryptor;
    public Action<VNetAssetShareResult> DownloadDoneCallback;
    public bool DownloadSuccess;

    public VNetAssetDownloadRequest(VNetAssetShareResult downloadedAsset, byte[] sessionID, VNetAssetType assetType, VNetCompressor assetCompressor,
        VNetEncryptor assetEncryptor, Action<VNetAssetShareResult> downloadDoneCallback)
    {
        DownloadedAsset = downloadedAsset;
        SessionID = sessionID;
        AssetType = assetType;
        AssetCompressor = assetCompressor;
        AssetEncryptor = assetEncryptor;
        DownloadDoneCallback = downloadDoneCallback;
    }

    public bool IsValid()
    {
        return DownloadedAsset != null && DownloadedAsset.Files != null && AssetCompressor != null && AssetEncryptor != null && DownloadDoneCallback != null;
    }
}
