using UnityEngine;

public class FadeVector3 : ValueFader
{
    public Vector3 Value;
    public Vector3 Target;
    public float SmoothTime;
    private Vector3 velocity;

    public FadeVector3(float smoothTime, float x, float y, float z)
    {
        SmoothTime = smoothTime;
        Value = new Vector3(x, y, z);
        Target = Value;
    }

    public void Update()
    {
        Value.x = Mathf.SmoothDamp(Value.x, Target.x, ref velocity.x, SmoothTime);
        Value.y = Mathf.SmoothDamp(Value.y, Target.y, ref velocity.y, SmoothTime);
        Value.z = Mathf.SmoothDamp(Value.z, Target.z, ref velocity.z, SmoothTime);
    }
}
