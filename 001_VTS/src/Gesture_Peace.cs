/// <summary>
/// Each hand needs tracking, index and middle values above 0.81, and ring and pinky values below
/// 0.25; the thumb is ignored. A value between 0.25 and 0.81 on any checked finger fails the
/// gesture. Both needs BothTracked and both single-hand results.
/// </summary>
public class Gesture_Peace : HandGestureImplementation
{

    const float FINGER_OUT = 0.81f;
    const float FINGER_IN = 0.25f;
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked
        && handTrackingData.Left_Finger_2_Index > FINGER_OUT
        && handTrackingData.Left_Finger_3_Middle > FINGER_OUT
        && handTrackingData.Left_Finger_4_Ring < FINGER_IN
        && handTrackingData.Left_Finger_5_Pinky < FINGER_IN;

        bool right = handTrackingData.RightTracked
        && handTrackingData.Right_Finger_2_Index > FINGER_OUT
        && handTrackingData.Right_Finger_3_Middle > FINGER_OUT
        && handTrackingData.Right_Finger_4_Ring < FINGER_IN
        && handTrackingData.Right_Finger_5_Pinky < FINGER_IN;

        bool both = handTrackingData.BothTracked && left && right;
        registerFrame(left, right, both);

    }

}
