/// <summary>
/// Represents the current head rotation of the user, and it's relation to the current direction of the main camera.
/// </summary>
public enum HeadRotationState
{
    #pragma warning disable CS1591
    /// <summary>
    /// Unknown is 0, so an unset state never reads as Normal.
    /// </summary>
    Unknown,
    Normal,
    RotatedLeft,
    RotatedRight,
    RotatedEyesInvisible
}
