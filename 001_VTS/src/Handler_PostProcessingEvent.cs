/*
 * Sends an event when post-processing is switched on or off or its preset changes. The two trigger
 * methods only flag a check. LateUpdate then compares the current state with the last seen one,
 * accumulates which parts changed, and after a short frame countdown sends one event per
 * subscribed session and clears the flags. Without subscribers the last state is still tracked, so
 * a later subscriber is not told about old changes.
 */
using System.Collections.Generic;


public class Handler_PostProcessingEvent : APIEventSingletonMonoBehaviour<Handler_PostProcessingEvent, Config_PostProcessingEvent, PostProcessingEvent>
{
    private const APIEvent handledEventType = APIEvent.PostProcessingEvent;
    private const bool hasConfig = false;

    public PostProcessingUICard PostProcessingUI;
    public PostProcessingController PostProcessingManager;

    /// <summary>
    /// Frames to wait after a change before sending, so several quick changes merge into one event.
    /// </summary>
    private const int TIMER_FRAME_LEN = 3;
    private bool doCheckStateNextFrame = false;

    private bool onStateChanged = false;
    private bool presetChanged = false;
    private bool anyStateChanged = false;


    /// <summary>
    /// Static, so the countdown is shared by every instance; it restarts at 3 after each send.
    /// </summary>
    private static int sendFrameTimer = TIMER_FRAME_LEN;

    public string lastPreset = string.Empty;
    public bool lastOnState = false;

    public void Awake()
    {
        InitializeSingleton(this);
    }

    public override bool InitEventHandler()
    {
        InitForEventType(APIEvent.PostProcessingEvent, hasConfig);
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
        Config_PostProcessingEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config,out Config_PostProcessingEvent oldConfig);
    }

    public void Trigger_PresetChanged()
    {
        // Only schedules a check for the next LateUpdate; several calls in one frame lead to a
        // single comparison.
        doCheckStateNextFrame = true;
    }

    public void Trigger_OnStateChanged()
    {
        doCheckStateNextFrame = true;
    }

    private void checkChange()
    {
        string curPreset = PostProcessingUI.GetCurrentPreset();
        bool curOnState = PostProcessingManager.GetActive();

        // Null or blank presets are normalized to empty so the comparison below works on strings.
        if (curPreset == null || StringHelper.IsNullOrEmptyOrWhitespace(curPreset))
        {
            curPreset = string.Empty;
        }

        if (notInitializedOrNoSubscriptions())
        {
            onStateChanged = false;
            presetChanged = false;
            anyStateChanged = false;

            lastOnState = curOnState;
            lastPreset = curPreset;

            return;
        }

        // Flags are ORed with their earlier values, so a change seen during the countdown is kept
        // until the send clears it.
        onStateChanged = onStateChanged || (!(curOnState == lastOnState));
        presetChanged = presetChanged || (!curPreset.Equals(lastPreset));
        anyStateChanged = anyStateChanged || onStateChanged || presetChanged;

        lastOnState = curOnState;
        lastPreset = curPreset;
    }

    private void LateUpdate()
    {
        if (doCheckStateNextFrame)
        {
            doCheckStateNextFrame = false;
            checkChange();
        }

        if (anyStateChanged)
        {
            // Countdown trace: starting at 3 it becomes 2, then 1, then 0 on the third changed
            // frame, which sends and resets to 3.
            if (sendFrameTimer >= 0)
            {
                sendFrameTimer--;
            }

            if (sendFrameTimer == 0)
            {
                sendFrameTimer = TIMER_FRAME_LEN;
                trigger();
                onStateChanged = false;
                presetChanged = false;
                anyStateChanged = false;
            }
        }
    }

    private void trigger()
    {
        if (notInitializedOrNoSubscriptions())
        {
            return;
        }

        // Trigger event response for all subscribed sessions:
        List<APIBaseMessage<PostProcessingEvent>> responseList = prepareResponseList<PostProcessingEvent>();
        foreach (KeyValuePair<string, Config_PostProcessingEvent> entry in subscribedSessions)
        {
            APIBaseMessage<PostProcessingEvent> toSend = GetBasicResponse<PostProcessingEvent>(entry.Key);

            toSend.data = new PostProcessingEvent();

            toSend.data.onStateChanged = onStateChanged;
            toSend.data.presetChanged = presetChanged;

            // The current values are the last ones read by checkChange, not a fresh query.
            toSend.data.currentOnState = lastOnState;
            toSend.data.currentPreset = lastPreset;

            responseList.Add(toSend);
        }

        // Send everything at once:
        Dispatch(responseList);
    }
}
