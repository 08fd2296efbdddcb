/*
 * Holds one parameter's recorded samples and a cache of fitted splines keyed by smoothing factor.
 * The main thread sets the active factor and reads splines. The fitter thread calls Fit, which
 * builds a point list from the samples, turns the smoothing factor into the tolerance passed to
 * CurveFit.Fit and caches the resulting spline. Cached splines are never removed, so going back to
 * an earlier factor is served from the cache.
 */
using System.Collections.Generic;
using UnityEngine;
using burningmime.curves;
using System.Collections.Concurrent;

public class BezierFitterThreadDataEntry
{
    public const bool RestrictBeziers = true; // Restricts curves to only have controlpoints within the 0-1 boundary. 

    private string entryID;

    private List<float> data;
    private List<float> timestamps;

    private const float preprocessFactor = 1f;

    private ConcurrentDictionary<float, Spline> smoothedSplines =
        new ConcurrentDictionary<float, Spline>();

    /// <summary>
    /// volatile, because the main thread writes it and the fitter thread reads it. It starts at
    /// float.MinValue.
    /// </summary>
    private volatile float currentSmoothing = float.MinValue;

    private int dataPointCount;
    private float maxTimestamp;

    public const bool doTimestampCorrection = true;
    public const bool linearize = true;

    public BezierFitterThreadDataEntry(CubismParamTimeSeries timeSeries)
    {
        this.entryID = timeSeries.paramName;

        // The lists are referenced, not copied. Count and length are captured now, so samples
        // added later are not fitted.
        this.data = timeSeries.values;
        this.timestamps = timeSeries.timestamps;
        this.dataPointCount = timeSeries.GetRawDataCount();
        this.maxTimestamp = timeSeries.GetLengthSeconds();
    }

    public string GetEntryID()
    {
        return this.entryID;
    }

    public void SetActiveSmoothingFactor(float requestedSmoothing)
    {
        currentSmoothing = requestedSmoothing;
    }

    public Spline TryGetWithSmoothingFactor(float smoothingFactor)
    {
        if (smoothedSplines.IsEmpty)
        {
            return null;
        }

        Spline intendedSpline;

        if (smoothedSplines.TryGetValue(smoothingFactor, out intendedSpline))
        {
            return intendedSpline;
        }

        // spline with intended smoothing is not yet available
        // find the closest alternative and return it

        float bestSmoothingDelta = float.MaxValue;
        float bestCandidate = float.MinValue;

        // Picks the cached factor nearest by absolute difference; because the test is <=, the one
        // enumerated later wins a tie.
        foreach (float candidateSmoothing in smoothedSplines.Keys)
        {
            float smoothingDelta = Mathf.Abs(smoothingFactor - candidateSmoothing);

            if (smoothingDelta <= bestSmoothingDelta)
            {
                bestSmoothingDelta = smoothingDelta;
                bestCandidate = candidateSmoothing;
            }
        }

        Spline alternativeSpline;

        if (smoothedSplines.TryGetValue(bestCandidate, out alternativeSpline))
        {
            return alternativeSpline;
        }

        return null;
    }

    public bool HasSmoothingFactor(float smoothingFactor)
    {
        return smoothedSplines.ContainsKey(smoothingFactor);
    }

    public bool IsActiveSmoothingFactor(float requestedSmoothing)
    {
        return (requestedSmoothing == currentSmoothing);
    }

    public bool HasWorkToDo()
    {
        return !HasSmoothingFactor(currentSmoothing);
    }

    public void Fit()
    {
        fit(currentSmoothing);
    }

    private void fit(float smoothingFactor)
    {
        // The cache key is the raw request, so requests of 1.0 and 1.3 are cached separately even
        // though both clamp to 1.
        if (smoothedSplines.ContainsKey(smoothingFactor)) return; // Thread safe (guaranteed atomic)

        float rawSmoothingRequest = smoothingFactor;
        smoothingFactor = smoothingFactor.ClampBetween(0f, 1f);

        List<Vector2> dataContainer = new List<Vector2>();

        float xCompression = 1f;

        float min = float.MaxValue;
        float max = float.MinValue;

        for (int i = 0; i < dataPointCount; i++)
        {
            float timestamp = data[i];

            // x is the sample's time as a fraction of the total length, times count minus one, so
            // it spans 0 to count-1; e.g. with 481 samples over 8 s, a sample at 4 s gets x = 240.
            // y is the parameter value.
            float timestampPos = UnityEngine.Mathf.Clamp01(timestamps[i] / maxTimestamp) * (dataPointCount - 1);

            dataContainer.Add(new Vector2(timestampPos * xCompression, timestamp));

            if (data[i] > max)
            {
                max = data[i];
            }

            if (data[i] < min)
            {
                min = data[i];
            }
        }

        List<Vector2> preprocessedDataContainer = (linearize) ? CurvePreprocess.Linearize(dataContainer, preprocessFactor) : dataContainer;

        // Extra smooth for higher fit settings - it is very rarely useful...
        float smoothnessThreshold = 0.7f; // smoothing factor above which the extra smoothing begins
        // E.g. factor 0.8 gives amount 0.1, so the factor becomes 0.8 + 1.2 = 2.0.
        if (smoothingFactor > smoothnessThreshold)
        {
            float amount = (smoothingFactor - smoothnessThreshold);

            smoothingFactor += (amount * 12f);
        }

        // The value span, at least 2, scales the tolerance through Map.
        float heightRange = Mathf.Max(2f, Mathf.Abs(max - min));

        // E.g. 0.5 becomes 5.5 and 2.0 becomes 20.5, before the height and 1.02 scaling.
        smoothingFactor = 0.5f + (smoothingFactor * 10f);
        smoothingFactor *= MathExtensions.Map(heightRange, 60f, 0.5f, 1f, (1f/60f));
        smoothingFactor *= 1.02f;

        CubicBezier[] curves = CurveFit.Fit(preprocessedDataContainer, smoothingFactor);

        int resolution = 128;
        Spline beziersData = new Spline(curves, resolution, maxTimestamp);

        // TryAdd keeps the first spline if the same key was added in the meantime.
        smoothedSplines.TryAdd(rawSmoothingRequest, beziersData);
    }
}
