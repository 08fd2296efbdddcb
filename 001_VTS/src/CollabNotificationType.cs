/// <summary>
/// Notifications that can occur during a collab session.
/// </summary>
public enum CollabNotificationType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Three failure reasons follow the generic FailedToConnect; keep them apart so each can show
    /// its own message.
    /// </summary>
    StartedCollab,
    StoppedCollab,
    Connecting,
    Connected,
    Disconnected,
    FailedToConnect,
    FailedToConnectWrongPassword,
    FailedToConnectWrongVersion,
    FailedToConnectNotOnGuestList,
    Joined,
    Kicked,
    ClientLeft
}
