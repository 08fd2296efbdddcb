using UnityEngine;

/// <summary>
/// A rotation that turns smoothly towards its target.
/// </summary>
public class FadeQuaternion : ValueFader
{
    public Quaternion Value;
    public Quaternion Target;
    public float SmoothTime;

    public FadeQuaternion(float smoothTime, float zAngle)
    {
        SmoothTime = smoothTime;
        Value = Quaternion.Euler(0f, 0f, zAngle);
        Target = Value;
    }

    public void SetTargetQuaternionZ(float zAngle)
    {
        Target = Quaternion.Euler(0f, 0f, zAngle);
    }

    public void SetValueQuaternionZ(float zAngle)
    {
        Value = Quaternion.Euler(0f, 0f, zAngle);
    }

    public void Update()
    {
        float t = SmoothTime <= 0f ? 1f : 1f - Mathf.Exp(-Time.deltaTime / SmoothTime);
        Value = Quaternion.Slerp(Value, Target, t);
    }
}
