/// <summary>
/// Executes an API Request of Type <see cref="ModelLoadRequest"/>.
/// </summary>
public class Executor_ModelLoadRequest : IAPIRequestExecutor<ModelLoadRequest>
{
    /// <summary>
    /// Model loader that is currently used in the scene.
    /// </summary>
    private VTubeStudioModelLoader modelLoader = default;
    /// <summary>
    /// Model Load/Unload cooldown.
    /// </summary>
    private const int MODEL_LOAD_COOLDOWN_SECONDS = 2;
    /// <summary>
    /// Whether or not the model can currently be loaded or unloaded.
    /// This is used to avoid issues with loading too many models at once.
    /// </summary>
    private bool cooldownOver = true;

    /// <inheritdoc/>
    protected override void ExecuteInternal(APIBaseMessage<ModelLoadRequest> payload)
    {
        // MODELPOSITIONAL PARAMETERS
        if (payload.data == null)
        {
            // A null payload.data is rejected before any field is read; non-null data with an
            // empty model ID is accepted and means "unload the current model".
            VTubeStudioAPI.SendError(payload, ErrorID.ModelIDMissing, "You have to provide the ID of the model you want to load or send an empty model ID to unload the model.");
            return;
        }

        string modelID = payload.data.modelID;
        // Null, empty and whitespace-only IDs all count as empty and are normalized to
        // string.Empty, so an unload echoes an empty modelID in the response.
        bool modelIDEmpty = modelID == null || StringHelper.IsNullOrEmptyOrWhitespace(modelID);
        if (modelIDEmpty)
            modelID = string.Empty;

        // CHECK PARAMETERS
        if (!modelIDEmpty)
        {
            if (StringHelper.IsNullOrEmptyOrWhitespace(modelID))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ModelIDMissing, "You have to provide the ID of the model you want to load.");
                return;
            }
            else if (!VTubeStudioModelLoader.CheckModelIDValid(modelID))
            {
                // Malformed IDs fail here, before the cooldown is checked, so a rejected ID
                // neither waits for nor starts the cooldown.
                VTubeStudioAPI.SendError(payload, ErrorID.ModelIDInvalid, "You model ID is invalid.");
                return;
            }
        }

        // COOLDOWN CHECK
        if (!cooldownOver)
        {
            // Only requests that passed validation reach this check. A load or unload sent within
            // MODEL_LOAD_COOLDOWN_SECONDS (2) of the last accepted one is refused here.
            VTubeStudioAPI.SendError(payload, ErrorID.ModelLoadCooldownNotOver, "The model load cooldown is still active. " +
                $"You can only send this request once every {MODEL_LOAD_COOLDOWN_SECONDS} seconds.");
            return;
        }

        // Model ID not empty?
        if (!modelIDEmpty)
        {
            // LOAD MODEL
            ModelLoadRequestResult requestResult = modelLoader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(modelID, ModelLoadPositionType.LoadAtPositionOfCurrentlyLoadedModel);
            // Only the two results below produce errors. Every other result falls through to
            // default and goes on to start the cooldown and send a success response.
            switch (requestResult)
            {
                case ModelLoadRequestResult.LoadingFailedBecauseConfigWindowsOpen:
                    VTubeStudioAPI.SendError(payload, ErrorID.CannotCurrentlyChangeModel, "Cannot currently change model. This could be because the user has certain config/item windows open or because a model is currently already loading.");
                    return;
                case ModelLoadRequestResult.LoadingFailedBecauseModelNotFound:
                    VTubeStudioAPI.SendError(payload, ErrorID.ModelIDNotFound, $"Model with ID {modelID} could not be found.");
                    return;
                default:
                    break;
            }
        }
        else
        {
            // UNLOAD
            ModelUnloadRequestResult unloadRequestResult = modelLoader.UnloadModelIfPossibleAtThisMoment();
            // Any unload result other than the config-window failure is treated as success.
            if (unloadRequestResult == ModelUnloadRequestResult.UnloadingFailedBecauseConfigWindowsOpen)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.CannotCurrentlyChangeModel, "Cannot currently unload model. This could be because the user has certain config/item windows open or because a model is currently already loading.");
                return;
            }
        }
        
        // COOLDOWN
        cooldownOver = false;
        // Invoke calls the method whose name is given as a string after
        // MODEL_LOAD_COOLDOWN_SECONDS. If modelLoadCooldownOver is renamed without updating this
        // string, cooldownOver stays false and every later load or unload is refused.
        base.Invoke("modelLoadCooldownOver", MODEL_LOAD_COOLDOWN_SECONDS);

        // RESPONSE STATS
        APIBaseMessage<ModelLoadResponse> response = VTubeStudioAPI.GetBasicResponse<ModelLoadResponse>(payload.websocketSessionID, payload.requestID, "ModelLoadResponse");
        response.data = new ModelLoadResponse();
        // The ID is echoed as received, after the empty-to-string.Empty normalization, not as
        // resolved by the loader.
        response.data.modelID = modelID;
        VTubeStudioAPI.sendToSession(response);
    }

    /// <summary>
    /// Called when the model load cooldown is over.
    /// </summary>
    private void modelLoadCooldownOver()
    {
        // This is the only place the flag becomes true again, and it is reached only through the
        // delayed call in ExecuteInternal.
        cooldownOver = true;
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        modelLoader = UnityEngine.Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        // Initialization fails when the scene has no VTubeStudioModelLoader, because
        // ExecuteInternal uses modelLoader without a null check.
        return modelLoader != null;
    }

    /// <inheritdoc/>
    protected override string GetExecutorRequestName() => "ModelLoadRequest";
}
