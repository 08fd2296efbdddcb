using System;
using Newtonsoft.Json;

/// <summary>
/// Values as per API protocol.
/// </summary>
[Serializable]
public enum ItemPinRequest_VertexPinType
{
    #pragma warning disable CS1591
    /// <summary>
    /// These lack StringEnumConverter, unlike the sibling pin enums, so their JSON form follows the
    /// serializer's settings.
    /// </summary>
    Provided,
    Center,
    Random
}
