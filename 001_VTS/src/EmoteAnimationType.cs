/// <summary>
/// Describes what type of animation an emote is.
/// </summary>
public enum EmoteAnimationType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Unknown is 0, so an unset type is never taken as Normal.
    /// </summary>
    Unknown,
    Normal,
    Animated,
    Normal_But5thFrameStops,
}
