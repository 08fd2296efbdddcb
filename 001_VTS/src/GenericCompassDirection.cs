/// <summary>
/// Represents compass heading directions.
/// </summary>
public enum GenericCompassDirection 
{ 
    /// <summary>
    /// Positions increase in clockwise direction.
    /// </summary>
    Clockwise = -1, 
    /// <summary>
    /// Positions increase in counter-clockwise direction.
    /// </summary>
    CounterClockwise = 1 
}
