/*
 * Handles a plugin's authentication request for its websocket session. The token, plugin name and
 * developer must each be non-empty and at most 2048 characters; failing any check unauthenticates
 * the session and sends an error. Valid input is checked through
 * Executor_AuthenticationTokenRequest. On success the session is marked authenticated with the
 * readable name returned alongside; otherwise it is unauthenticated. Either outcome sends an
 * AuthenticationResponse.
 */
using UnityEngine;

public class Executor_AuthenticationRequest : IAPIRequestExecutor<AuthenticationRequest>
{
    /// <summary>
    /// Upper length limit for the token, plugin name and developer strings.
    /// </summary>
    private const int MAX_STR_LEN = 2048;

    protected override void ExecuteInternal(APIBaseMessage<AuthenticationRequest> payload)
    {
        // Check base token:
        if(payload == null || payload.data == null || StringHelper.IsNullOrEmpty(payload.data.authenticationToken) || payload.data.authenticationToken.Length > MAX_STR_LEN)
        {
            // A failed request also removes any earlier authentication of the session, so a bad
            // retry leaves it unauthenticated.
            VTubeStudioAPI.UnauthenticateSession(payload.websocketSessionID);
            string message = "Authentication requests must contain your authentication token. Please request one first.";
            VTubeStudioAPI.APIDebugError(message);
            VTubeStudioAPI.SendError<AuthenticationRequest>(payload, ErrorID.AuthenticationTokenMissing, message);
            return;
        }

        // Check plugin name:
        if (StringHelper.IsNullOrEmpty(payload.data.pluginName) || payload.data.pluginName.Length > MAX_STR_LEN)
        {
            VTubeStudioAPI.UnauthenticateSession(payload.websocketSessionID);
            string message = "Authentication request is missing field plugin name field. Check the documentation.";
            VTubeStudioAPI.APIDebugError(message);
            VTubeStudioAPI.SendError<AuthenticationRequest>(payload, ErrorID.AuthenticationPluginNameMissing, message);
            return;
        }

        // Check plugin developer:
        if (StringHelper.IsNullOrEmpty(payload.data.pluginDeveloper) || payload.data.pluginDeveloper.Length > MAX_STR_LEN)
        {
            VTubeStudioAPI.UnauthenticateSession(payload.websocketSessionID);
            string message = "Authentication request is missing field plugin developer field. Check the documentation.";
            VTubeStudioAPI.APIDebugError(message);
            VTubeStudioAPI.SendError<AuthenticationRequest>(payload, ErrorID.AuthenticationPluginDeveloperMissing, message);
            return;
        }

        // Actual authentication process:
        VTubeStudioAPI.APIDebug("Plugin \"" + payload.data.pluginName + "\" by developer \"" + payload.data.pluginDeveloper + "\" is trying to authenticate for session " + payload.sessionAuthInfo.sessionID + ". Checking provided token...");
        // Item1 tells whether the token is valid for this plugin name and developer pair; Item2
        // holds the readable name used when authenticating.
        System.Tuple<bool, string> result = Executor_AuthenticationTokenRequest.checkIfTokenValidAndAuthenticated(payload.data.pluginName, payload.data.pluginDeveloper, payload.data.authenticationToken);

        APIBaseMessage<AuthenticationResponse> response = VTubeStudioAPI.GetBasicResponse<AuthenticationResponse>(payload.websocketSessionID, payload.requestID, APIMessageType.AuthenticationResponse);
        response.data = new AuthenticationResponse();
        // Success also requires a non-null name, so a valid result without one still falls into
        // the unauthenticated branch.
        if (result.Item1 && result.Item2 != null)
        {
            string readableName = result.Item2;
            // The session is stored as authenticated together with the token, the plugin identity
            // and the readable name.
            VTubeStudioAPI.AuthenticateSession(payload.websocketSessionID, payload.data.authenticationToken, payload.data.pluginName, payload.data.pluginDeveloper, readableName);

            response.data.authenticated = true;
            response.data.reason = "Token valid. The plugin is authenticated for the duration of this session.";

            VTubeStudioAPI.APIDebug("Token valid. The plugin \"" + payload.data.pluginName + "\" by \"" + payload.data.pluginDeveloper + "\" is authenticated for the duration of this session (" + payload.sessionAuthInfo.sessionID + ").");
        }
        else
        {
            VTubeStudioAPI.UnauthenticateSession(payload.websocketSessionID);
            response.data.authenticated = false;
            response.data.reason = "Authentication request failed because token is invalid or has been revoked by the user.";
            VTubeStudioAPI.APIDebugError("Authentication request failed because token is invalid or has been revoked by the user. The plugin \"" + payload.data.pluginName + "\" by \"" + payload.data.pluginDeveloper + "\" is not authenticated.");
        }

        // Exactly one response is sent on this path, whether authentication succeeded or not; the
        // early-return paths send only their error.
        VTubeStudioAPI.sendToSession(response);
    }

    protected override bool InitializeInternal()
    {
        return true;
    }

    protected override string GetExecutorRequestName()
    {
        return APIMessageType.AuthenticationRequest;
    }
}
