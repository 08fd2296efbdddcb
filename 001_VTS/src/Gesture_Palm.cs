/// <summary>
/// Detects an open hand with the thumb out: each hand needs tracking, an openness above 0.85 and a
/// thumb value above 0.4. It differs from Gesture_Four only in the thumb test, and both also needs
/// BothTracked.
/// </summary>
public class Gesture_Palm : HandGestureImplementation
{

    const float PALM_OPEN = 0.85f;
    const float THUMB_OUT = 0.4f;
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked && handTrackingData.LeftOpen > PALM_OPEN && handTrackingData.Left_Finger_1_Thumb > THUMB_OUT;
        bool right = handTrackingData.RightTracked && handTrackingData.RightOpen > PALM_OPEN && handTrackingData.Right_Finger_1_Thumb > THUMB_OUT;
        bool both = handTrackingData.BothTracked && left && right;
        registerFrame(left, right, both);

    }

}
