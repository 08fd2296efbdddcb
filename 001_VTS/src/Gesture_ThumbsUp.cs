/*
 * Detects a closed hand whose thumb is extended and held away from the index tip.
 */
using UnityEngine;

public class Gesture_ThumbsUp : HandGestureImplementation
{
    const float FINGER_OUT = 0.82f;
    const float FINGER_IN = 0.17f;
    const float THUMB_DIST = 0.48f;

    public override void Initialize()
    {

    }

    public override void CheckActive(HandTrackingData handTrackingData)
    {
        // Each hand must be tracked, with openness below 0.17, a thumb value above 0.82 and an
        // index-tip to thumb-tip distance above 0.48. The distance is computed only when the
        // earlier tests pass.
        bool left = handTrackingData.LeftTracked
        && handTrackingData.LeftOpen < FINGER_IN
        && handTrackingData.Left_Finger_1_Thumb > FINGER_OUT
        && getFingerLandmarkDistanceOnOneHand(HandPoints.INDEX_FINGER_TIP,HandPoints.THUMB_TIP,HandData.HandSide.Left) > THUMB_DIST;

        bool right = handTrackingData.RightTracked
         && handTrackingData.RightOpen < FINGER_IN
        && handTrackingData.Right_Finger_1_Thumb > FINGER_OUT
          && getFingerLandmarkDistanceOnOneHand(HandPoints.INDEX_FINGER_TIP,HandPoints.THUMB_TIP,HandData.HandSide.Right) > THUMB_DIST;

        // Both needs BothTracked as well as both single-hand results.
        bool both = handTrackingData.BothTracked
        && left
        && right;
        registerFrame(left, right, both);

    }

}
