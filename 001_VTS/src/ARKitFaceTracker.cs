using System;
using InfoWindowNamespace;
using UnityEngine;
using UnityEngine.XR.ARFoundation;

/**
 * Responsible for processing ARKit blend shape data, and creating face tracking data out of the
 * calculated values, and then invoking a {@link FaceTrackingEvent}.
 */
public class ARKitFaceTracker : MonoBehaviour
{
    
    /// <summary>
    /// Pipeline stage references below are assigned in the inspector or by other components.
    /// </summary>
    public bool printNativeFaceDirection = false;

    /**
     * The camera which should be used, either the publicly exposes ARCore camera for broadcasting purposes,
     * or the device front facing camera that is used for face tracking.
     */
    public Camera ARCamera;

    /**
     * Whether face is found and valid. If true, face tracking data is ready.
     */
    public bool FaceFound;

    /**
     * Reference to {@link ARKitCalibration}.
     */
    public ARKitCalibration calibration;

    /**
     * Info window displayed on error.
     */
    public InfoWindow infoWindow;

    /**
     * Event fired when face tracking data for the current frame is ready,
     * and can be processed.
     *
     * Passes along a boolean indicating whether face was found or not.
     */
    [Serializable]
    public class ARKitFaceTrackingEvent : UnityEngine.Events.UnityEvent<bool, FaceTrackingData, FaceParameters> {}

    /// <summary>
    /// Converter interface; the dummy and Keras variants above implement it.
    /// </summary>
    public IARCoreToLive2DConverter arKitToLive2DConverter;

    public ARFaceManager arFaceManager;

    public ARAvailabilityCheck availability;
    public ARKitHeadFix headFix;
    public ARKitFaceTrackingEvent faceTrackingEvent;
    bool printDebugShapes_Eye = false;
    bool printDebugShapes_Jaw = false;
    bool printDebugShapes_Mouth = false;
    bool printDebugShapes_Brow = false;
    bool printDebugShapes_Other = false;

    /// <summary>
    /// These setters only toggle flags that select which blend shape groups are logged.
    /// </summary>
    public void PrintBlendShapes_Eye(bool printShapes) {
        printDebugShapes_Eye = printShapes;
    }
    
    public void PrintBlendShapes_Jaw(bool printShapes) {
        printDebugShapes_Jaw = printShapes;
    }
    
    public void PrintBlendShapes_Mouth(bool printShapes) {
        printDebugShapes_Mouth = printShapes;
    }
    
    public void PrintBlendShapes_Brow(bool printShapes) {
        printDebugShapes_Brow = printShapes;
    }
    
    public void PrintBlendShapes_Other(bool printShapes) {
        printDebugShapes_Other = printShapes;
    }
}
