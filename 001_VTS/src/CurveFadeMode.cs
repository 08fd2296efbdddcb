/// <summary>
/// Curve type used in movement filter.
/// </summary>
public enum CurveFadeMode
{
    #pragma warning disable CS1591
    /// <summary>
    /// The lowercase names are kept as they are; renaming them would break lookups by name.
    /// </summary>
    linear,
    easeIn,
    easeOut,
    easeBoth,
    overshoot,
    zip
}
