namespace TwitchEventSubPayloads
{
    #region Channel Subscribe Object

    /// <summary>
    /// Field names mirror the incoming JSON keys in snake_case. Renaming one for style leaves that
    /// value at its default after deserialization. Unity's serializer needs the Serializable
    /// attribute.
    /// </summary>
    [System.Serializable]
    public class ChannelSubscribeObject : TwitchEvent, ITwitchEventInfo
    {
        public MetadataObject metadata;
        public PayloadObject payload;

        public TwitchEventSubEventType GetEventType() => TwitchEventSubEventType.Channel_Subscribe;

        /// <summary>
        /// Must equal the subscription type string exactly, lowercase and dotted, and stay paired
        /// with Channel_Subscribe in GetEventType.
        /// </summary>
        public string GetEventName() => "channel.subscribe";

        [System.Serializable]
        public class PayloadObject
        {
            public SubscriptionObject subscription;

            [System.Serializable]
            public class EventInfoObject
            {
                /// <summary>The user ID for the user who subscribed.</summary>
                public string user_id;
                /// <summary>The user login for the user who subscribed.</summary>
                public string user_login;
                /// <summary>The user display name for the user who subscribed.</summary>
                public string user_name;
                /// <summary>The requested broadcaster ID.</summary>
                public string broadcaster_user_id;
                /// <summary>The requested broadcaster login.</summary>
                public string broadcaster_user_login;
                /// <summary>The requested broadcaster display name.</summary>
                public string broadcaster_user_name;
                /// <summary>The tier of the subscription.(tierType) 1000, 2000, 3000</summary>
                public string tier;
                /// <summary>Indicates if the subscription was a gift.</summary>
                public bool is_gift;
            }

            /// <summary>
            /// The @ prefix lets the field use the reserved word event, so it still maps to the
            /// payload's "event" key.
            /// </summary>
            public EventInfoObject @event;
        }
    }

    #endregion

    #region Channel Shoutout Create Object

    /// <summary>
    /// Same shape as ChannelSubscribeObject: metadata plus a payload holding subscription and
    /// event. The snake_case field names must keep matching their JSON keys.
    /// </summary>
    [System.Serializable]
    public class ChannelShoutoutCreateObject : TwitchEvent, ITwitchEventInfo
    {
        public MetadataObject metadata;
        public PayloadObject payload;

        public TwitchEventSubEventType GetEventType() => TwitchEventSubEventType.Channel_Shoutout_Create;

        /// <summary>
        /// Must equal the subscription type string exactly and stay paired with
        /// Channel_Shoutout_Create in GetEventType.
        /// </summary>
        public string GetEventName() => "channel.shoutout.create";

        [System.Serializable]
        public class PayloadObject
        {
            public SubscriptionObject subscription;

            [System.Serializable]
            public class EventInfoObject
            {
                /// <summary>The broadcaster user ID.</summary>
                public string broadcaster_user_id;
                /// <summary>The broadcaster login.</summary>
                public string broadcaster_user_login;
                /// <summary>The broadcaster display name.</summary>
                public string broadcaster_user_name;
                /// <summary>The ID of the moderator that sent the Shoutout.</summary>
                public string moderator_user_id;
                /// <summary>The display name of the moderator that sent the Shoutout.</summary>
                public string moderator_user_name;
                /// <summary>The login of the moderator that sent the Shoutout.</summary>
                public string moderator_user_login;
                /// <summary>The ID of the broadcaster that received the Shoutout.</summary>
                public string to_broadcaster_user_id;
                /// <summary>The display name of the broadcaster that received the Shoutout.</summary>
                public string to_broadcaster_user_name;
                /// <summary>The login of the broadcaster that received the Shoutout.</summary>
                public string to_broadcaster_user_login;
                /// <summary>UTC timestamp of when the Shoutout was sent in RFC 3339 format.</summary>
                public string started_at;
                /// <summary>The viewer count sent in the Shoutout.</summary>
                public int viewer_count;
                /// <summary>UTC timestamp of when the cooldown period expires in RFC 3339 format.</summary>
                public string cooldown_ends_at;
                /// <summary>UTC timestamp of when the target's cooldown period expires in RFC 3339 format.</summary>
                public string target_cooldown_ends_at;
            }

            public EventInfoObject @event;
        }
    }

    #endregion
}
