/// <summary>
/// Tracking compensation setting for head rotation on right and left.
/// </summary>
public enum ARKitHeadFixType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Single-letter names are stored by value; keep the order when adding members.
    /// </summary>
    X,
    A,
    B,
}
