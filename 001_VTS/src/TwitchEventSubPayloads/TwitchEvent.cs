namespace TwitchEventSubPayloads
{
    /// <summary>
    /// Base of every EventSub message the socket queues; the receiver sets eventType_internal from the
    /// message's subscription type before the message is handed on.
    /// </summary>
    [System.Serializable]
    public class TwitchEvent
    {
        [System.NonSerialized]
        public TwitchEventSubEventType eventType_internal;
    }
}
