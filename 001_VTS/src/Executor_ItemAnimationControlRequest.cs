/*
 * Changes the animation and look of one item instance in the current scene and replies with its
 * play state and current frame. The item must be an animated GIF, an animation folder or a plain
 * image, and plain images may only change brightness and opacity. Every check, including the
 * auto-stop frame list, runs before any setter, so a rejected request leaves the item unchanged.
 * Numeric fields use a sentinel: a value above ZERO means "set it", so 0 is a real value and
 * negative inputs such as -1 leave the property alone. Accepted values are then clamped to their
 * allowed ranges.
 */
using System.Collections.Generic;
using System.Linq;

public class Executor_ItemAnimationControlRequest : IAPIRequestExecutor<ItemAnimationControlRequest>
{
    private ItemController itemManager;

    /// <summary>
    /// Slightly below zero so that 0 itself counts as a provided value while -1 means unset.
    /// </summary>
    public const float ZERO = -0.01f;
    public const int AUTO_STOP_FRAMES_MAX_LEN = 1024;

    protected override void ExecuteInternal(APIBaseMessage<ItemAnimationControlRequest> payload)
    {
        // A missing payload is treated the same as an unknown instance ID.
        SceneItem item = payload.data == null ? null : itemManager.GetItemWithInstanceIDInCurrentScene(payload.data.itemInstanceID);
        if (item == null || item.ItemInfo == null)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemAnimationControlInstanceIDNotFound, $"No item instance ID provided or could not find item with the given instance ID in the scene.");
            return;
        }

        ItemMetadata itemInfo = item.ItemInfo;
        bool isAnimObjectType = itemInfo.AssetType == ItemAssetType.AnimationGIF || itemInfo.AssetType == ItemAssetType.AnimationFolder;
        bool isImageType = itemInfo.AssetType == ItemAssetType.Image; 
        if (!isAnimObjectType && !isImageType)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemAnimationControlUnsupportedItemType, $"Item with given ID found in scene but this item type does not support requests of type ItemAnimationControlRequest. Item type is {item.ItemInfo.AssetType}.");
            return;
        }

        // request safety check
        bool spmChange = payload.data.framerate > ZERO;
        // Frame uses its own test: any index of 0 or more requests a jump.
        bool animFChange = payload.data.frame >= 0;
        bool setAnimFramesToStopChange = payload.data.setAutoStopFrames;
        bool playPauseChange = payload.data.setAnimationPlayState;
        if (isImageType
            && (spmChange || animFChange || playPauseChange || setAnimFramesToStopChange))
        {
            VTubeStudioAPI.SendError(payload, ErrorID.ItemAnimationControlSimpleImageDoesNotSupportAnim, $"The requested item is a simple image and not an animated item. You can use this request, but not the animation/framerate related fields. That means you can only set fields controlling opacity, brightness, etc.");
            return;
        }

        int animFrames = item.GetNumberOfFramesForAnimatedItems();

        bool autoStopFramesRequestExactFiltername = false;
        int[] valuesToCheck = setAnimFramesToStopChange && payload.data.autoStopFrames != null
            ? payload.data.autoStopFrames : null;
        if (setAnimFramesToStopChange)
        {
            // A null or empty list, or the single value -1, means clearing all auto-stop frames
            // rather than setting specific ones.
            if (valuesToCheck == null || valuesToCheck.Length == 0 || (valuesToCheck.Length == 1 && valuesToCheck[0] == -1))
            {
                autoStopFramesRequestExactFiltername = true;
            }
            else
            {
                if (valuesToCheck != null && valuesToCheck.Length > AUTO_STOP_FRAMES_MAX_LEN)
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.ItemAnimationControlTooManyAutoStopFrames, $"Too many auto-stop frames. Maximum number of auto-stop frames is {AUTO_STOP_FRAMES_MAX_LEN}.");
                    return;
                }

                foreach (var value in valuesToCheck)
                {
                    // Indices are checked against the item's frame count, e.g. with 30 frames, 30
                    // or higher is rejected.
                    if (value >= animFrames)
                    {
                        VTubeStudioAPI.SendError(payload, ErrorID.ItemAnimationControlAutoStopFramesInvalid, $"Invalid frame index in autoStopFrames array: frame index out of range ({value}).");
                        return;
                    }
                }
            }
        }

        // animated items visuals
        if (setAnimFramesToStopChange)
        {
            // Clearing is done by passing an empty list.
            item.SetAutoStopFrames(autoStopFramesRequestExactFiltername
                ? new List<int>() : valuesToCheck.ToList());
        }
        if (spmChange) {
            // E.g. a framerate of 500 becomes 120 and 0 becomes 0.1.
            item.SetFPS(payload.data.framerate.ClampBetween(0.1f, 120f));
        }
        if (playPauseChange) {
            item.SetAnimationPlayState(payload.data.animationPlayState);
        }
        if (animFChange) {
            // E.g. frame 50 on a 30-frame item jumps to frame 29.
            item.SetFrame(payload.data.frame.ClampBetween(0, animFrames - 1));
        }

        // any item visuals
        if (payload.data.brightness > ZERO)
        {
            // Brightness and opacity apply to images and animations alike and are clamped to 0..1.
            item.SetBrightness(payload.data.brightness.Clamp01());
        }
        if (payload.data.opacity > ZERO)
        {
            item.SetOpacity(payload.data.opacity.Clamp01());
        }

        APIBaseMessage<ItemAnimationControlResponse> apiResponse =
            VTubeStudioAPI.GetBasicResponse<ItemAnimationControlResponse>(payload.websocketSessionID, payload.requestID, ItemAnimationControlResponse.NAME);
        
        apiResponse.data = new ItemAnimationControlResponse();
        // Read after the changes above, so the reply reflects the new state.
        apiResponse.data.animationPlaying = item.IsAnimationPlaying();
        apiResponse.data.frame = item.GetCurrentFrameForAnimatedItems();
        
        VTubeStudioAPI.sendToSession(apiResponse);
    }

    protected override bool InitializeInternal()
    {
        this.itemManager = FindFirstObjectByType<ItemController>();
        return this.itemManager != null;
    }

    protected override string GetExecutorRequestName()
    {
        return ItemAnimationControlRequest.NAME;
    }
}
