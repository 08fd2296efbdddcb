/*
 * Forwards animation events of a model to the subscribed WebSocket sessions, filtered by each
 * session's own settings. SubscriptionUpdate adds, updates or removes a session through the base
 * class and then refreshes the static HasSubscribers flag, which HasActiveSubscribers exposes so
 * callers can check for subscribers without reaching the instance. Trigger receives one animation
 * event and the model that raised it, builds one message for each session whose config does not
 * exclude it, and hands the whole list to Dispatch in one batch. The model ID, model name, event
 * data and event type are worked out once, before the per-session loop.
 */
using System.Collections.Generic;

/// <summary>
/// Per-session filters read from the subscription message; with both false, a session receives
/// every animation event.
/// </summary>
public class Config_ModelAnimationEvent : IAPIEventConfig
{
    public bool ignoreLive2DItems;
    public bool ignoreIdleAnimations;
}

[System.Serializable]
public class ModelAnimationEvent : IAPIMessage
{
    public string animationEventType;
    public float animationEventTime;
    public string animationEventData;
    public string animationName;
    public float animationLength;
    public bool isIdleAnimation;

    // NEW since version 1.19
    public string modelID;
    public string modelName;
    public bool isLive2DItem;
}

/// <summary>
/// WebSocket API handler for the "ModelAnimationEvent" event.
/// </summary>
public class Handler_ModelAnimationEvent : APIEventSingletonMonoBehaviour<Handler_ModelAnimationEvent, Config_ModelAnimationEvent, ModelAnimationEvent>
{
    private const APIEvent handledEventType = APIEvent.ModelAnimationEvent;
    private const bool hasConfig = true;

    #region Private Variables
    /// <summary>
    /// Static copy of AtLeastOneSessionSubscribed, refreshed on every exit path of
    /// SubscriptionUpdate so HasActiveSubscribers can answer without touching the subscription
    /// list.
    /// </summary>
    private static bool HasSubscribers;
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

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe) // Unsubscribe request
        {
            APIEventSubscriptionResult result = RemoveSubscription(subscriptionRequest.websocketSessionID);
            HasSubscribers = AtLeastOneSessionSubscribed;
            return result;
        }

        //Check if config exists
        Config_ModelAnimationEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            // Refreshed even when the config is rejected, so the flag still matches the sessions
            // that remain.
            HasSubscribers = AtLeastOneSessionSubscribed;
            return jsonConfigError(subscriptionRequest);
        }

        //Subscribe only if not already subscribed
        APIEventSubscriptionResult subscribed = addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out _);

        HasSubscribers = AtLeastOneSessionSubscribed;
        return subscribed;
    }

    public static bool HasActiveSubscribers()
    {
        return HasSubscribers;
    }

    public void Trigger(Live2DAnimationEvent animEvent, VTubeStudioModel vtsModel, bool isIdleAnimation)
    {
        if (notInitializedOrNoSubscriptions()) return;

        // An event without a model or without model JSON is dropped entirely, so no session
        // receives anything for it.
        if (animEvent == null || vtsModel == null || vtsModel.ModelJSON == null) return;


        // These values are the same for every session, so they are computed once here rather than
        // inside the loop.
        string _modelID = StringHelper.ReturnStringOrGetEmptyStringIfNullOrWhitespace(vtsModel.ModelJSON.ModelID, true);
        string _modelName = StringHelper.ReturnStringOrGetEmptyStringIfNullOrWhitespace(vtsModel.ModelJSON.Name, true);
        string _animEventData = StringHelper.ReturnStringOrGetEmptyStringIfNullOrWhitespace(animEvent.EventData, true);
        string _animEventType = animEvent.EventType.ToString();
        bool _isItemModel = vtsModel.ModelType == VTubeStudioModelType.ItemModel;


        //Prepare response to subscribed sessions
        List<APIBaseMessage<ModelAnimationEvent>> responses = prepareResponseList();

        foreach (KeyValuePair<string, Config_ModelAnimationEvent> session in subscribedSessions)
        {
            Config_ModelAnimationEvent config = session.Value;

            // Example: a session with ignoreIdleAnimations true gets nothing for an idle
            // animation, but it still gets non-idle events from item models unless
            // ignoreLive2DItems is set as well.
            if ((config.ignoreIdleAnimations && isIdleAnimation) || (config.ignoreLive2DItems && _isItemModel))
            {
                continue;
            }

            // A fresh response is built for each session, addressed to that session's ID.
            APIBaseMessage<ModelAnimationEvent> individualResponse = GetBasicResponse<ModelAnimationEvent>(session.Key);
            individualResponse.data = new ModelAnimationEvent();

            // Save current model config state
            individualResponse.data.animationEventType = _animEventType;
            individualResponse.data.animationEventTime = animEvent.EventTime;
            individualResponse.data.animationEventData = _animEventData;
            individualResponse.data.animationName = animEvent.AnimationName;
            individualResponse.data.animationLength = animEvent.AnimationLength;
            individualResponse.data.isIdleAnimation = isIdleAnimation;

            individualResponse.data.modelID = _modelID;
            individualResponse.data.modelName = _modelName;
            individualResponse.data.isLive2DItem = _isItemModel;

            responses.Add(individualResponse);
        }

        // All messages go out together; if every session was filtered out, the list passed here is
        // empty.
        Dispatch(responses);
    }
}
