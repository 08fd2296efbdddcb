/// <summary>
/// Chooses automatic or manual calculation; Automatic is 0, so it is the default.
/// </summary>
public enum ParameterCalculationMode
{
    Automatic,
    Manual
}
