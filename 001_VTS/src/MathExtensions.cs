using System;
using UnityEngine;

/// <summary>
/// Number helpers, callable as extensions on the value.
/// </summary>
public static class MathExtensions
{
    private const float DEFAULT_TOLERANCE = 0.00001f;

    public static float Clamp01(this float f)
    {
        return ClampBetween(f, 0f, 1f);
    }

    public static float ClampPlusMinusOne(this float f)
    {
        return ClampBetween(f, -1f, 1f);
    }

    /// <summary>
    /// NaN becomes min. Bounds given the other way round are swapped (callers pass reversed output ranges, e.g. 1 to -1).
    /// </summary>
    public static float ClampBetween(this float f, float min, float max)
    {
        if (min > max)
        {
            (min, max) = (max, min);
        }

        if (float.IsNaN(f) || f < min)
        {
            return min;
        }
        return f > max ? max : f;
    }

    public static float ClampBetween(this float f, MinMax range)
    {
        return ClampBetween(f, range.Min, range.Max);
    }

    public static int ClampBetween(this int f, int min, int max)
    {
        (min, max) = min > max ? (max, min) : (min, max); // reversed bounds swapped, as for floats
        return f < min ? min : (f > max ? max : f);
    }

    public static int ClampInt_0_100(this int f)
    {
        return ClampBetween(f, 0, 100);
    }

    /// <summary>
    /// Clamps the value in place and tells whether it had to be changed.
    /// </summary>
    public static bool ClampBetweenAndCheck(ref int f, int min, int max)
    {
        int clamped = ClampBetween(f, min, max);
        bool changed = clamped != f;
        f = clamped;
        return changed;
    }

    public static bool ClampBetweenAndCheck(ref float f, float min, float max)
    {
        float clamped = ClampBetween(f, min, max);
        bool changed = clamped != f;
        f = clamped;
        return changed;
    }

    public static float Average(this float first, float second)
    {
        return (first + second) / 2f;
    }

    public static float Average(params float[] values)
    {
        if (values == null || values.Length == 0)
        {
            return 0f;
        }
        float sum = 0f;
        foreach (float value in values)
        {
            sum += value;
        }
        return sum / values.Length;
    }

    /// <summary>
    /// Maps value from the range [min, max] onto [giveMin, giveMax], extrapolating outside it.
    /// </summary>
    public static float Map(this float value, float min, float max, float giveMin, float giveMax)
    {
        if (max == min)
        {
            return giveMin;
        }
        return giveMin + (value - min) * (giveMax - giveMin) / (max - min);
    }

    public static float Scale(this float value, float min, float max, float giveMin, float giveMax)
    {
        return Map(value, min, max, giveMin, giveMax);
    }

    public static int FloorToInt(this float f)
    {
        return Mathf.FloorToInt(f);
    }

    public static float MapAndClamp(this float value, float min, float max, float giveMin, float giveMax)
    {
        return ClampBetween(Map(value, min, max, giveMin, giveMax), Math.Min(giveMin, giveMax), Math.Max(giveMin, giveMax));
    }

    public static bool IsValidNumber(this float f)
    {
        return !float.IsNaN(f) && !float.IsInfinity(f);
    }

    public static bool IsValidNumberBetween(this float f, float min = 0f, float max = 1f)
    {
        return IsValidNumber(f) && f >= min && f <= max;
    }

    public static bool FloatEquals(this float a, float b, float tolerance = DEFAULT_TOLERANCE)
    {
        return Math.Abs(a - b) <= tolerance;
    }

    /// <summary>
    /// Euler angles in degrees, each between -180 and 180.
    /// </summary>
    public static Vector3 QuaternionToEuler(this Quaternion q)
    {
        return Make360AngleBetweenPlusMinus180(q.eulerAngles);
    }

    public static Quaternion EulerToQuaternion(Vector3 euler)
    {
        return Quaternion.Euler(euler);
    }

    public static Vector3 Make360AngleBetweenPlusMinus180(Vector3 angles)
    {
        return new Vector3(toPlusMinus180(angles.x), toPlusMinus180(angles.y), toPlusMinus180(angles.z));
    }

    private static float toPlusMinus180(float angle)
    {
        angle %= 360f;
        if (angle > 180f)
        {
            angle -= 360f;
        }
        else if (angle < -180f)
        {
            angle += 360f;
        }
        return angle;
    }

    /// <summary>
    /// Smooths each Euler angle towards the target, taking the short way around.
    /// </summary>
    public static Quaternion SmoothDampQuaternion(Quaternion current, Quaternion target, ref Vector3 velocity, float smoothTime)
    {
        Vector3 c = current.eulerAngles;
        Vector3 t = target.eulerAngles;
        return Quaternion.Euler(
            Mathf.SmoothDampAngle(c.x, t.x, ref velocity.x, smoothTime),
            Mathf.SmoothDampAngle(c.y, t.y, ref velocity.y, smoothTime),
            Mathf.SmoothDampAngle(c.z, t.z, ref velocity.z, smoothTime));
    }

    /// <summary>
    /// A rotation read from data is usable when no component is NaN and it is not all zeros.
    /// </summary>
    public static bool IsValid(this Quaternion q)
    {
        bool anyNaN = float.IsNaN(q.x) || float.IsNaN(q.y) || float.IsNaN(q.z) || float.IsNaN(q.w);
        return !anyNaN && (q.x != 0f || q.y != 0f || q.z != 0f || q.w != 0f);
    }
}
