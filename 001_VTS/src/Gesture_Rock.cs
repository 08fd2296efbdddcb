/// <summary>
/// Each hand needs tracking, index and pinky values above 0.72, and middle and ring values below
/// 0.25; the thumb is not tested. Both needs BothTracked and both hand results. Initialize does
/// nothing, and the class holds no fields besides its two thresholds.
/// </summary>
public class Gesture_Rock : HandGestureImplementation
{
    const float FINGER_OUT = 0.72f;
    const float FINGER_IN = 0.25f;

    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked
            && handTrackingData.Left_Finger_2_Index > FINGER_OUT
            && handTrackingData.Left_Finger_5_Pinky > FINGER_OUT
            && handTrackingData.Left_Finger_4_Ring < FINGER_IN
            && handTrackingData.Left_Finger_3_Middle < FINGER_IN;

        bool right = handTrackingData.RightTracked
            && handTrackingData.Right_Finger_2_Index > FINGER_OUT
            && handTrackingData.Right_Finger_5_Pinky > FINGER_OUT
            && handTrackingData.Right_Finger_4_Ring < FINGER_IN
            && handTrackingData.Right_Finger_3_Middle < FINGER_IN; ;

        bool both = handTrackingData.BothTracked && left && right;
        registerFrame(left, right, both);

    }

}
