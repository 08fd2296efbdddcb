using System;
using Newtonsoft.Json;

/// <summary>
/// The relative space that the rotation from the pin data should be applied in. 
/// </summary>
[Serializable]
public enum ItemPinRequest_AngleType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Each member is serialized by name, so its name is the API value. Renaming one breaks
    /// existing pin requests.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] RelativeToWorld,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] RelativeToCurrentItemRotation,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] RelativeToModel,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] RelativeToPinPosition,
}
