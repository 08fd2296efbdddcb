/*
 * Answers a request for the state of the current model by reading fields that two callbacks keep
 * up to date. ModelLoadStarted clears the model, marks it invalid and stamps the start time;
 * ModelLoaded then stores the model, records the load duration and marks it valid when it is not
 * null. ExecuteInternal fills the response from these fields, or sends zeros and empty strings
 * while no valid model is stored. For the load time to mean anything, ModelLoadStarted must run
 * before the matching ModelLoaded.
 */
using System.IO;
using UnityEngine;

// Executor for "CurrentModelRequest"
public class Executor_CurrentModelRequest : IAPIRequestExecutor<CurrentModelRequest>
{
    // Used to check if model is loaded
    VTubeStudioModel vtsModel;
    /// <summary>
    /// Definition handed to ModelLoadStarted; ModelLoaded compares the loaded model's definition
    /// against it by reference before stamping the finish time.
    /// </summary>
    ModelDefinitionJSON loadingModel;

    // To calculate model load time
    long modelLoadStartedTime;
    long modelLoadDoneTime;
    long modelLoadTime;
    /// <summary>
    /// False from the start of a load until a non-null model arrives; it guards every vtsModel
    /// access in ExecuteInternal.
    /// </summary>
    bool modelValid;

    // Required for positioning and size
    TransformController transformController;

    // Actual execution code
    protected override void ExecuteInternal(APIBaseMessage<CurrentModelRequest> payload)
    {
        // Create response
        APIBaseMessage<CurrentModelResponse> r = VTubeStudioAPI.GetBasicResponse<CurrentModelResponse>(payload.websocketSessionID, payload.requestID, "CurrentModelResponse");
        r.data = new CurrentModelResponse();
        r.data.modelPosition = new CurrentModelResponse.ModelPosition();

        // Set data
        if (modelValid)
        {
            r.data.modelLoaded = true;
            r.data.modelID = vtsModel.ModelJSON.ModelID;
            r.data.modelName = vtsModel.name;
            r.data.modelLoadTime = (int)modelLoadTime;
            // Milliseconds since loading finished, plus one, so a request in the same millisecond
            // as the load still reports 1 rather than 0.
            r.data.timeSinceModelLoaded = (TimeHelper.UnixTimestampMilliseconds() - modelLoadDoneTime) + 1;
            r.data.numberOfTextures = vtsModel.Live2DModelJson.Textures.Length;
            r.data.numberOfLive2DArtmeshes = vtsModel.Live2DModel.Drawables.Length;
            r.data.numberOfLive2DParameters = vtsModel.Live2DModel.Parameters.Length;
            r.data.textureResolution = vtsModel.BiggestTextureLength;
            r.data.hasPhysicsFile = vtsModel.ValidPhysicsFile;
            r.data.vtsModelName = Path.GetFileName(vtsModel.ModelJSON.FilePath);
            r.data.live2DModelName = Path.GetFileName(vtsModel.Live2DModelJson.AssetPath);
            r.data.vtsModelIconName = string.Empty;
            if (vtsModel.ModelJSON.FileReferences != null && !StringHelper.IsNullOrEmptyOrWhitespace(vtsModel.ModelJSON.FileReferences.Icon))
            {
                ModelDefinitionJSON modelJSON = vtsModel.ModelJSON;
                string iconFile = Path.Combine(Directory.GetParent(modelJSON.FilePath).FullName, modelJSON.FileReferences.Icon);
                r.data.vtsModelIconName = Path.GetFileName(iconFile);
            }
            ModelPosition position = transformController.GetCurrentModelPositionWorldSpace();

            // Get screenspace position from World Space coordinates
            Vector3 viewportPosition = cam.WorldToViewportPoint(new Vector3(position.X, position.Y,0));
            // Viewport coordinates run from 0 to 1; shifting and doubling gives -1 to 1 with the
            // screen centre at 0, e.g. x = 0.75 becomes (0.75 - 0.5) * 2 = 0.5.
            viewportPosition.x = (viewportPosition.x - 0.5f) * 2f;
            viewportPosition.y = (viewportPosition.y - 0.5f) * 2f;
            r.data.modelPosition.positionX = viewportPosition.x;
            r.data.modelPosition.positionY = viewportPosition.y;
            // Z carries the model's scale; it is mapped from the transform controller's scale
            // limits onto the size limits used by Executor_MoveModelRequest and clamped to them.
            r.data.modelPosition.size = MathExtensions.MapAndClamp(position.Z, transformController.ScaleLimit.Min, transformController.ScaleLimit.Max, 
                Executor_MoveModelRequest.sizeLimit.Min, Executor_MoveModelRequest.sizeLimit.Max);
            // Reported rotation runs opposite to the stored one, e.g. a stored 90 becomes 270.
            r.data.modelPosition.rotation = 360 - position.Rotation;
        }
        else
        {
            r.data.modelLoaded = false;
            r.data.modelID = string.Empty;
            r.data.modelName = string.Empty;
            r.data.modelLoadTime = 0;
            r.data.timeSinceModelLoaded = 0;
            r.data.numberOfTextures = 0;
            r.data.numberOfLive2DArtmeshes = 0;
            r.data.numberOfLive2DParameters = 0;
            r.data.textureResolution = 0;
            r.data.hasPhysicsFile = false;
            r.data.vtsModelName = string.Empty;
            r.data.live2DModelName = string.Empty;
            r.data.vtsModelIconName = string.Empty;
            r.data.modelPosition.positionX = 0;
            r.data.modelPosition.positionY = 0;
            r.data.modelPosition.size = 0;
            r.data.modelPosition.rotation = 0;
        }

        // Send response
        VTubeStudioAPI.sendToSession(r);
    }

    // This function makes sure important variables are set when the object is loaded
    protected override bool InitializeInternal()
    {
        // Get loader
        transformController = FindFirstObjectByType<TransformController>();

        // Check if everything is initialized properly
        return transformController != null && cam != null;
    }

    // Return unique API string
    protected override string GetExecutorRequestName()
    {
        return "CurrentModelRequest";
    }

    // Store model
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;

        // A null model also stamps the finish time; a non-null model only does so if its
        // definition is the one whose load was started, so an unrelated model keeps the old
        // timing.
        if (loadedModel == null || vtsModel.ModelJSON == loadingModel)
        {
            modelLoadDoneTime = TimeHelper.UnixTimestampMilliseconds();
            // Plus one keeps the duration above zero, e.g. start 1000 and finish 1000 gives 1.
            modelLoadTime = modelLoadDoneTime - modelLoadStartedTime + 1;
        }
        if (loadedModel != null)
        {
            modelValid = true;
        }
    }

    // Store model load time when loading is triggered
    public void ModelLoadStarted(ModelDefinitionJSON currentlyLoadingModel)
    {
        modelValid = false;
        vtsModel = null;
        loadingModel = currentlyLoadingModel;
        modelLoadStartedTime = TimeHelper.UnixTimestampMilliseconds();
    }

    /// <summary>
    /// Not assigned in this class; InitializeInternal returns false while it is null.
    /// </summary>
    public UnityEngine.Camera cam;
}
