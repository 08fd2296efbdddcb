using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Request executor for checking if the VTuber's face is detected by the tracker or not.
/// Note: While this is a request executor, it doesn't listen to socket messages directly.
/// Instead, it's being used as data source, reading data from any received tracking data.
/// </summary>
public class Executor_FaceFoundRequest : IAPIRequestExecutor<FaceFoundRequest>
{
    /// <summary>
    /// This is the smoothed result that requests read. UpdateFaceTrackingData overwrites it.
    /// </summary>
    bool faceFound = false;
    private FaceTrackingData face;

    private long currentNewestTimestamp = 0;
    private long recordedTimestamp = 0;
    private long invalidTimestamp = 0;

    private Queue<bool> faceFoundQueue = new Queue<bool>();


    #region Execution

    protected override void ExecuteInternal(APIBaseMessage<FaceFoundRequest> payload)
    {
        APIBaseMessage<FaceFoundResponse> response = VTubeStudioAPI.GetBasicResponse<FaceFoundResponse>(payload.websocketSessionID, payload.requestID, nameof(FaceFoundResponse));
        response.data = new FaceFoundResponse();
        // An eye tracker reporting a face makes the answer true regardless of the face tracking
        // result.
        response.data.found = faceFound || TobiiEyeTrackerData.FaceFound; // If tobii tracking data is to be overridden, then face tracking must be considered valid
        VTubeStudioAPI.sendToSession(response);
    }

    protected override bool InitializeInternal()
    {
        // We don't need any initialization on this executor as it doesn't depend  directly on any inputs being available.
        return true;
    }

    protected override string GetExecutorRequestName()
    {
        return nameof(FaceFoundRequest);
    }

    private void Start()
    {
        // Set to false after some time
        if (PlatformHelper.IsDesktop)
        {
            // This only runs on desktop. Elsewhere invalidTimestamp stays 0, so stuck timestamps
            // are never detected.
            InvokeRepeating(nameof(checkTimestamp), .7f, .7f);
        }
    }

    /// <summary>
    /// Runs every 0.7 s. If no new timestamp arrived since the last check, the current one is
    /// marked invalid. From then on, frames carrying that same timestamp count as face-not-found.
    /// </summary>
    private void checkTimestamp()
    {
        if (currentNewestTimestamp == recordedTimestamp)
        {
            // Timestamp is stuck, mark this one as unreliable
            invalidTimestamp = currentNewestTimestamp;
        }
        else
        {
            // Back to normal
            invalidTimestamp = 0;
        }

        // Save
        recordedTimestamp = currentNewestTimestamp;
    }

    /// <summary>
    /// Updates the cached data about the most recent face tracking payload.
    /// </summary>
    public void UpdateFaceTrackingData(bool faceFound, FaceTrackingData face, FaceParameters newFaceParameters)
    {
        this.faceFound = faceFound;
        this.face = face;

        // Validate timestamp if set
        if (newFaceParameters != null)
        {
            currentNewestTimestamp = newFaceParameters.timestamp;

            // A frame whose timestamp equals the stuck one is treated as stale. With a timestamp
            // of 0, this also matches the "not stuck" value 0.
            if (currentNewestTimestamp == invalidTimestamp)
            {
                this.faceFound = false;
            }
        }
        else
        {
            // Without face parameters, the frame always counts as no face.
            this.faceFound = false;
        }

        // Save new value in queue
        faceFoundQueue.Enqueue(this.faceFound);

        // Delete old values
        while(faceFoundQueue.Count > 5)
        {
            faceFoundQueue.Dequeue();
        }

        // If any value in the queue is true, the final value is true also
        bool anyTrue = faceFoundQueue.Any(x => x);
        this.faceFound = anyTrue;
    }

    /// <summary>
    /// Returns the most recent data about if a face was found.
    /// </summary>
    public bool GetFaceFound()
    {
        return faceFound || TobiiEyeTrackerData.FaceFound; // Return true if tobii tracking data is considered valid and overriding vtube studio tracking
    }

    #endregion
}
