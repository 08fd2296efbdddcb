/// <summary>
/// Represents which eyes are currently blinking.
/// </summary>
public enum BlinkState
{
    #pragma warning disable CS1591
    /// <summary>
    /// None is 0, so a default BlinkState means no eye is blinking.
    /// </summary>
    None,
    Right,
    Left,
    Both
}
