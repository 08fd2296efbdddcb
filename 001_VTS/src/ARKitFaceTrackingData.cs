using System;
using System.Collections.Generic;
using UnityEngine;

//--------------------------------------IPhone X Face Tracking Data--------------------------------------

/// <summary>
/// This class represents a parameter set used for Apple ARKit based receive plugins (or external programs).
/// 
/// Additional plugins:
/// iFacialMocap
/// OpenSeeFace
/// </summary>
public class ARKitFaceTrackingData : FaceTrackingData
{
    /// <summary>
    /// Keyed by blendshape name. Excluded from serialization, so it stays null until a receiver
    /// assigns it.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, float> BlendShapes;

    [NonSerialized]
    public Vector3 EyeLeft;

    [NonSerialized]
    public Vector3 EyeRight;
}
