/*
 * Test event that fires once a second after initialization, sending each subscribed session a
 * counter and the message it supplied when subscribing. Subscription rejects messages longer than
 * 32 characters; otherwise the config is added or replaced for the session.
 */
using System.Collections.Generic;

public class Handler_TestEvent : APIEventSingletonMonoBehaviour<Handler_TestEvent, Config_TestEvent, TestEvent>
{
    private const APIEvent handledEventType = APIEvent.TestEvent;
    private const bool hasConfig = true;
    private const int MAX_TEST_MGS_LEN = 32;

    public void Awake()
    {
        InitializeSingleton(this);
    }

    /// <summary>
    /// Static and incremented on every tick even without subscribers, so clients see a running
    /// count rather than one starting at their subscription.
    /// </summary>
    private static int counterValue = 0;

    public override bool InitEventHandler()
    {
        InitForEventType(APIEvent.TestEvent, hasConfig);

        // Starts after one second and repeats every second for the life of the component,
        // independent of subscriptions.
        InvokeRepeating("trigger", 1, 1);

        return true;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        // Unsubscribe:
        if (!subscriptionRequest.data.subscribe)
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        // Subscribe:
        Config_TestEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        // Config error handling
        if(config.testMessageForEvent != null && config.testMessageForEvent.Length >  MAX_TEST_MGS_LEN)
        {
            VTubeStudioAPI.SendError<EventSubscriptionRequest>(subscriptionRequest, ErrorID.Event_ModelLoadedEvent_ModelIDInvalid, $"The test message is too long. Must be {MAX_TEST_MGS_LEN} characters or shorter.");
            return APIEventSubscriptionResult.Error;
        }

        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out Config_TestEvent oldConfig);
    }

    private void trigger()
    {
        counterValue++;

        if (notInitializedOrNoSubscriptions())
        {
            return;
        }

        // Trigger event response for all subscribed sessions:
        List<APIBaseMessage<TestEvent>> responseList = prepareResponseList<TestEvent>();
        foreach (KeyValuePair<string, Config_TestEvent> sub in subscribedSessions)
        {
            Config_TestEvent currentConfig = sub.Value;
            APIBaseMessage<TestEvent> toSend = GetBasicResponse<TestEvent>(sub.Key);

            toSend.data = new TestEvent();
            toSend.data.counter = counterValue;
            // Each session gets back its own config's message, so messages differ per session
            // while the counter is shared.
            toSend.data.yourTestMessage = currentConfig.testMessageForEvent;

            responseList.Add(toSend);
        }

        // Send everything at once:
        Dispatch(responseList);
    }
}
