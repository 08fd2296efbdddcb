using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// this class contains face found checks that should be present from main app. that would reduce spelling errors and complex code to check face_found flag in other places.
public class FaceFoundChecker : MonoBehaviour
{
    /// <summary>
    /// checkTimestamp runs this many times a second, after a 0.7 s delay.
    /// </summary>
    private const float CHECK_TIMES_PER_SECOND = 10f;
    /// <summary>
    /// Timeout in FaceCurrentlyFound is 0.1 × 15 = 1.5 s without an update.
    /// </summary>
    public const float TIME_BETWEEN_FACE_CHECKS = 0.1f;

    [SerializeField]
    private bool found;
    private FaceTrackingData face;
    private Queue<bool> faceFoundQueue = new Queue<bool>();

    private long currentNewestTimestamp; //received from APIs
    private long recordedTimestamp;
    private long invalidTimestamp;

    private static FaceFoundChecker _instance;
    private static bool faceFound = false; // value of 'found' when update was last received. used for timeout functionality, in case app doesnt receive updates anymore
    private static float lastTimeWhenUpdateReceived = -1f; // to provide 'found == false' when face tracker has stopped sending params. then it is counted as 'not found'. doesnt need to verify faces on its own any more

    private void Awake()
    {
        // The last instance to wake becomes the shared one. Instance() returns null before any
        // Awake.
        _instance = this;
    }

    // Start is called before the first frame update
    private void Start()
    {
        InvokeRepeating(nameof(checkTimestamp), 0.7f, 1f / CHECK_TIMES_PER_SECOND);
    }

    /// <summary>
    /// If the newest timestamp has not changed since the previous check, it is marked invalid.
    /// Desktop updates that still carry it then count as not found.
    /// </summary>
    private void checkTimestamp()
    {
        if (currentNewestTimestamp == recordedTimestamp)
        {
            invalidTimestamp = currentNewestTimestamp;
        } 
        else
        {
            // 0 here means "nothing marked invalid".
            invalidTimestamp = 0;
        }

        recordedTimestamp = currentNewestTimestamp;
    }

    public static FaceFoundChecker Instance()
    {
        return _instance;
    }

    /// <summary>
    /// Receives new data and updates state within this class.
    /// The 'trackers' (PCVTS, iOS) are a little buggy, and need to be slightly 'verified'.
    /// 
    /// Empiric observations show that the effects on accuracy are not too strong, but for smooth operation I advise that this method is used to verify 'face found' and other tracking params.
    /// </summary>
    /// <param name="faceFoundInThisFrame">If set to <c>true</c> face found.</param>
    /// <param name="face">Face tracking params.</param>
    public void UpdateFaceTrackingData(bool faceFoundInThisFrame, FaceTrackingData face, FaceParameters newFaceParameters)
    {
        // used to 'verify' face after update was received from tracking plugin    
        found = faceFoundInThisFrame;
        this.face = face;

        if (PlatformHelper.IsDesktop)
        {
            // used to 'verify' face after update was received from apis
            if( newFaceParameters != null)
            {
                // Only the desktop path uses timestamps. Other platforms trust
                // faceFoundInThisFrame as given.
                currentNewestTimestamp = newFaceParameters.timestamp;
                if( currentNewestTimestamp == invalidTimestamp)
                {
                    found = false;
                }                
            } else
            {
                found = false;
            }           
        }

        // Keeps the last 5 results. Any true among them reports found, so one hit followed by four
        // misses still reads as found, and five misses in a row are needed to report lost.
        faceFoundQueue.Enqueue(found);
        while (faceFoundQueue.Count > 5)
        {
            faceFoundQueue.Dequeue();
        }

        bool aggregatedOutput = faceFoundQueue.Any(x => x == true);

        found = aggregatedOutput;
        faceFound = aggregatedOutput;

        // Static and shared, so the timeout covers whichever instance last received data.
        lastTimeWhenUpdateReceived = Time.time;
    }

    public static bool FaceCurrentlyFound()
    {
        // A face reported by an API plugin counts as found even after the tracker update timeout.
        if (Executor_InjectParameterDataRequest.FaceFoundByAtLeastOneAPIPlugin())
        {
            return true;
        }

        // no face updates received at all.
        bool timedOut = Time.time > lastTimeWhenUpdateReceived + (TIME_BETWEEN_FACE_CHECKS * 15);
        // After 1.5 s with no update, the stored result is ignored.
        if (timedOut)
        {
            return false;
        }

        // The Tobii flag only counts while tracker updates are still arriving.
        return faceFound || Executor_InjectParameterDataRequest.FaceFoundByAtLeastOneAPIPlugin() || TobiiEyeTrackerData.FaceFound;
    }
}
