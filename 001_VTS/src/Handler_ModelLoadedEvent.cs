/*
 * Tells subscribed sessions when a model is loaded or unloaded. When subscribing, a session may
 * give a list of model IDs; each one is checked against the model loader, and a single invalid ID
 * rejects the whole request. Trigger_Loaded and Trigger_Unloaded only act on desktop, once the
 * handler is initialised with subscribers, and when given a model. Both go through trigger, which
 * sends a message to sessions with no ID list, or with an ID that matches the model after trimming
 * and ignoring case.
 */
using System;
using System.Collections.Generic;

public class Config_ModelLoadedEvent : IAPIEventConfig
{
    /// <summary>
    /// Null means every model; otherwise only models whose ID matches one of these entries.
    /// </summary>
    public string[] modelID;
}

[System.Serializable]
public class ModelLoadedEvent : IAPIMessage
{
    public bool modelLoaded;
    public string modelName;
    public string modelID;
}

/// <summary>
/// WebSocket API handler for the "ModelLoadedEvent" event.
/// </summary>
public class Handler_ModelLoadedEvent : APIEventSingletonMonoBehaviour<Handler_ModelLoadedEvent, Config_ModelLoadedEvent, ModelLoadedEvent>
{
    private const APIEvent handledEventType = APIEvent.ModelLoadedEvent;
    private const bool hasConfig = true;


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

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe) // Unsubscribe request
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        //Check if config exists
        Config_ModelLoadedEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        //Check if ModelIDs are valid. Other than for other event types, having multiple IDs is allowed.
        if (config.modelID != null)
        {
            // Stops at the first invalid ID and returns Error, so the session is neither added nor
            // updated. An empty array passes this check but then matches no model in trigger.
            foreach (string modelID in config.modelID)
            {
                if (!VTubeStudioModelLoader.CheckModelIDValid(modelID))
                {
                    VTubeStudioAPI.SendError(subscriptionRequest, ErrorID.Event_ModelLoadedEvent_ModelIDInvalid, $"The provided model ID is invalid: {modelID}");
                    return APIEventSubscriptionResult.Error;
                }
            }
        }


        //Subscribe only if not already subscribed
        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out _);
    }

    public void Trigger_Loaded(VTubeStudioModel vtsModel)
    {
        if (!PlatformHelper.IsDesktop) return;

        if (!notInitializedOrNoSubscriptions() && vtsModel != null)
        {
            // The true flag marks this as a load; Trigger_Unloaded passes false through the same
            // path.
            trigger(vtsModel, true);
        }
    }
    public void Trigger_Unloaded(VTubeStudioModel vtsModel)
    {
        if (!PlatformHelper.IsDesktop) return;

        if (!notInitializedOrNoSubscriptions() && vtsModel != null)
        {
            trigger(vtsModel, false);
        }
    }

    /// <summary>
    /// Does not check initialisation or subscribers itself; it relies on the two public triggers to
    /// do that first.
    /// </summary>
    private void trigger(VTubeStudioModel vtsModel, bool loaded)
    {
        //Prepare response to subscribed sessions
        List<APIBaseMessage<ModelLoadedEvent>> responses = prepareResponseList();

        foreach (KeyValuePair<string, Config_ModelLoadedEvent> session in subscribedSessions)
        {
            Config_ModelLoadedEvent config = session.Value;

            // Only trigger sessions for the model ID that the websocket client subscribed for.
            // So that different clients can use different models at the same time without spamming each other.
            if (config.modelID != null)
            {
                string currentModelID = vtsModel.ModelJSON.ModelID.Trim();

                bool matchingModel = false;
                foreach (string subscribedModelID in config.modelID)
                {
                    // Example: a subscribed " abc " matches model ID "ABC" because both sides are
                    // trimmed and compared ignoring case; null entries in the list are skipped.
                    if (subscribedModelID != null && subscribedModelID.Trim().Equals(currentModelID, StringComparison.OrdinalIgnoreCase))
                    {
                        matchingModel = true;
                        break;
                    }
                }


                if (!matchingModel) continue;
            }


            APIBaseMessage<ModelLoadedEvent> individualResponse = GetBasicResponse<ModelLoadedEvent>(session.Key);
            individualResponse.data = new ModelLoadedEvent();

            // Save current model config state
            individualResponse.data.modelLoaded = loaded;
            // The name comes from the model object's own name rather than ModelJSON.Name, and null
            // is sent as an empty string.
            individualResponse.data.modelName = vtsModel.name == null ? string.Empty : vtsModel.name;
            // Sent untrimmed, unlike the copy used for matching above.
            individualResponse.data.modelID = vtsModel.ModelJSON.ModelID;

            responses.Add(individualResponse);
        }

        Dispatch(responses);
    }
}
