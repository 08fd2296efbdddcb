/// <summary>
/// Lipsync solutions.
/// </summary>
public enum LipsyncType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The names are kept as spelled; renaming them breaks stored names.
    /// </summary>
    OcculusVRLipsync,
    ULipSync
}
