using System;

/// <summary>
/// Base of every payload carried in <see cref="APIBaseMessage{T}"/>; each message type hides NAME with its own
/// message type string.
/// </summary>
[Serializable]
public class IAPIMessage
{
    [NonSerialized]
    public const string NAME = "";
}
