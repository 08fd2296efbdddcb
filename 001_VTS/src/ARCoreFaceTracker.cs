using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.ARFoundation;

public class ARCoreFaceTracker : MonoBehaviour
{
    public ARCoreCalibration calibration;
    private ARKitFaceTrackingData faceTrackingData;
    private FaceParameters faceParameters;

    public bool FaceFound;
    public bool FaceFoundPreviousFrame;
    public IARCoreToLive2DConverter arCoreToLive2DConverter;
    [Serializable] public class ARCoreFaceTrackingEvent : UnityEvent<bool, FaceTrackingData, FaceParameters> { }

    public ARCoreFaceTrackingEvent faceTrackingEvent;
    public ARCoreFaceTrackingEvent trackingStateChange;

    public void Awake()
    {
        // Destroy takes effect after this frame, so the rest of Awake still runs on other
        // platforms' objects.
        if (!PlatformHelper.IsAndroid && !PlatformHelper.IsDesktop)
        {
            Destroy(this);
        }

        FaceFound = false;
        faceTrackingData = new ARKitFaceTrackingData();
    }

    // Update is called once per frame
    public void Update()
    {
    }

    /// <summary>
    /// Does all the tracking parameter initialisation for a new converter type. Use when the user switches the converter plugin / algorithm.
    /// </summary>
    public void ArCoreToLive2DConverterChanged(string newName, IARCoreToLive2DConverter newConverter)
    {
        // A null converter leaves both the current parameters and the converter unchanged.
        if(newConverter == null)
        {
            return;
        }

        // Parameters are rebuilt from what the new converter offers, before the converter
        // reference is swapped.
        faceParameters = new FaceParameters(newConverter.OfferedParameters());
        arCoreToLive2DConverter = newConverter;
    }
}
