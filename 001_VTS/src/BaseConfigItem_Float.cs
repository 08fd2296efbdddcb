using System;
using UnityEngine;

/// <summary>
/// A config item class for working with floats to persistently apply to Post Processing effects. Fades from old value to target value.
/// </summary>
[Serializable]
public class BaseConfigItem_Float : BaseConfigItem
{
    public float Value;
    public float Target;
    public float Default;
    public float Max;
    public float Min;

    public static BaseConfigItem_Float Create(string _ID)
    {
        BaseConfigItem_Float config = new(_ID);
        return config;
    }

    private BaseConfigItem_Float(string _ID)
    {
        DataType = GetConfigType(this);
        ID = _ID;
    }

    public BaseConfigItem_Float SetDefault(float defaultVal)
    {
        Default = defaultVal;
        Value = defaultVal;
        Target = defaultVal;
        return this;
    }

    public BaseConfigItem_Float SetMin(float min)
    {
        Min = min;
        return this;
    }

    public BaseConfigItem_Float SetMax(float max)
    {
        Max = max;
        return this;
    }

    public override void ResetTargetToDefault()
    {
        Target = Default;
    }

    /// <summary>
    /// Must be called every frame; SmoothDamp reads Time.deltaTime, so the fade speed follows frame
    /// timing, not call count.
    /// </summary>
    public override void FadeValueToTarget()
    {
        // fadeVelocity is shared state; a new Target mid-fade keeps the current momentum instead
        // of restarting.
        Value = Mathf.SmoothDamp(Value, Target, ref fadeVelocity, PostProcessingConstants.FADE_TIME * PostProcessingConstants.FADE_TIME_MULTIPLIER);
        // check if really close to 0 so it doesnt stay at 0.000001 because of floating point error
        if (Math.Abs(Value - Target) <= DIST_ZERO)
        {
            Value = Target;
        }

    }
}
