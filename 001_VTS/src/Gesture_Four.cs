/// <summary>
/// Detects an open hand with the thumb folded in. Each hand needs tracking, an openness above 0.85
/// and a thumb value below 0.21, and the both-hands flag also needs BothTracked. Initialize does
/// nothing.
/// </summary>
public class Gesture_Four : HandGestureImplementation
{
    const float PALM_OPEN = 0.85f;
    const float THUMB_IN = 0.21f;
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked && handTrackingData.LeftOpen > PALM_OPEN && handTrackingData.Left_Finger_1_Thumb < THUMB_IN;
        bool right = handTrackingData.RightTracked && handTrackingData.RightOpen > PALM_OPEN && handTrackingData.Right_Finger_1_Thumb < THUMB_IN;
        bool both = handTrackingData.BothTracked && left && right;

        registerFrame(left, right, both);

    }

}
