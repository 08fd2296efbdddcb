namespace TwitchEventSubPayloads
{
    /// <summary>
    /// Session messages (welcome, keepalive, reconnect): metadata plus the session the socket belongs to.
    /// </summary>
    [System.Serializable]
    public class WelcomeMessageObject : TwitchEvent
    {
        public MetadataObject metadata;
        public PayloadObject payload;

        [System.Serializable]
        public class PayloadObject
        {
            public SessionObject session;
        }

        [System.Serializable]
        public class SessionObject
        {
            public string id;
            public string status;
            public string connected_at;
            public string keepalive_timeout_seconds;
            public string reconnect_url;
        }
    }
}
