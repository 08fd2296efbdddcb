/*
 * Handles a plugin request to switch one expression of the loaded model on or off. ExecuteInternal
 * checks three things in turn: that ModelLoaded has set a model, that the file name ends in the
 * expression extension, and that the model's Expressions dictionary holds that exact key. The
 * first failed check sends an error and returns without a response. When all pass, it writes the
 * fade time and requesting session onto the expression. It then adds the expression to the model's
 * ExpressionMixer or removes it, but only when the requested state differs from the current one,
 * and finally replies with an empty response.
 */
using UnityEngine;
using Live2D.Cubism.Core;

/// <summary>
/// Request executor for activating or deactivating a Live2D expression.
/// </summary>
public class Executor_ExpressionActivationRequest : IAPIRequestExecutor<ExpressionActivationRequest>
{
    private const string EXP_FILE_EXT = ".exp3.json";
    private VTubeStudioModel vtsModel;
    private HotkeyManager hotkeyManager;

    protected override void ExecuteInternal(APIBaseMessage<ExpressionActivationRequest> payload)
    {
        APIBaseMessage<ExpressionActivationResponse> response = VTubeStudioAPI.GetBasicResponse<ExpressionActivationResponse>(payload.websocketSessionID, payload.requestID, nameof(ExpressionActivationResponse));
        response.data = new ExpressionActivationResponse();

        // Check for valid model
        bool validModel = vtsModel != null;

        // Check request
        bool requestExpressionActive = payload.data.active;
        string requestExpressionFile = payload.data.expressionFile;
        // Trimming and lowering apply only to this suffix check, so " Smile.EXP3.JSON " passes
        // here, while the dictionary lookup below still uses the name exactly as sent.
        bool validRequestFilename = !StringHelper.IsNullOrEmptyOrWhitespace(requestExpressionFile) && StringHelper.TrimAndLower(requestExpressionFile).EndsWith(EXP_FILE_EXT);
        // Out-of-range fade times are clamped, so 3.5 becomes 2 and -1 becomes 0; a value rejected
        // by IsValidNumber falls back to 0.25.
        float requestFadeTime = payload.data.fadeTime.IsValidNumber() ? payload.data.fadeTime.ClampBetween(0f, 2f) : 0.25f;

        if (validModel)
        {

            // Check filename
            if (validRequestFilename)
            {

                // Try to find expression
                bool foundExpression = vtsModel.Expressions.TryGetValue(requestExpressionFile, out Live2DExpression foundExpr);
                if (foundExpression)
                {
                    // Set fade time
                    foundExpr.fadeSpeed = requestFadeTime;

                    // Set reference in expression so we'll know who activated it later
                    string expressionNameWithExtension = $"\"{requestExpressionFile}\"";
                    // Written before the state comparison, so the session is recorded even when
                    // the request is then ignored because the expression is already in the
                    // requested state.
                    foundExpr.lastSetByAPI = payload.sessionAuthInfo.sessionID;

                    // Start/Stop expression
                    if (foundExpr.active && !requestExpressionActive)
                    {
                        // Reached only when the expression is active and off was requested; the
                        // two "Ignoring" branches below send no error, so the caller still gets
                        // the normal response.
                        vtsModel.ExpressionMixer.RemoveExpression(foundExpr);
                        VTubeStudioAPI.APIDebug($"Deactivated expression {expressionNameWithExtension} as requested by API.");
                    }
                    else if (!foundExpr.active && requestExpressionActive)
                    {
                        bool activateWithAutoFadeOut = true; // Will be disable after some seconds
                        vtsModel.ExpressionMixer.AddExpression(foundExpr, activateWithAutoFadeOut);
                        VTubeStudioAPI.APIDebug($"Activated expression {expressionNameWithExtension} as requested by API.");
                    }
                    else if (foundExpr.active && requestExpressionActive)
                    {
                        VTubeStudioAPI.APIDebug($"API requested expression {expressionNameWithExtension} to be activated but expression is already active. Ignoring.");
                    }
                    else if (!foundExpr.active && !requestExpressionActive)
                    {
                        VTubeStudioAPI.APIDebug($"API requested expression {expressionNameWithExtension} to be deactivated but expression is already inactive. Ignoring.");

                    }
                }
                else
                {
                    VTubeStudioAPI.SendError<ExpressionActivationRequest>(payload, ErrorID.ExpressionActivationRequestFileNotFound, "No expression found with the given expression filename.");
                    return;
                }
            }
            else
            {
                VTubeStudioAPI.SendError<ExpressionActivationRequest>(payload, ErrorID.ExpressionActivationRequestInvalidFilename, "The given expression filename is invalid. It should end with .exp3.json");
                return;
            }
        }
        else
        {
            // Model presence is tested before the filename, so with no model loaded this error
            // wins even if the filename is also invalid.
            VTubeStudioAPI.SendError<ExpressionActivationRequest>(payload, ErrorID.ExpressionActivationRequestNoModelLoaded, "Failed to set expression because no model is loaded.");
            return;
        }

        // Finish
        VTubeStudioAPI.sendToSession(response);

    }

    /// <summary>
    /// Reports success only when a HotkeyManager is found in the scene.
    /// </summary>
    protected override bool InitializeInternal()
    {
        hotkeyManager = GameObject.FindFirstObjectByType<HotkeyManager>();
        return hotkeyManager != null;
    }

    protected override string GetExecutorRequestName()
    {
        return nameof(ExpressionActivationRequest);
    }

    /// <summary>
    /// Called by processor when a model was loaded.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        // Replaces the model used by later requests; passing null makes every following request
        // fail with the no-model error.
        vtsModel = loadedModel;
    }

}
