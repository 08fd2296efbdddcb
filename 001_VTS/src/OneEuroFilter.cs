using System;
using UnityEngine;

/// <summary>
/// The 1€ filter (Casiez et al.): a low-pass filter whose cutoff rises with the speed of change,
/// so slow movements are smoothed and fast ones follow with little lag.
/// </summary>
public class OneEuroFilter
{
    /// <summary>
    /// Built from the app's smoothing setting (0 = none, 100 = strongest) and the size of the
    /// value's range, which scales the speed term.
    /// </summary>
    public class OneEuroParams
    {
        public float MinCutoff;
        public float Beta;
        public float DerivateCutoff = 1f;
        public bool PassThrough;

        public OneEuroParams(float smoothing, float valueRange)
        {
            float s = Mathf.Clamp(smoothing, 0f, 100f) / 100f;
            PassThrough = s <= 0f;
            MinCutoff = 20f * Mathf.Pow(0.005f, s);
            Beta = 0.5f * (1f - s) / Math.Max(Math.Abs(valueRange), 0.0001f);
        }
    }

    private OneEuroParams parameters;
    private bool hasLast;
    private float lastValue;
    private float lastDerivate;
    private float lastTime;

    public OneEuroFilter(OneEuroParams parameters)
    {
        this.parameters = parameters;
    }

    public void SetFilterParams(OneEuroParams newParameters)
    {
        parameters = newParameters;
    }

    public float Filter(float value)
    {
        float now = Time.time;
        if (!hasLast || parameters.PassThrough)
        {
            hasLast = true;
            lastValue = value;
            lastDerivate = 0f;
            lastTime = now;
            return value;
        }
        float dt = now - lastTime;
        if (dt <= 0f)
        {
            dt = 1f / 60f;
        }
        lastTime = now;
        float derivate = (value - lastValue) / dt;
        lastDerivate = lerp(lastDerivate, derivate, alpha(parameters.DerivateCutoff, dt));
        float cutoff = parameters.MinCutoff + parameters.Beta * Math.Abs(lastDerivate);
        lastValue = lerp(lastValue, value, alpha(cutoff, dt));
        return lastValue;
    }

    private static float alpha(float cutoff, float dt)
    {
        float tau = 1f / (2f * Mathf.PI * cutoff);
        return 1f / (1f + tau / dt);
    }

    private static float lerp(float from, float to, float a)
    {
        return from + a * (to - from);
    }
}
