using UnityEngine;

/// <summary>Interpolates/smoothens the MediaPipe face tracking data sent by the Android tracker.</summary>
public class VTSAndroidMediaPipeFaceDataInterpolator
{
    /// <summary>
    /// Weight pulling each interpolated value toward the newest sample; 0 gives pure time
    /// interpolation, 1 snaps straight to the newest data. Only written through
    /// SetNewDataInfluence, which clamps it to 0..1.
    /// </summary>
    private float newDataInfluence;
    private MediapipeFaceData previousData;
    private MediapipeFaceData nextData;
    private float unityTimeAtPreviousData;
    private double trackerTimeDelta;

    public MediapipeFaceData CurrentInterpolatedData { get; private set; }

    public void NewDataArrivedFromTracker(MediapipeFaceData newData)
    {
        // Frames without a face are dropped, so the last face pair stays in place and
        // interpolation keeps running on it.
        if (newData == null || !newData.HasFace)
        {
            return;
        }

        if (nextData == null)
        {
            nextData = new MediapipeFaceData(newData);
        }
        else
        {
            // Samples that are out of order or repeated are ignored, which keeps trackerTimeDelta
            // positive.
            if (newData.Timestamp <= nextData.Timestamp)
            {
                return;
            }
            
            previousData = nextData;
            nextData = new MediapipeFaceData(newData);
            trackerTimeDelta = nextData.Timestamp - previousData.Timestamp;
            // Unity time is recorded at arrival so InterpolateData can measure progress in local
            // time against the tracker's own spacing.
            unityTimeAtPreviousData = Time.time;
        }
    }
    
    public float InterpolateData()
    {
        // Nothing is produced until two distinct samples exist. Callers get null data and 0
        // progress.
        if (previousData == null || nextData == null || trackerTimeDelta <= 0)
        {
            CurrentInterpolatedData = null;
            return 0;
        }
        
        // Calculate how far how long (in seconds) ago the previous data arrived on the UnityF end.
        // Since this "is Unity time", even if the device's timestamps were shifted in any way, it won't
        // matter here since we also need experienced the same discrepancies while interpolating.
        float unityTimePreviousDataDelta = (Time.time - unityTimeAtPreviousData);

        // convert it to milliseconds
        unityTimePreviousDataDelta *= 1000;

        // How much of the tracker time (in ms) has passed until now, between the previous and the next tracking data.
        // 0 = previous data, 1 = exactly next data
        float currentProgressAlongTrackerTime = unityTimePreviousDataDelta / (float)trackerTimeDelta;
        // Clamped so a late next sample holds at the newest data instead of extrapolating.
        // Example: 50 ms elapsed over a 33 ms gap gives 1.
        currentProgressAlongTrackerTime = Mathf.Clamp01(currentProgressAlongTrackerTime);

        float newInfluence = Mathf.Clamp01(newDataInfluence);
        float previousInfluence = 1 - newInfluence;
        float nextInfluence = newInfluence;
        
        // Interpolate all members of the data class and store them in the CurrentInterpolatedData
        if (CurrentInterpolatedData == null)
        {
            CurrentInterpolatedData = new MediapipeFaceData();
        }

        CurrentInterpolatedData.Timestamp = Mathf.Lerp((float)previousData.Timestamp, (float)nextData.Timestamp, currentProgressAlongTrackerTime);
        CurrentInterpolatedData.NumberOfFaces = nextData.NumberOfFaces;
        CurrentInterpolatedData.HasFace = nextData.HasFace;
        CurrentInterpolatedData.CameraID = nextData.CameraID;
        CurrentInterpolatedData.CamResolution = nextData.CamResolution;

        // Blends the time-interpolated value with the newest value by the influence weight.
        // Example: influence 0.25 gives lerp*0.75 + next*0.25.
        CurrentInterpolatedData.Position = Vector3.Lerp(previousData.Position, nextData.Position, currentProgressAlongTrackerTime) * previousInfluence + nextData.Position * nextInfluence;
        CurrentInterpolatedData.Rotation = Quaternion.Slerp(previousData.Rotation, nextData.Rotation, currentProgressAlongTrackerTime);
        CurrentInterpolatedData.Rotation = Quaternion.Slerp(CurrentInterpolatedData.Rotation, nextData.Rotation, newInfluence);
        CurrentInterpolatedData.Scale = Vector3.Lerp(previousData.Scale, nextData.Scale, currentProgressAlongTrackerTime) * previousInfluence + nextData.Scale * nextInfluence;
        // Landmark and blendshape counts are fixed at 478 and 52. The data arrays must be at least
        // this long.
        for (int i = 0; i < 478; i++)
        {
            Vector3 landmark = Vector3.Lerp(previousData.Landmarks[i], nextData.Landmarks[i], currentProgressAlongTrackerTime);
            CurrentInterpolatedData.Landmarks[i] = landmark * previousInfluence + nextData.Landmarks[i] * nextInfluence;
        }

        for (int i = 0; i < 52; i++)
        {
            float blendshape = Mathf.Lerp(previousData.Blendshapes[i], nextData.Blendshapes[i], currentProgressAlongTrackerTime);
            CurrentInterpolatedData.Blendshapes[i] = blendshape * previousInfluence + nextData.Blendshapes[i] * nextInfluence;
        }
            
        return currentProgressAlongTrackerTime;
    }

    /// <summary>
    /// CurrentInterpolatedData is kept, but the next InterpolateData call sets it to null until two
    /// new samples arrive.
    /// </summary>
    public void ResetData()
    {
        previousData = null;
        nextData = null;
        unityTimeAtPreviousData = 0f;
        trackerTimeDelta = 0;
    }

    public void SetNewDataInfluence(float newInfluence)
    {
        newDataInfluence = MathExtensions.Clamp01(newInfluence);
    }
}
