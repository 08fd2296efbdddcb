/*
 * Answers a plugin's query for the current value and range of one parameter. The name is first
 * tried as a built-in face tracking parameter, parsed from the enum ignoring case. Its value comes
 * from the animator's face parameters, falling back to special parameters, and an active injected
 * value for that name takes precedence. Other names are looked up in the custom table, reporting
 * the stored default or the raw injected value. Unknown names get a not-found error and no
 * response payload.
 */
using System;
using System.Collections.Generic;

public class Executor_ParameterValueRequest : IAPIRequestExecutor<ParameterValueRequest>
{
    protected override void ExecuteInternal(APIBaseMessage<ParameterValueRequest> payload)
    {
        // output
        APIBaseMessage<ParameterValueResponse> out_data = VTubeStudioAPI.GetBasicResponse<ParameterValueResponse>(
            payload.websocketSessionID,
            payload.requestID,
            "ParameterValueResponse");
        // The response is built before validation, but error paths send SendError instead and
        // discard it.
        out_data.data = new ParameterValueResponse();
        
        // verify input
        if (payload.data == null || StringHelper.IsNullOrEmptyOrWhitespace(payload.data.name))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ParameterValueRequestParameterNotFound,
                "You have to provide a parameter name.");
            return;
        }
        string paramName = payload.data.name;
        
        // now, try and find parameter

        // try predefined params first
        float paramVal = 0;
        FaceParameters faceParameters = modelAnimator.GetFaceParameters();
        FaceTrackingParamInfo.FaceTrackingParam param;
        // ignoreCase is true, so any casing of an enum member name selects the built-in branch.
        if (Enum.TryParse(paramName, true, out param))
        {
            FaceTrackingParamInfo.MetaData metadata = FaceTrackingParamInfo.paramNameDictionary[param];
            // The empty branch keeps the face value written into paramVal. Special parameters are
            // tried only when there is no face data or that lookup fails.
            if (faceParameters != null && faceParameters.TryGetFaceTrackingParameterValue(param, out paramVal))
            {
            }
            else
            {
                SpecialParameters specs = modelAnimator.GetSpecialParameter();
                if (specs != null)
                {
                    specs.TryGetFaceSpecialParameterValue(param, out paramVal);
                }
            }

            // output --> if a value is currently being injected for this parameter, use that
            Dictionary<string, ActiveAPITrackingDataParam> curData =
                Executor_InjectParameterDataRequest.GetCurrentTrackingData();
            // Injected tracking data is keyed by lower-cased name.
            string paramNameLower = paramName.ToLower();
            if (curData.TryGetValue(paramNameLower, out var dataParam))
            {
                // custom parameter: base the value on its default value
                if (dataParam.IsCustom())
                {
                    // A custom injected entry is combined with its stored default value, a
                    // built-in one with the tracked value read above.
                    CustomParam actualCustomParam = Executor_ParameterCreationRequest.TryGetCustomParam(paramNameLower);
                    paramVal = dataParam.GetValue(actualCustomParam.DefaultValue);
                }
                // otherwise base it on the current value
                else
                {
                    paramVal = dataParam.GetValue(paramVal);
                }
            }

            // The name comes from the metadata rather than the request, so the reply uses the
            // canonical spelling. Built-in parameters always report a default of 0.
            out_data.data.name = metadata.name;
            out_data.data.addedBy = ADDED_BY_VTS;
            out_data.data.value = paramVal;
            out_data.data.min = metadata.min;
            out_data.data.max = metadata.max;
            out_data.data.defaultValue = 0.0f;
        }
        // then custom params
        else
        {
            // This lookup ignores case.
            CustomParam customParam = Executor_ParameterCreationRequest.TryGetCustomParam(paramName);
            if (customParam != null)
            {
                out_data.data.name = customParam.ParameterName;
                out_data.data.addedBy = customParam.CreatedBy;
                // The reported value starts as the stored default, not the entry's live Value
                // field.
                out_data.data.value = customParam.DefaultValue;
                out_data.data.min = customParam.MinimumValue;
                out_data.data.max = customParam.MaximumValue;
                out_data.data.defaultValue = customParam.DefaultValue;
                
                // if current overrides are running, those should be sent instead of the actual value (consistency in deleting custom params later)
                ActiveAPITrackingDataParam apiParam;
                Dictionary<string, ActiveAPITrackingDataParam> allCurTrackingParams =
                    Executor_InjectParameterDataRequest.GetCurrentTrackingData();
                if (allCurTrackingParams.TryGetValue(paramName.ToLower(), out apiParam))
                {
                    // Uses GetValueRaw, whereas the built-in branch above goes through GetValue
                    // with a base value.
                    out_data.data.value = apiParam.GetValueRaw();
                }
            }
            else
            {
                VTubeStudioAPI.SendError(payload, ErrorID.ParameterValueRequestParameterNotFound,
                    $"Given parameter {paramName} does not exist.");
                return;
            }
        }

        // send back result
        VTubeStudioAPI.sendToSession(out_data);
    }

    protected override bool InitializeInternal()
    {
        // Looked up once; without an animator the executor reports itself as not ready.
        modelAnimator = FindFirstObjectByType<Live2DModelAnimator>();
        return modelAnimator != null;
    }

    protected override string GetExecutorRequestName()
    {
        return "ParameterValueRequest";
    }

    private Live2DModelAnimator modelAnimator;

    /// <summary>
    /// Reported as addedBy for built-in parameters; custom ones report the plugin that created
    /// them.
    /// </summary>
    private const string ADDED_BY_VTS = "VTube Studio";
}
