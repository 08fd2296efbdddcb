/*
 * Answers an ArtMesh list request with the names and tags known to the model color controller,
 * which is found in the scene at initialization. The loaded model is pushed in through ModelLoaded
 * and only decides the modelLoaded flag; the counts and lists come from the color controller
 * regardless.
 */
using UnityEngine;

public class Executor_ArtMeshListRequest : IAPIRequestExecutor<ArtMeshListRequest>
{
    private VTubeStudioModel vtsModel = null;
    private Live2DModelColorController colorController = null;

    protected override void ExecuteInternal(APIBaseMessage<ArtMeshListRequest> payload)
    {
        APIBaseMessage<ArtMeshListResponse> response =
            VTubeStudioAPI.GetBasicResponse<ArtMeshListResponse>(payload.websocketSessionID,
                                                                 payload.requestID,
                                                                 APIMessageType.ArtMeshListResponse);

        response.data = new ArtMeshListResponse();
        response.data.modelLoaded = vtsModel != null;
        response.data.numberOfArtMeshNames = colorController.GetNumberOfArtMeshes();
        response.data.numberOfArtMeshTags = colorController.GetNumberOfArtTags();
        response.data.artMeshNames = colorController.GetArtMeshIDs().ToArray();
        response.data.artMeshTags = colorController.GetArtMeshTags().ToArray();
        VTubeStudioAPI.sendToSession(response);
    }

    protected override bool InitializeInternal()
    {
        colorController = FindFirstObjectByType<Live2DModelColorController>();
        // Initialization fails when no color controller exists in the scene, since every response
        // reads from it.
        return colorController != null;
    }

    protected override string GetExecutorRequestName()
    {
        return APIMessageType.ArtMeshListRequest;
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }
}
