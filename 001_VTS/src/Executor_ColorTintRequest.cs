using UnityEngine;

// Executor for "ColorTintRequest"
public class Executor_ColorTintRequest : IAPIRequestExecutor<ColorTintRequest>
{
    // Actual execution code
    protected override void ExecuteInternal(APIBaseMessage<ColorTintRequest> payload) 
    {
        // Validate request
        if (payload.data == null || payload.data.colorTint == null || payload.data.artMeshMatcher == null ||
            payload.data.colorTint.colorR == -1 || payload.data.colorTint.colorG == -1 || payload.data.colorTint.colorB == -1 ||
            payload.data.colorTint.colorA == -1)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ColorTintRequestMatchOrColorMissing, "You are missing the required fields for the color tint request. Please check the documentation.");
            return;
        }
        if(payload.data.colorTint.colorR < 0 || payload.data.colorTint.colorR > 255 || payload.data.colorTint.colorG < 0 || payload.data.colorTint.colorG > 255 
            || payload.data.colorTint.colorB < 0 || payload.data.colorTint.colorB > 255 || payload.data.colorTint.colorA < 0 || payload.data.colorTint.colorA > 255)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ColorTintRequestInvalidColorValue, "R, G, B and A value must be between 0 and 255.");
            return;
        }
        // Allows a small tolerance around 0..1 for float input; Clamp01 below pulls accepted
        // values back into range.
        if(payload.data.colorTint.mixWithSceneLightingColor > 1.0001f || payload.data.colorTint.mixWithSceneLightingColor < -0.0001f)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ColorTintRequestInvalidColorValue, "mixWithSceneLightingColor must be between 0 and 1 if provided.");
            return;
        }
        if(vtsModel == null)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ColorTintRequestNoModelLoaded, "Cannot process color tint request because no model is currently loaded.");
            return;
        }

        // Get color tint
        Color32 tint = new Color32((byte)payload.data.colorTint.colorR, (byte)payload.data.colorTint.colorG, (byte)payload.data.colorTint.colorB, (byte)payload.data.colorTint.colorA);

        // Get jeb_ value
        bool applyJEB_ = payload.data.colorTint.jeb_;

        // Make sure variables are initialized
        ColorTintRequest.ArtMeshMatcher ar = payload.data.artMeshMatcher;
        // Missing matcher lists become empty arrays so the controller never receives null.
        ar.nameExact = ar.nameExact ?? new string[] { };
        ar.nameContains = ar.nameContains ?? new string[] { };
        ar.tagExact = ar.tagExact ?? new string[] { };
        ar.tagContains = ar.tagContains ?? new string[] { };
        ar.artMeshNumber = ar.artMeshNumber ?? new int[] { };

        // Clamp mix rate to 0..1
        float mixWithSceneLightingColorClamped = Mathf.Clamp01(payload.data.colorTint.mixWithSceneLightingColor);


        // Apply color tint
        int matchedArtMeshes = colorController.SetTintFromRequest(tint, mixWithSceneLightingColorClamped,
            payload.data.artMeshMatcher.tintAll, applyJEB_, ar.artMeshNumber, ar.nameExact, ar.nameContains,
            ar.tagExact, ar.tagContains, payload.websocketSessionID);


        // Create response
        APIBaseMessage<ColorTintResponse> r = VTubeStudioAPI.GetBasicResponse<ColorTintResponse>(payload.websocketSessionID, payload.requestID, "ColorTintResponse");
        r.data = new ColorTintResponse();
        r.data.matchedArtMeshes = matchedArtMeshes;

        // Send response
        VTubeStudioAPI.sendToSession(r);
    }

    // Clean up overrides when session ends
    public void APISessionConnectedDisconnected(string sessionID, APISessionEvent connectionEvent)
    {
        // Check for sanity
        if (vtsModel == null || colorController == null || StringHelper.IsNullOrEmptyOrWhitespace(sessionID)) return;

        // Disconnected
        if(connectionEvent == APISessionEvent.Closed)
        {
            // Removes the tints this session applied.
            colorController.SessionDisconnected(sessionID);
        }
    }

    // Reference to the controller that will actually tint the model
    private Live2DModelColorController colorController;

    // To check if a model is currently loaded
    private VTubeStudioModel vtsModel;

    // Called by APISystemCallbackReceiver
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    // This function makes sure important variables are set when the object is loaded
    protected override bool InitializeInternal()
    {
        // Get color controller
        colorController = FindFirstObjectByType<Live2DModelColorController>();

        // Check if everything is initialized properly
        return colorController != null;
    }

    // Return unique API string
    protected override string GetExecutorRequestName()
    {
        return "ColorTintRequest";
    }
}
