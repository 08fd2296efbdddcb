/*
 * Sends the main model's position, size and rotation to subscribed sessions whenever they change.
 * On desktop, Update reads the world-space position each frame; when it differs from the previous
 * frame, Update converts it into API units, stores them in fields and calls Trigger, which copies
 * those fields into one message per session. A new subscription resets previousPosition, so the
 * next Update compares against a freshly constructed position rather than the last one seen.
 * Nothing is sent when there is no main model.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModelMovedEvent : IAPIMessage
{
    public string modelID;
    public string modelName;
    public CurrentModelResponse.ModelPosition modelPosition;
}

public class Config_ModelMovedEvent : IAPIEventConfig
{
}

/// <summary>
/// WebSocket API handler for the "ModelMovedEvent" event.
/// </summary>
public class Handler_ModelMovedEvent : APIEventSingletonMonoBehaviour<Handler_ModelMovedEvent, Config_ModelMovedEvent, ModelMovedEvent>
{
    private const APIEvent handledEventType = APIEvent.ModelMovedEvent;
    private const bool hasConfig = false;

    #region Private variables
    /// <summary>
    /// The last converted values, kept until the next detected change; a direct call to Trigger
    /// reuses them as they are.
    /// </summary>
    private float modelX;
    private float modelY;
    private float modelSize;
    private float modelRotation;

    private ModelPosition previousPosition = new ModelPosition();
    #endregion

    #region Public variables -> Set in Editor
    public TransformController ModelTransform;
    public Camera cam;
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

    private void Update()
    {
        if (!PlatformHelper.IsDesktop) return;

        if (AtLeastOneSessionSubscribed)
        {
            ModelPosition currentPosition = ModelTransform.GetCurrentModelPositionWorldSpace();

            if (currentPosition.DifferentFrom(previousPosition))
            {
                // Position
                Vector3 screenPoint = cam.WorldToViewportPoint(new Vector3(currentPosition.X, currentPosition.Y, 0));
                // Maps the viewport range 0 to 1 onto -1 to 1. Example: viewport x 0.75 gives
                // (0.75-0.5)*2 = 0.5. The result is not clamped, so a model off screen yields
                // values outside that range.
                screenPoint.x = (screenPoint.x - 0.5f) * 2;
                screenPoint.y = (screenPoint.y - 0.5f) * 2;

                modelX = screenPoint.x;
                modelY = screenPoint.y;

                // Size
                modelSize = currentPosition.Z.MapAndClamp(ModelTransform.ScaleLimit.Min, ModelTransform.ScaleLimit.Max, Executor_MoveModelRequest.sizeLimit.Min, Executor_MoveModelRequest.sizeLimit.Max);

                // Rotation
                modelRotation = -currentPosition.Rotation + 360;


                Trigger();
            }

            // Updated every frame while subscribed, so each comparison is against the immediately
            // preceding frame.
            previousPosition = currentPosition;
        }
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe) // Unsubscribe request
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        //Check if config exists
        Config_ModelMovedEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }


        // Set initial position
        previousPosition = new ModelPosition();

        //Subscribe only if not already subscribed
        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out _);
    }

    public void Trigger()
    {
        if (notInitializedOrNoSubscriptions()) return;

        //Prepare response to subscribed sessions
        List<APIBaseMessage<ModelMovedEvent>> responses = prepareResponseList();


        VTubeStudioModel vtsModel = VTubeStudioModelLoader.GetMainModel();
        // Without a main model, nothing is sent even though a change was detected.
        if (vtsModel == null) return;


        foreach (KeyValuePair<string, Config_ModelMovedEvent> session in subscribedSessions)
        {
            APIBaseMessage<ModelMovedEvent> individualResponse = GetBasicResponse<ModelMovedEvent>(session.Key);
            individualResponse.data = new ModelMovedEvent();

            // Save current model config state
            individualResponse.data.modelID = vtsModel.ModelJSON.ModelID;
            individualResponse.data.modelName = vtsModel.ModelJSON.Name;

            individualResponse.data.modelPosition = new CurrentModelResponse.ModelPosition();
            individualResponse.data.modelPosition.positionX = modelX;
            individualResponse.data.modelPosition.positionY = modelY;
            individualResponse.data.modelPosition.size = modelSize;
            individualResponse.data.modelPosition.rotation = modelRotation;

            responses.Add(individualResponse);
        }

        Dispatch(responses);
    }
}
