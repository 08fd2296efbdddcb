/*
 * Runs the Android Mocap4Face tracker through FacemojiAPI and turns its per-frame output into face
 * tracking data and converter parameters. Start polls waitUntilCameraAvailable every second, after
 * a 5 s delay, until camera permission exists. It then initializes and resumes the API with
 * callbacks and starts periodic FPS logging. Each Update pulls the newest float array, decides
 * whether a face is present and stable, and feeds the interpolator. It copies the interpolated
 * values into BlendShapes, keyed by the names from the names callback, runs the current converter
 * into faceParameters, applies calibration and raises faceTrackingEvent. Log lines from callbacks
 * go through a concurrent queue and are printed from Update.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Android tracker for Mocap4Face.</summary>
public class Mocap4FaceTracker : MonoBehaviour {
    public bool debugView;
    public string apiKey;
    public ARAvailabilityCheck AvailabilityCheck;
    public IARCoreToLive2DConverter mocap4FaceToLive2DConverter;
    public Mocap4FaceCalibration calibration;
    public GameObject AndroidCatPreviewContainer;

    public const string DEBUG_TAG = "[Mocap4Face]";
    /// <summary>
    /// Holds log lines handed in with fromThread true. Update prints at most one per frame, so a
    /// backlog drains over several frames.
    /// </summary>
    private static ConcurrentQueue<string> logsToPrintNextFrame = new ConcurrentQueue<string>();

    [Serializable]
    public class ARCoreFaceTrackingEvent : UnityEvent<bool, FaceTrackingData, FaceParameters> { }

    private GUIStyle _style;
    private GUIStyle _BarStyle;
    private GUIStyle _BgBarStyle;
    /// <summary>
    /// Set by TrackerCallback_OnBlendShapeNames. Update indexes interpolator data by these
    /// positions, so the names must arrive before a stable face is processed and must not outnumber
    /// the interpolator's slots.
    /// </summary>
    private string[] blendshapeNames;
    private float[] blendshapeValues;

    /// <summary>
    /// Length in seconds of each FPS window, used both as the printFPS repeat interval and as its
    /// divisor.
    /// </summary>
    private float TIME_BETWEEN_FPS_CHECKS = 6;
    private bool trackerStarted;
    private bool requestedCameraPermission;

    private Dictionary<string, float> blendshapes = new Dictionary<string, float>();

    private Mocap4FaceTrackingDataTimeInterpolator interpolator = new Mocap4FaceTrackingDataTimeInterpolator();

    /// <summary>
    /// Created only in ConverterChanged. Each frame, the converter writes into it and calibration
    /// corrects it.
    /// </summary>
    private FaceParameters faceParameters;
    private bool faceFound;
    private ARKitFaceTrackingData faceTrackingData;
    private int gotDataCounter;
    private int printedFPSTimes = 0;
    private bool gotNewData = false;
    private long lastTrackingDataTimestamp;
    /// <summary>
    /// Number of consecutive packets that contained a face; reset to 0 by a packet without one.
    /// </summary>
    private int faceFoundConsecutive = 0;

    public ARCoreFaceTrackingEvent faceTrackingEvent;
    
    public void Awake()
    {
        if (PlatformHelper.IsAndroid)
        {
            faceFound = false;
            faceTrackingData = new ARKitFaceTrackingData();
        }
    }
    
    private void Start()
    {
        if (PlatformHelper.IsAndroid)
        {
            // Polling starts after 5 s and repeats every second until the tracker starts or
            // another tracking type is selected.
            InvokeRepeating("waitUntilCameraAvailable", 5f, 1f);
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }
        
        // Pauses the tracker while the app is in the background and resumes it on return.
        if (hasFocus)
        {
            FacemojiAPI.Instance.Resume();
        }
        else
        {
            FacemojiAPI.Instance.Pause();
        }
    }

    private void OnApplicationQuit()
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }
        
        FacemojiAPI.Instance.Destroy();
    }

    // Update is called once per frame
    void Update()
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }
        
        // Log lines queued by callbacks are printed here on the main thread.
        if (!logsToPrintNextFrame.IsEmpty && logsToPrintNextFrame.TryDequeue(out string line) && line != null)
        {
            PrintDebug(line);
        }

        if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.Mocap4Face)
        {
            return;
        }
        
        // A null array means no new packet since the last call; faceFound and the counters then
        // keep their previous state.
        float[] trackingdata = FacemojiAPI.Instance.GetData();
        bool hasNewData = (trackingdata != null);

        if (hasNewData)
        {
            // A packet of one value or fewer counts as no face.
            faceFound = trackingdata.Length > 1;
            gotDataCounter++;
        }

        if (faceFound)
        {
            // Only frames with a new packet advance the count, so stability is measured in
            // packets, not rendered frames.
            if (hasNewData)
                faceFoundConsecutive++;
        }
        else
        {
            faceFoundConsecutive = 0;
        }

        // Five packets in a row with a face are needed before any data is passed on.
        bool facefoundStabilised = faceFoundConsecutive > 4;

        faceTrackingData.found = faceFound && facefoundStabilised;

        if (faceFound && facefoundStabilised) // don't add face data if no face has been found yet or if it wasn't found consecutively for several frames
        {
            if (trackingdata != null)
            {
                // The timestamp is the arrival time on this device, in seconds, not a time from
                // the tracker.
                lastTrackingDataTimestamp = TimeHelper.UnixTimestampMilliseconds();
                double timeStamp = lastTrackingDataTimestamp / 1000d;
                interpolator.UpdateTime(trackingdata, timeStamp);
            }

            // Runs on every stable frame, even without a new packet, so values keep moving between
            // packets.
            interpolator.Interpolate();

            // The dictionary is reused and cleared instead of being replaced each frame.
            if (faceTrackingData.BlendShapes == null)
                faceTrackingData.BlendShapes = new Dictionary<string, float>();
            else
                faceTrackingData.BlendShapes.Clear();

            blendshapes.Clear();

            for (int i = 0; i < blendshapeNames.Length; i++)
            {
                blendshapes.Add(blendshapeNames[i], interpolator.TrackingData[i]);

                faceTrackingData.BlendShapes.Add(blendshapeNames[i], interpolator.TrackingData[i]);
            }

            // The converter fills faceParameters from faceTrackingData. ConverterChanged must have
            // run first, since faceParameters starts null.
            mocap4FaceToLive2DConverter.Execute(faceTrackingData, faceParameters);
        }

        // Calibration is applied before the event is raised, so listeners receive corrected
        // parameters. On unstable frames, found is false and calibration changes nothing.
        calibration.ApplyCalibrationToData(faceTrackingData, faceParameters);
        bool faceIsActuallyFound = faceFound && facefoundStabilised;
        // Listeners get null data and parameters when no stable face exists.
        faceTrackingEvent.Invoke(faceIsActuallyFound, faceIsActuallyFound ? faceTrackingData : null, faceIsActuallyFound ? faceParameters : null);

    }

    private void OnGUI()
    {
        if (!PlatformHelper.IsAndroid || VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.Mocap4Face)
        {
            return;
        }

        if (debugView)
        {
            drawDebug();
        }
    }

    public void RequestedCameraPermission()
    {
        requestedCameraPermission = true;
    }
    
    private void waitUntilCameraAvailable()
    {
        // Selecting any other tracking type destroys the cat preview and ends polling for good.
        if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.Mocap4Face)
        {
            if (AndroidCatPreviewContainer != null)
            {
                Destroy(AndroidCatPreviewContainer);
                AndroidCatPreviewContainer = null;
            }
            CancelInvoke("waitUntilCameraAvailable");
            return;
        }

        // While Mocap4Face is selected, the cat preview is enabled on each poll.
        AndroidCatPreviewContainer?.SetActive(true);
        
        if (!trackerStarted)
        {
            if (AvailabilityCheck.HasCameraPermissionAndroid())
            {
                // A null key is replaced by an empty string before initialization.
                if (apiKey == null)
                    apiKey = string.Empty;

                FacemojiAPI.Instance.Initialize(apiKey, TrackerCallback_OnActivate, TrackerCallback_OnBlendShapeNames, TrackerCallback_OnBlendShapeValues, TrackerCallback_OnHeadRotation, TrackerCallback_OnFaceFoundStateChanged);

                FacemojiAPI.Instance.Resume();
                
                trackerStarted = true;
                CancelInvoke("waitUntilCameraAvailable");
                
                // FPS logging starts 16.54 s after initialization and repeats every 6 s.
                InvokeRepeating("printFPS", 16.54f, TIME_BETWEEN_FPS_CHECKS);  
            }
            else if (requestedCameraPermission)
            {
                // Without permission, a pending request shows the permission message once. The
                // flag then stays clear until RequestedCameraPermission is called again.
                requestedCameraPermission = false;
                AvailabilityCheck.ShowCameraPermissionMessage();
            }
        }
    }

    private void printFPS()
    {
        // Packets per second over the last window: 180 packets in 6 s gives 30.0.
        float currentFPS = gotDataCounter / TIME_BETWEEN_FPS_CHECKS;
        gotDataCounter = 0;

        // The first call is not printed, because its counter holds every packet since start-up
        // rather than one window.
        if (printedFPSTimes != 0)
        {
            PrintDebug(string.Format("Current face tracker FPS: {0:0.0}", currentFPS));
        }

        // Tracing the counter, seven values are printed, on calls two to eight, before the repeat
        // is cancelled.
        if (printedFPSTimes >= 7)
        {
            CancelInvoke("printFPS");
            return;
        }
        printedFPSTimes++;
    }

    public void ConverterChanged(string newName, IARCoreToLive2DConverter newConverter)
    {
        if (newConverter == null)
            return;
        // The parameter set is rebuilt from what the new converter offers before the converter
        // itself is swapped.
        faceParameters = new FaceParameters(newConverter.OfferedParameters());
        mocap4FaceToLive2DConverter = newConverter;            
    }
    
    public static void PrintDebug(string debugText, bool fromThread = false)
    {
        if (fromThread)
        {
            // Callers off the main thread pass true, so Debug.Log is reached only from Update.
            logsToPrintNextFrame.Enqueue(debugText);
            return;
        }

        Debug.Log(DEBUG_TAG + " " + debugText);
    }

    private void drawDebug()
    {
        if (debugView)
        {
            Rect position = new Rect(20, 100, 100, 40);

            // Styles are built once, on the first debug draw.
            if (_style == null)
            {
                _style = new GUIStyle();
                _style.fontSize = 30;
                _style.normal.textColor = Color.black;
                _BarStyle = new GUIStyle();
                _BarStyle.normal.background = Texture2D.whiteTexture;
                _BgBarStyle = new GUIStyle();
                _BgBarStyle.normal.background = Texture2D.blackTexture;
            }

            GUI.Label(position, "blendShapesInput: " + blendshapeValues, _style);
            position.y += 40f;

            if (blendshapeValues != null && blendshapeNames != null)
            {
                for (int i = 0; i < blendshapeNames.Length; i++)
                {
                    position.x = 20;
                    position.width = 200;
                    GUI.Label(position, blendshapeNames[i], _style);

                    position.x = 300;
                    GUI.Label(position, blendshapeValues[i].ToString(), _style);

                    position.x = 600;
                    GUI.Box(position, "", _BgBarStyle);
                    // Each bar is drawn over a black background box and is 200 pixels wide at a
                    // value of 1.
                    position.width = 200 * blendshapeValues[i];
                    GUI.Box(position, "", _BarStyle);

                    position.y += 40;
                }
            }
        }
    }
    
    protected virtual void TrackerCallback_OnActivate(bool activated)
    {
        if (activated)
        {
            PrintDebug("API activation was successful.", true);
            FacemojiAPI.Instance.Resume();
        }
        else
        {
            PrintDebug("API activation unsuccessful but API will still work.", true);
        }
    }

    protected virtual void TrackerCallback_OnBlendShapeNames(string[] names)
    {
        // Builds a comma-separated list, then strips the trailing separator.
        string printedNames = names.Aggregate("Got blendshape names from Android tracker: ", (current, item) => current + (item + ", "));
        if (printedNames.Length > 10)
            printedNames = printedNames.Remove(printedNames.Length - 2);

        PrintDebug(printedNames, true);
        // New names change which keys Update writes into BlendShapes, starting from the next
        // stable frame.
        blendshapeNames = names;
    }

    protected void TrackerCallback_OnFaceFoundStateChanged(bool found)
    {
    }

    protected virtual void TrackerCallback_OnBlendShapeValues(float[] newBlendshapeValues)
    {
    }

    protected virtual void TrackerCallback_OnHeadRotation(Quaternion rotation)
    {
    }
}
