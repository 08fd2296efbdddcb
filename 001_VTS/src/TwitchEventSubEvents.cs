using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Maps between the platform's wire strings and local enums, and from event types to payload
/// classes, so incoming JSON can be routed to typed callbacks.
/// </summary>
[Serializable]
public class TwitchEventSubEvents
{
    private static readonly BiDictionaryOneToOne<
        TwitchEventSubMessageType,
        string
    > MessageTypes = new BiDictionaryOneToOne<TwitchEventSubMessageType, string>();

    /// <summary>
    /// Left empty by the static constructor and filled only by Initialize, so string-to-event
    /// lookups fail until Initialize has run.
    /// </summary>
    private static readonly BiDictionaryOneToOne<
        TwitchEventSubEventType,
        string
    > EventTypes = new BiDictionaryOneToOne<TwitchEventSubEventType, string>();

    private static readonly BiDictionaryOneToOne<
        TwitchEventSubEventVersion,
        string
    > EventVersions = new BiDictionaryOneToOne<TwitchEventSubEventVersion, string>();

    /// <summary>
    /// Filled alongside EventTypes in Initialize; TryGetPayloadType returns false for every event
    /// until then.
    /// </summary>
    private static readonly Dictionary<TwitchEventSubEventType, Type> EventPayloads = new Dictionary<
        TwitchEventSubEventType,
        Type
    >();

    // List of UnityEvents that can be tied to specific Twitch event types in the Unity Editor.
    public UnityEvent<TwitchEventSubPayloads.ChannelChatMessageObject> ChannelChatMessage;
    public UnityEvent<TwitchEventSubPayloads.ChannelSubscriptionGiftObject> ChannelSubscriptionGift;
    public UnityEvent<TwitchEventSubPayloads.ChannelFollowObject> ChannelFollow;
    public UnityEvent<TwitchEventSubPayloads.ChannelSubscribeObject> ChannelSubscribe;
    public UnityEvent<TwitchEventSubPayloads.ChannelShoutoutCreateObject> ChannelShoutoutCreate;
    public UnityEvent<TwitchEventSubPayloads.ChannelAdBreakBeginObject> ChannelAdBreakBegin;
    public UnityEvent<TwitchEventSubPayloads.ChannelRaidObject> ChannelRaid;
    public UnityEvent<TwitchEventSubPayloads.ChannelCheerObject> ChannelCheer;
    public UnityEvent<TwitchEventSubPayloads.ChannelPointRedeemedObject> ChannelPointRedeemed;

    /// <summary>
    /// Raised for Channel_CustomPowerUpRedemption_Add; the field name differs from the event type,
    /// so search by payload class when wiring it up.
    /// </summary>
    public UnityEvent<TwitchEventSubPayloads.CustomPowerUpRedeemedObject> ChannelPowerUpRedeemed;

