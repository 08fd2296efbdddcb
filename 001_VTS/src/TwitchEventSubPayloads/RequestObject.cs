namespace TwitchEventSubPayloads
{
    /// <summary>
    /// Body of the subscription request posted to the EventSub subscriptions endpoint.
    /// </summary>
    [System.Serializable]
    public class RequestObject
    {
        public string type;
        public string version;
        public ConditionObject condition;
        public TransportObject transport;
    }
}
