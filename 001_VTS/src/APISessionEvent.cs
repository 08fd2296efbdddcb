/// <summary>
/// Events for an API session.
/// </summary>
public enum APISessionEvent
{
    #pragma warning disable CS1591
    /// <summary>
    /// Not JSON-tagged, so this enum is free of wire-format constraints.
    /// </summary>
    Opened,
    Closed
}
