using System;

/**
 * Used to get some general status info about the API
 */

[Serializable]
public class APIStateRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "APIStateRequest";
}


[Serializable]
public class APIStateResponse : IAPIMessage
{
    /// <summary>
    /// new hides the base NAME, so each message type exposes its own name constant.
    /// </summary>
    [NonSerialized]
    new public const string NAME = "APIStateResponse";

    public bool active;
    public string vTubeStudioVersion;
    public bool currentSessionAuthenticated;
}
