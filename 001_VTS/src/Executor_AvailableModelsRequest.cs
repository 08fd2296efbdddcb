using System.IO;
using UnityEngine;

// Executor for "AvailableModelsRequest"
public class Executor_AvailableModelsRequest : IAPIRequestExecutor<AvailableModelsRequest>
{
    // Actual execution code
    protected override void ExecuteInternal(APIBaseMessage<AvailableModelsRequest> payload)
    {
        // Create response
        APIBaseMessage<AvailableModelsResponse> r = VTubeStudioAPI.GetBasicResponse<AvailableModelsResponse>(payload.websocketSessionID, payload.requestID, "AvailableModelsResponse");
        r.data = new AvailableModelsResponse();

        // Get data
        var allAvailableModels = modelLoader.FindAllVTSModelFiles();

        // Pass data
        r.data.numberOfModels = allAvailableModels.Count;
        r.data.availableModels = new AvailableModelsResponse.AvailableModel[allAvailableModels.Count];
        // Once one model is reported as loaded, the rest are set to false without checking.
        bool checkForOtherLoadedModels = false;
        for (int i = 0; i < allAvailableModels.Count; i++)
        {
            // Get definition
            ModelDefinitionJSON modelJSON = allAvailableModels[i];

            // Pass definition to API
            AvailableModelsResponse.AvailableModel model = new AvailableModelsResponse.AvailableModel();
            model.modelID = modelJSON.ModelID;
            model.modelName = modelJSON.Name;
            model.vtsModelName = Path.GetFileName(modelJSON.FilePath);
            model.vtsModelIconName = string.Empty;
            if (modelJSON.FileReferences != null && !StringHelper.IsNullOrEmptyOrWhitespace(modelJSON.FileReferences.Icon))
            {
                // Only the icon's file name is sent; the full path is built just to strip it back
                // down.
                string iconFile = Path.Combine(Directory.GetParent(modelJSON.FilePath).FullName, modelJSON.FileReferences.Icon);
                model.vtsModelIconName = Path.GetFileName(iconFile);
            }

            // Only one model can ever be loaded at a single time
            if (!checkForOtherLoadedModels)
            {
                model.modelLoaded = checkIfModelLoaded(modelJSON);
                if (model.modelLoaded) checkForOtherLoadedModels = true;
            }
            else
            {
                model.modelLoaded = false;
            }

            // Store as list element
            r.data.availableModels[i] = model;
        }

        // Send response
        VTubeStudioAPI.sendToSession(r);
    }

    // Check if a specific VTS model is currently loaded in this application
    private bool checkIfModelLoaded(ModelDefinitionJSON vtsModelJSON)
    {
        if (vtsModelJSON == null || currentVTSModel == null) return false;
        // A model with an empty ID never counts as loaded, even when it is the current one.
        return StringHelper.IsNotNullOrEmpty(vtsModelJSON.ModelID) && vtsModelJSON.ModelID.Equals(currentVTSModel.ModelJSON.ModelID);

    }

    VTubeStudioModelLoader modelLoader;

    // This function makes sure important variables are set when the object is loaded
    protected override bool InitializeInternal()
    {
        // Get loader
        modelLoader = FindFirstObjectByType<VTubeStudioModelLoader>();

        // Check if everything is initialized properly
        return modelLoader != null;
    }

    // Return unique API string
    protected override string GetExecutorRequestName()
    {
        return "AvailableModelsRequest";
    }


    // Stores parameter data about the current model
    VTubeStudioModel currentVTSModel;

    // Called by APISystemCallbackReceiver
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        // Null means no model is loaded.
        currentVTSModel = loadedModel;
    }
}
