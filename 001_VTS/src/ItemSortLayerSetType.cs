using System;
using Newtonsoft.Json;

/// <summary>
/// Represents the different ways to call `ItemSortManager.SetUpdateSortForTrackedItem()` through a request.
/// </summary>
[Serializable]
public enum ItemSortLayerSetType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Default lacks the converter attribute its siblings have, so its JSON form can differ from
    /// OnTop and OnlyOnTopWhenVNetGuestModelHovered.
    /// </summary>
    Default,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] OnTop,
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] OnlyOnTopWhenVNetGuestModelHovered
    #pragma warning restore CS1591
}
