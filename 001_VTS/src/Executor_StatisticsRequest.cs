/*
 * Answers a statistics request with uptime, frame rate, version, a Steam start flag, counts of
 * allowed and connected plugins, and window size and fullscreen state. InitializeInternal caches
 * the frame-rate calculator, the optional Steam manager and the application version, and
 * ExecuteInternal reads them on each request.
 */
using UnityEngine;

public class Executor_StatisticsRequest : IAPIRequestExecutor<StatisticsRequest>
{
    private string vtsVersion;
    private FPSCalculator fps = null;
    private SteamManager steam = null;

    protected override void ExecuteInternal(APIBaseMessage<StatisticsRequest> payload)
    {
        APIBaseMessage<StatisticsResponse> Response = VTubeStudioAPI.GetBasicResponse<StatisticsResponse>(payload.websocketSessionID, payload.requestID, StatisticsResponse.NAME);
        Response.data = new StatisticsResponse();

        // Converts seconds to whole milliseconds by truncation; for example, 12.3456 s becomes
        // 12345.
        Response.data.uptime = (long)(Time.realtimeSinceStartupAsDouble * 1000.0);
        Response.data.framerate = (int)fps.GetFPS();
        Response.data.vTubeStudioVersion = vtsVersion;
        // Steam is optional: when no SteamManager is in the scene, this reports false without
        // calling IsStartedWithSteam.
        Response.data.startedWithSteam = steam != null && SteamManager.IsStartedWithSteam();
        Response.data.allowedPlugins = Executor_AuthenticationTokenRequest.GetAllPluginEntriesAndDeleteInvalidOnes().Count;
        Response.data.connectedPlugins = VTubeStudioAPI.OpenSessionCount();
        Response.data.windowWidth = Screen.width;
        Response.data.windowHeight = Screen.height;
        Response.data.windowIsFullscreen = Screen.fullScreen;

        VTubeStudioAPI.sendToSession(Response);
    }

    protected override bool InitializeInternal()
    {
        fps = GameObject.FindFirstObjectByType<FPSCalculator>();
        steam = GameObject.FindFirstObjectByType<SteamManager>();
        vtsVersion = Application.version;

        // Success requires a frame-rate calculator and a non-blank version; a missing Steam
        // manager does not fail initialization.
        return fps != null && !StringHelper.IsNullOrEmptyOrWhitespace(vtsVersion);
    }

    protected override string GetExecutorRequestName()
    {
        return StatisticsRequest.NAME;
    }
}
