/*
 * Serializable record of an item that is uploading or uploaded: its name, file name, owner ID,
 * asset type, upload state and session.
 */
using System;

[Serializable]
public class UploadingOrUploadedVNetItem
{
    public string ItemName = string.Empty;
    public string ItemFileName = string.Empty;
    public ulong Owner;
    public VNetAssetType ItemType;
    public VNetItemUploadState UploadState;
    public string SessionID = string.Empty;
}
