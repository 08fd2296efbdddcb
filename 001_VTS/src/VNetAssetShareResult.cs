using System;
using System.Collections.Generic;

/// <summary>
/// A shared collab asset (model or item) as it is stored: its identity, owner, session, region and the
/// uploaded files. Sent between participants, so GeneratedNetworkCode writes its fields in order.
/// </summary>
[Serializable]
public class VNetAssetShareResult
{
    public VNetAssetType AssetType;
    public string AssetName;
    public int FileCount;
    public int SizeBytes;
    public float SizeMegaBytes;
    public bool Success;
    public ulong Owner;
    public ulong FileOwner;
    public byte[] SessionID;
    public string AssetID;
    public string AssetLoadID;
    public int AssetRegion;
    public List<VNetAssetFile> Files = new List<VNetAssetFile>();
    public VNetAssetDownloadState DownloadState;
    [NonSerialized] public bool Fake;

    public byte[] GetDataFromAssetAtPath(string path)
    {
        return VNetAssetLoader.ReadRawFileFromVNetAsset(this, path);
    }
}
