using System;
using UnityEngine;

[Serializable]
public class HandTrackingData
{
    public bool LeftTracked;
    public bool RightTracked;
    public bool BothTracked;

    /// <summary>
    /// Written by HandVisualizer as the clamped 0-1 distance times 10, so the range is 0 to 10.
    /// </summary>
    public float HandDistance;

    public Vector3 LeftPosition;
    public Vector3 RightPosition;

    public Vector3 LeftAngle;
    public Vector3 RightAngle;

    /// <summary>
    /// Mean curl of index to pinky, each 0-1. The thumb is left out.
    /// </summary>
    public float LeftOpen;
    public float RightOpen;

    public float Left_Finger_1_Thumb;
    public float Left_Finger_2_Index;
    public float Left_Finger_3_Middle;
    public float Left_Finger_4_Ring;
    public float Left_Finger_5_Pinky;

    public float Right_Finger_1_Thumb;
    public float Right_Finger_2_Index;
    public float Right_Finger_3_Middle;
    public float Right_Finger_4_Ring;
    public float Right_Finger_5_Pinky;
}
