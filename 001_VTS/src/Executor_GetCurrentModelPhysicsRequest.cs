/*
 * Answers plugin queries about the loaded model's physics setup. ModelLoaded caches the model and,
 * when it carries a CubismPhysicsController with a rig, that rig's sub-rigs. ModelLoadStarted and
 * a null model clear this cache through setModelHasNoPhysics, so requests made during loading
 * report no model. ExecuteInternal reads only the cached state: each sub-rig's ID, name and
 * strength and wind multipliers, the model's base strength, wind and on/off flags, and any plugin
 * holding the physics override. It also converts the physics FPS option into a number, and without
 * a valid model it sends fixed defaults instead of an error.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Physics;
using UnityEngine;

/// <summary>
/// Request executor for getting the custom physics data of the current model.
/// Is used by plugins to load customizable parameters.
/// </summary>
public class Executor_GetCurrentModelPhysicsRequest : IAPIRequestExecutor<GetCurrentModelPhysicsRequest>
{
    private VTubeStudioModel vtsModel;
    /// <summary>
    /// Set only by ModelLoaded with a non-null model and cleared by ModelLoadStarted; it guards
    /// every vtsModel access in ExecuteInternal.
    /// </summary>
    private bool modelValid;
    private CubismPhysicsController physicsController;
    /// <summary>
    /// True only while a controller and its Rig were found; in that state subRigs is never null.
    /// </summary>
    private bool modelHasPhysics = false;
    private CubismPhysicsRig physicsRig;
    private CubismPhysicsSubRig[] subRigs;

    #region Execution

    protected override void ExecuteInternal(APIBaseMessage<GetCurrentModelPhysicsRequest> payload)
    {
        APIBaseMessage<GetCurrentModelPhysicsResponse> response = VTubeStudioAPI.GetBasicResponse<GetCurrentModelPhysicsResponse>(payload.websocketSessionID, payload.requestID, nameof(GetCurrentModelPhysicsResponse));
        response.data = new GetCurrentModelPhysicsResponse();

        // Basic data
        bool physicsFileFound = modelValid && vtsModel.ValidPhysicsFile;
        bool modelUsesPhysics = modelValid && vtsModel.UsePhysics;
        // Physics counts as valid only when the model reports a valid physics file and a
        // controller rig was found; either one alone gives 0 groups.
        bool modelHasValidPhysics = physicsFileFound && modelHasPhysics;
        // subRigs is read only when valid physics implies it was set, so the Length access never
        // meets null.
        int physicsSubRigCount = !modelHasValidPhysics || !modelValid ? 0 : subRigs.Length;
        // Without a model the base strength defaults to 50 and wind to 0, the same values the
        // no-model branch sends.
        int physicsStrength = !modelValid ? 50 : vtsModel.PhysicsStrength;
        int windStrength = !modelValid ? 0 : vtsModel.WindStrength;

        if (modelValid)
        {
            // Setup response
            GetCurrentModelPhysicsResponse.PhysicsCustomizationAPIPayload[] physicsResponsePayload = new GetCurrentModelPhysicsResponse.PhysicsCustomizationAPIPayload[physicsSubRigCount];


            // Build apiDataPayload
            for (int Idx = 0; Idx < physicsSubRigCount; Idx++)
            {

                // Basic data
                CubismPhysicsSubRig subRig = subRigs[Idx];
                physicsResponsePayload[Idx] = new GetCurrentModelPhysicsResponse.PhysicsCustomizationAPIPayload();
                // Null IDs and names become empty strings so every group carries string values.
                physicsResponsePayload[Idx].groupID = subRig.SubRig_ID == null ? string.Empty : subRig.SubRig_ID;
                physicsResponsePayload[Idx].groupName = subRig.SubRig_Name == null ? string.Empty : subRig.SubRig_Name;
                physicsResponsePayload[Idx].strengthMultiplier = subRig.Customization_PhysicsStrength;
                physicsResponsePayload[Idx].windMultiplier = subRig.Customization_WindStrength;

            }

            // Set
            response.data.physicsGroups = physicsResponsePayload;
            response.data.modelLoaded = true;
            response.data.modelName = vtsModel.name;
            // This line needs ModelJSON to be set whenever modelValid is true.
            response.data.modelID = vtsModel.ModelJSON.ModelID;
            response.data.usingLegacyPhysics = vtsModel.UseLegacyPhysics;
            response.data.modelHasPhysics = modelHasValidPhysics;
            response.data.physicsSwitchedOn = modelUsesPhysics;
            response.data.baseStrength = physicsStrength;
            response.data.baseWind = windStrength;

            // API physics override
            string pluginNameControllingPhysics = Executor_SetCurrentModelPhysicsRequest.GetControllingPluginName();
            // A null plugin name means no plugin holds the override; it is sent as false with an
            // empty name.
            response.data.apiPhysicsOverrideActive = pluginNameControllingPhysics != null;
            response.data.apiPhysicsOverridePluginName = pluginNameControllingPhysics != null ? pluginNameControllingPhysics : string.Empty;


            // Physics FPS
            VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption physicsFPSSetting = VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_SAME_AS_GAME;
            // With valid Cubism physics the controller's setting is used. Otherwise the number
            // from the model's definition is clamped to 0..3 and its text parsed, which
            // Enum.TryParse resolves by underlying value, so a stored 9 is read as 3. With no
            // settings the option stays FPS_SAME_AS_GAME.
            if (modelHasValidPhysics)
            {
                physicsFPSSetting = physicsController.GetPhysicsFPSSetting();
            }
            else if (vtsModel.ModelJSON.PhysicsSettings != null)
            {
                // In case not using Cubism Physics, the setting from the .vtube.json file is used.
                System.Enum.TryParse(vtsModel.ModelJSON.PhysicsSettings.Live2DPhysicsFPS.ClampBetween(0, 3).ToString(), out physicsFPSSetting);
            }

            // Maps the option to a number for the response, so FPS_60 gives 60 and
            // FPS_SAME_AS_GAME is sent as -1.
            switch (physicsFPSSetting)
            {

                case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_30:
                    response.data.physicsFPSSetting = 30;
                    break;
                case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_60:
                    response.data.physicsFPSSetting = 60;
                    break;
                case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_120:
                    response.data.physicsFPSSetting = 120;
                    break;
                case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_SAME_AS_GAME:
                    response.data.physicsFPSSetting = -1;
                    break;
            }



        }
        else
        {

            // Set to empty values
            response.data.physicsGroups = new GetCurrentModelPhysicsResponse.PhysicsCustomizationAPIPayload[0];
            // Fixed no-model values match the fallbacks used above: strength 50, wind 0, FPS -1.
            response.data.modelLoaded = false;
            response.data.modelName = string.Empty;
            response.data.modelID = string.Empty;
            response.data.usingLegacyPhysics = false;
            response.data.modelHasPhysics = false;
            response.data.physicsSwitchedOn = false;
            response.data.baseStrength = 50;
            response.data.baseWind = 0;
            response.data.physicsFPSSetting = -1;

            response.data.apiPhysicsOverrideActive = false;
            response.data.apiPhysicsOverridePluginName = string.Empty;
        }

        // Finish
        VTubeStudioAPI.sendToSession(response);
    }

    /// <summary>
    /// No scene lookup is needed because all data arrives through ModelLoaded.
    /// </summary>
    protected override bool InitializeInternal()
    {
        // No specific dependencies
        return true;
    }

    protected override string GetExecutorRequestName()
    {
        return nameof(GetCurrentModelPhysicsRequest);
    }

    /// <summary>
    /// Clears all physics references together so modelHasPhysics, physicsController, physicsRig and
    /// subRigs never disagree.
    /// </summary>
    private void setModelHasNoPhysics()
    {
        modelHasPhysics = false;
        physicsController = null;
        physicsRig = null;
        subRigs = null;
    }

    /// <summary>
    /// Called by processor when a model was loaded.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;

        if (loadedModel != null)
        {
            // Set validity indicator
            modelValid = true;

            // Handle physics
            physicsController = loadedModel.GetComponent<CubismPhysicsController>();
            // Both the controller and its Rig must exist; a controller without a rig is treated as
            // no physics.
            if (physicsController != null && physicsController.Rig != null)
            {
                // Physics found
                physicsRig = physicsController.Rig;
                // A rig without sub-rigs gets an empty array, so the request then reports 0 groups
                // instead of reading null.
                subRigs = physicsRig != null && physicsRig.SubRigs != null ?
                    physicsRig.SubRigs : new CubismPhysicsSubRig[0];
                modelHasPhysics = true;
            }
            else
            {
                // Invalidate physics data
                setModelHasNoPhysics();
            }
        }
        else
        {
            // Invalidate everything
            modelValid = false;
            vtsModel = null;
            setModelHasNoPhysics();
        }
    }

    /// <summary>
    /// Invalidates the cache before a new model is ready; until ModelLoaded runs again, every
    /// request gets the no-model defaults.
    /// </summary>
    public void ModelLoadStarted(ModelDefinitionJSON currentlyLoadingModel)
    {
        modelValid = false;
        vtsModel = null;
        setModelHasNoPhysics();
    }

    #endregion
}
