/// <summary>
/// Selects multiply or screen tinting; Multiply is 0, so it is the default.
/// </summary>
public enum PerArtMeshColorTintType
{
    Multiply,
    Screen
}
