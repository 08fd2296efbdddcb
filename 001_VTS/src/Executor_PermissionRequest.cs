using System;
using System.Linq;

/// <summary>
/// Handles permission requests. It returns the current permissions, or shows a popup and answers
/// later once the user decides.
/// </summary>
public class Executor_PermissionRequest : IAPIRequestExecutor<PermissionRequest>
{
    protected override void ExecuteInternal(APIBaseMessage<PermissionRequest> payload)
    {
        // result payload
        APIBaseMessage<PermissionResponse> out_data = VTubeStudioAPI.GetBasicResponse<PermissionResponse>(
            payload.websocketSessionID,
            payload.requestID,
            "PermissionResponse");
        out_data.data = new PermissionResponse();
        
        // if this is false -> just respond with the current list of permissions
        // no permission value passed with request
        bool requestValidPermissionPassed =
            payload.data != null && payload.data.requestedPermission != null && payload.data.requestedPermission.Length > 0;

        // result data
        bool hasPermissionAlready = false;
        string requestedPermissionString =
            requestValidPermissionPassed ? payload.data.requestedPermission : string.Empty;
        // -1 is a placeholder that is only used when no permission string was sent. In that case
        // it is never read.
        APIPermission requestedPermission = (APIPermission) (-1);

        // if a valid permission was requested, do some checks
        if (requestValidPermissionPassed)
        {
            // check if passed string is valid permission
            if (!Enum.TryParse(requestedPermissionString, out requestedPermission))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.PermissionRequestUnknownPermission,
                    "Unknown permission.");
                return;
            }
            
            // check if permission already granted
            hasPermissionAlready =
                APIPermissionData.HasPermission(payload.sessionAuthInfo.pluginID, requestedPermission);

            // check if window for previous permission request is still active (then just ignore repeat requests)
            if (!hasPermissionAlready && !permissionWindow.IsReady())
            {
                VTubeStudioAPI.SendError(payload, ErrorID.PermissionRequestCannotRequestRightNow, 
                    "Cannot request permissions right now because permission-related config windows are open.");
                return;
            }
        }

        if (hasPermissionAlready)
        {
            // plugin already has the permission -> just re-send all current permissions and don't do popup
            out_data.data.permissions =
                APIPermissionData.GetPermissionPayloadForPlugin(payload.sessionAuthInfo.pluginID);
            // success
            out_data.data.grantSuccess = true;
            // return same value as passed to sender
            out_data.data.requestedPermission = requestedPermissionString;
            VTubeStudioAPI.sendToSession(out_data);
        }
        // if no valid permission was requested, we won't ever show a window, and always respond with the current data
        else if (!requestValidPermissionPassed)
        {
            out_data.data.permissions =
                APIPermissionData.GetPermissionPayloadForPlugin(payload.sessionAuthInfo.pluginID);
            // A request without a permission always reports grantSuccess false, even if the plugin
            // holds permissions.
            out_data.data.grantSuccess = false;
            out_data.data.requestedPermission = string.Empty;
            VTubeStudioAPI.sendToSession(out_data);
        }
        // if it's a new permission, show the popup (excludes repeat calls as well)
        else
        {
            // get plugin entry to grab icon
            PluginEntry pluginEntry = Executor_AuthenticationTokenRequest.GetPluginWithIDOrNull(payload.sessionAuthInfo.pluginID);
            string icon64 = null;
            if (pluginEntry != null && pluginEntry.IconBase64 != null)
            {
                icon64 = pluginEntry.IconBase64;
            }
            
            VTubeStudioAPI.APIDebug($"Plugin \"{payload.sessionAuthInfo.pluginName}\" by developer " +
                                       $"\"{payload.sessionAuthInfo.developerName}\" is " +
                                       $"requesting permission \"{requestedPermissionString}\" from user. This permission is " +
                                       $"currently not granted. Showing popup.", false);

            // ask window to show yourself
            permissionWindow.Show(
                false, null, null, null, null, // "empty" other windows
                requestedPermission, payload.sessionAuthInfo.pluginName, payload.sessionAuthInfo.developerName, payload, icon64,
                permissionDecidedByUser);
        }
    }

    /// <summary>
    /// Called when the user decides. The plugin may have been removed while the popup was open,
    /// which is why the entry is looked up again.
    /// </summary>
    private void permissionDecidedByUser(
        string pluginName,
        string developerName,
        string pluginID,
        APIPermission permission,
        bool granted,
        APIBaseMessage<PermissionRequest> originalRequest)
    {
        // get plugin entry
        PluginEntry pluginEntry = Executor_AuthenticationTokenRequest.GetPluginWithIDOrNull(pluginID);
        if (pluginEntry == null)
        {
            VTubeStudioAPI.SendError(originalRequest, ErrorID.PermissionRequestFileProblem,
                "User selected to grant/revoke permission but plugin entry was deleted.");
            return;
        }
        
        // modify state of plugin entry (also saves to file)
        APIPermissionData.PermissionChangedForPlugin(pluginEntry, permission, granted);
        
        // send response
        APIBaseMessage<PermissionResponse> out_data = VTubeStudioAPI.GetBasicResponse<PermissionResponse>(
            originalRequest.websocketSessionID,
            originalRequest.requestID,
            "PermissionResponse");
        out_data.data = new PermissionResponse();
        out_data.data.permissions =
            APIPermissionData.GetPermissionPayloadForPlugin(pluginID);
        out_data.data.grantSuccess = granted;
        // The permission is echoed back as the enum name, which can differ from the string the
        // plugin sent.
        out_data.data.requestedPermission = permission.ToString();
        VTubeStudioAPI.sendToSession(out_data);
    }
    
    private APIPermissionWindow permissionWindow;
    
    protected override bool InitializeInternal()
    {
        // fetch instances for quicker access
        permissionWindow = APIPermissionWindow.Instance();

        return permissionWindow != null;
    }

    protected override string GetExecutorRequestName()
    {
        return "PermissionRequest";
    }
}
