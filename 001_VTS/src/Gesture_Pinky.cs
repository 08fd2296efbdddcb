/// <summary>
/// Each hand needs tracking, a pinky value above 0.73, and index, middle and ring values below
/// 0.25; the thumb is not tested. For example, a pinky at 0.8 with a ring at 0.3 fails on the ring.
/// Both needs BothTracked and both hand results.
/// </summary>
public class Gesture_Pinky : HandGestureImplementation
{
    const float FINGER_OUT = 0.73f;
    const float FINGER_IN = 0.25f;

    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked
        && handTrackingData.Left_Finger_5_Pinky > FINGER_OUT
        && handTrackingData.Left_Finger_2_Index < FINGER_IN
        && handTrackingData.Left_Finger_3_Middle < FINGER_IN
        && handTrackingData.Left_Finger_4_Ring < FINGER_IN;

        bool right = handTrackingData.RightTracked
        && handTrackingData.Right_Finger_5_Pinky > FINGER_OUT
        && handTrackingData.Right_Finger_2_Index < FINGER_IN
        && handTrackingData.Right_Finger_3_Middle < FINGER_IN
        && handTrackingData.Right_Finger_4_Ring < FINGER_IN;

        bool both = handTrackingData.BothTracked && left && right;
        registerFrame(left, right, both);

    }

}
