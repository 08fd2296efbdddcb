/// <summary>
/// Represents a type of item (known to VTube Studio).
/// </summary>
[System.Serializable]
public enum ItemAssetType
{
    /// <summary>
    /// Represents an unknown (undefined) item asset type, e.g. the value wasn't set.
    /// </summary>
    Unknown,

    /// <summary>
    /// Represents a static image item.
    /// </summary>
    Image,

    /// <summary>
    /// Represents a GIF animation item.
    /// </summary>
    AnimationGIF,

    /// <summary>
    /// Represents a specifically structured animation item.
    /// </summary>
    AnimationFolder,

    /// <summary>
    /// Represents a MP4 animation item.
    /// </summary>
    AnimationMP4,

    /// <summary>
    /// Represents a MOV animation item.
    /// </summary>
    AnimationMOV,

    /// <summary>
    /// Represents a Live2D item.
    /// </summary>
    Live2D,

    /// <summary>
    /// Represents an embedded web page item.
    /// </summary>
    Web
}
