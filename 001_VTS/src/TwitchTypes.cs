/// <summary>
/// Declares enums for Twitch features: broadcaster type, chat and EventSub connection states,
/// EventSub event types, versions and message types, feature toggles, message animations, filter
/// results and trigger reasons. Most start with Unknown, None or Disconnected at 0, so an unset
/// field reads as that member. The exceptions are TwitchBroadcasterType, which starts with Regular,
/// TwitchDropperSpecialEmoteEvent, which starts with Halloween2022 and has no None member, and
/// TwitchMessageFilterResult, which starts with MessageOK.
/// </summary>
public enum TwitchBroadcasterType
{
    Regular,
    Affiliate,
    Partner
}

public enum TwitchConnectionState
{
    Disconnected,
    Connecting,
    ChatClientConnected,
    BothConnected,
    ConnectionFailed
}

public enum TwitchDropperSpecialEmoteEvent
{
    Halloween2022,
    XMasGeneral
}

public enum TwitchEventSubConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    ConnectionFailed
}

/// <summary>
/// Members are numbered in declaration order from Unknown at 0, and
/// Channel_CustomPowerUpRedemption_Add sits last at 76, so stored numbers stay valid only if new
/// members go after it.
/// </summary>
public enum TwitchEventSubEventType
{
    Unknown,
    SessionWelcome,
    Automod_Message_Hold,
    Automod_Message_Update,
    Automod_Settings_Update,
    Automod_Terms_Update,
    Channel_Update,
    Channel_Follow,
    Channel_AdBreak_Begin,
    Channel_Chat_Clear,
    Channel_Chat_ClearUserMessages,
    Channel_Chat_Message,
    Channel_Chat_MessageDelete,
    Channel_Chat_Notification,
    Channel_ChatSettings_update,
    Channel_Chat_UserMessageHold,
    Channel_Chat_UserMessageUpdate,
    Channel_Subscribe,
    Channel_Subscription_End,
    Channel_Subscription_Gift,
    Channel_Subscription_Message,
    Channel_Cheer,
    Channel_Raid,
    Channel_Ban,
    Channel_Unban,
    Channel_UnbanRequest_Create,
    Channel_UnbanRequest_Resolve,
    Channel_Moderate,
    Channel_Moderator_Add,
    Channel_Moderator_Remove,
    Channel_GuestStarSession_Begin,
    Channel_GuestStarSession_End,
    Channel_GuestStarGuest_Update,
    Channel_GuestStarSettings_Update,
    Channel_ChannelPointsAutomaticRewardRedemption_Add,
    Channel_ChannelPointsCustomReward_Add,
    Channel_ChannelPointsCustomReward_Update,
    Channel_ChannelPointsCustomReward_Remove,
    Channel_ChannelPointsCustomRewardRedemption_Add,
    Channel_ChannelPointsCustomRewardRedemption_Update,
    Channel_Poll_Begin,
    Channel_Poll_Progress,
    Channel_Poll_End,
    Channel_Prediction_Begin,
    Channel_Prediction_Progress,
    Channel_Prediction_Lock,
    Channel_Prediction_End,
    Channel_SuspiciousUser_Message,
    Channel_SuspiciousUser_Update,
    Channel_Vip_Add,
    Channel_Vip_Remove,
    Channel_Warning_Acknowledge,
    Channel_Warning_Send,
    Channel_CharityCampaign_Donate,
    Channel_CharityCampaign_Start,
    Channel_CharityCampaign_Progress,
    Channel_CharityCampaign_Stop,
    Conduit_Shard_Disabled,
    Drop_Entitlement_Grant,
    Extension_BitsTransaction_Create,
    Channel_Goal_Begin,
    Channel_Goal_Progress,
    Channel_Goal_End,
    Channel_HypeTrain_Begin,
    Channel_HypeTrain_Progress,
    Channel_HypeTrain_End,
    Channel_ShieldMode_Begin,
    Channel_ShieldMode_End,
    Channel_Shoutout_Create,
    Channel_Shoutout_Receive,
    Stream_Online,
    Stream_Offline,
    User_Authorization_Grant,
    User_Authorization_Revoke,
    User_Update,
    User_Whisper_Message,
    Channel_CustomPowerUpRedemption_Add
}

/// <summary>
/// Underlying values are offset from the version numbers: Unknown is 0, Beta 1, v1 is 2 and v16 is
/// 17, so casting the integer 3 gives v2, not v3.
/// </summary>
public enum TwitchEventSubEventVersion
{
    Unknown,
    Beta,
    v1,
    v2,
    v3,
    v4,
    v5,
    v6,
    v7,
    v8,
    v9,
    v10,
    v11,
    v12,
    v13,
    v14,
    v15,
    v16
}

public enum TwitchEventSubMessageType
{
    Unknown,
    SessionWelcome,
    SessionKeepalive,
    Notification,
    SessionReconnect,
    Revocation
}

public enum TwitchFeatureToggleType
{
    None,
    TwitchEmoteDropper,
    TwitchChatScroll,
    TwitchHotkeyTriggers
}

public enum TwitchMessageAnimationType
{
    None,
    TextShake,
    EmoteSpin,
    EmoteWave,
    EmoteShake
}

/// <summary>
/// MessageOK is 0; every other member starts with Filtered_ and names one detection or block list.
/// </summary>
public enum TwitchMessageFilterResult
{
    MessageOK,
    Filtered_BlockedByUserWordList,
    Filtered_BlockedBySlurDetection,
    Filtered_BlockedByProfanityDetection,
    Filtered_BlockedByScamDetection,
    Filtered_BlockedByURLDetection
}

public enum TwitchTriggerReason
{
    Unknown,
    TestForced,
    ChatCommand,
    NewFollower,
    Subscriber,
    GiftSubReceived,
    TwitchRedeem,
    CheerReceived,
    RaidReceived,
    AdBreakStarted,
    ShoutoutGiven
}
