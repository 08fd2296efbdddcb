/*
 * Smooths Mocap4Face packets by blending between the two most recent ones over time. UpdateTime
 * moves the newer packet into currentTrackingData, stores the incoming one as future and records
 * the times. Interpolate then lerps each value from current to future by how much of the last
 * packet interval has passed since that update, writing into TrackingData. The output therefore
 * trails the newest packet by about one interval.
 */
using System;
using UnityEngine;

public class Mocap4FaceTrackingDataTimeInterpolator
{
    /// <summary>
    /// Array length is the number of Mocap4FaceBlendshapes names; incoming arrays must hold at
    /// least this many values.
    /// </summary>
    private int dataCount = Enum.GetNames(typeof(Mocap4FaceBlendshapes)).Length;

    public float[] currentTrackingData;
    private float[] futureTrackingData;
    public float[] TrackingData;

    private double interpolateT, updateT;
    private double lastT, currentT;
    private int gotData; // amount of received packages (0 = nothing, 1 = one package in currentTrackingData, 2 = two packages in currentTrackingData and futureTrackingData)
    private double interpolationValue; // 0 = currentTrackingData... 1 = futureTrackingData

    public Mocap4FaceTrackingDataTimeInterpolator()
    {
        currentTrackingData = new float[dataCount];
        futureTrackingData = new float[dataCount];
        TrackingData = new float[dataCount];
    }

    public void UpdateTime(float[] newTrackingData, double newTimestamp)
    {
        updateT = TimeHelper.UnixTimestampMilliseconds() / 1000.0;
        lastT = currentT;
        currentT = newTimestamp;

        if (gotData < 2)
            gotData++;

        swapData(newTrackingData);
    }

    public float Interpolate()
    {
        interpolateT = TimeHelper.UnixTimestampMilliseconds() / 1000.0;

        // Until two packets exist, TrackingData stays unchanged and 0 is returned.
        if (gotData < 2)
            return 0;

        // With packets 40 ms apart, the blend factor is 0.5 at 20 ms after the last update, and it
        // clamps at 1 once the interval has passed.
        interpolationValue = Math.Max(Math.Min((interpolateT - updateT) / (float)(currentT - lastT), 1), 0);
        InterpolateCurrentValues();

        return (float)interpolationValue;
    }

    private void swapData(float[] newTrackingData)
    {
        for (int i = 0; i < dataCount; i++)
        {
            currentTrackingData[i] = futureTrackingData[i];
        }
        for (int i = 0; i < dataCount; i++)
        {
            futureTrackingData[i] = newTrackingData[i];
        }
    }

    private void InterpolateCurrentValues()
    {
        for (int i = 0; i < dataCount; i++)
        {
            TrackingData[i] = Mathf.Lerp(currentTrackingData[i], futureTrackingData[i], (float)interpolationValue);
        }
    }

    public double GetDataTimestamp()
    {
        return currentT;
    }
}
