/*
 * Sends background-change notifications to subscribed plugin sessions. SubscriptionUpdate removes
 * the session when subscribe is false; otherwise it parses the config from the request message and
 * stores it for that session. Trigger builds one message per entry in subscribedSessions and
 * passes the list to Dispatch. The config has no options, so every subscriber receives every
 * change.
 */
using System.Collections.Generic;
using UnityEngine;

public class Handler_BackgroundChangedEvent : APIEventSingletonMonoBehaviour<Handler_BackgroundChangedEvent, Config_BackgroundChangedEvent, BackgroundChangedEvent>
{
    private const APIEvent handledEventType = APIEvent.BackgroundChangedEvent;
    private const bool hasConfig = false;


    public void Awake()
    {
        InitializeSingleton(this);
    }

    public override bool InitEventHandler()
    {
        InitForEventType(APIEvent.BackgroundChangedEvent, hasConfig);
        return true;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        // A request with subscribe set to false is an unsubscribe, so its config is never parsed.
        if (!subscriptionRequest.data.subscribe)
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        Config_BackgroundChangedEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        // A config that cannot be parsed is answered through jsonConfigError and adds no
        // subscription.
        if (config == default)
        {
            return jsonConfigError(subscriptionRequest);
        }

        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out Config_BackgroundChangedEvent result);
    }

    public void Trigger(string backgroundName)
    {
        if (notInitializedOrNoSubscriptions())
        {
            return;
        }

        // A null name sends nothing, while an empty name is still sent.
        if (backgroundName == default)
        {
            return;
        }

        List<APIBaseMessage<BackgroundChangedEvent>> responses = prepareResponseList();

        foreach (KeyValuePair<string, Config_BackgroundChangedEvent> kvpair in subscribedSessions)
        {
            APIBaseMessage<BackgroundChangedEvent> response = GetBasicResponse<BackgroundChangedEvent>(kvpair.Key);
            response.data = new BackgroundChangedEvent();
            response.data.backgroundName = backgroundName;

            responses.Add(response);
        }

        Dispatch(responses);
    }
}
