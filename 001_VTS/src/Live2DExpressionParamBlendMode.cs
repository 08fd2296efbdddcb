/// <summary>
/// The blend mode used by a Live2D expression parameter.
/// </summary>
public enum Live2DExpressionParamBlendMode
{
    #pragma warning disable CS1591
    /// <summary>
    /// VTS_Add comes after the three standard modes, so their values stay 0 to 2.
    /// </summary>
    Add,
    Overwrite,
    Multiply,
    VTS_Add
}
