/// <summary>
/// Each hand needs tracking, a middle-finger value above 0.71, and index, ring and pinky values all
/// below 0.32; the thumb is not checked. The both flag is true only when both single-hand flags
/// hold and BothTracked is true. Initialize does nothing.
/// </summary>
public class Gesture_MiddleFinger : HandGestureImplementation
{
    const float FINGER_OUT = 0.71f;
    const float FINGER_IN = 0.32f;

    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked &&
            handTrackingData.Left_Finger_3_Middle > FINGER_OUT &&
            handTrackingData.Left_Finger_2_Index < FINGER_IN &&
            handTrackingData.Left_Finger_4_Ring < FINGER_IN &&
            handTrackingData.Left_Finger_5_Pinky < FINGER_IN;

        bool right = handTrackingData.RightTracked &&
            handTrackingData.Right_Finger_3_Middle > FINGER_OUT &&
            handTrackingData.Right_Finger_2_Index < FINGER_IN &&
            handTrackingData.Right_Finger_4_Ring < FINGER_IN &&
            handTrackingData.Right_Finger_5_Pinky < FINGER_IN;

        bool both = handTrackingData.BothTracked && left && right;
        registerFrame(left, right, both);

    }

}
