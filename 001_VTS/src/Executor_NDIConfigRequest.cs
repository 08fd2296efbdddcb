using System;

/// <summary>
/// Executes an NDI config request.
/// </summary>
public class Executor_NDIConfigRequest : IAPIRequestExecutor<NDIConfigRequest>
{
    /// <summary>
    /// Cooldown for the NDI config API.
    /// </summary>
    public const int NDI_API_CONFIG_REQUEST_COOLDOWN_SECONDS = 3;
    /// <summary>
    /// Virtual webcam manager with NDI options that is currently used in the scene.
    /// </summary>
    private VirtualWebcam virtualWebcamManager = default;

    /// <summary>
    /// Executes an API Request of Type <see cref="NDIConfigRequest"/>.
    /// </summary>
    /// <param name="payload">Payload received from the API.</param>
    protected override void ExecuteInternal(APIBaseMessage<NDIConfigRequest> payload)
    {
        APIBaseMessage<NDIConfigResponse> response = VTubeStudioAPI.GetBasicResponse<NDIConfigResponse>(payload.websocketSessionID, payload.requestID, "NDIConfigResponse");
        response.data = new NDIConfigResponse();

        // A read-only request skips the cooldown and never changes settings.
        if (!payload.data.setNewConfig)
        {
            // We just want to know the current settings
            NDISettings currentSettings = virtualWebcamManager.RequestNDISettingsFromAPI(null, true);
            response.data.ndiActive = currentSettings.NDIOn;
            response.data.useNDI5 = currentSettings.UseNDI5;
            response.data.useCustomResolution = currentSettings.SetManualResolution;
            response.data.customWidthNDI = currentSettings.NDIResX;
            response.data.customHeightNDI = currentSettings.NDIResY;
            response.data.setNewConfig = false;
        }
        else
        {
            // Wants to change settings => Check cooldown
            if (virtualWebcamManager.IsNDIConfigAPICooldownOver())
            {
                // Check if new settings are valid
                if (virtualWebcamManager.CheckNDIResolution(payload.data.customWidthNDI, payload.data.customHeightNDI))
                {
                    // SET NEW SETTINGS
                    NDISettings newConfigSettings = new NDISettings(payload.data.ndiActive, payload.data.useNDI5, payload.data.useCustomResolution, payload.data.customWidthNDI, payload.data.customHeightNDI, false, false, false);
                    // The response mirrors the settings actually applied, not the requested ones.
                    NDISettings appliedSettings = virtualWebcamManager.RequestNDISettingsFromAPI(newConfigSettings, false);

                    // Success?
                    if (appliedSettings.WasSetSuccessfully)
                    {
                        response.data.ndiActive = appliedSettings.NDIOn;
                        response.data.useNDI5 = appliedSettings.UseNDI5;
                        response.data.useCustomResolution = appliedSettings.SetManualResolution;
                        response.data.customWidthNDI = appliedSettings.NDIResX;
                        response.data.customHeightNDI = appliedSettings.NDIResY;
                        response.data.setNewConfig = true;
                    }
                    else  // This should never happen. CooldownOver and CheckNDIResolution check should catch everything.
                    {
                        VTubeStudioAPI.SendError(payload, ErrorID.NDIConfigCooldownNotOver, "Error while trying to set new NDI config.");
                        return;
                    }
                }
                else
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.NDIConfigResolutionInvalid, $"The given NDI resolution is invalid. Make sure the width and height are between 256 and 8192. The width has to be a multiple of 16 and the height has to be a multiple of 8.");
                    return;
                }
            }
            else  // Cooldown not over
            {
                VTubeStudioAPI.SendError(payload, ErrorID.NDIConfigCooldownNotOver, $"NDI settings API cooldown not over yet. Please wait {NDI_API_CONFIG_REQUEST_COOLDOWN_SECONDS} seconds between requests.");
                return;
            }
        }

        VTubeStudioAPI.sendToSession(response);
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        virtualWebcamManager = UnityEngine.Object.FindFirstObjectByType<VirtualWebcam>();
        return virtualWebcamManager != null;
    }

    /// <inheritdoc/>
    protected override string GetExecutorRequestName() => "NDIConfigRequest";
}
