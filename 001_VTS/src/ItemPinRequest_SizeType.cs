using System;
using Newtonsoft.Json;

/// <summary>
/// Currently the only size type for pinning.
/// </summary>
[Serializable]
public enum ItemPinRequest_SizeType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Serialized by name through StringEnumConverter; renaming a member breaks existing requests.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] RelativeToWorld,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] RelativeToCurrentItemSize
}
