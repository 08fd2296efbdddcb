/// <summary>
/// Current state of hands in hand tracking.
/// </summary>
public enum HandTrackingState
{
    #pragma warning disable CS1591
    /// <summary>
    /// Active is 0, so a default state counts as tracked, not searching.
    /// </summary>
    Active, 
    Searching
}
