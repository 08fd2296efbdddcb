/// <summary>
/// Color bleeding modes for analog video style effects.
/// </summary>
public enum BleedMode
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; append new modes at the end.
    /// </summary>
    NTSCOld3Phase,
    NTSC3Phase,
    NTSC2Phase,
    customBleeding
}
