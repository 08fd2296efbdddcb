using System;

/**
 * 
 * This is used to establish the identity of a caller and attach it to a session for later usage
 */
[Serializable]
public class AuthenticationRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "AuthenticationRequest";

    public string pluginName;
    public string pluginDeveloper;

    /// <summary>
    /// The token previously returned in an AuthenticationTokenResponse.
    /// </summary>
    public string authenticationToken;
}

[Serializable]
public class AuthenticationResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "AuthenticationResponse";

    public bool authenticated;
    public string reason;
}
