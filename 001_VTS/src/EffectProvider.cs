using System;

/// <summary>
/// Providers of visual effects.
/// </summary>
[Serializable]
public enum EffectProvider
{
    #pragma warning disable CS1591
    /// <summary>
    /// None is 0, so a default provider means no effect.
    /// </summary>
    None,
    PostProcessingV2,
    Beautify,
    AnalogGlitch,
    DigitalGlitch,
    Motion
}
