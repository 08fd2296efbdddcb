/*
 * Defines an empty payload type whose raw payload string stays out of serialization, and an error
 * payload pairing an ErrorID with a message.
 */
using UnityEngine;
using System;

[Serializable]
public class APIMessageEmpty : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "";

    [NonSerialized]
    public string wholePayloadAsString;
}

[Serializable]
public class APIError : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "APIError";

    public ErrorID errorID;
    public string message;
}
