/*
 * Request and response payloads for face detection; the request has no fields and the response
 * returns a single found flag.
 */
using System;


[Serializable]
public class FaceFoundRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "FaceFoundRequest";
}

[Serializable]
public class FaceFoundResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "FaceFoundResponse";

    public bool found;
}
