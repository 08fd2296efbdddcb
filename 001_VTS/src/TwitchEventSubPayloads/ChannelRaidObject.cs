/*
 * Holds a deserialized channel.raid notification, where payload.@event names the raiding
 * broadcaster (from_) and the raided one (to_), plus the viewer count. It reports Channel_Raid and
 * its event name.
 */
using System;
using UnityEngine;
namespace TwitchEventSubPayloads
{
    [Serializable]
    public class ChannelRaidObject : TwitchEvent, ITwitchEventInfo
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
                /// <summary>
                /// Raid events use from_/to_ pairs instead of the single broadcaster fields the
                /// other payloads carry.
                /// </summary>
                public string from_broadcaster_user_id;
                public string from_broadcaster_user_login;
                public string from_broadcaster_user_name;
                public string to_broadcaster_user_id;
                public string to_broadcaster_user_login;
                public string to_broadcaster_user_name;
                public int viewers;
            }
        }
        public TwitchEventSubEventType GetEventType()
        {
            return TwitchEventSubEventType.Channel_Raid;
        }

        public string GetEventName()
        {
            return "channel.raid";
        }
    }
}
