/// <summary>
/// The backward and forward side buttons of a mouse.
/// </summary>
public enum BackForwardMouseKey
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values are Backward 0 and Forward 1; reordering swaps them.
    /// </summary>
    Backward,
    Forward
}
