using UnityEngine;

/// <summary>
/// Executes an API Request of Type <see cref="MoveModelRequest"/>.
/// </summary>
public class Executor_MoveModelRequest : IAPIRequestExecutor<MoveModelRequest>
{
    /// <summary>
    /// Main camera in scene.
    /// </summary>
    public UnityEngine.Camera cam = null;
    /// <summary>
    /// The limit for the model position value from the API.
    /// </summary>
    private const int positionValueLimit = 1000;
    /// <summary>
    /// Min and max for size value from the API.
    /// </summary>
    public static readonly MinMax sizeLimit = new MinMax(-100, 100);  // !!!!!! MAKE SURE API MATCHES SIZE STEP LOGIC AND MIN/MAX!!!!!
    /// <summary>
    /// Current VTS model.
    /// </summary>
    private VTubeStudioModel vtsModel = null;
    /// <summary>
    /// Transform controller.
    /// </summary>
    private TransformController transformController = null;
    /// <summary>
    /// Min and max for time value from the API.
    /// </summary>
    private MinMax timeLimit = new MinMax(0, 2);
    /// <summary>
    /// Size step for converting the size.
    /// </summary>
    private float sizeStep;

    /// <summary>
    /// Executes an API Request of Type <see cref="MoveModelRequest"/>.
    /// </summary>
    /// <param name="payload">Payload received from the API.</param>
    protected override void ExecuteInternal(APIBaseMessage<MoveModelRequest> payload)
    {
        // CHECK REQUIRED FIELDS
        if (payload.data == null || !payload.data.timeInSeconds.IsValidNumber())
        {
            VTubeStudioAPI.SendError(payload, ErrorID.MoveModelRequestMissingFields, $"You are missing the required fields for the request to move the model. Please check the documentation.");
            return;
        }

        // Make sure we have a model to move
        if (vtsModel == null)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.MoveModelRequestNoModelLoaded, "Cannot process MoveModelRequest because no model is currently loaded.");
            return;
        }

        // VALID RANGES CHECK
        if ((!float.IsNaN(payload.data.positionX) && Mathf.Abs(payload.data.positionX) > positionValueLimit) ||
            (!float.IsNaN(payload.data.positionY) && Mathf.Abs(payload.data.positionY) > positionValueLimit) ||
            (!float.IsNaN(payload.data.rotation) && (payload.data.rotation > 360 || payload.data.rotation < -360)) ||
            (!float.IsNaN(payload.data.size) && (payload.data.size > sizeLimit.Max+0.00001f || payload.data.size < sizeLimit.Min-0.00001f)) ||
            (!float.IsNaN(payload.data.timeInSeconds) && (payload.data.timeInSeconds > timeLimit.Max+0.00001f || payload.data.timeInSeconds < timeLimit.Min-0.00001f)))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.MoveModelRequestValuesOutOfRange, $"Your position/size/rotation/time values are too high or low. " +
                $"Make sure the X/Y positions stay within +/- {positionValueLimit}. +/- 1 is the right/left/top/bottom corner of the window respectively. " +
                $"Rotation should be between -360 and 360. Positive rotation is clockwise, negative is counter-clockwise. " +
                $"Size should be between {sizeLimit.Min} (smallest) and {sizeLimit.Max} (biggest). For time, keep " +
                $"the value between {timeLimit.Min} (instant change) and {timeLimit.Max} (smooth fade over {timeLimit.Max} seconds).");
            return;
        }

        // SET VALUES
        float relativeX = float.IsNaN(payload.data.positionX) ? 0 : payload.data.positionX;
        float relativeY = float.IsNaN(payload.data.positionY) ? 0 : payload.data.positionY;
        // Maps the API range -1..1 to viewport 0..1; e.g. X = -1 becomes 0 (left edge) and 0.5
        // becomes 0.75. Values up to ±1000 can land far off screen.
        UnityEngine.Vector3 screenPos = cam.ViewportToWorldPoint(new UnityEngine.Vector3((relativeX / 2) + 0.5f, (relativeY / 2) + 0.5f, 0));
        float size = 0;
        if (!float.IsNaN(payload.data.size))
        {
            if (payload.data.valuesAreRelativeToModel)  // SET SIZE RELATIVE TO CURRENT
            {
                // In relative mode, one API size unit equals sizeStep scale units; e.g. a scale
                // limit of 0..20 over the API's 200 units gives 0.1 per unit.
                size = payload.data.size * sizeStep;
            }
            else  // ABSOLUTE, NOT RELATIVE (DEFAULT)
            {
                // In absolute mode, -100..100 is mapped onto the controller's scale limit; e.g. 0
                // maps to its midpoint.
                size = MathExtensions.MapAndClamp(payload.data.size, sizeLimit.Min, sizeLimit.Max, transformController.ScaleLimit.Min, transformController.ScaleLimit.Max);
            }
        }

        // Get updated model data
        ModelPosition newPos = transformController.GetCurrentModelPosition();
        newPos.X = float.IsNaN(payload.data.positionX) ? newPos.X : (payload.data.valuesAreRelativeToModel ? (newPos.X + screenPos.x) : screenPos.x);
        newPos.Y = float.IsNaN(payload.data.positionY) ? newPos.Y : (payload.data.valuesAreRelativeToModel ? (newPos.Y + screenPos.y) : screenPos.y);
        newPos.Z = float.IsNaN(payload.data.size) ? newPos.Z : (payload.data.valuesAreRelativeToModel ? (newPos.Z + size) : size);
        // The sign is inverted because the API's clockwise rotation is positive and the model's is
        // counter-clockwise.
        newPos.Rotation = float.IsNaN(payload.data.rotation) ? newPos.Rotation : (payload.data.valuesAreRelativeToModel ? (newPos.Rotation - payload.data.rotation) : -payload.data.rotation);
        // API => model rotation values are inverted. Positive rotation in API is clockwise, in our model counter-clockwise, so we invert the value above to match the expected behaviour.

        // Trim values + apply
        newPos.Z = MathExtensions.ClampBetween(newPos.Z, transformController.ScaleLimit);
        float interpolationDuration = MathExtensions.ClampBetween(payload.data.timeInSeconds, timeLimit);
        // The C# remainder keeps the sign, so -370 becomes -10, not 350.
        newPos.Rotation %= 360;  // just like with all other rotations: cap it at 360
        transformController.SetPosition(newPos, interpolationDuration);

        // Special Twitch cooldown handling
        if (PlatformHelper.SupportsTwitch)
        {
            TwitchHotkeyTriggerConfig.Instance().CooldownRelevant_MainModelWasMoved();
        }

        // RESPONSE STATS
        APIBaseMessage<MoveModelResponse> response = VTubeStudioAPI.GetBasicResponse<MoveModelResponse>(payload.websocketSessionID, payload.requestID, "MoveModelResponse");
        response.data = new MoveModelResponse();
        VTubeStudioAPI.sendToSession(response);
    }

    /// <summary>
    /// Called when the active model was changed in the scene.
    /// </summary>
    /// <param name="loadedModel">New Model. Null if no model is loaded.</param>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        transformController = UnityEngine.Object.FindFirstObjectByType<TransformController>();
        // This reads ScaleLimit before the null check in the return, so a missing
        // TransformController throws here instead of returning false.
        sizeStep = UnityEngine.Mathf.Abs(transformController.ScaleLimit.Min - transformController.ScaleLimit.Max) / UnityEngine.Mathf.Abs(sizeLimit.Min - sizeLimit.Max);
        return transformController != null && cam != null && sizeStep > 0;
    }

    /// <inheritdoc/>
    protected override string GetExecutorRequestName() => "MoveModelRequest";
}
