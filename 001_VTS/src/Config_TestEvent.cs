/// <summary>
/// Subscription config for the test event, holding a message echoed back in each event.
/// </summary>
public class Config_TestEvent : IAPIEventConfig
{
    public string testMessageForEvent = string.Empty;
}
