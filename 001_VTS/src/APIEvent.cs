/*
 * Lists the event types an API subscription can target, with every member tagged with Newtonsoft's
 * StringEnumConverter attribute; IAPIEventHandler.HandledEventType returns one of these to say
 * which event a handler serves.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Events that can be registered to a subscription
/// </summary>
[Serializable]
public enum APIEvent
{
    #pragma warning disable CS1591
    /// <summary>
    /// Members take implicit values from 0 (TestEvent) to 12 (Live2DCubismEditorConnectedEvent) in
    /// declaration order, so inserting or reordering members changes the number of every member
    /// after them.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] TestEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] ModelLoadedEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] TrackingStatusChangedEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] BackgroundChangedEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] ModelConfigChangedEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] ModelMovedEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] ModelOutlineEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] HotkeyTriggeredEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] ModelAnimationEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] ModelClickedEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] ItemEvent,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] PostProcessingEvent,
    /// <summary>
    /// Because this member is last, new events can be appended after it without shifting any
    /// existing value.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Live2DCubismEditorConnectedEvent
    #pragma warning restore CS1591
    // whenever adding new event here implement the handler class and mention an instance of it in the APIEventSystem
}
