/// <summary>
/// Represents the behaviour of a <see cref="LeanWindow"/> thats associated with an item UI panel.
/// </summary>
public enum LeanWindowType
{
    /// <summary>
    /// Represents a lean window whose type is either be normal, or non blocking.
    /// </summary>
    Any,

    /// <summary>
    /// Represents a lean window whose type is normal.
    /// </summary>
    NormalOnly,

    /// <summary>
    /// Represents a lean window whose type is non blocking.
    /// </summary>
    NonBlockingOnly
}
