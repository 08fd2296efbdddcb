/*
 * Holds the recorded values and timestamps of one Live2D parameter, plus a fitted spline and a
 * smoothing setting. It can be sampled at a normalized position from 0 to 1 in three ways: Raw
 * picks a stored value, RawInterpolated blends two neighbouring values and Bezier delegates to the
 * spline. Fields marked NonSerialized hold runtime links to the store, the Cubism parameter and
 * the spline, and serializers that honour the attribute leave them out.
 */
using System.Collections.Generic;
using UnityEngine;
using burningmime.curves;
using System;
using Live2D.Cubism.Core;

[Serializable]
public class CubismParamTimeSeries
{
    [NonSerialized]
    public CubismParamTimeSeriesStore store;

    [NonSerialized]
    public CubismParameter param;

    public bool included = true;

    [NonSerialized]
    public Spline curve;

    public enum CubismParamTimeSeriesSamplerType { Raw, RawInterpolated, Bezier };

    public float smoothingFactor;

    public string paramName;
    public List<float> values = new List<float>();
    public List<float> timestamps = new List<float>();

    public bool isRepeat = false;

    public Vector2 Sample(CubismParamTimeSeriesSamplerType sampleType, float samplePosition)
    {
        samplePosition = Mathf.Clamp01(samplePosition);

        if (sampleType == CubismParamTimeSeriesSamplerType.Raw)
        {
            int valuesCount = values.Count - 1;

            if (values != null)
            {
                // The index is floor(position × (count − 1)); e.g. 5 values at 0.6 gives index 2.
                return new Vector2(samplePosition, values[(int)(samplePosition * valuesCount)]);
            } else
            {
                return new Vector2(samplePosition, 0f);
            }          
        }
        else if (sampleType == CubismParamTimeSeriesSamplerType.RawInterpolated)
        {
            int valuesCount = values.Count - 1;

            // E.g. 5 values at 0.6 gives indices 2 and 3 at positions 0.5 and 0.75, weight 0.4,
            // and a result of 0.6 × v2 + 0.4 × v3.
            int beforeIndex = (int)(samplePosition * valuesCount);
            int afterIndex = beforeIndex + 1;

            // At position 1 there is no next value, so the last one is returned.
            if (afterIndex > valuesCount)
            {
                return new Vector2(samplePosition, values[beforeIndex]);
            }

            float beforeValue = values[beforeIndex];
            float afterValue = values[afterIndex];

            float beforeDataPointPos = ((float)(beforeIndex)) / valuesCount;
            float afterDataPointPos = ((float)(afterIndex)) / valuesCount;

            float intermediatePos = (Mathf.InverseLerp(beforeDataPointPos, afterDataPointPos, samplePosition)).ClampBetween(0f, 1f);

            float afterWeight = (1f - intermediatePos);

            return new Vector2(samplePosition, (beforeValue * afterWeight) + (afterValue * intermediatePos));
        }
        else if (sampleType == CubismParamTimeSeriesSamplerType.Bezier)
        {
            if (curve != null)
            {
                return curve.Sample(samplePosition);
            }
            else
            {
                return new Vector2(samplePosition, 0f);
            }         
        }

        return new Vector2(samplePosition, 0f);
        
    }

    public float GetLengthSeconds()
    {
        // Returns the last timestamp and throws on an empty list.
        return timestamps[timestamps.Count - 1];
    }

    public int GetCurveCount()
    {
        if (curve != null && curve.Curves != null)
        {
            return curve.Curves.Count;
        }

        return 0;
    }

    public int GetRawDataCount()
    {
        if (values != null)
        {
            return values.Count;
        }

        return 0;
    }

    public float GetSmoothingFactor()
    {
        // The raw field may lie outside 0 to 1; this accessor clamps it.
        return Mathf.Clamp01((float)smoothingFactor);
    }

    public float SampleAtXPosition(float xPosToSample)
    {
        if (curve != null)
        {
            return curve.SampleAtXPosition(xPosToSample);
        }

        return 0f;
    }
}
