using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Executor for "AuthenticationTokenRequest"
public class Executor_AuthenticationTokenRequest : IAPIRequestExecutor<AuthenticationTokenRequest>
{

    /// <summary>
    /// Auth files are named "&lt;plugin ID&gt;" plus this extension; files with other name lengths
    /// are deleted on every scan.
    /// </summary>
    public const string AUTH_FILE_EXTENSION = ".vtsauth";
    /// <summary>
    /// Hashed and mixed into every token, so changing it invalidates all tokens already handed out
    /// to plugins.
    /// </summary>
    private const string authSalt = "<AUTH_SALT>";
    private const int iconSize = 128;

    // Define a texture to be used if no texture provided
    public Texture2D defaultPluginIconImage;
    /// <summary>
    /// Filled in InitializeInternal from the default icon image; it is used when a plugin sends no
    /// usable icon.
    /// </summary>
    private string defaultPluginIconString;

    // If true, an authentication is currently going on right now
    private bool authenticationOngoing;

    // Actual execution code
    protected override void ExecuteInternal(APIBaseMessage<AuthenticationTokenRequest> payload)
    {
        // Only one authentication at a time
        if (authenticationOngoing)
        {
            // The flag is cleared only by an early return, a failed window, or
            // OnAuthenticationEvent; if none of these runs, every later request gets this error.
            VTubeStudioAPI.SendError(payload, ErrorID.TokenRequestCurrentlyOngoing, "Cannot start authentication process because authentication is currently ongoing. Authentication request window is open in VTube Studio.");
            return;
        }
        // Set before validation, so every early return below has to reset it.
        authenticationOngoing = true;

        // Check if something went wrong with texture from last time
        if(currentPluginIconTexture != null)
        {
            // A texture left over from an earlier request that never reached OnAuthenticationEvent
            // is released here so it does not leak.
            Destroy(currentPluginIconTexture);
            currentPluginIconTexture = null;
        }

        // Validate plugin name
        if (payload.data == null || StringHelper.IsNullOrEmptyOrWhitespace(payload.data.pluginName) || payload.data.pluginName.Length < 3 || payload.data.pluginName.Length > 64)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.TokenRequestPluginNameInvalid, "You didn't provide a plugin name or the plugin name you provided is invalid. Check the documentation.");
            authenticationOngoing = false;
            return;
        }

        // Developer name
        if (payload.data == null || StringHelper.IsNullOrEmptyOrWhitespace(payload.data.pluginDeveloper) || payload.data.pluginDeveloper.Length < 3 || payload.data.pluginDeveloper.Length > 64)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.TokenRequestPluginNameInvalid, "You didn't provide a developer name or the developer name you provided is invalid. Check the documentation.");
            authenticationOngoing = false;
            return;
        }

        // Try to get icon for the plugin
        bool validProvidedIcon = false;
        // The icon is optional; an empty one silently falls through to the default icon instead of
        // failing.
        if (payload.data != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.pluginIcon))
        {
            // Check if file size exceeds 1MB
            if(payload.data.pluginIcon.Length > Mathf.Pow(2, 20))
            {
                returnTextureError(payload);
                authenticationOngoing = false;
                return;
            }

            // Try to decode texture
            byte[] imageFile;
            try
            {
                imageFile = System.Convert.FromBase64String(payload.data.pluginIcon);
            }
            catch (Exception)
            {
                returnTextureError(payload);
                authenticationOngoing = false;
                return;
            }

            // Load image
            currentPluginIconTexture = new Texture2D(2, 2);
            // An empty decoded array is an error, never a fallback, because the plugin did try to
            // send an icon.
            if (imageFile != null && imageFile.Length >= 1)
            {
                currentPluginIconTexture.LoadImage(imageFile);
            }
            else
            {
                returnTextureError(payload);
                authenticationOngoing = false;
                return;
            }

            // Validate texture
            if (currentPluginIconTexture == null || currentPluginIconTexture.width != iconSize || currentPluginIconTexture.height != iconSize)
            {
                // LoadImage leaves the 2x2 placeholder size when decoding fails, so the exact
                // 128x128 check also catches undecodable data.
                returnTextureError(payload);
                authenticationOngoing = false;
                return;
            }
            // Success
            validProvidedIcon = true;
        }

        // If icon for plugin not valid, use default one
        if (!validProvidedIcon)
        {
            if (currentPluginIconTexture != null)
            {
                Destroy(currentPluginIconTexture);
                currentPluginIconTexture = null;
            }
            // Convert string to texture
            payload.data.pluginIcon = defaultPluginIconString;
            byte[] img = System.Convert.FromBase64String(payload.data.pluginIcon);
            currentPluginIconTexture = new Texture2D(2, 2);
            currentPluginIconTexture.LoadImage(img);
        }

        // Debug
        string pluginName = payload.data.pluginName;
        string pluginDeveloper = payload.data.pluginDeveloper;
        string pluginOrigin = payload.sessionAuthInfo.pluginOrigin;
        VTubeStudioAPI.APIDebug("Plugin \"" + pluginName + "\" by developer \"" + pluginDeveloper + "\" requested an API authentication token from \"" + pluginOrigin + "\". " + "Triggering authentication popup.");

        // Generate ID and token for this plugin
        // Get plugin runtime ID in secure way
        Tuple<string,string> pluginTuple = getAPITokenForPlugin(pluginName, pluginDeveloper);
        // A new random ID is created on every request, so approving the same plugin again gives it
        // a new ID and a new token.
        string pluginID = pluginTuple.Item1;
        string pluginToken = pluginTuple.Item2;

        // Create entry to pass to authentication system
        PluginEntry entryData = new PluginEntry();
        // Stays false until the user decides; the window hands the entry back through
        // OnAuthenticationEvent.
        entryData.Authorized = false;
        entryData.Name = pluginName;
        entryData.Developer = pluginDeveloper;
        entryData.Origin = pluginOrigin;
        entryData.ID = pluginID;
        entryData.Token = pluginToken;
        entryData.RequestID = payload.requestID;
        entryData.SessionID = payload.websocketSessionID;
        entryData.IconBase64 = payload.data.pluginIcon;  // = default if no valid texture was provided by plugin
        entryData.IconTexture = currentPluginIconTexture; // = default if no valid texture was provided by plugin

        // Display permission window - code execution continues in "OnAuthenticationEvent"
        bool success = permissionWindow.ShowForResult(entryData);

        // Return error if the authenticator window fails
        if (!success)
        {
            // The window never opened, so no callback will come; the flag has to be reset here.
            API.SendInternalError(payload);
            authenticationOngoing = false;
        }
    }

    // Calculate a plugin token
    private static Tuple<string, string> getAPITokenForPlugin(string pluginName, string pluginDeveloper, string pluginID = null)
    {
        // Create unique plugin ID hash and convert it to proper 64-character hexadecimal using SHA256
        string uuid = pluginID==null? HashHelper.GetRandomUUID(true) : pluginID; // if this is no existing plugin, generate new ID

        // Get SHA256 hashes for all stuff
        string nameHash = HashHelper.ComputeSha256Hash(pluginName);
        string developerHash = HashHelper.ComputeSha256Hash(pluginDeveloper);
        string deviceIDHash = HashHelper.ComputeSha256Hash(DeviceIDHelper.GetDeviceID("DEVICE"));
        string authSaltInSha256 = HashHelper.ComputeSha256Hash(authSalt);

        // Combine all hashes of all plugin values with arbitrary salt for final runtime authentication token
        string authToken = HashHelper.ComputeSha256Hash(uuid + nameHash + developerHash + deviceIDHash + authSaltInSha256);

        // Item1 is the plugin ID (also the auth file name) and Item2 is the token. The token
        // depends on the device ID, so a stored entry gives a different token on another device.
        return new Tuple<string, string>(uuid, authToken);
    }

    // This function is called by other API functions to check if an auth token is valid
    public static Tuple<bool,string> checkIfTokenValidAndAuthenticated(string pluginName, string pluginDeveloper, string token)
    {
        // Invalid params
        if(StringHelper.IsNullOrEmpty(pluginName) || StringHelper.IsNullOrEmpty(pluginDeveloper) || StringHelper.IsNullOrEmpty(token)) { return new Tuple<bool, string>(false, string.Empty); }

        // Get all existing valid and authenticated plugins and check their hashes against the user-provided hash
        List<PluginEntry> allExistingPlugins = GetAllPluginEntriesAndDeleteInvalidOnes();
        // This reads and decrypts every auth file and may delete invalid ones, so checking one
        // token costs a full disk scan.
        foreach (PluginEntry entry in allExistingPlugins)
        {
            if (entry != null && entry.ID != null)
            {
                // Check if the provided name and developer string matches with the stored authentication entry.
                if (pluginName.Equals(entry.Name) && pluginDeveloper.Equals(entry.Developer))
                {
                    // Reconstruct key from provided data, compare with user-provided key
                    // If true, 100% user-provided data matches this entry, so this plugin is both valid AND authenticated!
                    Tuple<string,string> pluginToken = getAPITokenForPlugin(entry.Name, entry.Developer, entry.ID);
                    string pluginID = pluginToken.Item1;
                    // The token is never stored for comparison; it is rebuilt from the stored ID,
                    // name and developer and compared with the one the plugin sent.
                    if (pluginToken.Item2.Equals(token))
                    {
                        // Everything's secure, plugin is authenticated. Hand out unique plugin ID for this session.
                        return new Tuple<bool, string>(true, pluginID);
                    }
                }
            }
        }

        // No match, plugin is still unauthorized
        return new Tuple<bool, string>(false, string.Empty);
    }

    private static bool checkIfSameNameAndDeveloper(PluginEntry entry1, PluginEntry entry2)
    {
        // Invalid entries never match, even when their names are equal.
        if (entry1 == null || entry2 == null || !checkIfPluginValid(entry1) || !checkIfPluginValid(entry2)) { return false; }
        return entry1.Developer.Equals(entry2.Developer) && entry1.Name.Equals(entry2.Name);
    }

    private static bool checkIfPluginValid(PluginEntry entry)
    {
        // An empty Permissions list is allowed; only these four strings are required.
        return entry != null && StringHelper.IsNotNullOrEmpty(entry.Name) && StringHelper.IsNotNullOrEmpty(entry.Developer) &&
            StringHelper.IsNotNullOrEmpty(entry.ID) && StringHelper.IsNotNullOrEmpty(entry.IconBase64);
    }

    // Helper
    private void returnTextureError(APIBaseMessage<AuthenticationTokenRequest> payload)
    {
        VTubeStudioAPI.SendError(payload, ErrorID.TokenRequestPluginIconInvalid, "Plugin icons should be " + iconSize + "x" + iconSize + " pixel Base64-encoded PNGs.");
    }


    // Called when the user accepted/denied an authentication request
    Texture2D currentPluginIconTexture;
    /// <summary>
    /// Called once per window result and always clears authenticationOngoing, even if an exception
    /// is thrown in the try block.
    /// </summary>
    public void OnAuthenticationEvent(PluginEntry plugin)
    {
        // Handle grant
        try
        {
            if (plugin.Authorized) // Authentication was accepted by user
            {
                // Authenticated the plugin - return auth token
                VTubeStudioAPI.APIDebug("User granted authentication request for plugin \"" + plugin.Name + "\". Creating token.");
                APIBaseMessage<AuthenticationTokenResponse> r = VTubeStudioAPI.GetBasicResponse<AuthenticationTokenResponse>(plugin.SessionID, plugin.RequestID, "AuthenticationTokenResponse");
                r.data = new AuthenticationTokenResponse();
                r.data.authenticationToken = plugin.Token;  // The authentication token to be stored by the plugin

                // Create plugin folder
                ConfigManager.createPluginsFolder();

                // Store authentication token - delete old ones for same plugin
                CreateOrDeletePluginAuthFile(plugin, true);

                // Send to client
                VTubeStudioAPI.sendToSession(r);
            }
            else // Authentication was rejected by user
            {
                // Show error but do not close session
                VTubeStudioAPI.APIDebug("User denied authentication request for plugin \"" + plugin.Name + "\". Invalidating authentication token for this plugin and returning error.");
                // Denying also deletes any earlier approval for the same name and developer, so
                // that plugin loses its stored token.
                CreateOrDeletePluginAuthFile(plugin, false);

                // Return error
                VTubeStudioAPI.SendError(plugin.SessionID, plugin.RequestID, ErrorID.TokenRequestDenied, "User denied authentication request for your plugin.");
            }
        }
        catch (Exception e)
        {
            VTubeStudioAPI.APIDebugError("Exception during authentication token request: " + (e == null ? "NULL" : e.Message + " - " + e.StackTrace));
        }

        // Allow other authentication requests again
        authenticationOngoing = false;
    }

    /// <summary>
    /// Old files are matched by name and developer, not by ID, so a re-approved plugin replaces its
    /// old file, whose ID came from an earlier request.
    /// </summary>
    private void CreateOrDeletePluginAuthFile(PluginEntry plugin, bool createNewAuth)
    {
        // Find old file and delete it
        VTubeStudioAPI.APIDebug("Scanning for existing tokens for plugin \"" + plugin.Name + "\".");
        EncryptionHelper.SimpleAes aes = new EncryptionHelper.SimpleAes();

        string pluginsFolder = IOHelper.GetPluginsFolderPath();

        List<PluginEntry> allExistingPlugins = GetAllPluginEntriesAndDeleteInvalidOnes();
        foreach (PluginEntry entry in allExistingPlugins)
        {
            if (checkIfSameNameAndDeveloper(entry,plugin)) // This is the old one!
            {
                VTubeStudioAPI.APIDebug("Removing old authentication data for plugin \"" + plugin.Name + "\". Old token was invalidated.");
                // Delete the file
                IOHelper.DeleteIfExists(Path.Combine(pluginsFolder, entry.ID + AUTH_FILE_EXTENSION));
            }
        }

        // Create a new authenticated plugin file
        if (createNewAuth)
        {
            // Convert to JSON
            string jsonString = JsonUtility.ToJson(plugin);

            // Encrypt string
            string encryptedJSON = aes.Encrypt(jsonString);

            // Store
            IOHelper.WriteTextFile(Path.Combine(pluginsFolder, plugin.ID + AUTH_FILE_EXTENSION), encryptedJSON);

            // Debug
            VTubeStudioAPI.APIDebug("Authenticated plugin \"" + plugin.Name + "\" by developer \"" + plugin.Developer + "\". Returning token.");
        }

        // Cleanup
        aes.Dispose();

        // Update loaded permission data
        APIPermissionData.ReloadPermissionsFromDisk();
        // Permissions are reloaded from disk afterwards so that changes made here take effect in
        // memory.
        SingletonMonoBehaviour<CustomDataItemWhitelistManager>.Instance().ClearWhitelistForPlugin(plugin.Name, plugin.Developer);
    }

    // Scans disk for plugin auth files, returns list of entries. Automatically removes invalid elements.
    public static List<PluginEntry> GetAllPluginEntriesAndDeleteInvalidOnes(string pluginIDToDelete = null)
    {
        // Get plugin authentication files
        List<PluginEntry> allPlugins = new List<PluginEntry>();
        EncryptionHelper.SimpleAes aes = new EncryptionHelper.SimpleAes();
        string[] allPluginFiles = IOHelper.GetFilesWithExtensionInFolder(IOHelper.GetPluginsFolderPath(), AUTH_FILE_EXTENSION);
        foreach (string file in allPluginFiles)
        {
            // Check if filename is valid
            string filename = Path.GetFileNameWithoutExtension(file);
            // A file name must be exactly as long as a generated ID; anything else is treated as
            // foreign and deleted.
            if (filename.Length != HashHelper.GetRandomUUID(true).Length)
            {
                IOHelper.DeleteIfExists(file);
                continue;
            }

            // Try to read encrypted JSON string
            PluginEntry entry;
            try
            {
                string jsonString = IOHelper.ReadTextFile(file);
                // A file that cannot be read, decrypted or parsed leaves entry null, so it is
                // deleted below instead of failing the scan.
                entry = JsonUtility.FromJson<PluginEntry>(aes.Decrypt(jsonString));
            }
            catch (Exception)
            {
                entry = null;
            }
            
            // Delete invalid ones
            if (entry == null || !checkIfPluginValid(entry))
            {
                VTubeStudioAPI.APIDebug("Found invalid API plugin authentication file. Deleting file: " + (filename) + AUTH_FILE_EXTENSION);
                IOHelper.DeleteIfExists(file);
            }
            // Delete entry by user request - If unauthentication is triggered, delete auth file! User should NOT have ability to unauthenticate a plugin that isn't configured at the moment.
            else if (StringHelper.IsNotNullOrEmpty(pluginIDToDelete) && pluginIDToDelete.ToLower().Equals(entry.ID, StringComparison.OrdinalIgnoreCase))
            {
                VTubeStudioAPI.APIDebug("Unauthenticating plugin \"" + entry.Name + "\" by developer \"" + entry.Developer + "\" as requested by user. Deleting file: " + filename + AUTH_FILE_EXTENSION);
                IOHelper.DeleteIfExists(file);
            }
            // Handle valid entry
            else
            {
                // Include filename which is used to store permissions for this plugin
                entry.FileName = filename;

                // Remove invalid permission IDs
                entry.Permissions ??= new List<APIPermission>();
                bool saveAuthFile = false;
                // The loop runs over a copy, so removing from the list inside it is allowed.
                foreach (APIPermission permission in entry.Permissions.ToList())
                {
                    int permissionID = ((int)permission);
                    // Drops permission values that are no longer in the enum, for example from
                    // files written by a build with more permissions.
                    if (!Enum.IsDefined(typeof(APIPermission), permissionID))
                    {
                        VTubeStudioAPI.APIDebug("Plugin \"" + entry.Name + "\" by developer \"" + entry.Developer + "\" " +
                            "has unknown permission ID: " + permissionID + ". Will remove.");
                        entry.Permissions.Remove((APIPermission)permissionID);
                        saveAuthFile = true;
                    }
                }

                // Store changes if something was changed
                if (saveAuthFile)
                {
                    // Writes the cleaned list back so the same unknown IDs are not reported on
                    // every scan.
                    UpdatePluginEntry(entry);
                }

                // Add to final list
                allPlugins.Add(entry);
            }
        }
        aes.Dispose();
        return allPlugins;
    }

    // Returns the entry for a specific plugin, or NULL
    public static PluginEntry GetPluginWithIDOrNull(string pluginIDToGet)
    {
        // Null, whitespace and one-character IDs return null without scanning the disk.
        if (pluginIDToGet == null || StringHelper.IsNullOrEmptyOrWhitespace(pluginIDToGet) || pluginIDToGet.Length < 2) { return null; }
        List<PluginEntry> allPlugins = GetAllPluginEntriesAndDeleteInvalidOnes();
        foreach (PluginEntry pluginEntry in allPlugins)
        {
            if (pluginEntry != null && pluginEntry.ID != null)
            {
                // Check if the IDs match.
                if (pluginEntry.ID.Equals(pluginIDToGet, StringComparison.OrdinalIgnoreCase))
                {
                    return pluginEntry;
                }
            }
        }

        return null;
    }


    // Updates an existing plugin auth entry. Automatically finds file to change using entry.FileName.
    // Returns true on success or false.
    public static bool UpdatePluginEntry(PluginEntry entryToUpdate)
    {
        // Check if entry is valid
        if (entryToUpdate == null || entryToUpdate.FileName == null) { 
            VTubeStudioAPI.APIDebugError("Failed to update plugin auth file. Entry is NULL or has invalid filename."); 
            return false; 
        }

        // Check if entry file exists
        string pluginAuthenticationFile = Path.Combine(IOHelper.GetPluginsFolderPath(),entryToUpdate.FileName + AUTH_FILE_EXTENSION);
        // Only existing files are overwritten; this method never creates a new auth file.
        if(pluginAuthenticationFile == null || pluginAuthenticationFile.Length < 3 || !IOHelper.CheckIfFileExists(pluginAuthenticationFile))
        {
            VTubeStudioAPI.APIDebugError("Failed to update plugin auth file. File not found: " + entryToUpdate.FileName + AUTH_FILE_EXTENSION);
            return false;
        }

        // Encrypt plugin auth data and overwrite file
        EncryptionHelper.SimpleAes aes = new EncryptionHelper.SimpleAes();
        string jsonString = JsonUtility.ToJson(entryToUpdate);
        string encryptedJSON = aes.Encrypt(jsonString);
        IOHelper.WriteTextFile(pluginAuthenticationFile, encryptedJSON);

        // Debug and return
        string censoredPluginFileName = StringHelper.CensorAfterXChars(entryToUpdate.FileName, "*", 8);
        VTubeStudioAPI.APIDebug("Updated plugin auth file for plugin \"" + entryToUpdate.Name + "\" by developer \"" + 
            entryToUpdate.Developer + "\" (" + censoredPluginFileName + ".vtsauth).");
        return true;
    }


    // Called on application start
    void Start()
    {
        // Load plugins and print their permissions
        if (PlatformHelper.IsDesktop)
        {
            // Only desktop builds load plugin files at start.
            List<PluginEntry> allPlugins = APIPermissionData.ReloadPermissionsFromDisk();
            foreach (PluginEntry pluginEntry in allPlugins)
            {
                printPluginInfo(pluginEntry);
            }
        }
    }

    private void printPluginInfo(PluginEntry pluginEntry)
    {
        if(pluginEntry == null) { VTubeStudioAPI.APIDebugError("Plugin NULL entry. This should never happen."); return; }
        pluginEntry.Permissions ??= new List<APIPermission>();
        // The Permissions null check just above ensures this Select never runs on a null list.
        List<string> permissionStrings = pluginEntry.Permissions.Select(x => x.ToString()).ToList();
        string debugText = pluginEntry.Permissions.Count > 0 ? (StringHelper.CombineStringList(permissionStrings, "", "", ", ")) : "None";
        VTubeStudioAPI.APIDebug("Found authenticated plugin \"" + pluginEntry.Name + "\" by developer \"" + pluginEntry.Developer + "\". Permissions: " + debugText);
    }

    // Return unique API string
    protected override string GetExecutorRequestName()
    {
        return "AuthenticationTokenRequest";
    }

    // This function makes sure important variables are set when the object is loaded
    protected override bool InitializeInternal()
    {
        // Convert default icon texture to string
        defaultPluginIconString = System.Convert.ToBase64String(defaultPluginIconImage.EncodeToPNG());

        // Find permission window
        permissionWindow = FindFirstObjectByType<PluginPermissionWindow>();

        // Check if everything is initialized properly
        return permissionWindow != null && !StringHelper.IsNullOrEmpty(defaultPluginIconString) && defaultPluginIconString.Length > 64;
    }

    PluginPermissionWindow permissionWindow;
}
