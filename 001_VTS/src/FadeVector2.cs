using UnityEngine;

public class FadeVector2 : ValueFader
{
    public Vector2 Value;
    public Vector2 Target;
    public float SmoothTime;
    private Vector2 velocity;

    public FadeVector2(float smoothTime, float x, float y)
    {
        SmoothTime = smoothTime;
        Value = new Vector2(x, y);
        Target = Value;
    }

    public void Update()
    {
        Value.x = Mathf.SmoothDamp(Value.x, Target.x, ref velocity.x, SmoothTime);
        Value.y = Mathf.SmoothDamp(Value.y, Target.y, ref velocity.y, SmoothTime);
    }
}
