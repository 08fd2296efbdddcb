/// <summary>
/// Four compile-time switches, all false; const values are inlined wherever they are read.
/// </summary>
public class FeatureFlags
{

    public const bool Feature_NoSteam = false;

    public const bool Feature_AutoGrant_VNet = false;

    public const bool Feature_TwitchViewerSpawner = false;
    public const bool Feature_DiscordRichPresence = false;

}
