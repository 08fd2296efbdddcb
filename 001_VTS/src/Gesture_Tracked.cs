/*
 * Passes the three tracking flags straight to registerFrame, so the gesture is active whenever the
 * matching hands are tracked.
 */
using UnityEngine;

public class Gesture_Tracked : HandGestureImplementation
{
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = handTrackingData.LeftTracked;
        bool right = handTrackingData.RightTracked;
        bool both = handTrackingData.BothTracked;


        registerFrame(left, right, both);

    }

}
