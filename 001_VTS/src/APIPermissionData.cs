/*
 * Keeps an in-memory map from plugin ID to granted API permissions, rebuilt from the stored plugin
 * entries by ReloadPermissionsFromDisk and queried by the HasPermission overloads. A request is
 * resolved to a plugin ID through its authenticated session and then checked against that map.
 * PermissionChangedForPlugin edits the stored entry's list, saves it through
 * Executor_AuthenticationTokenRequest and then reloads, so the map reflects the change. The text
 * and help-type helpers supply UI strings per permission; only LoadCustomImagesAsItems has a case,
 * and any other value gets an empty string or None.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lean.Gui;
using UnityEngine.SceneManagement;
using System.Collections.Generic;


public static class APIPermissionData
{
    /// <summary>
    /// Keyed by plugin ID, and each list is free of duplicates because the reload copies
    /// permissions through a Contains check. It is cleared and refilled on every reload, so it is
    /// only as current as the last reload.
    /// </summary>
    private static Dictionary<string, List<APIPermission>> permissions = new Dictionary<string, List<APIPermission>>();


    public static string GetMainText(APIPermission permission)
    {
        switch (permission)
        {
            case APIPermission.LoadCustomImagesAsItems:
                return L.GetString("api_cfg_load_custom_image_main");
        }
        // Any permission without a case falls through to an empty string.
        return String.Empty;
    }


    public static string GetSecondaryText(APIPermission permission)
    {
        switch (permission)
        {
            case APIPermission.LoadCustomImagesAsItems:
                return L.GetString("api_cfg_load_custom_image_expl");
        }
        return String.Empty;
    }

    public static string GetLongExplanationText(APIPermission permission)
    {
        switch (permission)
        {
            case APIPermission.LoadCustomImagesAsItems:
                // Joins three localized strings with a blank line between each: the explanation,
                // the risk note and the note on revoking.
                return L.GetString("api_cfg_load_custom_image_help") + "\n\n" + L.GetString("api_permission_type_risky") + "\n\n" + L.GetString("api_permission_info_revoke");
        }
        return String.Empty;
    }


    public static MultiSelectionRequestUIInfoType GetHelpType(APIPermission permission)
    {
        switch (permission)
        {
            case APIPermission.LoadCustomImagesAsItems:
                return MultiSelectionRequestUIInfoType.Questionmark;
        }
        return MultiSelectionRequestUIInfoType.None;
    }



    /// <summary>
    /// Does the plugin have access to the given permission?
    /// </summary>
    public static bool HasPermission(string pluginID, APIPermission permission)
    {
        // A null key would throw in TryGetValue, so a null ID is treated as not granted.
        if (pluginID == null) return false;

        bool found = permissions.TryGetValue(pluginID, out List<APIPermission> foundPermissions);
        
        // An unknown plugin ID and an entry stored with a null list both count as not granted.
        if (found && foundPermissions != null)
        {
            return foundPermissions.Contains(permission);
        }
        return false;
    }



    /// <summary>
    /// Request needs permission?
    /// </summary>
    public static bool HasPermission<T>(APIBaseMessage<T> requestFromPlugin, APIPermission permission) where T : IAPIMessage
    {
        if (requestFromPlugin != null)
        {
            // A request without an authenticated session is denied, since there is no plugin ID to
            // look up.
            AuthenticatedSession session = requestFromPlugin.sessionAuthInfo;
            if (session != null)
            {
                return HasPermission(session.pluginID, permission);
            }
        }
        return false;
    }


    /// <summary>
    /// Should probably only called from the GUI confgiuration screen.
    /// </summary>
    public static void PermissionChangedForPlugin(PluginEntry pluginEntry, APIPermission permission, bool added)
    {
        bool permissionChanged = false;

        // All four fields are required; Name and Developer are used in the log line at the end.
        if (pluginEntry == null || pluginEntry.ID == null || pluginEntry.Name == null || pluginEntry.Developer == null)
        {
            Debug.LogError("[APIPermissions] Failed to add permission for plugin because the plugin data is invalid.");
            return;
        }


        // The stored entry found by ID is edited, not the object passed in, so the saved data
        // stays the source of the permissions.
        PluginEntry found = Executor_AuthenticationTokenRequest.GetPluginWithIDOrNull(pluginEntry.ID);
        if (found != null)
        {
            if (found.Permissions == null)
            {
                found.Permissions = new List<APIPermission>();
            }

            bool changed = false;
            // Adding a permission already held, or removing one that is not held, leaves changed
            // false and nothing is saved, but the reload below still runs.
            if (added && !found.Permissions.Contains(permission))
            {
                found.Permissions.Add(permission);
                changed = true;
            }
            else if (!added && found.Permissions.Contains(permission))
            {
                found.Permissions.Remove(permission);
                changed = true;
            }

            if (changed)
            {
                Executor_AuthenticationTokenRequest.UpdatePluginEntry(found);
            }


            // this does a reload, no need to do more here.
            List<PluginEntry> all = ReloadPermissionsFromDisk();
            // Only set when a stored entry was found, so an unknown ID returns without a log line.
            permissionChanged = true;
        }


        if (permissionChanged)
        {
            string changed = added ? "Added" : "Removed";
            Debug.Log("[APIPermissions] " + changed + " permission \"" + permission
                                          + "\" for plugin \"" + pluginEntry.Name
                                          + "\" by developer \"" + pluginEntry.Developer + "\".");
        }
    }


    // we just clear and recreate
    public static List<PluginEntry> ReloadPermissionsFromDisk()
    {
        // On non-desktop platforms the map is left untouched and an empty list is returned.
        if (!PlatformHelper.IsDesktop)
        {
            // don't need in mobile
            return new List<PluginEntry>();
        }
        

        Debug.Log("[APIPermissions] Reloading permissions for all plugins.");
        // we get the "all" list, regardless of the permissions stuff

        List<PluginEntry> allPluginEntries = Executor_AuthenticationTokenRequest.GetAllPluginEntriesAndDeleteInvalidOnes();

        // Clearing before the refill makes removed plugins and revoked permissions drop out of the
        // map.
        permissions.Clear();

        // The debug list on the scene's VTubeStudioAPI is only filled while playing in the editor,
        // and that object must exist in the scene for the lookup to succeed.
        bool isReady = Application.isEditor && Application.isPlaying;
        List<PermissionDebugHolder> debugHolders = null;
        if (isReady)
        {
            debugHolders = UnityEngine.Object.FindFirstObjectByType<VTubeStudioAPI>().PluginPermissions_DEBUG;
            debugHolders.Clear();
        }


        foreach (PluginEntry pluginEntry in allPluginEntries)
        {
            if (pluginEntry != null && pluginEntry.Permissions != null && pluginEntry.ID != null)
            {
                List<APIPermission> permissionsList = new List<APIPermission>();

                foreach (APIPermission pluginPermission in pluginEntry.Permissions)
                {
                    if (!permissionsList.Contains(pluginPermission))
                    {
                        permissionsList.Add(pluginPermission);
                    }
                }


                // If two entries share an ID, the first one is kept and the later ones are
                // skipped.
                if (!permissions.ContainsKey(pluginEntry.ID))
                {
                    permissions.Add(pluginEntry.ID, permissionsList);

                    if (isReady)
                    {
                        PermissionDebugHolder h;
                        h.Name = pluginEntry.Name;
                        h.Developer = pluginEntry.Developer;
                        h.ID = pluginEntry.ID;
                        h.Permissions = permissionsList;
                        debugHolders.Add(h);
                    }
                }
            }
        }

            

        Debug.Log("[APIPermissions] Done reloading permissions.");
        return allPluginEntries;
    }



    /// <summary>
    /// Get all the permissions a plugin has, and which are missing.
    /// </summary>
    /// <param name="pluginID"></param>
    /// <returns></returns>
    public static PermissionResponse.PermissionPayload[] GetPermissionPayloadForPlugin(string pluginID)
    {
        List<PermissionResponse.PermissionPayload> data = new List<PermissionResponse.PermissionPayload>();
        // A null ID gives an empty array rather than every permission marked as denied.
        if (pluginID == null)
        {
            return data.ToArray();
        }

        // One payload per enum value, so the response lists every permission the enum defines,
        // each named by its member name and marked granted true or false.
        APIPermission[] allPermissions = (APIPermission[])Enum.GetValues(typeof(APIPermission));
        foreach (APIPermission permission in allPermissions)
        {
            PermissionResponse.PermissionPayload d = new PermissionResponse.PermissionPayload();
            d.name = permission.ToString();
            d.granted = HasPermission(pluginID, permission);

            data.Add(d);
        }

        return data.ToArray();
    }



    /// <summary>
    /// Editor-only snapshot of one plugin's loaded permissions; its Permissions field holds the
    /// same list object that was put in the map.
    /// </summary>
    [Serializable]
    public struct PermissionDebugHolder
    {
        public string Name;
        public string Developer;
        public string ID;
        public List<APIPermission> Permissions;
    }
}
