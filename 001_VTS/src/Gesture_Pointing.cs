/// <summary>
/// Each hand needs tracking, an index value above 0.78, and middle, ring and pinky values below
/// 0.25, with the thumb left free. An index of exactly 0.78 fails, since the test is strict. Both
/// needs BothTracked plus both hand results, and Initialize does nothing.
/// </summary>
public class Gesture_Pointing : HandGestureImplementation
{
    const float FINGER_OUT = 0.78f;
    const float FINGER_IN = 0.25f;

    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked
            && handTrackingData.Left_Finger_2_Index > FINGER_OUT
            && handTrackingData.Left_Finger_3_Middle < FINGER_IN
            && handTrackingData.Left_Finger_4_Ring < FINGER_IN
            && handTrackingData.Left_Finger_5_Pinky < FINGER_IN;

        bool right = handTrackingData.RightTracked
            && handTrackingData.Right_Finger_2_Index > FINGER_OUT
            && handTrackingData.Right_Finger_3_Middle < FINGER_IN
            && handTrackingData.Right_Finger_4_Ring < FINGER_IN
            && handTrackingData.Right_Finger_5_Pinky < FINGER_IN;

        bool both = handTrackingData.BothTracked && left && right;
        registerFrame(left, right, both);

    }

}
