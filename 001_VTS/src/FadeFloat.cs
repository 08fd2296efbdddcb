using UnityEngine;

/// <summary>
/// A value that follows its target smoothly, stepped once per Update.
/// </summary>
public class FadeFloat : ValueFader
{
    public float Value;
    public float Target;
    public float SmoothTime;
    private float velocity;

    public FadeFloat(float smoothTime, float startValue)
    {
        SmoothTime = smoothTime;
        Value = startValue;
        Target = startValue;
    }

    public void Update()
    {
        Value = Mathf.SmoothDamp(Value, Target, ref velocity, SmoothTime);
    }
}
