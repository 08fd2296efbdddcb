/*
 * Handles plugin requests that inject values into default or custom tracking parameters, and keeps
 * the injected values in one static table shared by every session. ExecuteInternal checks the
 * whole request first and stops at the first error, so a request with one bad parameter changes
 * nothing. Only after every parameter passes does applyNewAPITrackingData merge the values into
 * the table. Update ages each entry every frame and drops expired ones, while a once-per-second
 * timer and a face-found countdown feed the static status queries. InitializeInternal must run
 * before any request, because it fills the lowercased default-name list that the existence check
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Executor_InjectParameterDataRequest : IAPIRequestExecutor<InjectParameterDataRequest>
{
    /// <summary>
    /// Editor-only snapshot of the shared table, refreshed in Update so the values can be
    /// inspected.
    /// </summary>
    public List<ActiveAPITrackingDataParam> allTrackingParams_DEBUG;

    /// <summary>
    /// Shared across all sessions; entries live until their timeout runs out in Update and are then
    /// removed. Names match without regard to case (the readers look them up in lowercase).
    /// </summary>
    public static Dictionary<string, ActiveAPITrackingDataParam> allTrackingParameters = new Dictionary<string, ActiveAPITrackingDataParam>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Lowercased in InitializeInternal because List.Contains compares case-sensitively and is
    /// queried with the lowercased id.
    /// </summary>
    private static List<string> allDefaultParamNames = null;
    private const int MAX_PARAM_VALUE = 1000000;
    private const float PARAM_TIMEOUT_SECONDS = 1.0f;

    private static bool customParametersActive = false;
    /// <summary>
    /// Starts below zero, so no face is reported until some plugin sends faceFound.
    /// </summary>
    private static float faceFoundCountdown = -1f;

    private static ARCoreToLive2DConverterController paramConverter;

    /// <summary>
    /// Counts requests that got past the data and mode checks, including ones later rejected per
    /// parameter; resetRequestsPerSecond clears it every second.
    /// </summary>
    [SerializeField] int receivedRequestsInLastSecond = 0;

    protected override void ExecuteInternal(APIBaseMessage<InjectParameterDataRequest> payload)
    {
        if (payload.data == null || payload.data.parameterValues == null || payload.data.parameterValues.Count() == 0)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.InjectDataNoDataProvided, "You have to provide data to inject.");
            return;
        }

        // Validate non-string params
        InjectParameterDataMode mode = InjectParameterDataMode.set;
        // A null, empty or whitespace mode keeps the set default; otherwise parsing ignores case,
        // so "ADD" is accepted.
        if (payload.data.mode != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.mode) && !Enum.TryParse(payload.data.mode.Trim(), true, out mode))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.InjectDataModeUnknown, "The given parameter injection mode is invalid.");
            return;
        }

        // processed
        receivedRequestsInLastSecond++;
        // A true faceFound restarts the countdown at 1 second; false leaves it running down, so
        // the face counts as found for about a second after the last true.
        faceFoundCountdown = payload.data.faceFound ? PARAM_TIMEOUT_SECONDS : faceFoundCountdown;

        // Validate parameter data
        List<APITrackingDataParamRequest> newTrackingParams = new List<APITrackingDataParamRequest>();
        string currentPlugin = payload.sessionAuthInfo.pluginName;
        foreach (InjectParameterDataRequest.ParameterValue param in payload.data.parameterValues)
        {
            string paramId = param.id;
            string paramIdLower = paramId.ToLowerInvariant();
            float paramValue = param.value;
            float paramWeight = param.weight;

            bool isDefaultParameter = allDefaultParamNames.Contains(paramIdLower);

            bool isCustom = false;
            bool paramExists = isDefaultParameter;

            // Only set mode is blocked by another plugin's override; add mode is allowed through.
            if (mode == InjectParameterDataMode.set && otherPluginIsOverriding(paramIdLower, currentPlugin, out string otherPlugin))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.InjectDataParamControlledByOtherPlugin, $"Parameter {paramId} was already set by plugin {otherPlugin}.  Wait until this plugin has stopped sending in this parameter or use the add-mode.");
                return;
            }

            if (!isDefaultParameter)
            {
                // Custom parameters are only looked up when the name is not a default one, so
                // isCustom stays false for default names.
                isCustom = Executor_ParameterCreationRequest.CustomParamExists(paramId);
                paramExists |= isCustom;
            }
            
            if (!paramExists)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.InjectDataParamNameNotFound, $"Parameter {paramId} not found. Did you create it yet? Keep in mind, you can't inject data directly for Live2D parameters, only for tracking parameters. You can also create new custom tracking parameters and then inject data for those. Please check the documentation for more info.");
                return;
            }
            if (!MathExtensions.IsValidNumber(paramValue) || Mathf.Abs(paramValue) > MAX_PARAM_VALUE)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.InjectDataValueInvalid, $"Value for parameter {paramId} not provided or to big/small.");
                return;
            }

            // The small margins accept rounding noise just outside 0..1 in set mode.
            if (!MathExtensions.IsValidNumber(paramWeight) || paramWeight > 1.0001f || paramWeight < -0.0001f)
            {
                if (mode == InjectParameterDataMode.set)
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.InjectDataWeightInvalid, $"If provided, the weight for parameter {paramId} has to be between 0 and 1.");
                    return;
                }
            }

            // In add mode an out-of-range weight is not rejected but clamped here, e.g. 1.5
            // becomes 1 and -0.2 becomes 0.
            paramWeight = Mathf.Clamp01(paramWeight);

            APITrackingDataParamRequest newParamRequest = new APITrackingDataParamRequest(
                paramId, mode, currentPlugin, isCustom,
                paramValue, paramWeight, PARAM_TIMEOUT_SECONDS
            );
            newTrackingParams.Add(newParamRequest);
        }

        // Reached only when every parameter passed, so the table is updated all at once or not at
        // all.
        applyNewAPITrackingData(newTrackingParams);

        // Send OK response
        APIBaseMessage<InjectParameterDataResponse> apiResponse = VTubeStudioAPI.GetBasicResponse<InjectParameterDataResponse>(
            payload.websocketSessionID,
            payload.requestID,
            InjectParameterDataResponse.NAME
        );
        apiResponse.data = new InjectParameterDataResponse();
        VTubeStudioAPI.sendToSession(apiResponse);
    }

    /// <summary>
    /// An existing entry for the name receives the new data through AddData; otherwise a fresh
    /// entry is created and added.
    /// </summary>
    private void applyNewAPITrackingData(List<APITrackingDataParamRequest> newTrackingParams)
    {
        foreach (APITrackingDataParamRequest paramRequest in newTrackingParams)
        {
            ActiveAPITrackingDataParam currentState = new ActiveAPITrackingDataParam(paramRequest.ParameterName, paramRequest.IsCustom);

            // Keyed by the name as received; the override check and the readers look up the
            // lowercased name, which the dictionary matches.
            if (allTrackingParameters.TryGetValue(paramRequest.ParameterName, out ActiveAPITrackingDataParam existingParam))
            {
                existingParam.AddData(paramRequest, paramRequest.ParamMode);
                continue;
            }

            currentState.AddData(paramRequest, paramRequest.ParamMode);
            allTrackingParameters.Add(paramRequest.ParameterName, currentState);
        }
    }

    /// <summary>
    /// Returns false when no entry for the name is active, so a parameter nobody is injecting can
    /// always be set.
    /// </summary>
    private bool otherPluginIsOverriding(string idLower, string currentPlugin, out string otherPlugin)
    {
        otherPlugin = null;

        if (!allTrackingParameters.TryGetValue(idLower, out ActiveAPITrackingDataParam activeParamData))
        {
            return false;
        }

        return activeParamData.HasOverrideFromOtherPlugin(currentPlugin, out otherPlugin);
    }

    private void Update()
    {
        // Off desktop, timeouts and the countdown do not advance, and the static queries return
        // false anyway.
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        float dt = Time.deltaTime;

        progressTimeoutForTrackingData(dt);

        // DEBUG
        if (Application.isEditor)
        {
            allTrackingParams_DEBUG = allTrackingParameters.Values.ToList();
        }

        faceFoundCountdown -= dt;
    }

    private void progressTimeoutForTrackingData(float deltaTime)
    {
        // Expired keys are collected first because removing from a dictionary while enumerating it
        // throws InvalidOperationException.
        List<string> keysToRemove = new List<string>();

        foreach (ActiveAPITrackingDataParam paramData in allTrackingParameters.Values)
        {
            if (paramData.ProgressTimeout(deltaTime))
            {
                continue;
            }

            // Removal uses the name the entry reports; the table ignores case, so it matches
            // however it was stored.
            keysToRemove.Add(paramData.GetParameterName());
        }

        foreach (string param in keysToRemove)
        {
            allTrackingParameters.Remove(param);
        }
    }


    private void Start()
    {
        // Runs once per second starting one second after Start.
        InvokeRepeating(nameof(resetRequestsPerSecond), 1f, 1f);
    }

    /// <summary>
    /// Marks custom injection as active for the next second if at least one request arrived in the
    /// last one, then restarts the count.
    /// </summary>
    private void resetRequestsPerSecond()
    {
        if (receivedRequestsInLastSecond > 0)
        {
            receivedRequestsInLastSecond = 0;
            customParametersActive = true;
            return;
        }
        
        customParametersActive = false;
    }

    /// <summary>
    /// Returns the live shared dictionary, not a copy; callers see later changes and removals.
    /// </summary>
    public static Dictionary<string, ActiveAPITrackingDataParam> GetCurrentTrackingData()
    {
        return allTrackingParameters;
    }

    public static bool CustomParamInjectionActivelyOngoing()
    {
        return PlatformHelper.IsDesktop
            && customParametersActive;
    }
    public static bool FaceFoundByAtLeastOneAPIPlugin()
    {
        return PlatformHelper.IsDesktop
            && faceFoundCountdown >= 0f;
    }

    protected override bool InitializeInternal()
    {
        paramConverter = FindFirstObjectByType<ARCoreToLive2DConverterController>();
        // Lowercased so the case-sensitive Contains in ExecuteInternal matches the lowercased
        // request id.
        allDefaultParamNames = paramConverter
            .GetAllDefaultParameterNames()
            .ConvertAll(d => d.ToLower());

        return paramConverter != null
            && allDefaultParamNames != null;
    }

    protected override string GetExecutorRequestName()
    {
        return InjectParameterDataRequest.NAME;
    }
}
