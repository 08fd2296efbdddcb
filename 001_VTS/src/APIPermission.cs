using System;
using Newtonsoft.Json;

/// <summary>
/// Permissions used by VTube Studio API requests.
/// </summary>
[Serializable]
public enum APIPermission
{
    #pragma warning disable CS1591
    /// <summary>
    /// Serialized by name, so the member name is the permission string clients request.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] LoadCustomImagesAsItems
    #pragma warning restore CS1591
}
