/*
 * Notifies subscribed sessions when the loaded model's configuration changes, with a separate flag
 * for hotkey changes. The change notifications only set per-frame flags, so several changes within
 * one frame collapse into one event, which Update sends and then resets the flags. ModelLoaded and
 * ModelUnloaded track whether a model is present and remember its ID and name, which Trigger
 * reports. Changes are ignored while no model is loaded or nobody is subscribed, and Update only
 * sends and resets on desktop platforms.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModelConfigChangedEvent : IAPIMessage
{
    public string modelID;
    public string modelName;
    public bool hotkeyConfigChanged;
}

public class Config_ModelConfigChangedEvent : IAPIEventConfig
{
}

/// <summary>
/// WebSocket API handler for the "ModelConfigChangedEvent" event.
/// </summary>
public class Handler_ModelConfigChangedEvent : APIEventSingletonMonoBehaviour<Handler_ModelConfigChangedEvent, Config_ModelConfigChangedEvent, ModelConfigChangedEvent>
{
    private const APIEvent handledEventType = APIEvent.ModelConfigChangedEvent;
    private const bool hasConfig = false;

    #region Public variables -> Set in Editor
    public Executor_FaceFoundRequest FaceFound;
    public HandVisualizer HandFound;
    #endregion


    #region Private variables
    private VTubeStudioModel vtsModel;

    private bool modelLoaded;
    private bool configChangedThisFrame;
    private bool hotkeyConfigChangedThisFrame;

    /// <summary>
    /// Remembered at load time and left unchanged by ModelUnloaded, so they always hold the most
    /// recently loaded model.
    /// </summary>
    private string lastModelID = string.Empty;
    private string lastModelName = string.Empty;
    #endregion


    #region Unity Callbacks

    public void Awake()
    {
        InitializeSingleton(this);
    }
    #endregion


    public override bool InitEventHandler()
    {
        InitForEventType(handledEventType, hasConfig);
        return true;
    }

    private void Update()
    {
        // Both sending and resetting the flags happen only on desktop.
        if (PlatformHelper.IsDesktop)
        {
            if (AtLeastOneSessionSubscribed && configChangedThisFrame)
            {
                Trigger();
            }


            // Resetting every frame means one event per frame at most, however many change
            // notifications arrived in it.
            configChangedThisFrame = false;
            hotkeyConfigChangedThisFrame = false;
        }
    }

    public void ModelConfigUpdatedGeneral()
    {
        if (AtLeastOneSessionSubscribed && modelLoaded)
        {
            configChangedThisFrame = true;
        }
    }

    /// <summary>
    /// Sets both flags. Example: a general change followed by a hotkey change in the same frame
    /// gives one event with hotkeyConfigChanged true, because the general change never clears the
    /// hotkey flag.
    /// </summary>
    public void ModelConfigUpdatedHotkeys()
    {
        if (AtLeastOneSessionSubscribed && modelLoaded)
        {
            configChangedThisFrame = true;
            hotkeyConfigChangedThisFrame = true;
        }
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        this.vtsModel = loadedModel;
        // A null argument is treated as no model loaded, and the remembered ID and name are then
        // left as they were.
        modelLoaded = loadedModel != null;

        if (modelLoaded)
        {
            lastModelID = vtsModel.ModelJSON.ModelID;
            lastModelName = vtsModel.ModelJSON.Name;
        }
    }

    public void ModelUnloaded(VTubeStudioModel unloadedModel)
    {
        modelLoaded = false;
        vtsModel = null;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe) // Unsubscribe request
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        //Check if config exists
        Config_ModelConfigChangedEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        //Subscribe only if not already subscribed
        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out _);
    }

    public void Trigger()
    {
        if (notInitializedOrNoSubscriptions()) return;


        //Prepare response to subscribed sessions
        List<APIBaseMessage<ModelConfigChangedEvent>> responses = prepareResponseList();

        foreach (KeyValuePair<string, Config_ModelConfigChangedEvent> session in subscribedSessions)
        {
            APIBaseMessage<ModelConfigChangedEvent> individualResponse = GetBasicResponse<ModelConfigChangedEvent>(session.Key);
            individualResponse.data = new ModelConfigChangedEvent();

            // Save current model config state
            individualResponse.data.modelID = lastModelID;
            individualResponse.data.modelName = lastModelName;

            // Correct only because Update calls Trigger before it resets the hotkey flag.
            individualResponse.data.hotkeyConfigChanged = hotkeyConfigChangedThisFrame;

            responses.Add(individualResponse);
        }

        Dispatch(responses);
    }
}
