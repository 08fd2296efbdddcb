/// <summary>
/// Executes an API Request of Type <see cref="LoadModelFromURLRequest"/>.
/// </summary>
public class Executor_LoadModelFromURLRequest : IAPIRequestExecutor<LoadModelFromURLRequest>
{
    /// <inheritdoc/>
    protected override void ExecuteInternal(APIBaseMessage<LoadModelFromURLRequest> payload)
    {
        // Every request of this type gets a RequestTypeUnknown error, whatever its payload;
        // nothing is loaded.
        APIBaseMessage<LoadModelFromURLResponse> response = VTubeStudioAPI.GetBasicResponse<LoadModelFromURLResponse>(payload.websocketSessionID, payload.requestID, "LoadModelFromURLResponse");
        response.data = new LoadModelFromURLResponse();
        VTubeStudioAPI.SendError(payload, ErrorID.RequestTypeUnknown, "Request invalid or not implemented.");
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        // Initialization looks up no scene objects, so it always reports success.
        return true;
    }

    /// <inheritdoc/>
    protected override string GetExecutorRequestName() => "LoadModelFromURLRequest";
}