    /// <summary>
    /// Message types and versions are fixed strings, so they are registered once per domain here
    /// rather than in Initialize.
    /// </summary>
    static TwitchEventSubEvents()
    {
        // All known types for the topmost level of the message, see
        // https://dev.twitch.tv/docs/eventsub/eventsub-reference/#subscription-messages
        MessageTypes.Add(TwitchEventSubMessageType.Unknown, "unknown");
        MessageTypes.Add(TwitchEventSubMessageType.SessionWelcome, "session_welcome");
        MessageTypes.Add(TwitchEventSubMessageType.SessionKeepalive, "session_keepalive");
        MessageTypes.Add(TwitchEventSubMessageType.Notification, "notification");
        MessageTypes.Add(TwitchEventSubMessageType.SessionReconnect, "session_reconnect");
        MessageTypes.Add(TwitchEventSubMessageType.Revocation, "revocation");

        // Known versions for all Twitch EventSub event types, see
        // https://dev.twitch.tv/docs/cli/trigger-command/#event-command-parameters
        EventVersions.Add(TwitchEventSubEventVersion.Unknown, "unknown");
        EventVersions.Add(TwitchEventSubEventVersion.Beta, "beta");
        // Versions are bare numbers on the wire, e.g. subscription_version "2" maps to v2;
        // anything above "16" is not found.
        EventVersions.Add(TwitchEventSubEventVersion.v1, "1");
        EventVersions.Add(TwitchEventSubEventVersion.v2, "2");
        EventVersions.Add(TwitchEventSubEventVersion.v3, "3");
        EventVersions.Add(TwitchEventSubEventVersion.v4, "4");
        EventVersions.Add(TwitchEventSubEventVersion.v5, "5");
        EventVersions.Add(TwitchEventSubEventVersion.v6, "6");
        EventVersions.Add(TwitchEventSubEventVersion.v7, "7");
        EventVersions.Add(TwitchEventSubEventVersion.v8, "8");
        EventVersions.Add(TwitchEventSubEventVersion.v9, "9");
        EventVersions.Add(TwitchEventSubEventVersion.v10, "10");
        EventVersions.Add(TwitchEventSubEventVersion.v11, "11");
        EventVersions.Add(TwitchEventSubEventVersion.v12, "12");
        EventVersions.Add(TwitchEventSubEventVersion.v13, "13");
        EventVersions.Add(TwitchEventSubEventVersion.v14, "14");
        EventVersions.Add(TwitchEventSubEventVersion.v15, "15");
        EventVersions.Add(TwitchEventSubEventVersion.v16, "16");
    }

    public static bool TryGetMessageType(
        TwitchEventSubMessageType messageTypeIn,
        out string messageTypeOut
    )
    {
        return MessageTypes.TryGetByFirst(messageTypeIn, out messageTypeOut);
    }

    public static bool TryGetMessageType(
        string messageTypeIn,
        out TwitchEventSubMessageType messageTypeOut
    )
    {
        return MessageTypes.TryGetBySecond(messageTypeIn, out messageTypeOut);
    }

    public static bool TryGetVersion(
        TwitchEventSubEventVersion versionIn,
        out string versionOut
    )
    {
        return EventVersions.TryGetByFirst(versionIn, out versionOut);
    }

    public static bool TryGetVersion(string versionIn, out TwitchEventSubEventVersion versionOut)
    {
        return EventVersions.TryGetBySecond(versionIn, out versionOut);
    }

    public static bool TryGetEventType(
        TwitchEventSubEventType eventTypeIn,
        out string eventTypeOut
    )
    {
        return EventTypes.TryGetByFirst(eventTypeIn, out eventTypeOut);
    }

    public static bool TryGetEventType(
        string eventTypeIn,
        out TwitchEventSubEventType eventTypeOut
    )
    {
        return EventTypes.TryGetBySecond(eventTypeIn, out eventTypeOut);
    }

    public static bool TryGetPayloadType(TwitchEventSubEventType eventType, out Type payloadTypeOut)
    {
        return EventPayloads.TryGetValue(eventType, out payloadTypeOut);
    }

