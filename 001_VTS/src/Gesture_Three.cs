/// <summary>
/// Each hand needs tracking, a thumb value below 0.21, index, middle and ring values above 0.81,
/// and a pinky value below 0.25. So the thumb and pinky must both be folded while the three middle
/// fingers are extended. Both is true only when BothTracked holds and each single-hand flag is
/// true.
/// </summary>
public class Gesture_Three : HandGestureImplementation
{
    const float THUMB_IN = 0.21f;
    const float FINGER_IN = 0.25f;
    const float FINGER_OUT = 0.81f;
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked
        && handTrackingData.Left_Finger_1_Thumb < THUMB_IN
        && handTrackingData.Left_Finger_2_Index > FINGER_OUT
        && handTrackingData.Left_Finger_3_Middle > FINGER_OUT
        && handTrackingData.Left_Finger_4_Ring > FINGER_OUT
        && handTrackingData.Left_Finger_5_Pinky < FINGER_IN;

        bool right = handTrackingData.RightTracked
        && handTrackingData.Right_Finger_1_Thumb < THUMB_IN
        && handTrackingData.Right_Finger_2_Index > FINGER_OUT
        && handTrackingData.Right_Finger_3_Middle > FINGER_OUT
        && handTrackingData.Right_Finger_4_Ring > FINGER_OUT
        && handTrackingData.Right_Finger_5_Pinky < FINGER_IN;

        bool both = handTrackingData.BothTracked
        && left
        && right;

        registerFrame(left, right, both);

    }

}
