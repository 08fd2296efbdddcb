using UnityEngine;

/// <summary>
/// Executes request for all parameters of currently loaded Live2D model.
/// </summary>
public class Executor_Live2DParameterListRequest : IAPIRequestExecutor<Live2DParameterListRequest>
{
    /// <summary>
    /// Current VTS model.
    /// </summary>
    private VTubeStudioModel vtsModel = default;

    /// <summary>
    /// Executes an API Request of Type <see cref="Live2DParameterListRequest"/>.
    /// </summary>
    /// <param name="payload">Payload received from the API.</param>
    protected override void ExecuteInternal(APIBaseMessage<Live2DParameterListRequest> payload)
    {
        APIBaseMessage<Live2DParameterListResponse> response = VTubeStudioAPI.GetBasicResponse<Live2DParameterListResponse>(payload.websocketSessionID, payload.requestID, "Live2DParameterListResponse");
        response.data = new Live2DParameterListResponse();

        // Only the model reference is checked; the Live2D model and its parameter array are
        // checked separately and give an empty list when missing.
        bool paramListValid = vtsModel != null;
        response.data.modelLoaded = paramListValid;
        // The name comes from the Unity object name, not from the model JSON.
        response.data.modelName = paramListValid ? vtsModel.name : string.Empty;
        response.data.modelID = paramListValid && vtsModel.ModelJSON != null ? vtsModel.ModelJSON.ModelID : string.Empty;

        int paramCount = paramListValid && vtsModel.Live2DModel != null && vtsModel.Live2DModel.Parameters != null ? vtsModel.Live2DModel.Parameters.Length : 0;
        response.data.parameters = new Live2DParameterListResponse.AvailableLive2DParamsInModel[paramCount];
        for (int i = 0; i < paramCount; i++)
        {
            Live2D.Cubism.Core.CubismParameter param = vtsModel.Live2DModel.Parameters[i];
            Live2DParameterListResponse.AvailableLive2DParamsInModel newElement = new Live2DParameterListResponse.AvailableLive2DParamsInModel();
            newElement.name = param.Id;
            newElement.value = param.Value;
            newElement.min = param.MinimumValue;
            newElement.max = param.MaximumValue;
            newElement.defaultValue = param.DefaultValue;

            response.data.parameters[i] = newElement;
        }

        VTubeStudioAPI.sendToSession(response);
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        return true;
    }

    /// <inheritdoc/>
    protected override string GetExecutorRequestName() => "Live2DParameterListRequest";

    /// <summary>
    /// Called when the active model was changed in the scene.
    /// </summary>
    /// <param name="loadedModel">New Model. Null if no model is loaded.</param>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }
}
