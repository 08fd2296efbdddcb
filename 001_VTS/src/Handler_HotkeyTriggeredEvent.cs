/*
 * Publishes hotkey trigger events to plugin sessions, with a filter for each session.
 * SubscriptionUpdate checks the requested onlyForAction against HotkeyAction and stores either the
 * enum's own name or an empty string, so that Trigger can use a plain case-insensitive comparison;
 * an unknown name sends an error and adds no subscription. Trigger skips sessions whose action
 * filter does not match and sessions that opted out of API-triggered hotkeys, then dispatches one
 * message to each remaining session.
 */
using System;
using System.Collections.Generic;

public class Handler_HotkeyTriggeredEvent : APIEventSingletonMonoBehaviour<Handler_HotkeyTriggeredEvent, Config_HotkeyTriggeredEvent, HotkeyTriggeredEvent>
{
    private const APIEvent handledEventType = APIEvent.HotkeyTriggeredEvent;
    private const bool hasConfig = true;


    public void Awake()
    {
        InitializeSingleton(this);
    }

    public override bool InitEventHandler()
    {
        InitForEventType(APIEvent.HotkeyTriggeredEvent, hasConfig);
        return true;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe)
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        Config_HotkeyTriggeredEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == default)
        {
            return jsonConfigError(subscriptionRequest);
        }

        // A null value becomes empty, so that TrimAndLower and the emptiness check always receive
        // a string.
        string onlyForActionString = config.onlyForAction ?? string.Empty;
        onlyForActionString = StringHelper.TrimAndLower(onlyForActionString);

        if (!StringHelper.IsNullOrEmptyOrWhitespace(onlyForActionString))
        {
            // Parsing ignores case and the stored value is the enum member's name, so any casing
            // is rewritten to one form. A numeric string also parses and is stored through
            // ToString.
            if (Enum.TryParse(onlyForActionString, true, out HotkeyAction onlyForAction))
            {
                config.onlyForAction = onlyForAction.ToString();
            }
            else
            {
                VTubeStudioAPI.SendError(subscriptionRequest, ErrorID.Event_HotkeyTriggeredEvent_HotkeyActionInvalid, "The provided hotkey action invalid: " + onlyForActionString);
                return APIEventSubscriptionResult.Error;
            }
        }
        else
        {
            config.onlyForAction = string.Empty;
        }

        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out Config_HotkeyTriggeredEvent result);
    }

    public void Trigger(HotkeyEntry hotkeyEntry, string modelID, string modelName, bool fromAPI, bool isLive2DItem)
    {
        if (notInitializedOrNoSubscriptions())
        {
            return;
        }

        List<APIBaseMessage<HotkeyTriggeredEvent>> responses = prepareResponseList();

        foreach (var kvPair in subscribedSessions)
        {
            var config = kvPair.Value;

            // An empty filter matches every action; otherwise it is compared with
            // hotkeyEntry.Action, ignoring case.
            if (config.onlyForAction != default && !StringHelper.IsNullOrEmptyOrWhitespace(config.onlyForAction))
            {
                if (!config.onlyForAction.Equals(hotkeyEntry.Action, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
            }

            // Sessions that set ignoreHotkeysTriggeredByAPI receive nothing for hotkeys fired
            // through the API.
            if (config.ignoreHotkeysTriggeredByAPI && fromAPI)
            {
                continue;
            }

            APIBaseMessage<HotkeyTriggeredEvent> response = GetBasicResponse<HotkeyTriggeredEvent>(kvPair.Key);
            response.data = new HotkeyTriggeredEvent();
            response.data.hotkeyID = hotkeyEntry.HotkeyID;
            response.data.hotkeyName = hotkeyEntry.Name;
            // The reported action comes from hotkeyEntry.Hotkey.Action, while the filter above
            // compares against hotkeyEntry.Action.
            response.data.hotkeyAction = hotkeyEntry.Hotkey.Action.ToString();
            response.data.hotkeyFile = StringHelper.ReturnStringOrGetEmptyStringIfNullOrWhitespace(hotkeyEntry.File, true);
            response.data.modelID = StringHelper.ReturnStringOrGetEmptyStringIfNullOrWhitespace(modelID, true);
            response.data.modelName = StringHelper.ReturnStringOrGetEmptyStringIfNullOrWhitespace(modelName, true);
            response.data.hotkeyTriggeredByAPI = fromAPI;
            response.data.isLive2DItem = isLive2DItem;

            responses.Add(response);
        }

        Dispatch(responses);
    }
}
