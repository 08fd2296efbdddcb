/*
 * Routes API event subscriptions from plugin sessions to one handler per APIEvent, and tracks
 * whether events should be sent at all. Awake registers the singleton and caches the instance that
 * the static updateReadyState writes to. On desktop only, Start finds IAPIEventHandler components
 * among the children, initializes each one, keys them by event type and logs any event type left
 * without a handler. Subscribe and unsubscribe requests pass through ManageSubscription to the
 * matching handler. SessionsUpdated rebuilds the distinct session list, and together with
 * SetAPIState it feeds updateReadyState, which combines platform, API state and subscriber count
 * into the active flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Class that controls which plugins are signed up to what events and that also controls
// which events are sent by APIEventHandler classes.
public class APIEventController : SingletonMonoBehaviour<APIEventController>
{
    [SerializeField]
    private bool eventsActive = default;
    /// <summary>
    /// Filled in Start from the child handlers, keyed by HandledEventType; every lookup below needs
    /// Start to have run on a desktop platform first.
    /// </summary>
    private Dictionary<APIEvent, IAPIEventHandler> eventHandlers;

    [SerializeField]
    private List<string> sessionIDs = new List<string>();
    [SerializeField]
    private int sessionIDCount = default;

    /// <summary>
    /// Static inputs to updateReadyState: events count as active only when the platform is desktop,
    /// the API is on and at least one session is subscribed.
    /// </summary>
    private static bool atLeastOneEventActive = false;
    [SerializeField]
    private static readonly Array eventTypeList = Enum.GetValues(typeof(APIEvent));

    /// <summary>
    /// Set in Awake so that the static updateReadyState can write the instance field eventsActive,
    /// which means Awake must run before SetAPIState or SessionsUpdated.
    /// </summary>
    private static APIEventController cachedInstance;
    private static bool apiOn = false;
    private static bool _eventsActive = false;

    public void Awake()
    {
        InitializeSingleton(this);

        cachedInstance = this;
    }

    public void Start()
    {
        if (!PlatformHelper.IsDesktop)
        {
            VTubeStudioAPI.APIDebug("API event handlers will not be initialized because this platform is not supported by the API.", false);
            return;
        }

        // Search for all event handler classes under this GameObject (as they should be children)
        List<IAPIEventHandler> allHandlers = GetComponentsInChildren<MonoBehaviour>().OfType<IAPIEventHandler>().ToList();

        // Initialize all the event handlers
        bool allInitialized = true;
        foreach (IAPIEventHandler eventHandler in allHandlers)
        {
            if (!eventHandler.InitEventHandler())
            {
                allInitialized = false;
                VTubeStudioAPI.APIDebugError($"Event handler \"{eventHandler.HandledEventType()}\" failed to initialize.");
            }
        }

        if (allInitialized)
        {
            VTubeStudioAPI.APIDebug($"Successfully initialized all {allHandlers.Count} API event handlers.", false);
        }

        // ToDictionary throws if two handlers report the same event type, so each child handler
        // must own a distinct APIEvent.
        eventHandlers = allHandlers.ToDictionary(handler => handler.HandledEventType(), handler => handler);

        // Double check that all of the espected event handlers were set up
        foreach (APIEvent apiEvent in eventTypeList)
        {
            if (!eventHandlers.TryGetValue(apiEvent, out IAPIEventHandler _))
            {
                VTubeStudioAPI.APIDebugError($"Event type \"{apiEvent}\" does not have an event handler set up.");
            }
        }
    }

    public static APIEvent? GetEventByName(string eventName)
    {
        // Parsing trims the name and ignores case, so " hotkeytriggeredevent " gives
        // APIEvent.HotkeyTriggeredEvent; a null or unknown name returns null.
        if (eventName != default && Enum.TryParse(eventName.Trim(), true, out APIEvent val))
        {
            return val;
        }
        return default;
    }

    public bool HasSubscriptionsForEvent(APIEvent eventType)
    {
        // Returns false without consulting any handler while no session is subscribed anywhere or
        // the API is off.
        if (eventsActive == false)
        {
            return false;
        }

        return eventHandlers[eventType].HasSubscribedSessions();
    }

    public List<APIEvent> GetSubscribedEventsForPluginSession(string pluginSessionID)
    {
        List<APIEvent> subscribedEvents = new List<APIEvent>();
        if (pluginSessionID != default)
        {
            // The ID is trimmed and lowercased before each handler is asked, so " ABC " and "abc"
            // find the same subscriptions.
            pluginSessionID = StringHelper.TrimAndLower(pluginSessionID);

            foreach (IAPIEventHandler eventHandler in eventHandlers.Values)
            {
                if (eventHandler.IsSessionSubscribed(pluginSessionID))
                {
                    subscribedEvents.Add(eventHandler.HandledEventType());
                }
            }
        }

        return subscribedEvents;
    }

    public APIEventSubscriptionResult ManageSubscription(APIEvent eventType, APIEventSubscriptionAction action, string sessionID, APIBaseMessage<EventSubscriptionRequest> request, bool log = true)
    {
        if (sessionID == default)
        {
            VTubeStudioAPI.APIDebugError("Tried to subscribe/unsubscribe an event without a session ID.");
            return APIEventSubscriptionResult.Error;
        }

        IAPIEventHandler eventHandler = eventHandlers[eventType];
        APIEventSubscriptionResult result = APIEventSubscriptionResult.Error;
        // Remove uses the sessionID argument, while Add hands the whole request to the handler,
        // which takes the session from request.websocketSessionID; any other action leaves the
        // result as Error.
        if (action == APIEventSubscriptionAction.Remove)
        {
            result = eventHandler.RemoveSubscription(sessionID);
        }
        else if (action == APIEventSubscriptionAction.Add)
        {
            result = eventHandler.SubscriptionUpdate(request);
        }

        if (log)
        {
            VTubeStudioAPI.APIDebug($"Plugin session {sessionID} tried to {(action == APIEventSubscriptionAction.Add ? "add subscription for event" : "remove subscription for event")} {eventType}. Result: {result}.", false);
        }

        return result;
    }

    public APIEventSubscriptionResult RemoveAllSubscriptionsForPluginSession(string sessionID, bool log = true)
    {
        if (sessionID != default)
        {
            VTubeStudioAPI.APIDebug($"Removing all event subscriptions for plugin session ID \"{sessionID}\" .", false);
            foreach (KeyValuePair<APIEvent, IAPIEventHandler> keyValuePair in eventHandlers)
            {
                // Only events the session is subscribed to are touched. The return value is always
                // Removed, and the per-event results are discarded.
                if (keyValuePair.Value.IsSessionSubscribed(sessionID))
                {
                    ManageSubscription(keyValuePair.Key, APIEventSubscriptionAction.Remove, sessionID, default, log);
                }
            }
        }

        return APIEventSubscriptionResult.Removed;
    }

    public void APISessionConnectedDisconnected(string sessionID, APISessionEvent connectionEvent)
    {
        // Only Closed events act, and only for IDs in sessionIDs, so this depends on
        // SessionsUpdated having refreshed that list.
        if (sessionID != default && connectionEvent == APISessionEvent.Closed && sessionIDs.Contains(sessionID))
        {
            VTubeStudioAPI.APIDebug($"Plugin session ID \"{sessionID}\" was closed so plugin was unsubscribed from all events.", false);
            RemoveAllSubscriptionsForPluginSession(sessionID, false);
        }
    }

    private static void updateReadyState()
    {
        // Example: on desktop, with the API on and one subscribed session, this is true; when
        // SessionsUpdated counts zero sessions it becomes false.
        _eventsActive = PlatformHelper.IsDesktop && apiOn && atLeastOneEventActive;

        cachedInstance.eventsActive = _eventsActive;
    }

    public static bool HasActiveEvents()
    {
        return _eventsActive;
    }

    public void SetAPIState(APIState neAPIOnState)
    {
        apiOn = neAPIOnState == APIState.On;
        updateReadyState();
    }

    public void SessionsUpdated()
    {
        // Example: handlers holding {a, b} and {b} give [a, b, b], which Distinct reduces to [a,
        // b] with a count of 2.
        sessionIDs.Clear();
        foreach (IAPIEventHandler eventHandler in eventHandlers.Values)
        {
            sessionIDs.AddRange(eventHandler.GetSubscribedSessionIDs());
        }
        sessionIDs = sessionIDs.Distinct().ToList();

        sessionIDCount = sessionIDs.Count();

        atLeastOneEventActive = sessionIDCount > 0;
        updateReadyState();
    }
}
