/*
 * Holds a deserialized channel.ad_break.begin notification: metadata plus a payload with the
 * subscription and the ad break details. It reports its fixed event type and name through
 * ITwitchEventInfo.
 */
using System;
using UnityEngine;
namespace TwitchEventSubPayloads
{
    [Serializable]
    public class ChannelAdBreakBeginObject : TwitchEvent, ITwitchEventInfo
    {
        public MetadataObject metadata;
        public PayloadObject payload;
        [Serializable]
        public class PayloadObject
        {
            public SubscriptionObject subscription;
            /// <summary>
            /// The @ prefix lets the field keep the name event, which is a C# keyword.
            /// </summary>
            public EventInfoObject @event;
            [Serializable]
            public class EventInfoObject
            {
                public string broadcaster_user_id;
                public string broadcaster_user_login;
                public string broadcaster_user_name;
                public string requester_user_id;
                public string requester_user_login;
                public string requester_user_name;
                public int duration_seconds;
                /// <summary>
                /// Kept as the raw string from the payload; no date parsing happens here.
                /// </summary>
                public string started_at;
                public bool is_automatic;
            }
        }
        public TwitchEventSubEventType GetEventType()
        {
            return TwitchEventSubEventType.Channel_AdBreak_Begin;
        }

        public string GetEventName()
        {
            return "channel.ad_break.begin";
        }
    }
}
