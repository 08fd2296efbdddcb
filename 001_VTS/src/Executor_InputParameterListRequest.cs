/*
 * Answers a request for every tracking input parameter with its current value and range, together
 * with the loaded model's name and ID. Default parameters come from the face-tracking parameter
 * table; on platforms without controller input, entries that require a controller are left out.
 * Each value is read from face-tracking data, or from special parameters if that fails, and is
 * then passed through any value a plugin is injecting. Custom parameters come from the
 * parameter-creation executor, starting at their default value and replaced by the raw injected
 * value when one is active. ModelLoaded must be called to report a model; until then the model
 * fields are empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class Executor_InputParameterListRequest : IAPIRequestExecutor<InputParameterListRequest>
{
    private VTubeStudioModel vtsModel;
    private Live2DModelAnimator modelAnimator;
    /// <summary>
    /// -1 means not counted yet; the count is computed on the first request and reused afterwards.
    /// </summary>
    private int controllerParamCount = -1;

    private const string ADDED_BY_VTS = "VTube Studio";

    protected override void ExecuteInternal(APIBaseMessage<InputParameterListRequest> payload)
    {
        APIBaseMessage<InputParameterListResponse> apiResponse = VTubeStudioAPI.GetBasicResponse<InputParameterListResponse>(
            payload.websocketSessionID, payload.requestID, InputParameterListResponse.NAME);
        apiResponse.data = new InputParameterListResponse();

        bool modelLoaded = vtsModel != null;
        apiResponse.data.modelLoaded = modelLoaded;
        apiResponse.data.modelName = modelLoaded ? vtsModel.name : string.Empty;
        // Without model JSON the ID is empty even when a model is loaded.
        apiResponse.data.modelID = modelLoaded && vtsModel.ModelJSON != null ? vtsModel.ModelJSON.ModelID : string.Empty;

        int featureParamCount = FaceTrackingParamInfo.paramNameDictionary.Count;
        if (!PlatformHelper.SupportsControllerInput)
        {
            if (controllerParamCount < 0)
            {
                controllerParamCount = 0;
                foreach (var item in FaceTrackingParamInfo.paramNameDictionary)
                {
                    FaceTrackingParamInfo.MetaData metaData = item.Value;
                    // Entries with null metadata are not counted, matching the skip condition in
                    // the loop below, so the array size and the number of entries written agree.
                    if (metaData == null || metaData.availability != TrackingParameterAvailability.RequiresController)
                    {
                        continue;
                    }

                    controllerParamCount++;
                }
            }

            // E.g. a table of 50 entries with 4 controller-only entries gives an array of 46.
            featureParamCount -= controllerParamCount;
        }

        apiResponse.data.defaultParameters = new InputParameterListResponse.AvailableInputParamsInModel[featureParamCount];
        var faceParameters = modelAnimator.GetFaceParameters();
        var specialParameters = modelAnimator.GetSpecialParameter();
        var trackingParams = Executor_InjectParameterDataRequest.GetCurrentTrackingData();

        int entryIndex = 0;
        foreach (var pair in FaceTrackingParamInfo.paramNameDictionary)
        {
            FaceTrackingParamInfo.FaceTrackingParam key = pair.Key;
            FaceTrackingParamInfo.MetaData metaData = pair.Value;

            if (!PlatformHelper.SupportsControllerInput && metaData != null && metaData.availability == TrackingParameterAvailability.RequiresController)
            {
                continue;
            }

            FaceTrackingParamInfo.FaceTrackingParam leftAttachedParam = FaceTrackingParamInfo.GetParam(pair.Value.name);
            var inputValue = 0f;
            // Special parameters are only consulted when face parameters are missing or don't hold
            // the value.
            if (faceParameters == null || !faceParameters.TryGetFaceTrackingParameterValue(leftAttachedParam, out inputValue))
            {
                if (specialParameters != null)
                {
                    specialParameters.TryGetFaceSpecialParameterValue(leftAttachedParam, out inputValue);
                }
            }

            // check if we have a tracking data value for this param
            string newParamName = pair.Value.name.ToLower();
            if (trackingParams.TryGetValue(newParamName, out ActiveAPITrackingDataParam activeParam)) {
                // The tracked value is passed in so the active injection can derive the reported
                // value from it.
                inputValue = activeParam.GetValue(inputValue);
            }

            InputParameterListResponse.AvailableInputParamsInModel availableInModelDefaultParam = new InputParameterListResponse.AvailableInputParamsInModel();
            availableInModelDefaultParam.name = pair.Value.name;
            availableInModelDefaultParam.addedBy = ADDED_BY_VTS;
            availableInModelDefaultParam.value = inputValue;
            availableInModelDefaultParam.min = metaData.min;
            availableInModelDefaultParam.max = metaData.max;
            // Default parameters always report 0 as their default value.
            availableInModelDefaultParam.defaultValue = 0f;

            apiResponse.data.defaultParameters[entryIndex] = availableInModelDefaultParam;
            entryIndex++;
        }

        Dictionary<string, CustomParam> customParams = Executor_ParameterCreationRequest.GetCustomParams();
        apiResponse.data.customParameters = new InputParameterListResponse.AvailableInputParamsInModel[customParams.Count];
        entryIndex = 0;
        foreach (var pair in customParams)
        {
            string customParamName = pair.Key;
            CustomParam param = pair.Value;

            float inputValue = param.DefaultValue;
            if (trackingParams.TryGetValue(customParamName, out ActiveAPITrackingDataParam activeParam)) {
                // Custom parameters report the raw injected value, unlike default parameters,
                // which pass the tracked value through GetValue.
                inputValue = activeParam.GetValueRaw();
            }

            InputParameterListResponse.AvailableInputParamsInModel availableInModelCustomParam = new InputParameterListResponse.AvailableInputParamsInModel();
            availableInModelCustomParam.name = param.ParameterName;
            availableInModelCustomParam.addedBy = param.CreatedBy;
            availableInModelCustomParam.value = inputValue;
            availableInModelCustomParam.min = param.MinimumValue;
            availableInModelCustomParam.max = param.MaximumValue;
            availableInModelCustomParam.defaultValue = param.DefaultValue;

            apiResponse.data.customParameters[entryIndex] = availableInModelCustomParam;
            entryIndex++;
        }

        // Sent to the requesting session only.
        VTubeStudioAPI.sendToSession(apiResponse);
    }

    protected override bool InitializeInternal()
    {
        modelAnimator = FindFirstObjectByType<Live2DModelAnimator>();
        return modelAnimator != null;
    }

    protected override string GetExecutorRequestName()
    {
        return InputParameterListRequest.NAME;
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }
}
