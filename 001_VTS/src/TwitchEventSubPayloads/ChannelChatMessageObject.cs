using System;
namespace TwitchEventSubPayloads
{
    /// <summary>
    /// Same layout as the other event objects: field names mirror the JSON keys, so keep them verbatim.
    /// </summary>
    [Serializable]
    public class ChannelChatMessageObject : TwitchEvent, ITwitchEventInfo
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
                public string broadcaster_user_id;
                public string chatter_user_id;
                public string chatter_user_login;
                public string chatter_user_name;
                public string message_id;
                public MessageObject message;
                public string color;
            }
            [Serializable]
            public class MessageObject
            {
                public string text;
            }
        }
        public TwitchEventSubEventType GetEventType()
        {
            return TwitchEventSubEventType.Channel_Chat_Message;
        }

        public string GetEventName()
        {
            return "channel.chat.message";
        }
    }
}
