/// <summary>
/// Subscription config for tracking status events; it carries no options of its own.
/// </summary>
public class Config_TrackingStatusChangedEvent : IAPIEventConfig
{
    public Config_TrackingStatusChangedEvent() {}
}
