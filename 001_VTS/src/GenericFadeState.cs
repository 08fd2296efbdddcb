/// <summary>
/// Represents the current state of fading for a generic fade component.
/// </summary>
public enum GenericFadeState
{
    #pragma warning disable CS1591
    /// <summary>
    /// Idle is 0, so a default state means no fade.
    /// </summary>
    Idle,
    Out,
    In
}
