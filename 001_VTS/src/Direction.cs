/// <summary>
/// Represents one of four compass directions that correspond to the four corners of the screen.
/// </summary>
public enum Direction
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values are Top 0, Bottom 1, Left 2 and Right 3.
    /// </summary>
    Top,
    Bottom,
    Left,
    Right
}
