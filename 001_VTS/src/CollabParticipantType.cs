/// <summary>
/// The role of a participant in a collab session.
/// </summary>
public enum CollabParticipantType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Client is 0, so a default value reads as a client and not a host.
    /// </summary>
    Client,
    Host
}
