using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Request executor for getting the list of hotkeys available in the current model.
/// </summary>
public class Executor_HotkeysInCurrentModelRequest : IAPIRequestExecutor<HotkeysInCurrentModelRequest>
{
    /// <summary>
    /// While this is false, keyCombination is always sent as an empty array.
    /// </summary>
    private static readonly bool ADD_KEYS_TO_PAYLOAD = false;

    // Model data
    private VTubeStudioModel vtsModel;
    private VTubeStudioModelLoader vtsModelLoader;
    private ItemController vtsItems; // Used for loading Live2D VTS items models for given file name
    private bool hasCachedModels = false;
    private bool hasCachedLive2DItemModels = false; // This is for Live2D item models, not for the current model
    /// <summary>
    /// Directory scans are cached for this many seconds because plugins poll often. A repeat
    /// request within the window reuses the old list, even if model files changed on disk.
    /// </summary>
    private const int TIME_BETWEEN_INTERNAL_MODEL_REFRESH_SECONDS = 5;

    private List<ModelDefinitionJSON> allModels;
    private List<ModelDefinitionJSON> allItemModels = new List<ModelDefinitionJSON>();


    #region Execution

    protected override void ExecuteInternal(APIBaseMessage<HotkeysInCurrentModelRequest> payload)
    {
        APIBaseMessage<HotkeysInCurrentModelResponse> response = VTubeStudioAPI.GetBasicResponse<HotkeysInCurrentModelResponse>(payload.websocketSessionID, payload.requestID, nameof(HotkeysInCurrentModelResponse));
        response.data = new HotkeysInCurrentModelResponse();

        // Check request
        bool validSearchID = payload.data != null && payload.data.modelID != null && StringHelper.IsNotNullOrEmpty(payload.data.modelID);
        bool validLive2DItemSearchFilename = payload.data != null && payload.data.live2DItemFileName != null && StringHelper.IsNotNullOrEmpty(payload.data.live2DItemFileName);

        // Only one can be the search mode
        if (validSearchID && validLive2DItemSearchFilename)
        {
            payload.data.live2DItemFileName = null;
            validLive2DItemSearchFilename = false;
        }

        bool internalModelRefreshRequired = (validSearchID || validLive2DItemSearchFilename);

        // Check if cached version of current model is valid
        if (internalModelRefreshRequired)
        {
            // Asking for the current model's ID is served from the live model instead of from the
            // disk scan.
            if (validSearchID && vtsModel != null && vtsModel.ModelJSON != null && payload.data.modelID.Equals(vtsModel.ModelJSON.ModelID))
            {
                // Request for model  is the current model, so no need to refresh, and no need to search a different one.
                internalModelRefreshRequired = false;
                // validSearchID stays true because this passes the tests for a valid search anyway
            }
            // All other cases are search modes and obviously these modes use the model fetcher that finds models in the file system
        }

        ModelDefinitionJSON overriddenModelDef = null;

        if (internalModelRefreshRequired)
        {
            if (validSearchID)
            {
                // Sadly, we need some caching here as the file system is being touched too frequently by the plugins.
                if (!hasCachedModels)
                {
                    // The flag is set before scanning. A timer clears it after the cache window,
                    // so at most one scan happens per window.
                    hasCachedModels = true;
                    VTubeStudioAPI.APIDebug($"Refreshing VTS model cache for \"{GetExecutorRequestName()}\". Cache valid for {TIME_BETWEEN_INTERNAL_MODEL_REFRESH_SECONDS} seconds.");
                    allModels = vtsModelLoader.FindAllVTSModelFiles();
                    Invoke(nameof(InvalidateModelCache), TIME_BETWEEN_INTERNAL_MODEL_REFRESH_SECONDS);
                }

                // This throws if FindAllVTSModelFiles returned null.
                foreach (ModelDefinitionJSON modelInfo in allModels)
                {
                    if (modelInfo.ModelID != null && modelInfo.ModelID.Equals(payload.data.modelID))
                    {
                        overriddenModelDef = modelInfo;
                        break;
                    }
                }
            }
            else if (validLive2DItemSearchFilename)
            {
                // Sadly, we need some caching here as the file system is being touched too frequently by the plugins.
                if (!hasCachedLive2DItemModels)
                {
                    hasCachedLive2DItemModels = true;
                    allItemModels = new List<ModelDefinitionJSON>();
                    VTubeStudioAPI.APIDebug($"Refreshing VTS Live2D item model cache for \"{GetExecutorRequestName()}\". " +
                        $"Cache valid for {TIME_BETWEEN_INTERNAL_MODEL_REFRESH_SECONDS} seconds.");

                    // vtsItems is not required by InitializeInternal. The scan is skipped if there is
                    // no ItemController in the scene.
                    if (vtsItems != null)
                    foreach (ItemMetadata itemMetadata in vtsItems.FindAvailableItemsOfType(ItemAssetType.Live2D, false))
                    {
                        // Item models are matched by their file name, which is stored in the model ID of the cached definition.
                        try
                        {
                            ModelDefinitionJSON deserializedModelDef = ModelDefinitionJSON.FromJson(IOHelper.ReadTextFile(itemMetadata.VTubeJSONFullPath));
                            if (deserializedModelDef != null)
                            {
                                // ModelID is overwritten with the item file name so the lookup
                                // below can match on it.
                                deserializedModelDef.ModelID = itemMetadata.ItemFileName;
                                allItemModels.Add(deserializedModelDef);
                            }
                        }
                        catch (System.Exception)
                        {
                            // Something unpredictable happened, but this can't just break the entire request, so the exception is swallowed
                        }
                    }
                    Invoke(nameof(InvalidateItemModelCache), TIME_BETWEEN_INTERNAL_MODEL_REFRESH_SECONDS);
                }

                foreach (ModelDefinitionJSON modelInfo in allItemModels)
                {
                    if (modelInfo.ModelID != null && modelInfo.ModelID.Equals(payload.data.live2DItemFileName))
                    {
                        overriddenModelDef = modelInfo;
                        break;
                    }
                }
            }

            if (overriddenModelDef == null)
            {
                VTubeStudioAPI.SendError<HotkeysInCurrentModelRequest>(payload, ErrorID.ModelIDMissing, "No model found with the ID/Live2D-Item-Filename you provided.");
                return;
            }
        }

        // Read the response data either from the live model or from the other model that was indirectly specified by the hotkeysInCurrentModelRequest and was loaded from file
        bool modelLoaded = internalModelRefreshRequired ? vtsModel != null && vtsModel.ModelJSON != null && payload.data.modelID != null &&  payload.data.modelID.Equals(vtsModel.ModelJSON.ModelID) : vtsModel != null;

        response.data.modelLoaded = modelLoaded;
        response.data.modelName = internalModelRefreshRequired ? overriddenModelDef.Name : modelLoaded ? vtsModel.name : string.Empty;
        response.data.modelID = internalModelRefreshRequired ? overriddenModelDef.ModelID : modelLoaded && vtsModel.ModelJSON != null ? vtsModel.ModelJSON.ModelID : string.Empty;


        // In search mode, hotkeys come from the definition loaded from disk. Otherwise they come
        // from the live model's JSON.
        int hotkeyCount = internalModelRefreshRequired ? (overriddenModelDef.Hotkeys != null ? overriddenModelDef.Hotkeys.Count : 0) : modelLoaded && vtsModel.ModelJSON != null && vtsModel.ModelJSON.Hotkeys != null ? vtsModel.ModelJSON.Hotkeys.Count : 0;

        response.data.availableHotkeys = new HotkeysInCurrentModelResponse.AvailableHotkey[hotkeyCount];
        for (int entryIndex = 0; entryIndex < hotkeyCount; entryIndex++)
        {
            HotkeyEntry hotkeyEntry = internalModelRefreshRequired ? overriddenModelDef.Hotkeys[entryIndex] : vtsModel.ModelJSON.Hotkeys[entryIndex];

            // Basic data
            HotkeysInCurrentModelResponse.AvailableHotkey responseHotkey = new HotkeysInCurrentModelResponse.AvailableHotkey();
            responseHotkey.hotkeyID = hotkeyEntry.HotkeyID;
            responseHotkey.name = hotkeyEntry.Name;
            responseHotkey.file = hotkeyEntry.File;

            // Check the keyboard trigger type (the newer RawHotkey class stores the type as string and the older as enum)
            HotkeyAction triggerType;
            if (internalModelRefreshRequired)
            {
                // Definitions read from disk store the action as a string. Unknown names map to
                // Unset rather than failing the request.
                if (System.Enum.TryParse(hotkeyEntry.Action, out HotkeyAction hotkeyAction))
                {
                    triggerType = hotkeyAction;
                }
                else
                {
                    triggerType = HotkeyAction.Unset;
                }
            }
            else
            {
                triggerType = hotkeyEntry.Hotkey.Action;
            }

            // Get keys
            string key1 = hotkeyEntry.Triggers != null && hotkeyEntry.Triggers.Trigger1 != null && !StringHelper.IsNullOrEmptyOrWhitespace(hotkeyEntry.Triggers.Trigger1) ? hotkeyEntry.Triggers.Trigger1 : null;
            string key2 = hotkeyEntry.Triggers != null && hotkeyEntry.Triggers.Trigger2 != null && !StringHelper.IsNullOrEmptyOrWhitespace(hotkeyEntry.Triggers.Trigger2) ? hotkeyEntry.Triggers.Trigger2 : null;
            string key3 = hotkeyEntry.Triggers != null && hotkeyEntry.Triggers.Trigger3 != null && !StringHelper.IsNullOrEmptyOrWhitespace(hotkeyEntry.Triggers.Trigger3) ? hotkeyEntry.Triggers.Trigger3 : null;

            // The hotkey type is sent as the name of the hotkey action together with a readable description.
            responseHotkey.type = triggerType.ToString();
            responseHotkey.description = HotkeyActionDescription.GetHotkeyActionDescription(triggerType, "Unknown");

            // Add
            response.data.availableHotkeys[entryIndex] = responseHotkey;

            // Key combination
            List<string> combination = new List<string>();

            if (ADD_KEYS_TO_PAYLOAD)
            {
                ListHelper.AddIfNotNull(combination, key1, key2, key3);
            }

            // Add them
            response.data.availableHotkeys[entryIndex].keyCombination = combination.ToArray();

            // Get on screen items
            int onScreenButtonID = hotkeyEntry.Triggers != null ? hotkeyEntry.Triggers.ScreenButton : -1;
            response.data.availableHotkeys[entryIndex].onScreenButtonID = onScreenButtonID;
        }

        // Finish
        VTubeStudioAPI.sendToSession(response);
    }

    private void InvalidateModelCache()
    {
        hasCachedModels = false;
    }

    private void InvalidateItemModelCache()
    {
        hasCachedLive2DItemModels = false;
    }

    protected override bool InitializeInternal()
    {
        vtsModelLoader = GameObject.FindFirstObjectByType<VTubeStudioModelLoader>();
        vtsItems = GameObject.FindFirstObjectByType<ItemController>();
        return vtsModelLoader != null;
    }

    protected override string GetExecutorRequestName()
    {
        return nameof(HotkeysInCurrentModelRequest);
    }

    /// <summary>
    /// Called by processor when a model was loaded.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    #endregion
}
