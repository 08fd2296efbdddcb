// This interpolator takes in time changes on updates and smoothes out the changes to the point positions based on the old hand tracking values and the new ones
// It interpolates between the update calls based on the time difference between the last and current timestamps and the interpolation timestamp

using UnityEngine;
using System.Linq;

/// <summary>
/// Keeps two hand-point snapshots per hand and lerps between them each frame, using the gap between
/// the two newest camera timestamps as the time span. A frame without a tracked hand extrapolates
/// that hand from its last smoothed step.
/// </summary>
public class HandTimeInterpolator
{

    private float interpolateT = 0f;                   // interpolation time value
    private float updateT = 0f;                        // time of last UpdateTime call
    private double lastT = 0f;                         // timestamp of last hand detection
    private double currentT = 0f;                      // timestamp of current hand detection
    /// <summary>
    /// Counts calls to UpdateTime up to 2. Interpolate returns 0 until two snapshots exist, so a
    /// valid timestamp gap is needed before any lerp.
    /// </summary>
    private int gotData = 0;
    private float interpolationValue;
    private float extrapolationMultiplierLeft;
    private float extrapolationMultiplierRight;

    /// <summary>
    /// Caps the lerp factor at 1 so a late packet holds at the newest snapshot instead of
    /// overshooting it.
    /// </summary>
    private float clamp = 1.0f;     // Maximum multiplier for interpolation

    // Hand landmarks current and last value arrays
    private Vector3[] current_points3D_left = new Vector3[21];
    private Vector3[] future_points3D_left = new Vector3[21];
    public Vector3[] LeftHandPoints = new Vector3[21];

    private Vector3[] current_points3D_right = new Vector3[21];
    private Vector3[] future_points3D_right = new Vector3[21];
    public Vector3[] RightHandPoints = new Vector3[21];

    private Vector3[] current_points3D_difference_left = new Vector3[21];
    private Vector3[] current_points3D_difference_right = new Vector3[21];

    /// <summary>
    /// Must run once per accepted packet, before Interpolate, so updateT marks when the newest
    /// snapshot arrived.
    /// </summary>
    public void UpdateTime(Hands newHandData, float extrapolationMultiplierLeftHand, float extrapolationMultiplierRightHand)
    {
        extrapolationMultiplierLeft = extrapolationMultiplierLeftHand;
        extrapolationMultiplierRight = extrapolationMultiplierRightHand;
        updateT = Time.time;     // get the real time the last handpoint update arrived
        // The old current timestamp becomes lastT, so currentT - lastT is the camera-time gap
        // between the last two packets.
        lastT = currentT;        // move the current timestamp to the last timestamp

        // the timestamp we get from the camera is vastly higher than unity ingame time, therefor we use this method of interpolation
        currentT = newHandData.Timestamp;

        if (gotData < 2)
            gotData++;

        swapData(newHandData);
    }
    
    public float Interpolate()
    {
        interpolateT = Time.time;        // get the real unity time
       
        // Also returns early when no Unity time has passed since the update, which keeps the
        // factor from being taken at zero elapsed time.
        if (interpolateT == updateT || gotData < 2)         // if no data yet return 0
            return 0;
        
        // Unity seconds are divided by the camera timestamp gap, so the factor only suits
        // timestamps of matching units. Example: 0.02 s elapsed over a gap of 0.04 gives 0.5. A
        // gap of 0 gives infinity, which the clamp turns into 1.
        interpolationValue = Mathf.Min((interpolateT - updateT) / (float)(currentT - lastT), clamp);        // calculate the interpolation multiplier

        InterpolateCurrentValues();

        return interpolationValue;
    }

    /// <summary>
    /// Shifts future to current, then makes a new future. This order matters because each step
    /// vector is taken against the old future before it is replaced.
    /// </summary>
    private void swapData(Hands newHandData)
    {
        if (newHandData.LeftHand.Tracked == true)
        {
            current_points3D_difference_left = newHandData.LeftHand.Points.Zip(future_points3D_left, (x, y) => x - y).ToArray();
            current_points3D_left = future_points3D_left;
            // Cloned so later changes to the packet's array do not change the stored snapshot.
            future_points3D_left = (Vector3[])newHandData.LeftHand.Points.Clone();
        }
        else
        {
            current_points3D_left = future_points3D_left;
            // With no tracking, the last step is scaled by the extrapolation multiplier and added
            // again, so the hand drifts on with a shrinking motion instead of freezing.
            future_points3D_left = future_points3D_left.Zip(current_points3D_difference_left, (x, y) => x + y * extrapolationMultiplierLeft).ToArray();
        }
        if (newHandData.RightHand.Tracked == true)
        {
            current_points3D_difference_right = newHandData.RightHand.Points.Zip(future_points3D_right, (x, y) => x - y).ToArray();
            current_points3D_right = future_points3D_right;
            future_points3D_right = (Vector3[])newHandData.RightHand.Points.Clone();
        }
        else
        {
            current_points3D_right = future_points3D_right;
            future_points3D_right = future_points3D_right.Zip(current_points3D_difference_right, (x, y) => x + y * extrapolationMultiplierRight).ToArray();
        }

        // Blends each point's step 40/60 with the mean step of all 21 points. Example: a point
        // step of 1 with a mean of 0 becomes 0.4. Later extrapolation then moves the hand more as
        // one rigid body.
        Vector3 handPointsAverage = new Vector3(0, 0, 0);
        foreach (Vector3 point in current_points3D_difference_right)
        {
            handPointsAverage += point;
        }
        handPointsAverage /= 21;
        for (int i = 0; i < 21; i++)
        {
            current_points3D_difference_right[i] = current_points3D_difference_right[i] * 0.4f + handPointsAverage * 0.6f;
        }

        handPointsAverage = new Vector3(0, 0, 0);
        foreach (Vector3 point in current_points3D_difference_left)
        {
            handPointsAverage += point;
        }
        handPointsAverage /= 21;
        for (int i = 0; i < 21; i++)
        {
            current_points3D_difference_left[i] = current_points3D_difference_left[i] * 0.4f + handPointsAverage * 0.6f;
        }
    }

    private void InterpolateCurrentValues()
    {
        for (int i = 0; i < 21; i++)
        {
            LeftHandPoints[i] = Vector3.Lerp(current_points3D_left[i], future_points3D_left[i], interpolationValue);
            RightHandPoints[i] = Vector3.Lerp(current_points3D_right[i], future_points3D_right[i], interpolationValue);
        }
    }

    public double GetDataTimestamp()
    {
        return this.currentT;
    }
}
