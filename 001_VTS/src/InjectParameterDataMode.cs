/// <summary>
/// Injection mode for parameters.
/// </summary>
public enum InjectParameterDataMode
{
    #pragma warning disable CS1591
    /// <summary>
    /// The lowercase names set the mode name; renaming one changes the accepted value.
    /// </summary>
    set,
    add
}
