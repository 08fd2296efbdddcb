/*
 * Inverts the tracking flags; both comes from the inverted left and right, not from BothTracked.
 */
using UnityEngine;

public class Gesture_Untracked : HandGestureImplementation
{
    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        bool left = !handTrackingData.LeftTracked;
        bool right = !handTrackingData.RightTracked;
        bool both = left && right;


        registerFrame(left, right, both);

    }

}
