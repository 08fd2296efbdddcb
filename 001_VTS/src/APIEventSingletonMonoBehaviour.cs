using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Base of every Handler_* API event handler: keeps the subscribed sessions with their config, reads the config
/// from the subscription request and sends the event messages. Event messages carry the event name as their
/// message type.
/// </summary>
public abstract class APIEventSingletonMonoBehaviour<TSelf, TConfig, TEvent> : SingletonMonoBehaviour<TSelf>, IAPIEventHandler
    where TSelf : APIEventSingletonMonoBehaviour<TSelf, TConfig, TEvent>
    where TConfig : class, IAPIEventConfig, new()
    where TEvent : IAPIMessage
{
    protected Dictionary<string, TConfig> subscribedSessions = new Dictionary<string, TConfig>();

    private APIEvent eventType;
    private bool eventHasConfig;
    private bool eventInitialized;

    public static bool AtLeastOneSessionSubscribed => Instance() != null && Instance().HasSubscribedSessions();

    public abstract bool InitEventHandler();

    public abstract APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest);

    protected void InitForEventType(APIEvent handledEventType, bool hasConfig)
    {
        eventType = handledEventType;
        eventHasConfig = hasConfig;
        eventInitialized = true;
    }

    public APIEvent HandledEventType()
    {
        return eventType;
    }

    public bool HasSubscribedSessions()
    {
        return subscribedSessions.Count > 0;
    }

    public bool IsSessionSubscribed(string sessionID)
    {
        return sessionID != null && subscribedSessions.ContainsKey(sessionID);
    }

    public List<string> GetSubscribedSessionIDs()
    {
        return new List<string>(subscribedSessions.Keys);
    }

    public APIEventSubscriptionResult RemoveSubscription(string sessionID)
    {
        if (sessionID != null && subscribedSessions.Remove(sessionID))
        {
            APIEventController.Instance().SessionsUpdated();
        }
        return APIEventSubscriptionResult.Removed;
    }

    protected APIEventSubscriptionResult addOrUpdateSubscription(string sessionID, TConfig config, out TConfig oldConfig)
    {
        bool existed = subscribedSessions.TryGetValue(sessionID, out oldConfig);
        subscribedSessions[sessionID] = config;
        APIEventController.Instance().SessionsUpdated();
        return existed ? APIEventSubscriptionResult.Updated : APIEventSubscriptionResult.Added;
    }

    /// <summary>
    /// The config is "data.config" of the raw request; a missing one (or an event without config) gives the
    /// defaults, text that doesn't parse gives null.
    /// </summary>
    protected TConfig deserializeAndGetConfig(string message)
    {
        if (!eventHasConfig || string.IsNullOrEmpty(message))
        {
            return new TConfig();
        }
        try
        {
            var request = JsonConvert.DeserializeObject<APIBaseMessage<EventSubscriptionRequestGeneric<TConfig>>>(message);
            return request?.data?.config ?? new TConfig();
        }
        catch (Exception)
        {
            return default;
        }
    }

    protected APIEventSubscriptionResult jsonConfigError(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        VTubeStudioAPI.SendError(subscriptionRequest, ErrorID.JSONInvalid, $"The config for event \"{eventType}\" is invalid. Check the documentation.");
        return APIEventSubscriptionResult.Error;
    }

    protected bool notInitializedOrNoSubscriptions()
    {
        return !eventInitialized || subscribedSessions.Count == 0;
    }

    protected List<APIBaseMessage<TEvent>> prepareResponseList()
    {
        return new List<APIBaseMessage<TEvent>>();
    }

    protected List<APIBaseMessage<T>> prepareResponseList<T>() where T : IAPIMessage
    {
        return new List<APIBaseMessage<T>>();
    }

    protected APIBaseMessage<T> GetBasicResponse<T>(string sessionID) where T : IAPIMessage
    {
        return VTubeStudioAPI.GetBasicResponse<T>(sessionID, VTubeStudioAPI.GetNewAPIRequestID(), eventType.ToString());
    }

    protected void Dispatch<T>(List<APIBaseMessage<T>> responses) where T : IAPIMessage
    {
        foreach (APIBaseMessage<T> response in responses)
        {
            VTubeStudioAPI.sendToSession(response);
        }
    }
}
