/*
 * Handles plugin requests to delete a custom parameter. The name must be present and must not be a
 * default parameter name. It is then looked up ignoring case in the table owned by
 * Executor_ParameterCreationRequest, and the caller must be the plugin that created it. Removal,
 * file save and listener notification are delegated to the creation executor instance found at
 * initialization, after which the name is echoed back to the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Executor_ParameterDeletionRequest : IAPIRequestExecutor<ParameterDeletionRequest>
{
    protected override void ExecuteInternal(APIBaseMessage<ParameterDeletionRequest> payload)
    {
        // Null data, or a name that is empty or only whitespace, is rejected.
        if (payload.data == null || StringHelper.IsNullOrEmptyOrWhitespace(payload.data.parameterName))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamDeletionNameInvalid,
                "Parameter name of the custom parameter you want to delete is missing or invalid.");
            return;
        }

        string paramName = payload.data.parameterName;

        // disallow removal of default parameters inserted by VTS
        if (paramConverter.CheckIfNameIsDefaultParameter(paramName))
        {
            // Checked before the table lookup, so a default name gets this error rather than
            // not-found.
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamDeletionCannotDeleteDefaultParam,
                $"Cannot delete {paramName} because it is a default VTube Studio parameter. " +
                $"You can only delete custom parameters created by this plugin.");
            return;
        }

        // try to find matching custom param
        Dictionary<string, CustomParam> allCustomParams = Executor_ParameterCreationRequest.GetCustomParams();
        CustomParam paramToDelete;
        bool paramFoundForDeletion = false;
        // Table keys are lower-cased, so the request name is lower-cased too; "MyParam" finds an
        // entry stored under "myparam".
        if (allCustomParams.TryGetValue(paramName.ToLowerInvariant(), out paramToDelete))
        {
            paramFoundForDeletion = true;
        }

        if (!paramFoundForDeletion)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamDeletionNotFound,
                $"Cannot delete {paramName} because no custom parameter with this name exists.");
            return;
        }
        // plugins can only delete custom parameters they have created
        if (!paramToDelete.CreatedBy.Equals(payload.sessionAuthInfo.pluginName, StringComparison.InvariantCultureIgnoreCase))
        {
            // The owner is compared ignoring case, the same rule creation uses to decide who may
            // modify an entry.
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamDeletionCreatedByOtherPlugin,
                $"Cannot delete {paramName} because it was created by a different plugin. " +
                $"A plugin can only delete its own custom parameters.");
            return;
        }

        // delete + save + notify listeners
        if (!paramCreationRequest.DeleteParameterAndSaveToFile(paramToDelete))
        {
            // Reached when the creation executor reports that no entry was removed.
            VTubeStudioAPI.SendError(payload, ErrorID.InternalServerError,
                $"Failed to delete custom parameter {paramName}. Reason unknown.");
            return;
        }

        VTubeStudioAPI.APIDebug($"Deleted custom parameter \"{paramName}\" as requested by " +
                                     $"plugin {payload.sessionAuthInfo.pluginName}.", false);

        APIBaseMessage<ParameterDeletionResponse> out_data =
            VTubeStudioAPI.GetBasicResponse<ParameterDeletionResponse>(payload.websocketSessionID,
                payload.requestID,
                "ParameterDeletionResponse");
        out_data.data = new ParameterDeletionResponse();
        out_data.data.parameterName = paramName;
        VTubeStudioAPI.sendToSession(out_data);
    }

    /// <summary>
    /// Static fields shared by every instance. Both are set in InitializeInternal, whose result
    /// depends only on the converter being found.
    /// </summary>
    private static ARCoreToLive2DConverterController paramConverter;
    private static Executor_ParameterCreationRequest paramCreationRequest; // for deletion op

    private void Start()
    {
    }

    protected override bool InitializeInternal()
    {
        // crosslink for convenience
        paramCreationRequest = FindFirstObjectByType<Executor_ParameterCreationRequest>();
        paramConverter = FindFirstObjectByType<ARCoreToLive2DConverterController>();

        return paramConverter != null;
    }

    protected override string GetExecutorRequestName()
    {
        return "ParameterDeletionRequest";
    }
}
