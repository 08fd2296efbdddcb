/// <summary>
/// Test event payload: the subscriber's own message and a shared counter.
/// </summary>
[System.Serializable]
public class TestEvent : IAPIMessage
{
    public string yourTestMessage;
    public int counter;
}
