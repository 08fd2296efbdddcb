/*
 * Handles plugin requests to create or update custom tracking parameters. It also owns the table
 * of those parameters, a static dictionary keyed by lower-cased name and mirrored to a JSON file
 * in the config folder. A request must pass the name, range, explanation and default-name checks.
 * It then either reuses the entry the same plugin already owns or adds a new one within the
 * per-plugin and global limits, writes the whole table to disk and notifies listeners through the
 * broadcast found in Awake. On desktop, Start loads the file through a cleanup pass that drops
 * invalid, duplicate, orphaned, reserved-name and over-limit entries, and rewrites the file only
 * when something was dropped. Other executors read the table through the static accessors and
 * delete through DeleteParameterAndSaveToFile, which saves and notifies the same way.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class Executor_ParameterCreationRequest : IAPIRequestExecutor<ParameterCreationRequest>
{
    protected override void ExecuteInternal(APIBaseMessage<ParameterCreationRequest> payload)
    {
        // A missing data object is reported with the same name-invalid error id used for a bad
        // name below.
        if (payload.data == null)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamNameInvalid,
                "Your custom parameter is missing the parameterName field.");
            return;
        }
        
        // read provided data
        string paramName = payload.data.parameterName;
        // A missing explanation becomes an empty string, so the length check and the stored entry
        // never see null.
        string explanation = payload.data.explanation == null ? string.Empty : payload.data.explanation;
        // Only the magnitude of each value is checked below; nothing requires min to be below max
        // or the default to lie between them.
        float min = payload.data.min;
        float max = payload.data.max;
        float defaultVal = payload.data.defaultValue;

        /*
         * perform checks
         */
        // name invalid
        if (!nameValid(paramName))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamNameInvalid,
                "Your custom parameter is missing the parameterName field or your parameter name is invalid. " +
                "Parameter names have to be alphanumeric, cannot contain spaces and must be between " +
                "4 and 32 characters long.");
            return;
        }
        // Each of the three values must satisfy |v| <= 1,000,000; e.g. min -5, max 1000001,
        // default 0 fails on max.
        if (!rangeValid(min) || !rangeValid(max) || !rangeValid(defaultVal))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamValuesInvalid,
                "Your min/max/defaultValue fields are missing or outside of the allowed range.");
            return;
        }
        // The limit is inclusive: an explanation of exactly 256 characters is accepted, 257 is
        // rejected.
        if (explanation.Length > MAX_CHARS_EXPLANATION)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamExplanationTooLong,
                $"Your custom parameter explanation text is too long (max. {MAX_CHARS_EXPLANATION} characters).");
            return;
        }
        // Reserved names are checked only after the format checks, using the converter set in
        // InitializeInternal.
        if (paramConverter.CheckIfNameIsDefaultParameter(paramName))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.CustomParamDefaultParamNameNotAllowed,
                $"You cannot use the name {paramName} because a default VTube Studio parameter is already using it.");
            return;
        }
        // Stays null until either an existing entry of this plugin is found or a new one is
        // created below; one of the two always happens before the fields are written.
        CustomParam newCustomParam = null;
        bool paramFound = false;
        // Scans all entries comparing display names ignoring case, and the first match decides. If
        // the same plugin owns it (also compared ignoring case), that entry is reused in place. If
        // another plugin owns it, the request is refused. With no match, paramFound stays false.
        foreach (var param in customParams)
        {
            // param already exists
            if (param.Value.ParameterName.Equals(paramName, StringComparison.InvariantCultureIgnoreCase))
            {
                // if param was created by this plugin, we can do the simple thing and overwrite it
                if (param.Value.CreatedBy.Equals(payload.sessionAuthInfo.pluginName, StringComparison.InvariantCultureIgnoreCase))
                {
                    newCustomParam = param.Value;
                    paramFound = true;
                }
                // otherwise, refuse
                else
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.CustomParamAlreadyCreatedByOtherPlugin,
                        $"Another plugin has already created a custom parameter with the given name. Delete that parameter first.");
                    return;
                }
                break;
            }
        }
        // if we're not overwriting the param of this plugin, we need to do other checks
        if (!paramFound)
        {
            // limit number of custom params
            if (GetNumberOfCustomParams() + 1 > MAX_CUSTOM_PARAMS_GLOBAL)
            {
                // Reached when the table already holds 3000 entries, since 3000 + 1 > 3000.
                // Modifying an existing entry skips both limits because it does not grow the
                // table.
                VTubeStudioAPI.SendError(payload, ErrorID.CustomParamLimitTotalExceeded,
                    $"Global custom parameter limit of {MAX_CUSTOM_PARAMS_GLOBAL} custom parameters exceeded.");
                return;
            }
            // The per-plugin count matches CreatedBy ignoring case. A plugin that already has 1000
            // entries cannot add a 1001st, but can still modify the ones it has.
            if (GetNumberOfCustomParamsForPlugin(payload.sessionAuthInfo.pluginName) + 1 > MAX_CUSTOM_PARAMS_PER_PLUGIN)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.CustomParamLimitPerPluginExceeded,
                    "Limit of custom parameters per plugin exceeded. " +
                    $"You can create a maximum of {MAX_CUSTOM_PARAMS_PER_PLUGIN} custom parameters for one plugin.");
                return;
            }
            // create new param
            newCustomParam = new CustomParam();
            // The key is the lower-cased name so later lookups ignore case, while ParameterName
            // keeps the caller's casing for display.
            customParams.Add(paramName.ToLowerInvariant(), newCustomParam);
        }

        /*
         * write values into custom param
         */
        newCustomParam.ParameterName = paramName;
        // Every field is rewritten on both create and modify. On modify, CreatedBy equals the
        // existing owner apart from case, so ownership does not change hands.
        newCustomParam.CreatedBy = payload.sessionAuthInfo.pluginName;
        newCustomParam.Explanation = explanation;
        newCustomParam.MinimumValue = min;
        newCustomParam.MaximumValue = max;
        newCustomParam.DefaultValue = defaultVal;
        // The live value is reset to the new default, so modifying a parameter discards whatever
        // value it held.
        newCustomParam.Value = defaultVal;

        /*
         * save to file and notify
         */
        saveCustomParametersToFile(customParams.Values.ToList());
        
        /*
         * success
         */
        string status = paramFound ? "modified" : "created";
        // By this point the table has already been written to disk and listeners notified through
        // saveCustomParametersToFile.
        VTubeStudioAPI.APIDebug($"Plugin \"{payload.sessionAuthInfo.pluginName}\" {status} custom tracking parameter " +
                                   $"\"{paramName}\" with " +
                                   $"min/max/default: {min}/{max}/{defaultVal}. " +
                                   "This parameter can now be used as input for VTube Studio models.",
            false);
        
        // The reply echoes the name as the caller wrote it, not the lower-cased key.
        APIBaseMessage<ParameterCreationResponse> out_data =
            VTubeStudioAPI.GetBasicResponse<ParameterCreationResponse>(payload.websocketSessionID,
                payload.requestID,
                "ParameterCreationResponse");
        out_data.data = new ParameterCreationResponse();
        out_data.data.parameterName = paramName;
        VTubeStudioAPI.sendToSession(out_data);
    }

    /// <summary>
    /// Accepts only ASCII letters, digits and underscore. The * would also match an empty string,
    /// but nameValid rejects empty and short names before reaching the regex.
    /// </summary>
    private readonly Regex regex = new Regex("^[a-zA-Z0-9_]*$");

    // parameter names must be alphanumeric only and also not include any whitespace characters
    private bool nameValid(string paramName)
    {
        // A null or empty name is invalid.
        if (StringHelper.IsNullOrEmpty(paramName))
        {
            return false;
        }
        // The length bounds are inclusive: 4 and 32 characters pass, 3 and 33 fail.
        if (paramName.Length < 4 || paramName.Length > 32)
        {
            return false;
        }

        // Rejects a normal space and the full-width space before the regex runs; the regex alone
        // would reject them as well.
        if (paramName.Contains(" ") || paramName.Contains("　"))
        {
            return false;
        }

        return regex.IsMatch(paramName);
    }

    // must not exceed +/- 1 million
    private bool rangeValid(float val)
    {
        // Mathf.Abs makes the bound symmetric: -1000000 and 1000000 pass, 1000000.5 fails. NaN
        // compares false and is also rejected.
        return Mathf.Abs(val) <= MAX_PARAM_VALUE;
    }

    // all keys are lower-cased to ignore case for parameter names
    private static Dictionary<string, CustomParam> customParams = new();
    
    /// <summary>
    /// These limits are shared by request validation and the file cleanup pass, so entries loaded
    /// from disk obey the same bounds as new ones.
    /// </summary>
    private static int MAX_PARAM_VALUE = 1000000;
    private static int MAX_CHARS_EXPLANATION = 256;

    /// <summary>
    /// Because the global cap of 3000 is three times the per-plugin cap, at least three plugins are
    /// needed to reach it.
    /// </summary>
    private static int MAX_CUSTOM_PARAMS_PER_PLUGIN = 1000;
    private static int MAX_CUSTOM_PARAMS_GLOBAL = 3000;
    
    /// <summary>
    /// Static so the file-loading path can use it. It is set in InitializeInternal, or looked up
    /// during loading if still unset.
    /// </summary>
    private static ARCoreToLive2DConverterController paramConverter;

    // custom parameter stuff
    private const string CUSTOM_PARAM_FILE_NAME = "custom_parameters.json";

    // custom parameter broadcast
    private static CustomParamsChangedBroadcast customParamBroadcast;

    /// <summary>
    /// Looked up in Awake so the broadcast is available when Start loads the file and notifies.
    /// InitializeInternal reports the executor as not ready if no broadcast was found.
    /// </summary>
    private void Awake()
    {
        // object init
        customParamBroadcast = FindFirstObjectByType<CustomParamsChangedBroadcast>();
    }

    /// <summary>
    /// On other platforms the file is not read here, so the table starts empty.
    /// </summary>
    private void Start()
    {
        // custom parameter stuff (desktop only)
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }
        
        // read param list from file
        RefreshCustomParamListFromFile();
    }

    /// <summary>
    /// Replaces the static dictionary with a new object. References obtained earlier from
    /// GetCustomParams keep pointing at the old one. Listeners are notified afterwards.
    /// </summary>
    public void RefreshCustomParamListFromFile()
    {
        customParams = getAllCustomParamsFromFile();
        
        // notify listeners
        notifyCustomParamsChanged();
    }

    /// <summary>
    /// Returns a new dictionary keyed by lower-cased name. A missing or unreadable file, or one
    /// without a list, is replaced by a file holding an empty list. Otherwise the list is cleaned
    /// in a fixed order of steps and written back only if any step removed an entry.
    /// </summary>
    private Dictionary<string, CustomParam> getAllCustomParamsFromFile()
    {
        CustomParamJSON customParamJson = null;
        List<CustomParam> customParamList = new List<CustomParam>();
        // The folder is created first because both the cleanup save and the recreate branch below
        // write the file into it.
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetConfigFolderPath());
        string filePath = Path.Combine(IOHelper.GetConfigFolderPath(), CUSTOM_PARAM_FILE_NAME);
        if (IOHelper.CheckIfFileExists(filePath))
        {
            try
            {
                // Any exception from reading, parsing or the cleanup steps lands in the catch
                // below, which discards the file's content.
                customParamJson = JSONSerializable<CustomParamJSON>.JSONDeserialize(IOHelper.ReadTextFile(filePath));
                // A file without a CustomParameters list is handled like a missing file and
                // recreated empty.
                if (customParamJson.CustomParameters == null)
                {
                    VTubeStudioAPI.APIDebug("Custom parameter file null or empty. Will recreate.", false);
                    customParamJson = null;
                }
                else
                {
                    // Set by any cleanup step that removes something; it decides whether the file
                    // is rewritten at the end.
                    bool needToSaveFile = false;
                    
                    // get all PluginEntries to know if this custom param belongs to a plugin that's been made well-known by the user
                    // -> if not, the user deleted that plugin, so remove it
                    List<PluginEntry> wellKnownPluginEntries =
                        Executor_AuthenticationTokenRequest.GetAllPluginEntriesAndDeleteInvalidOnes(null);
                    // Names of the plugin entries returned above, used by step 0.3 to find entries
                    // whose creator is no longer listed.
                    List<string> allPluginNames = new List<string>();
                    foreach (PluginEntry pluginEntry in wellKnownPluginEntries)
                    {
                        allPluginNames.Add(pluginEntry.Name);
                    }

                    // 0.1 remove parameters with invalid values
                    List<CustomParam> invalidParams = customParamJson.CustomParameters.FindAll(customParam =>
                        !nameValid(customParam.ParameterName)
                        || !rangeValid(customParam.MinimumValue)
                        || !rangeValid(customParam.MaximumValue)
                        || !rangeValid(customParam.DefaultValue)
                        || customParam.Explanation.Length > MAX_CHARS_EXPLANATION);
                    // Each step first collects the entries and removes them afterwards, never
                    // while enumerating the list it removes from.
                    if (invalidParams != null && invalidParams.Count > 0)
                    {
                        needToSaveFile = true;
                        foreach (var paramToDelete in invalidParams)
                        {
                            VTubeStudioAPI.APIDebug($"Deleting custom parameter \"{paramToDelete.ParameterName}\" " +
                                                       "becaue of invalid values.", false);
                            customParamJson.CustomParameters.Remove(paramToDelete);
                        }
                    }
                    
                    // 0.2 remove parameters that use duplicate names
                    // in theory, should only happen if somebody is messing with this file
                    List<CustomParam> duplicateNameParams = new List<CustomParam>();
                    // Keeps the first entry for each lower-cased name and marks every later one.
                    // For example, "Foo", "foo" and "FOO" in that order leave only "Foo".
                    List<string> nameList = new List<string>();
                    foreach (var customParam in customParamJson.CustomParameters)
                    {
                        if (nameList.Contains(customParam.ParameterName.ToLowerInvariant()))
                        {
                            duplicateNameParams.Add(customParam);
                        }

                        nameList.Add(customParam.ParameterName.ToLowerInvariant());
                    }
                    if (duplicateNameParams != null && duplicateNameParams.Count > 0)
                    {
                        needToSaveFile = true;
                        foreach (var paramToDelete in duplicateNameParams)
                        {
                            VTubeStudioAPI.APIDebug($"Deleting custom parameter \"{paramToDelete.ParameterName}\" " +
                                                       $"because another parameter with that name already exists.",
                                false);
                            customParamJson.CustomParameters.Remove(paramToDelete);
                        }
                    }

                    // 0.3 remove parameters that come from plugins that were removed by user
                    List<CustomParam> paramsFromRemovedPlugins =
                        customParamJson.CustomParameters.FindAll(customParam =>
                            !allPluginNames.Contains(customParam.CreatedBy));
                    // CreatedBy must match a plugin entry name exactly, because List.Contains uses
                    // case-sensitive string equality, unlike the case-insensitive owner checks
                    // used for requests.
                    if (paramsFromRemovedPlugins != null && paramsFromRemovedPlugins.Count > 0)
                    {
                        needToSaveFile = true;
                        foreach (var paramToDelete in paramsFromRemovedPlugins)
                        {
                            VTubeStudioAPI.APIDebug($"Deleting custom parameter \"{paramToDelete.ParameterName}\" " +
                                                       $"because the plugin that created the " +
                                                       $"parameter (\"{paramToDelete.CreatedBy}\") was removed by the user.",
                                false);
                            customParamJson.CustomParameters.Remove(paramToDelete);
                        }
                    }

                    // 0.4 remove parameters that are using a reserved default parameter name
                    if (paramConverter == null)
                    {
                        // Looked up here in case InitializeInternal has not set it yet, since the
                        // FindAll below dereferences it.
                        paramConverter = FindFirstObjectByType<ARCoreToLive2DConverterController>();
                    }
                    List<CustomParam> paramsWithDefaultName =
                        customParamJson.CustomParameters.FindAll(customParam =>
                            paramConverter.CheckIfNameIsDefaultParameter(customParam.ParameterName));
                    if (paramsWithDefaultName != null && paramsWithDefaultName.Count > 0)
                    {
                        needToSaveFile = true;
                        foreach (var paramToDelete in paramsWithDefaultName)
                        {
                            VTubeStudioAPI.APIDebug($"Deleting custom parameter \"{paramToDelete.ParameterName}\" is was using a default parameter name.", false);
                            customParamJson.CustomParameters.Remove(paramToDelete);
                        }
                    }
                    
                    // 0.5 remove too many custom parameters for the same plugin
                    // or too many in total
                    List<CustomParam> tooManyParamsForPluginOrTotal = new List<CustomParam>();
                    // Counting runs in file order, so the earliest entries survive, and per-plugin
                    // counts use the lower-cased creator name. With limits 1000 and 3000, a
                    // plugin's 1001st entry is marked. The global counter also counts entries
                    // already marked, so every entry from position 3001 on is marked whatever its
                    // plugin.
                    Dictionary<string, int> customParamCounterPerPlugin = new Dictionary<string, int>();
                    int currentGlobalParamCount = 0;
                    foreach (CustomParam customParam in customParamJson.CustomParameters)
                    {
                        // keep track of global param count
                        currentGlobalParamCount++;
                        
                        // keep track of params per plugin (key is plugin name)
                        string pluginName = customParam.CreatedBy.ToLowerInvariant();
                        if (customParamCounterPerPlugin.ContainsKey(pluginName))
                        {
                            customParamCounterPerPlugin[pluginName]++;
                        }
                        else
                        {
                            customParamCounterPerPlugin.Add(pluginName, 1);
                        }
                        
                        // check if the current param adding would have exceeded any limits
                        if (customParamCounterPerPlugin[pluginName] > MAX_CUSTOM_PARAMS_PER_PLUGIN)
                        {
                            tooManyParamsForPluginOrTotal.Add(customParam);
                        }
                        else if (currentGlobalParamCount > MAX_CUSTOM_PARAMS_GLOBAL)
                        {
                            tooManyParamsForPluginOrTotal.Add(customParam);
                        }
                    }
                    if (tooManyParamsForPluginOrTotal != null && tooManyParamsForPluginOrTotal.Count > 0)
                    {
                        needToSaveFile = true;
                        foreach (CustomParam paramToDelete in tooManyParamsForPluginOrTotal)
                        {
                            VTubeStudioAPI.APIDebug($"Deleting custom parameter " +
                                                       $"\"{paramToDelete.ParameterName}\" " +
                                                       $"because global parameter limit ({MAX_CUSTOM_PARAMS_GLOBAL}) or " +
                                                       $"parameter limit per plugin ({MAX_CUSTOM_PARAMS_PER_PLUGIN}) was exceeded.",
                                false);
                            customParamJson.CustomParameters.Remove(paramToDelete);
                        }
                    }

                    // 0.99 save the file if we removed anything
                    if (needToSaveFile)
                    {
                        // The file is rewritten only when a step removed something, so a clean
                        // file is left untouched.
                        string jsonCustomAsText = JSONSerializable<CustomParamJSON>.JSONSerialize(customParamJson,
                            true);
                        IOHelper.WriteTextFile(filePath, jsonCustomAsText);
                    }
                }
            }
            catch
            {
                // Setting this to null sends control into the recreate branch below, which
                // overwrites the file with an empty list.
                VTubeStudioAPI.APIDebugError("Failed to read custom parameter file (will delete and recreate).");
                customParamJson = null;
            }
        }
        else
        {
            // A missing file also falls through to the recreate branch.
            VTubeStudioAPI.APIDebug("Could not find custom parameter file. Setting up file.", false);
        }
        // if the file does not exist or is empty, return an empty list, but also output a file for future use
        if (customParamJson == null)
        {
            // customParamList is still empty here, so both the new file and the returned table
            // start empty.
            customParamJson = new CustomParamJSON();
            customParamJson.CustomParameters = customParamList;
            string jsonCustomAsText = JSONSerializable<CustomParamJSON>.JSONSerialize(customParamJson, true);
            IOHelper.WriteTextFile(filePath, jsonCustomAsText);
        }
        // otherwise, the list will be the custom parameter list contained in the file
        else
        {
            customParamList = customParamJson.CustomParameters;
        }

        // convert to dictionary with lower-cased keys
        Dictionary<string, CustomParam> outputParams = new Dictionary<string, CustomParam>();
        foreach (var customParam in customParamList)
        {
            string paramName = customParam.ParameterName.ToLowerInvariant();
            // Step 0.2 removed names that collide after lower-casing, and the recreate branch
            // passes an empty list, so Add never meets an existing key.
            outputParams.Add(paramName, customParam);
        }

        return outputParams;
    }

    /// <summary>
    /// Returns false without touching the file when the table is empty or the argument is null.
    /// Otherwise it removes by lower-cased name and always saves and notifies, even if nothing was
    /// removed, returning whether an entry existed.
    /// </summary>
    public bool DeleteParameterAndSaveToFile(CustomParam paramToDelete)
    {
        if (customParams == null || customParams.Count == 0 || paramToDelete == null)
        {
            return false;
        }
        bool success = customParams.Remove(paramToDelete.ParameterName.ToLowerInvariant());

        // save to file and notify
        saveCustomParametersToFile(customParams.Values.ToList());

        return success;
    }

    /// <summary>
    /// Overwrites the file with the given list and then notifies listeners; a null list is written
    /// as an empty one.
    /// </summary>
    private void saveCustomParametersToFile(List<CustomParam> customParamListToSave)
    {
        if (customParamListToSave == null)
        {
            customParamListToSave = new List<CustomParam>();
        }

        CustomParamJSON asJson = new CustomParamJSON();
        asJson.CustomParameters = customParamListToSave;
        string jsonCustomAsText = JSONSerializable<CustomParamJSON>.JSONSerialize(asJson, true);
        IOHelper.WriteTextFile(Path.Combine(IOHelper.GetConfigFolderPath(), CUSTOM_PARAM_FILE_NAME),
            jsonCustomAsText);
        
        // notify listeners
        notifyCustomParamsChanged();
    }

    /// <summary>
    /// Returns the live static dictionary itself, not a copy, so callers see later additions and
    /// removals until RefreshCustomParamListFromFile replaces it.
    /// </summary>
    public static Dictionary<string, CustomParam> GetCustomParams()
    {
        return customParams;
    }

    // lookup ignores case
    public static CustomParam TryGetCustomParam(string paramName)
    {
        // A null name returns null, and an unknown name also yields null through TryGetValue's
        // default.
        if (paramName == null)
        {
            return null;
        }
        
        customParams.TryGetValue(paramName.ToLowerInvariant(), out var val);
        return val;
    }

    public static bool CustomParamExists(string paramName)
    {
        // Lower-cased to match the way keys are stored.
        return customParams.ContainsKey(paramName.ToLowerInvariant());
    }
    
    public static int GetNumberOfCustomParams()
    {
        return customParams.Count;
    }

    public static List<CustomParam> GetCustomParamsForPlugin(string pluginName)
    {
        // Builds a new list on every call by scanning all entries and matching the creator
        // ignoring case.
        return customParams.Values.ToList().FindAll(customParam => 
            customParam.CreatedBy.Equals(pluginName, StringComparison.InvariantCultureIgnoreCase));
    }

    public static int GetNumberOfCustomParamsForPlugin(string pluginName)
    {
        return GetCustomParamsForPlugin(pluginName).Count;
    }

    private void notifyCustomParamsChanged()
    {
        // Uses the broadcast found in Awake.
        customParamBroadcast.Notify();
    }

    protected override bool InitializeInternal()
    {
        // The executor counts as ready only when both the converter and the broadcast were found.
        paramConverter = FindFirstObjectByType<ARCoreToLive2DConverterController>();

        // make sure all stuff is set up that necessary
        return paramConverter != null
               && customParamBroadcast != null;
    }

    protected override string GetExecutorRequestName()
    {
        return "ParameterCreationRequest";
    }
}
