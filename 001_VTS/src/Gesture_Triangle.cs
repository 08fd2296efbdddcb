/// <summary>
/// Detects a two-hand pose only. Both hands must be tracked, each open above 0.85 with a thumb
/// above 0.4, and the raw left-right distances for the index fingers and for the thumbs must each
/// be under 7. The left and right flags are always false.
/// </summary>
public class Gesture_Triangle : HandGestureImplementation
{
    const float PALM_OPEN = 0.85f;
    const float THUMB_OUT = 0.4f;
    const float FINGERS_TOUCHING = 7f;

    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool both = handTrackingData.LeftTracked && handTrackingData.LeftOpen > PALM_OPEN && handTrackingData.Left_Finger_1_Thumb > THUMB_OUT
        && handTrackingData.RightTracked && handTrackingData.RightOpen > PALM_OPEN && handTrackingData.Right_Finger_1_Thumb > THUMB_OUT
        && getRawFingerDistanceLeftRight(Finger.INDEX) < FINGERS_TOUCHING
        && getRawFingerDistanceLeftRight(Finger.THUMB) < FINGERS_TOUCHING;


        registerFrame(false, false, both);

    }

}
