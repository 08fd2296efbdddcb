namespace TwitchEventSubPayloads
{
    /// <summary>
    /// The "metadata" block every EventSub websocket message carries. Field names mirror the JSON keys.
    /// </summary>
    [System.Serializable]
    public class MetadataObject
    {
        public string message_id;
        public string message_type;
        public string message_timestamp;
        public string subscription_type;
        public string subscription_version;
    }
}
