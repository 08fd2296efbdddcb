using Newtonsoft.Json;

/// <summary>
/// Represents the current state of the VTube Studio API.
/// </summary>
public enum APIState
{
    #pragma warning disable CS1591
    /// <summary>
    /// Serialized by name through StringEnumConverter, so renaming a state changes what clients
    /// see.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] Off,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] On,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] FailedToStart
    #pragma warning restore CS1591
}
