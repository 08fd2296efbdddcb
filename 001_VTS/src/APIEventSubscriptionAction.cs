/*
 * Names the two actions a subscription update request can carry, with Add as 0 and Remove as 1.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Possible subscription update (eventSubscriptionRequest) actions.
/// </summary>
[Serializable]
public enum APIEventSubscriptionAction
{
    #pragma warning disable CS1591
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Add,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Remove
    #pragma warning restore CS1591
}
