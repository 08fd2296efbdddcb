using System;

/**
 * 
 * This is used by API callers to request a token that they can use to authenticate with the AuthenticationRequest message.
 */
[Serializable]
public class AuthenticationTokenRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "AuthenticationTokenRequest";

    public string pluginName;
    public string pluginDeveloper;
    public string pluginIcon; // A base64 encoded PNG or JPG with 128x128 dimensions
}

[Serializable]
public class AuthenticationTokenResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "AuthenticationTokenResponse";

    /// <summary>
    /// Sent back by the plugin as authenticationToken in an AuthenticationRequest.
    /// </summary>
    public string authenticationToken;
}
