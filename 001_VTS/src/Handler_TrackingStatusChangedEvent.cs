/*
 * Reports changes in face and hand tracking to subscribed sessions. Each frame on desktop, Update
 * reads whether a face is found and whether each hand is active, and sends one event when any of
 * the three differs from the previous frame. The previous-frame values are updated every frame,
 * even without subscribers, so a new subscriber gets no event until the next real change. The
 * event carries the current state of all three, not only the one that changed.
 */
using System.Collections.Generic;

public class Handler_TrackingStatusChangedEvent : APIEventSingletonMonoBehaviour<Handler_TrackingStatusChangedEvent, Config_TrackingStatusChangedEvent, TrackingStatusChangedEvent>
{
    private const APIEvent handledEventType = APIEvent.TrackingStatusChangedEvent;
    private const bool hasConfig = false;

    public Executor_FaceFoundRequest FaceFound;
    public HandVisualizer HandFound;

    private bool faceFound_thisFrame = false;
    private bool faceFound_lastFrame = false;
    private bool handLeftFound_thisFrame = false;
    private bool handLeftFound_lastFrame = false;
    private bool handRightFound_thisFrame = false;
    private bool handRightFound_lastFrame = false;

    public void Awake()
    {
        InitializeSingleton(this);
    }

    public override bool InitEventHandler()
    {
       InitForEventType(APIEvent.TrackingStatusChangedEvent, hasConfig);
        
        return true;
    }

    private void Update()
    {
        // On other platforms the state is never read and no event is sent.
        if (!PlatformHelper.IsDesktop)
        {
            //Not supported On Mobile
            return;
        }

        faceFound_thisFrame = FaceFound.GetFaceFound();
        // A hand counts as found only in the Active state; any other state reads as not found.
        handLeftFound_thisFrame = HandFound.LeftHandState == HandTrackingState.Active;
        handRightFound_thisFrame = HandFound.RightHandState == HandTrackingState.Active;

        if (AtLeastOneSessionSubscribed &&
            (faceFound_thisFrame != faceFound_lastFrame ||
            handLeftFound_thisFrame != handLeftFound_lastFrame ||
            handRightFound_thisFrame != handRightFound_lastFrame))
        {
            Trigger(faceFound_thisFrame, handLeftFound_thisFrame, handRightFound_thisFrame);
        }


        // Stored after the check so the next frame compares against this one.
        faceFound_lastFrame = faceFound_thisFrame;
        handLeftFound_lastFrame = handLeftFound_thisFrame;
        handRightFound_lastFrame = handRightFound_thisFrame;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        // Unsubscribe:
        if (!subscriptionRequest.data.subscribe)
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        // Subscribe:
        Config_TrackingStatusChangedEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        // The config carries no options, but a message that fails to parse is still rejected.
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out Config_TrackingStatusChangedEvent oldConfig);
    }

    public void Trigger(bool faceFound, bool leftHandFound, bool rightHandFound)
    {
        if (notInitializedOrNoSubscriptions())
        {
            return;
        }

        // Trigger event response for all subscribed sessions:
        List<APIBaseMessage<TrackingStatusChangedEvent>> responseList = prepareResponseList<TrackingStatusChangedEvent>();
        foreach (KeyValuePair<string, Config_TrackingStatusChangedEvent> entry in subscribedSessions)
        {
            APIBaseMessage<TrackingStatusChangedEvent> toSend = GetBasicResponse<TrackingStatusChangedEvent>(entry.Key);

            toSend.data = new TrackingStatusChangedEvent();
            // Every session gets the same values, since the config has no per-session options.
            toSend.data.faceFound = faceFound;
            toSend.data.leftHandFound = leftHandFound;
            toSend.data.rightHandFound = rightHandFound;

            responseList.Add(toSend);
        }

        // Send everything at once:
        Dispatch(responseList);
    }
}
