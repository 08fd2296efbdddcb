/*
 * Throttles plugin hotkey triggers into the HotkeyManager. ExecuteInternal only queues the
 * request, holding up to 32 waiting entries, and sends nothing back unless the queue is full.
 * Update takes one queued request every fifth frame, resolves an optional Live2D item by instance
 * ID, wraps the data in an APITriggeredHotkeyEvent and schedules it with the manager. The manager
 * later calls HotkeyExecutionFinished, which sends the success reply or a matching error using the
 * session and request IDs carried in the event.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Request executor for hotkey trigger requests.
/// Note: Incoming requests are queued and handed to the <see cref="HotkeyManager"/> one at a time,
/// every few frames. This does not mean that the request will be executed right away!
/// The <see cref="HotkeyManager"/> will need to wait for the right time to actually execute the hotkey.
/// </summary>
public class Executor_HotkeyTriggerRequest : IAPIRequestExecutor<HotkeyTriggerRequest>
{ 
    private HotkeyManager hotkeyManager;
    private Live2DItemManager live2DItemManager;
    /// <summary>
    /// Filled by ExecuteInternal and drained by Update in arrival order, so triggers are handed
    /// over in the order plugins sent them.
    /// </summary>
    private Queue<APIBaseMessage<HotkeyTriggerRequest>> hotkeyTriggerQueue = new Queue<APIBaseMessage<HotkeyTriggerRequest>>();
    /// <summary>
    /// With 5 frames per hotkey, a game running at 60 frames per second hands over at most 12
    /// triggers per second.
    /// </summary>
    private const int FRAMES_BETWEET_HOTKEYS = 5;
    /// <summary>
    /// Maximum number of waiting requests; a 33rd pending trigger is rejected with an error.
    /// </summary>
    private const int HOTKEY_QUEUE_SIZE = 32;
    /// <summary>
    /// Counts frames since updating began; only its remainder modulo FRAMES_BETWEET_HOTKEYS is
    /// used.
    /// </summary>
    private long frameCounter;

    #region Execution

    /// <summary>
    /// Sends nothing when the request is queued; the plugin's reply is produced later by
    /// HotkeyExecutionFinished.
    /// </summary>
    protected override void ExecuteInternal(APIBaseMessage<HotkeyTriggerRequest> payload)
    {
        // Check the queue first :)
        if(hotkeyTriggerQueue.Count < HOTKEY_QUEUE_SIZE)
        {
            hotkeyTriggerQueue.Enqueue(payload);
        }
        else
        {
            // Don't add and just error out
            VTubeStudioAPI.SendError(payload, ErrorID.HotkeyQueueFull, "Hotkey queue is full: " + HOTKEY_QUEUE_SIZE +" (limit) hotkeys are currently waiting for execution. Send them slower.");
        }
        
    }

    private void Update()
    {
        frameCounter++;
        // Dequeues on frames 5, 10, 15 and so on, taking at most one request per such frame
        // however many are waiting.
        if (frameCounter % FRAMES_BETWEET_HOTKEYS == 0 && hotkeyTriggerQueue.Count > 0)
        {
            APIBaseMessage<HotkeyTriggerRequest> payload = hotkeyTriggerQueue.Dequeue();

            // Setup
            string hotkeyNameOrIdPassedFromAPIRequest = payload.data != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.hotkeyID) ? payload.data.hotkeyID : string.Empty;

            // Get the item if needed
            SceneItem itemIfSpecified = null;
            // An item is targeted whenever a non-blank instance ID was sent, whether or not the
            // lookup below finds the item.
            bool speciesItemTrigger = payload.data != null && payload.data.itemInstanceID != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.itemInstanceID);

            // The lookup runs only when an ID was sent, because && skips it otherwise.
            bool itemInstanceIDIsAValidLive2DItem = speciesItemTrigger && live2DItemManager.TryGetItemWithInstanceID(payload.data.itemInstanceID, out itemIfSpecified);

            // Create event
            APITriggeredHotkeyEvent triggerEvent = new APITriggeredHotkeyEvent();
            triggerEvent.hotkeyID = hotkeyNameOrIdPassedFromAPIRequest;
            // A fresh GUID per trigger gives each scheduled execution its own ID, separate from
            // the plugin's requestID.
            triggerEvent.hotkeyExecutionID = System.Guid.NewGuid().ToString();
            // requestID and websocketSessionID travel with the event so the later reply reaches
            // the right session and request.
            triggerEvent.requestID = payload.requestID;
            triggerEvent.websocketSessionID = payload.websocketSessionID;
            triggerEvent.forItem = speciesItemTrigger;
            // forItem can be true while item is null when the ID matched no scene item; the
            // manager receives both values.
            triggerEvent.item = itemInstanceIDIsAValidLive2DItem ? itemIfSpecified : null;

            // Tell manager
            VTubeStudioAPI.APIDebug($"Plugin is trying to trigger hotkey with ID or name \"{hotkeyNameOrIdPassedFromAPIRequest}\".");
            hotkeyManager.ScheduleForExecution(triggerEvent);
        }
    }

    /// <summary>
    /// Called by hotkey manager once hotkey execution has finished
    /// </summary>
    public void HotkeyExecutionFinished(APITriggeredHotkeyEvent apiScheduledHotkeyEvent, HotkeyEntry hotkeyEntry, HotkeyManager.HotkeyEventExecutionResult executionResult, bool fromAPI)
    {
        // Only send responses for hotkeys that were triggered via the API
        if (fromAPI)
        {
            // The reply is built from IDs stored in the event, since the original payload is no
            // longer held after dequeuing.
            APIBaseMessage<HotkeyTriggerResponse> response = VTubeStudioAPI.GetBasicResponse<HotkeyTriggerResponse>(apiScheduledHotkeyEvent.websocketSessionID, apiScheduledHotkeyEvent.requestID, nameof(HotkeyTriggerResponse));

            // Success
            if (executionResult == HotkeyManager.HotkeyEventExecutionResult.OK)
            {
                response.data = new HotkeyTriggerResponse();
                // The success reply echoes the hotkey ID or name exactly as the plugin sent it.
                response.data.hotkeyID = apiScheduledHotkeyEvent.hotkeyID;
                VTubeStudioAPI.sendToSession(response);
            }
            // Failure
            else
            {
                // Each failure result maps to its own error ID and message, and the method returns
                // right after sending it.
                switch (executionResult)
                {
                    case HotkeyManager.HotkeyEventExecutionResult.FailedNoModelLoaded:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyExecutionFailedBecauseNoModelLoaded, "Hotkey execution failed because no model is loaded.");
                        return;
                    case HotkeyManager.HotkeyEventExecutionResult.FailedHotkeyIDNotFound:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyIDNotFoundInModel, "Hotkey execution failed because hotkey ID or name was not found in model.");
                        return;
                    case HotkeyManager.HotkeyEventExecutionResult.FailedCooldownNotOver:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyCooldownNotOver, "Cannot trigger this hotkey right now because it has a 5 frame cooldown.");
                        return;
                    case HotkeyManager.HotkeyEventExecutionResult.ExecutedButHotkeyInvalid:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyIDFoundButHotkeyDataInvalid, "Hotkey found but the hotkey has some invalid data. Is it set up correctly? In the case of expressions, animations or backgrounds, this is usually because the referenced file is missing.");
                        return;
                    case HotkeyManager.HotkeyEventExecutionResult.ExecutedButBadState:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyExecutionFailedBecauseBadState, "Hotkey found but failed to execute because of the current application state. This can for example happen when trying to load a model while the user has certain config windows open.");
                        return;
                    case HotkeyManager.HotkeyEventExecutionResult.FailedLive2DItemNotFound:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyExecutionFailedBecauseLive2DItemNotFound, "The Live2D item with the given instance ID was not found in the current scene.");
                        return;
                    case HotkeyManager.HotkeyEventExecutionResult.FailedLive2DItemDoeNotSupportHotkeyType:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyExecutionFailedBecauseLive2DItemsDoNotSupportThisHotkeyType, "The hotkey you requested to be executed is of a type that Live2D items do not support.");
                        return;
                    case HotkeyManager.HotkeyEventExecutionResult.FailedReasonUnknown:
                        VTubeStudioAPI.SendError(response, ErrorID.HotkeyUnknownExecutionFailure, "Hotkey execution failed. Reason unknown.");
                        return;
                }
            }
        }
    }

    /// <summary>
    /// Initialization succeeds only when a HotkeyManager is found; the Live2DItemManager is used
    /// only for item-targeted triggers.
    /// </summary>
    protected override bool InitializeInternal()
    {
        hotkeyManager = GameObject.FindFirstObjectByType<HotkeyManager>();
        live2DItemManager = GameObject.FindFirstObjectByType<Live2DItemManager>();
        return hotkeyManager != null;
    }

    protected override string GetExecutorRequestName()
    {
        return nameof(HotkeyTriggerRequest);
    }

    #endregion
}
