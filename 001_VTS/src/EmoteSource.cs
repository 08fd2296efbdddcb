/// <summary>
/// Known sources for emotes that can be used in the emote picker.
/// </summary>
public enum EmoteSource
{
    #pragma warning disable CS1591
    /// <summary>
    /// The names keep the SRC_ prefix; renaming them breaks any lookup by name.
    /// </summary>
    SRC_BTTV,
    SRC_7TV,
    SRC_FFZ,
}
