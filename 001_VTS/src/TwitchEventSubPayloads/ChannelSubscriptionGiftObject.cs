using System;
namespace TwitchEventSubPayloads
{
    /// <summary>
    /// Same layout as the other event objects: field names mirror the JSON keys, so keep them verbatim.
    /// </summary>
    [Serializable]
    public class ChannelSubscriptionGiftObject : TwitchEvent, ITwitchEventInfo
    {
        public MetadataObject metadata;
        public PayloadObject payload;
        [Serializable]
        public class PayloadObject
        {
            public SubscriptionObject subscription;
            public EventInfoObject @event;
            [Serializable]
            public class EventInfoObject
            {
                public string user_id;
                public string user_login;
                public string user_name;
                public string broadcaster_user_id;
                public string broadcaster_user_login;
                public string broadcaster_user_name;
                public int total;
                public string tier;
                public int cumulative_total;
                public bool is_anonymous;
            }
        }
        public TwitchEventSubEventType GetEventType()
        {
            return TwitchEventSubEventType.Channel_Subscription_Gift;
        }

        public string GetEventName()
        {
            return "channel.subscription.gift";
        }
    }
}
