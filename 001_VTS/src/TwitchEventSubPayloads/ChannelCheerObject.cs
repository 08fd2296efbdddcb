/*
 * Holds a deserialized channel.cheer notification, with the cheer details under payload.@event. It
 * maps itself to Channel_Cheer and its event name string.
 */
using System;
using UnityEngine;
namespace TwitchEventSubPayloads
{
    [Serializable]
    public class ChannelCheerObject : TwitchEvent, ITwitchEventInfo
    {
        public MetadataObject metadata;
        public PayloadObject payload;
        [Serializable]
        public class PayloadObject
        {
            public SubscriptionObject subscription;
            /// <summary>
            /// The @ prefix is needed because event is a reserved word.
            /// </summary>
            public EventInfoObject @event;
            [Serializable]
            public class EventInfoObject
            {
                public string broadcaster_user_id;
                public string broadcaster_user_login;
                public string broadcaster_user_name;
                public string user_id;
                public string user_login;
                public string user_name;
                public string message;
                public int bits;
                public bool is_anonymous;
            }
        }
        public TwitchEventSubEventType GetEventType()
        {
            // GetEventType and GetEventName are fixed per class and name the same event.
            return TwitchEventSubEventType.Channel_Cheer;
        }

        public string GetEventName()
        {
            return "channel.cheer";
        }
    }
}
