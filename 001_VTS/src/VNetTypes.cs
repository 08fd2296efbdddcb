/*
 * Declares VNet enums for network events, regions, asset types, upload and download states,
 * position control and status, plus the serializable item position state struct.
 */
using System;
using UnityEngine;

public enum NetworkEventType
{
    YouHostedAServer,
    YouClosedAServer,
    YouJoinedAsClient,
    YouLeftAsClient,
    AClientJoined,
    AClientLeft
}

[Serializable]
public enum R2Region
{
    Western_North_America,
    Eastern_North_America,
    Western_Europe,
    Eastern_Europe,
    Asia_Pacific
}

[Serializable]
public enum VNetAssetType
{
    Unknown,
    VTubeStudioModel,
    Item_Image,
    Item_GIF,
    Item_AnimFolder,
    Item_Live2D,
    UDDItem
}

[Serializable]
public struct VNetItemPositionState
{
    public float Timestamp;
    public int ItemID;
    public Vector3 Position;
    public float Rotation;
    public bool Flipped;
    public bool Pinned;
    public bool Dragging;
    public VNetItemPinData PinData;
    public int Order;
    public string WithinModelIDFront;
    public string WithinModelIDBack;
    public string ItemSplitID;
    /// <summary>
    /// NonSerialized leaves Owner out of the serialized data, so a deserialized copy holds 0 until
    /// it is set locally.
    /// </summary>
    [NonSerialized]
    public ulong Owner;
}

public enum VNetItemUploadState
{
    Offline,
    Uploading,
    UploadedWaitingForServerResponse,
    Uploaded,
    Downloading,
    Downloaded
}

public enum VNetModelPositionControlType
{
    YouControlPosition,
    OwnerControlsPosition
}

/// <summary>
/// None is -1, so default(VNetStatusID) is Online (0); StatusUpdateFailed sits apart at 1000.
/// </summary>
public enum VNetStatusID
{
    None = -1,
    Online = 0,
    Offline = 1,
    HardShutdown = 2,
    StatusUpdateFailed = 1000
}

/// <summary>
/// Byte-backed; UploadingAndDownloading is 3, which equals Uploading (1) OR Downloading (2).
/// </summary>
[Serializable]
public enum VNetUserAssetUploadDownloadState : byte
{
    None,
    Uploading,
    Downloading,
    UploadingAndDownloading
}
