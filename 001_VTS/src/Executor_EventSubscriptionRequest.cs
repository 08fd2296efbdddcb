using System.Collections.Generic;
using UnityEngine;

// Executor for "EventSubscriptionRequest"
public class Executor_EventSubscriptionRequest : IAPIRequestExecutor<EventSubscriptionRequest>
{
    // Actual execution code
    protected override void ExecuteInternal(APIBaseMessage<EventSubscriptionRequest> payload)
    {
        // Check if this plugin wants to subscribe or unsubscribe from an event
        bool hasEventProvided = payload.data != null && payload.data.eventName != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.eventName);
        // A request with no data counts as a subscribe and then fails the event check below.
        bool subscribeByDefault = payload.data == null || (payload.data != null && payload.data.subscribe);
        // Unsubscribing without an event name removes all of this session's subscriptions.
        bool unsubscribeFromAllEvents = !subscribeByDefault && !hasEventProvided;

        // Subscribe action cannot be taken if no event was provided.
        // If plugin wants to unsubscribe without specifying an event type, we can still IMMEDIATELY unsubscribe from all of them in one go!
        if (subscribeByDefault && !hasEventProvided)
        {
            VTubeStudioAPI.APIDebug("Plugin \"" + payload.sessionAuthInfo.pluginName + "\" tried to subscribe to an event but did not provide a type.");
            VTubeStudioAPI.SendError(payload, ErrorID.EventSubscriptionRequestEventTypeUnknown, "Please provide an API event type when subscribing.");
            return;
        }

        // Check event type in request
        APIEvent requestedEventType = APIEvent.ModelLoadedEvent;
        // Only runs when an event name was given; if eventName were null, the unsubscribe-all
        // branch would skip the result.
        APIEvent? requestedEventTypeRaw = APIEventController.GetEventByName(payload.data.eventName);
        if (!unsubscribeFromAllEvents)
        {
            // Unknown event type
            if (!requestedEventTypeRaw.HasValue)
            {
                VTubeStudioAPI.APIDebug("Plugin \"" + payload.sessionAuthInfo.pluginName + "\" tried to subscribe to or unsubscribe from unknown API event type.");
                VTubeStudioAPI.SendError(payload, ErrorID.EventSubscriptionRequestEventTypeUnknown, "Unknown API event type: " + payload.data.eventName);
                return;
            }

            // Managed to convert name from string to enum
            requestedEventType = requestedEventTypeRaw.Value;
        }

        // Return action code
        APIEventSubscriptionAction action = subscribeByDefault ? APIEventSubscriptionAction.Add : APIEventSubscriptionAction.Remove;

        // Manage subscription
        APIEventSubscriptionResult result;
        if (unsubscribeFromAllEvents)
        {
            // Request to unsubscribe from all active events for this plugin session
            result = eventController.RemoveAllSubscriptionsForPluginSession(payload.sessionAuthInfo.sessionID);
        }
        else
        {
            // Normal subscribe/unsubscribe of one event type
            result = eventController.ManageSubscription(requestedEventType, action, payload.websocketSessionID, payload);
        }
        if (result == APIEventSubscriptionResult.Error) return; // error is already sent to the client

        // Create response
        List<APIEvent> allActiveSubscriptionsForThisCurrentPluginSession = eventController.GetSubscribedEventsForPluginSession(payload.sessionAuthInfo.sessionID);
        int subscribedEventCount = allActiveSubscriptionsForThisCurrentPluginSession.Count;
        APIBaseMessage<EventSubscriptionResponse> r = VTubeStudioAPI.GetBasicResponse<EventSubscriptionResponse>(payload.websocketSessionID, payload.requestID, "EventSubscriptionResponse");
        r.data = new EventSubscriptionResponse();
        r.data.subscribedEventCount = subscribedEventCount;
        r.data.subscribedEvents = new string[subscribedEventCount];
        for (int i = 0; i < subscribedEventCount; i++)
        {
            r.data.subscribedEvents[i] = allActiveSubscriptionsForThisCurrentPluginSession[i].ToString();
        }

        // Send response
        VTubeStudioAPI.sendToSession(r);
    }


    // This function makes sure important variables are set when the object is loaded
    APIEventController eventController;
    protected override bool InitializeInternal()
    {
        // Get loader
        eventController = SingletonMonoBehaviour<APIEventController>.Instance();

        // Check if everything is initialized properly
        return eventController != null;
    }

    // Return unique API string
    protected override string GetExecutorRequestName()
    {
        return "EventSubscriptionRequest";
    }
}
