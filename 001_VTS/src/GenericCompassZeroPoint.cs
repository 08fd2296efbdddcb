/// <summary>
/// Represents the cardinal points of north, south, east and west for a compass dial, which are represented
/// as EULER angles.
/// </summary>
public enum GenericCompassZeroPoint
{
    #pragma warning disable CS1591
    /// <summary>
    /// Values are angles in degrees with Right at 0, so Top is -90 and Bottom is 90.
    /// </summary>
    Top = -90,
    Right = 0,
    Bottom = 90,
    Left = 180
}
