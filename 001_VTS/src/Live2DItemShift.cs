/*
 * Moves a Live2D item's shift transform while the item is pinned, using head angles pushed in
 * through SetParam. LateUpdate first waits until Item and its ItemInfo exist, then registers
 * itself on the model as ItemShiftController, or marks a non-Live2D item so all later frames are
 * skipped. Each frame after that, a value fades toward 1 while pinned and toward 0 otherwise, and
 * it scales the last computed offset.
 */
using UnityEngine;

public class Live2DItemShift : MonoBehaviour
{
    public Transform ItemShiftTransform;
    public SceneItem Item;
    public Transform BaseTransform;

    /// <summary>
    /// Latest head angles from SetParam; only X and Y feed the offset.
    /// </summary>
    private Vector3 currentAngles = new Vector3(0, 0, 0);

    private ItemMetadata itemInfo;
    private bool initialized = false;
    private bool confirmedNotLive2DItem = false;
    private VTubeStudioModel vtsModel;

    //Pin Stuff.
    private Vector3 pinShift = new Vector3(0, 0, 0);
    private bool pinStateLastFrame = false;
    private float pinFadeTarget = 0;
    private float pinFadeValue = 0;
    private float pinFadeVelocity = 0;

    void LateUpdate()
    {
        if (confirmedNotLive2DItem) { return; }
        if (!initialized)
        {
            // The frame in which initialization succeeds applies no shift; shifting starts on the
            // next frame.
            initialized = Item != null && Item.ItemInfo != null;
            if (initialized)
            {
                itemInfo = Item.ItemInfo;
                if (itemInfo.AssetType == ItemAssetType.Live2D)
                {
                    vtsModel = Item.GetVTubeStudioModel();
                    vtsModel.ItemShiftController = this;
                    
                }
                else
                {
                    confirmedNotLive2DItem = true;
                }
            }
        }
        else
        {
            //**************
            // Generic Item Pin Behavior.
            bool isBeingPinned = itemInfo.IsPinned;

            pinFadeTarget = isBeingPinned ? 1 : 0;
            // SmoothDamp eases the fade over roughly 0.1 seconds instead of snapping the offset on
            // or off.
            pinFadeValue = Mathf.SmoothDamp(pinFadeValue, pinFadeTarget, ref pinFadeVelocity, 0.1f);

            if (isBeingPinned)
            {
                //Xform angles what it currently expected to what it will need to if pinned now.
                float prevScaleX = BaseTransform.localScale.x.ClampBetween(.0001f, float.MaxValue);

                float shiftMultiplierX = vtsModel.ModelJSON.ItemSettings.Shift_HeadAngleX;
                float shiftMultiplierY = vtsModel.ModelJSON.ItemSettings.Shift_HeadAngleY;

                // The current local Z is kept; only X and Y are replaced. For example, angle X 10,
                // multiplier 1 and scale 0.5 give 10 × 0.7 × 1 / 0.5 = 14.
                pinShift = ItemShiftTransform.localPosition;
                pinShift.x = currentAngles.x * .7f * shiftMultiplierX / prevScaleX;
                pinShift.y = currentAngles.y * .7f * shiftMultiplierY / prevScaleX;
 
            }

            // When unpinned, pinShift keeps its last value while the fade shrinks it toward zero.
            ItemShiftTransform.localPosition = pinShift * pinFadeValue;

            pinStateLastFrame = isBeingPinned;
        }
    }
     

    public void SetParam(Live2DParamNames.Live2DParameterID paramID, float value)
    {
        switch (paramID)
        {
            case Live2DParamNames.Live2DParameterID.ParamAngleX:
                currentAngles.x = value;
                break;
            case Live2DParamNames.Live2DParameterID.ParamAngleY:
                currentAngles.y = value;
                break;
            case Live2DParamNames.Live2DParameterID.ParamAngleZ:
                currentAngles.z = value;
                break;
        }
    }
}
