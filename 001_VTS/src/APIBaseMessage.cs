/*
 * Generic envelope holding API name, version, timestamp, message type, request ID and a typed
 * payload; the session ID and auth info are NonSerialized, so they stay out of the serialized
 * message.
 */
using System;

[Serializable]
public class APIBaseMessage<T> where T: IAPIMessage
{
    [NonSerialized]
    public string websocketSessionID;
    [NonSerialized]
    public AuthenticatedSession sessionAuthInfo;

    public string apiName;
    public string apiVersion;
    public long timestamp;

    public string messageType;

    public string requestID;

    [UnityEngine.SerializeField]
    public T data;
}
