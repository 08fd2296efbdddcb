/// <summary>
/// Features in VTube Studio that can associate Twitch emotes with custom behaviour.
/// </summary>
public enum FeatureThatUsesTwitchEmotes
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; append new features at the end.
    /// </summary>
    TwitchEmoteDropper,
    TwitchMessageScroll,
}
