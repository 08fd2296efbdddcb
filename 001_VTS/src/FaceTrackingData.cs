/*
 * Serializable record of one tracking result: whether a face was found, head angles, position and
 * which enumerated source produced it.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[System.Serializable]
public class FaceTrackingData : JSONSerializable<FaceTrackingData>
{
    public enum FaceTrackingDataSource
    {
        Unknown,
        iOSOverNetwork,
        AndroidOverNetwork,
        iOS,
        Android,
        Webcam
    }

    public bool found;
    public Vector3 headAngles;
    public Vector3 position;
    public FaceTrackingDataSource source;
}
