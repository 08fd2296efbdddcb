using System.Collections.Generic;

/// <summary>
/// Represents a handler for custom logic for one API event type.
/// 
/// In order to implement and register an API handler:
/// 1. Add the new event in <see cref="APIEvent"/>.
/// 2. Implement this interface for the new handler. Take note of the classes it derives from.
/// 3. Register a new instance of the handler in the event system.
/// </summary>
public interface IAPIEventHandler
{
    /// <summary>
    /// Optional method used to initialise an API handler.
    /// </summary>
    /// <returns>Succcess has been made. Typically only return false if coroutine start has failed.</returns>
    bool InitEventHandler();

    /// <summary>
    /// Returns the handled event type.
    /// </summary>
    APIEvent HandledEventType();

    /// <summary>
    /// Whether subscriptions exist.
    /// </summary>
    bool HasSubscribedSessions();

    /// <summary>
    /// Whether the given session ID is subscribed.
    /// </summary>
    bool IsSessionSubscribed(string sessionID);

    /// <summary>
    /// Performs subscribe, unsubscribe or optional update action.
    /// </summary>
    /// <param name="subscriptionRequest">Incoming request.</param>
    /// <returns>Status.</returns>
    APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest);

    /// <summary>
    /// Remove subscription for session.
    /// </summary>
    /// <param name="sessionID">Session ID for the subscription.</param>
    /// <returns>Status.</returns>
    APIEventSubscriptionResult RemoveSubscription(string sessionID);

    /// <summary>
    /// Get all session IDs that are subscribed.
    /// </summary>
    List<string> GetSubscribedSessionIDs();
}
