namespace TwitchEventSubPayloads
{
    /// <summary>
    /// The "condition" of a subscription request or of a subscription echoed back in a notification.
    /// </summary>
    [System.Serializable]
    public class ConditionObject
    {
        public string broadcaster_user_id;
        public string user_id;
        public string moderator_user_id;
        public string to_broadcaster_user_id;
    }
}
