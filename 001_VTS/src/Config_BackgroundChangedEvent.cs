/// <summary>
/// Subscription config for background changes; it carries no fields.
/// </summary>
public class Config_BackgroundChangedEvent : IAPIEventConfig
{
    // No config options yet
}
