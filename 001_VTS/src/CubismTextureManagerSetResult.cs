/// <summary>
/// Result of applying texture settings.
/// </summary>
public struct CubismTextureManagerSetResult
{
    #pragma warning disable CS1591
    /// <summary>
    /// A default struct has Success false, with zero resolution and mask count.
    /// </summary>
    public bool Success;
    public bool ChangesMade;
    public int Resolution;
    public int MaskCount;
}
