/*
 * Answers a folder info request with the names of the model, background, item, config, log and
 * backup folders taken from IOHelper.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Live2D.Cubism.Core;

public class Executor_VTSFolderInfoRequest : IAPIRequestExecutor<VTSFolderInfoRequest>
{
    protected override void ExecuteInternal(APIBaseMessage<VTSFolderInfoRequest> payload)
    {
        APIBaseMessage<VTSFolderInfoResponse> Response = VTubeStudioAPI.GetBasicResponse<VTSFolderInfoResponse>(payload.websocketSessionID, payload.requestID, VTSFolderInfoResponse.NAME);

        Response.data = new VTSFolderInfoResponse();
        Response.data.models = IOHelper.ModelFolderName;
        Response.data.backgrounds = IOHelper.BackgroundFolderName;
        Response.data.items = IOHelper.ItemFolderName;
        Response.data.config = IOHelper.ConfigFolderName;
        Response.data.logs = IOHelper.LogFolderName;
        Response.data.backup = IOHelper.BackupFolderName;

        VTubeStudioAPI.sendToSession(Response);
    }

    protected override bool InitializeInternal()
    {
        // Succeeds only when IOHelper reports a storage base path that is not null, empty or
        // whitespace; the folder names themselves are not checked.
        return !StringHelper.IsNullOrEmptyOrWhitespace(IOHelper.GetStorageBasePath());
    }

    protected override string GetExecutorRequestName()
    {
        return VTSFolderInfoRequest.NAME;
    }
}
