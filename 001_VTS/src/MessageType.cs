/// <summary>
/// Represents a typical level of message type, e.g. None, Info, Warning, Error.
/// </summary>
public enum MessageType { None, Info, Warning, Error }
