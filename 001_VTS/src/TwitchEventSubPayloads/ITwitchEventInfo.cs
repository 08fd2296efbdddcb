namespace TwitchEventSubPayloads
{
    /// <summary>
    /// Implemented by each event payload class so TwitchEventSubEvents can map event types, names and classes.
    /// </summary>
    public interface ITwitchEventInfo
    {
        TwitchEventSubEventType GetEventType();
        string GetEventName();
    }
}
