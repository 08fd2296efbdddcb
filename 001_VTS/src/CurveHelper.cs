using UnityEngine;

/// <summary>
/// The easing curves of item/model fades, sampled at 0..1.
/// </summary>
public class CurveHelper : SingletonMonoBehaviour<CurveHelper>
{
    private void Awake()
    {
        InitializeSingleton(this);
    }

    public float SampleCurveAt(CurveFadeMode mode, float t)
    {
        t = Mathf.Clamp01(t);
        switch (mode)
        {
            case CurveFadeMode.easeIn:
                return t * t;
            case CurveFadeMode.easeOut:
                return 1f - (1f - t) * (1f - t);
            case CurveFadeMode.easeBoth:
                return t * t * (3f - 2f * t);
            case CurveFadeMode.overshoot:
                float s = 1.70158f;
                float u = t - 1f;
                return 1f + (s + 1f) * u * u * u + s * u * u;
            case CurveFadeMode.zip:
                return 1f - Mathf.Pow(1f - t, 5f);
            default:
                return t;
        }
    }
}
