/// <summary>
/// Each hand needs tracking, an index value strictly between 0.1 and 0.9, and middle, ring and
/// pinky values each above 0.6. It also needs a thumb-tip to index-tip landmark distance under 0.13
/// on that hand. The distance call comes last in the &amp;&amp; chain, so it is evaluated only for
/// a tracked hand that passed every finger test. Both needs BothTracked plus both single-hand
/// results.
/// </summary>
public class Gesture_OK : HandGestureImplementation
{
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked 
        && handTrackingData.Left_Finger_2_Index > 0.1f  
        && handTrackingData.Left_Finger_2_Index < 0.9
        && handTrackingData.Left_Finger_3_Middle > 0.6f
        && handTrackingData.Left_Finger_4_Ring > 0.6f
        && handTrackingData.Left_Finger_5_Pinky > 0.6f
        && getFingerLandmarkDistanceOnOneHand(HandPoints.THUMB_TIP, HandPoints.INDEX_FINGER_TIP, HandData.HandSide.Left) < 0.13;


        bool right = handTrackingData.RightTracked 
        && handTrackingData.Right_Finger_2_Index > 0.1f  
        && handTrackingData.Right_Finger_2_Index < 0.9 
        && handTrackingData.Right_Finger_3_Middle > 0.6f
        && handTrackingData.Right_Finger_4_Ring > 0.6f
        && handTrackingData.Right_Finger_5_Pinky > 0.6f
        && getFingerLandmarkDistanceOnOneHand(HandPoints.THUMB_TIP, HandPoints.INDEX_FINGER_TIP, HandData.HandSide.Right) < 0.13;

        bool both = handTrackingData.BothTracked 
        && left 
        && right;

        registerFrame(left, right, both);

    }

}
