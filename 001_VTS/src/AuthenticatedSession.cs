/*
 * Serializable record of a plugin session's identity and authentication state; the live WebSocket
 * is left out of serialization and is volatile for cross-thread reads.
 */
using System;
using WebSocketSharp;

[Serializable]
public class AuthenticatedSession
{
    [NonSerialized]
    public volatile WebSocket sessionWebsocket;

    public string pluginID;
    public string sessionID;
    public string authToken;
    public string pluginName;
    public string developerName;
    public string pluginOrigin;
    public bool isAuthenticated;
    public bool requiresAuthentication;

    public AuthenticatedSession()
    {
    }

    /// <summary>
    /// pluginOrigin and both flags keep their default values.
    /// </summary>
    public AuthenticatedSession(string sessionID, string authToken, string pluginName, string developerName, string pluginID)
    {
        this.sessionID = sessionID;
        this.authToken = authToken;
        this.pluginName = pluginName;
        this.developerName = developerName;
        this.pluginID = pluginID;
    }
}
