/*
 * Answers an API state request by building a response for the calling session and request ID. The
 * response says whether the API is on, gives the application version and says whether this session
 * has authenticated, and is then sent back to that session.
 */
using UnityEngine;

public class Executor_APIStateRequest : IAPIRequestExecutor<APIStateRequest>
{
    protected override void ExecuteInternal(APIBaseMessage<APIStateRequest> payload)
    {
        APIBaseMessage<APIStateResponse> response = VTubeStudioAPI.GetBasicResponse<APIStateResponse>(payload.websocketSessionID, payload.requestID, APIMessageType.APIStateResponse);
        response.data = new APIStateResponse();
        response.data.active = VTubeStudioAPI.GetVTubeStudioAPIState() == APIState.On;
        response.data.vTubeStudioVersion = Application.version;
        response.data.currentSessionAuthenticated = VTubeStudioAPI.IsAuthenticated(payload.websocketSessionID);

        VTubeStudioAPI.sendToSession(response);
    }

    protected override bool InitializeInternal()
    {
        return true;
    }

    protected override string GetExecutorRequestName()
    {
        return APIMessageType.APIStateRequest;
    }
}
