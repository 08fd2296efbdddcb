using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Message sent to subscribers; the three flags are read fresh from the editor controller on every
/// trigger, not cached here.
/// </summary>
[System.Serializable]
public class Live2DCubismEditorConnectedEvent : IAPIMessage
{
    public bool tryingToConnect;
    public bool connected;
    public bool shouldSendParameters;
}

/// <summary>
/// WebSocket API handler for the "Live2DCubismEditorConnectedEvent" event.
/// </summary>
public class Handler_Live2DCubismEditorConnectedEvent : APIEventSingletonMonoBehaviour<Handler_Live2DCubismEditorConnectedEvent, Config_Live2DCubismEditorConnectedEvent, Live2DCubismEditorConnectedEvent>
{
    private const APIEvent handledEventType = APIEvent.Live2DCubismEditorConnectedEvent;
    private const bool hasConfig = false;

    #region Public variables -> Set in Editor
    public Live2DEditorAPIController Live2DEditorAPI;
    #endregion

    #region Private Variables
    /// <summary>
    /// Last connected state seen, so repeated reports of the same state do not send duplicate
    /// events.
    /// </summary>
    private bool fullyConnectedState;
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

    /// <summary>
    /// The editor event takes no config, but a config that fails to deserialize still rejects the
    /// subscription.
    /// </summary>
    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe) // Unsubscribe request
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        //Check if config exists
        Config_Live2DCubismEditorConnectedEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        //Subscribe only if not already subscribed. Then trigger event once now to let VTS know about the latest data.
        APIEventSubscriptionResult subscribed = addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out _);


        // Trigger with delay because of this error:
        // Live2DEditorAPI: Received so few Port bytes while handshaking the connection
        this.Invoke(nameof(initialEvents), 0.2f);


        return subscribed;
    }

    // Have an extra delayed trigger whenever a new connection gets established.
    // Because sometimes the initial one fails.
    private void initialEvents()
    {
        // First event, only let newly subscribed sessions know about the last event.
        // This way we don't spam all sessions every time a new session is subscribing.
        trigger(true);
    }

    // called by Live2DEditorAPIController
    public void ConnectedStateChanged(bool newConnectedState)
    {
        // Only a real change of state notifies subscribers; the same value reported twice sends
        // nothing.
        if (newConnectedState != fullyConnectedState)
        {
            fullyConnectedState = newConnectedState;

            if (AtLeastOneSessionSubscribed)
            {
                trigger(false);
            }
        }
    }

    // called by Live2DEditorAPIController
    public void ConfigChanged()
    {
        if (AtLeastOneSessionSubscribed)
        {
            trigger(false);
        }
    }


    /// <summary>
    /// With onlyForNewlySubscribed true, each session gets at most one initial event, tracked by
    /// HadInitialEventSent on its config.
    /// </summary>
    private void trigger(bool onlyForNewlySubscribed)
    {
        if (notInitializedOrNoSubscriptions()) return;


        List<APIBaseMessage<Live2DCubismEditorConnectedEvent>> responses = prepareResponseList();

        foreach (KeyValuePair<string, Config_Live2DCubismEditorConnectedEvent> session in subscribedSessions)
        {
            APIBaseMessage<Live2DCubismEditorConnectedEvent> individualResponse = GetBasicResponse<Live2DCubismEditorConnectedEvent>(session.Key);
            var config = session.Value;


            // First event, only let newly subscribed sessions know about the last event.
            // This way we don't spam all sessions every time a new session is subscribing.
            if (onlyForNewlySubscribed)
            {
                // Set before the response is built, so a session is marked as served even though
                // the send happens later in Dispatch.
                if (config.HadInitialEventSent) continue;
                config.HadInitialEventSent = true;
            }


            individualResponse.data = new Live2DCubismEditorConnectedEvent();

            // Save current parameter config state
            individualResponse.data.tryingToConnect = Live2DEditorAPI.APIEvents_IsConnecting();
            individualResponse.data.connected = Live2DEditorAPI.APIEvents_IsConnected();
            individualResponse.data.shouldSendParameters = Live2DEditorAPI.APIEvents_ShouldSendParameters();

            responses.Add(individualResponse);
        }

        Dispatch(responses);
    }


}
