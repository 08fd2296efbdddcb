/*
 * Lists the outcomes of a subscription change, with values 0 to 3 in declaration order;
 * IAPIEventHandler returns it from SubscriptionUpdate and RemoveSubscription.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Return status of a subscription update. 
/// </summary>
[Serializable]
public enum APIEventSubscriptionResult
{
    #pragma warning disable CS1591
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Added,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Removed,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Updated,
    /// <summary>
    /// Error is 3, the last value.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Error
    #pragma warning restore CS1591
}
