/// <summary>
/// Represents the current state of the reactive browser, which controls the chatter avatars for Discord.
/// </summary>
public enum DiscordReactiveBrowserState
{
    #pragma warning disable CS1591
    /// <summary>
    /// The states advance in declaration order; ConnectionFailed ends the sequence.
    /// </summary>
    Uninitialized,
    Initializing,
    Initialized,
    Connected,
    ConnectionFailed
}
