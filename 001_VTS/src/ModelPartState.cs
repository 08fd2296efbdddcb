/// <summary>
/// A part's opacity fade: current value, target (negative means no fade), and SmoothDamp velocity.
/// </summary>
public class ModelPartState
{
    public float currentValue;
    public float targetValue;
    public float fadeVelocity;
    public ModelPartState(int currentValue, int targetValue, int fadeVelocity)
    {
        this.currentValue = currentValue;
        this.targetValue = targetValue;
        this.fadeVelocity = fadeVelocity;
    }
}
