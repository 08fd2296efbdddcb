/// <summary>
/// Kinds of item events, from Added (0) to Unlocked (6).
/// </summary>
public enum ItemEventType
{
    #pragma warning disable CS1591
    Added,
    Removed,
    DroppedPinned,
    DroppedUnpinned,
    Clicked,
    Locked,
    Unlocked,
}
