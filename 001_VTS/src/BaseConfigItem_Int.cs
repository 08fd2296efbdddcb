using System;
using UnityEngine;

/// <summary>
/// A config item class for working with ints to persistently apply to VFX effects. Fades from old value to target value.
/// </summary>
[Serializable]
public class BaseConfigItem_Int : BaseConfigItem
{
    /// <summary>
    /// Private shadow of Value; only SetDefault and FadeValueToTarget write it, so Value_Float and
    /// Value stay tied to the fade.
    /// </summary>
    private float Value_Float; // needs to be float because smoothdamp needs a float for the velocity
    /// <summary>
    /// Every writer of Target must also set Target_Float, as ResetTargetToDefault and
    /// ApplyLoadedConfig do; setting only Target has no effect on the fade.
    /// </summary>
    public float Target_Float; // needs to be float because smoothdamp needs a float for the velocity
    public int Value;
    public int Target;
    public int Default;
    public int Max;
    public int Min;

    public static BaseConfigItem_Int Create(string _ID)
    {
        BaseConfigItem_Int config = new(_ID);
        return config;
    }

    private BaseConfigItem_Int(string _ID)
    {
        DataType = GetConfigType(this);
        ID = _ID;
    }

    public BaseConfigItem_Int SetDefault(int defaultVal)
    {
        Default = defaultVal;
        Value = defaultVal;
        Value_Float = defaultVal;
        Target = defaultVal;
        Target_Float = defaultVal;
        return this;
    }

    public BaseConfigItem_Int SetMin(int min)
    {
        Min = min;
        return this;
    }

    public BaseConfigItem_Int SetMax(int max)
    {
        Max = max;
        return this;
    }

    public override void ResetTargetToDefault()
    {
        Target = Default;
        Target_Float = Default;
    }

    public override void FadeValueToTarget()
    {
        Value_Float = Mathf.SmoothDamp(Value_Float, Target_Float, ref fadeVelocity, PostProcessingConstants.FADE_TIME * PostProcessingConstants.FADE_TIME_MULTIPLIER);
        // check if really close to 0 so it doesnt stay at 0.000001 because of floating point error
        if (Math.Abs(Value_Float - Target_Float) <= DIST_ZERO)
        {
            Value_Float = Target_Float;
        }
        
        // The cast truncates toward zero, so fading from 0 to 5 shows 4 until the snap lands on
        // exactly 5, and negative values round up.
        Value = (int)Value_Float;
    }
}
