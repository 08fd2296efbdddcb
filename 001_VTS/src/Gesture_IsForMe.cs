/// <summary>
/// Detects a two-handed pose only, so the left and right flags passed to registerFrame are always
/// false. Both hands must be tracked and the raw distance between the two index fingers must be
/// under 7. Each index value must be above 0.52, and every middle, ring and pinky value below 0.4;
/// the thumbs are not checked.
/// </summary>
public class Gesture_IsForMe : HandGestureImplementation
{
    const float FINGERS_TOUCHING = 7f;
    const float FINGER_IN = 0.4f;
    const float INDEX_OUT = 0.52f;
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool both =
            handTrackingData.BothTracked &&
            getRawFingerDistanceLeftRight(Finger.INDEX) < FINGERS_TOUCHING &&
            handTrackingData.Left_Finger_2_Index > INDEX_OUT &&
            handTrackingData.Right_Finger_2_Index > INDEX_OUT &&
            handTrackingData.Left_Finger_3_Middle < FINGER_IN &&
            handTrackingData.Left_Finger_4_Ring < FINGER_IN &&
            handTrackingData.Left_Finger_5_Pinky < FINGER_IN &&
            handTrackingData.Right_Finger_3_Middle < FINGER_IN &&
            handTrackingData.Right_Finger_4_Ring < FINGER_IN &&
            handTrackingData.Right_Finger_5_Pinky < FINGER_IN;

        registerFrame(false, false, both);

    }

}
