namespace TwitchEventSubPayloads
{
    /// <summary>
    /// The "subscription" block of a notification payload.
    /// </summary>
    [System.Serializable]
    public class SubscriptionObject
    {
        public string id;
        public string status;
        public string type;
        public string version;
        public int cost;
        public ConditionObject condition;
        public TransportObject transport;
        public string created_at;
    }
}