    /// <summary>
    /// This method is called by TwitchEventSub in it's Awake() method. This enables the generic lookup dictionaries to
    /// retrieve event payload types based on structures and types that we have defined ourselves. The dictionary is
    /// useful if TwitchEventSub connects to Twitch's actual Event Sub service online via WebSocket. If using the EventSub
    /// CLI on a local machine, then it is not needed, but also won't hurt.
    /// </summary>
    public void Initialize()
    {
        // EventSub Events are structured with polymorphism. Each Event Type contains a common base, followed by whatever
        // type-specific fields are relevant. Using the above dictionaries, we can look up the type of an event based on
        // a received Event Type, and use that to interpret the incoming data.
        if (EventTypes.TryGetByFirst(TwitchEventSubEventType.Unknown, out _))
        {
            return;
        }
        EventTypes.Add(TwitchEventSubEventType.Unknown, "unknown");

        // Scan for all event info structs in this assembly and create the event type values needed to deserialize them.
        Type interfaceType = typeof(TwitchEventSubPayloads.ITwitchEventInfo);
        // Scans every loaded assembly, not only this one, so any concrete ITwitchEventInfo class
        // anywhere becomes a handled event.
        IEnumerable<Type> types = AppDomain
            .CurrentDomain.GetAssemblies()
            .SelectMany(s => s.GetTypes());
        // Abstract types and non-classes are excluded because Activator.CreateInstance below needs
        // a concrete class with a parameterless constructor.
        IEnumerable<Type> structs = types.Where(p =>
            interfaceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract
        );

        foreach (Type t in structs)
        {
            // The instance exists only to ask for its event type and name; it is never kept.
            TwitchEventSubPayloads.ITwitchEventInfo info =
                (TwitchEventSubPayloads.ITwitchEventInfo)Activator.CreateInstance(t);
            TwitchEventSubEventType eventType = info.GetEventType();
            string eventName = info.GetEventName();

            // Add on a one-to-one map and Dictionary.Add both reject repeats, so two payload
            // classes reporting the same event type or name cannot register cleanly.
            EventTypes.Add(eventType, eventName);
            EventPayloads.Add(eventType, t);
            Debug.Log(
                $"{TwitchEventSub.LOG_TAG} Added event info for Twitch EventSub event \"{eventType}\" ({eventName})."
            );
        }
    }

    /// <summary>
    /// Expects eventType_internal to be set by the receiver; an unlisted type raises nothing, and a
    /// payload whose class doesn't match its type is passed on as null through the as-cast.
    /// </summary>
    public void HandleEventSubMessage(TwitchEventSubPayloads.TwitchEvent message)
    {
        switch (message.eventType_internal)
        {
            case TwitchEventSubEventType.Channel_Follow:
                ChannelFollow?.Invoke(message as TwitchEventSubPayloads.ChannelFollowObject);
                break;
            case TwitchEventSubEventType.Channel_AdBreak_Begin:
                ChannelAdBreakBegin?.Invoke(
                    message as TwitchEventSubPayloads.ChannelAdBreakBeginObject
                );
                break;
            case TwitchEventSubEventType.Channel_Chat_Message:
                ChannelChatMessage?.Invoke(
                    message as TwitchEventSubPayloads.ChannelChatMessageObject
                );
                break;
            case TwitchEventSubEventType.Channel_Subscribe:
                ChannelSubscribe?.Invoke(message as TwitchEventSubPayloads.ChannelSubscribeObject);
                break;
            case TwitchEventSubEventType.Channel_Subscription_Gift:
                ChannelSubscriptionGift?.Invoke(
                    message as TwitchEventSubPayloads.ChannelSubscriptionGiftObject
                );
                break;
            case TwitchEventSubEventType.Channel_Cheer:
                ChannelCheer?.Invoke(message as TwitchEventSubPayloads.ChannelCheerObject);
                break;
            case TwitchEventSubEventType.Channel_Raid:
                ChannelRaid?.Invoke(message as TwitchEventSubPayloads.ChannelRaidObject);
                break;
            case TwitchEventSubEventType.Channel_ChannelPointsCustomRewardRedemption_Add:
                ChannelPointRedeemed?.Invoke(
                    message as TwitchEventSubPayloads.ChannelPointRedeemedObject
                );
                break;
            case TwitchEventSubEventType.Channel_CustomPowerUpRedemption_Add:
                ChannelPowerUpRedeemed?.Invoke(
                    message as TwitchEventSubPayloads.CustomPowerUpRedeemedObject
                );
                break;

            case TwitchEventSubEventType.Channel_Shoutout_Create:
                ChannelShoutoutCreate?.Invoke(
                    message as TwitchEventSubPayloads.ChannelShoutoutCreateObject
                );
                break;
        }
    }
}
