/*
 * Request and response payloads for switching an expression file on or off, with a fade time
 * defaulting to 0.25; the response carries no fields.
 */
using System;
using UnityEngine;

[Serializable]
public class ExpressionActivationRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ExpressionActivationRequest";

    public string expressionFile;
    public bool active;
    public float fadeTime = 0.25f;
}

[Serializable]
public class ExpressionActivationResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ExpressionActivationResponse";
}
