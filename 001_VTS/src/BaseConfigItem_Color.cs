/*
 * Holds one color setting as three colors: Default, Target and the displayed Value. SetDefault
 * puts all three at the same color, and callers then change only Target. Each call to
 * FadeValueToTarget moves Value toward Target one step, smoothing each channel separately. A
 * channel that comes within DIST_ZERO of its target snaps to it exactly.
 */
using System;
using UnityEngine;

/// <summary>
/// A config item class for setting colors to modify some properties of Post Processing effects. Fades from old value to target value.
/// </summary>
[Serializable]
public class BaseConfigItem_Color : BaseConfigItem
{
    public Color Value;
    public Color Target;
    public Color Default;
    public bool addAlpha;

    public static BaseConfigItem_Color Create(string _ID)
    {
        BaseConfigItem_Color config = new(_ID);
        return config;
    }

    /// <summary>
    /// Stores the SmoothDamp velocity for r, g, b and a in x, y, z and w. It has to keep its value
    /// between fade calls, or each step would start again from zero speed.
    /// </summary>
    private Vector4 colorFadeVelocity = new(0, 0, 0, 0);
    
    private BaseConfigItem_Color(string _ID)
    {
        DataType = GetConfigType(this);
        ID = _ID;
    }

    public BaseConfigItem_Color SetDefault(Color defaultVal)
    {
        Default = defaultVal;
        // Value is set as well as Target, so the first fade starts at the default color and not at
        // the zero color.
        Value = defaultVal;
        Target = defaultVal;
        return this;
    }

    public BaseConfigItem_Color SetHasAlpha(bool hasAlpha)
    {
        addAlpha = hasAlpha;
        return this;
    }

    public override void ResetTargetToDefault()
    {
        Target = Default;
    }

    public override void FadeValueToTarget()
    {
        // Every channel uses the same smooth time, FADE_TIME times FADE_TIME_MULTIPLIER.
        // SmoothDamp writes the new speed back through the ref argument.
        Value.r = Mathf.SmoothDamp(Value.r, Target.r, ref colorFadeVelocity.x, PostProcessingConstants.FADE_TIME * PostProcessingConstants.FADE_TIME_MULTIPLIER);
        Value.g = Mathf.SmoothDamp(Value.g, Target.g, ref colorFadeVelocity.y, PostProcessingConstants.FADE_TIME * PostProcessingConstants.FADE_TIME_MULTIPLIER);
        Value.b = Mathf.SmoothDamp(Value.b, Target.b, ref colorFadeVelocity.z, PostProcessingConstants.FADE_TIME * PostProcessingConstants.FADE_TIME_MULTIPLIER);
        Value.a = Mathf.SmoothDamp(Value.a, Target.a, ref colorFadeVelocity.w, PostProcessingConstants.FADE_TIME * PostProcessingConstants.FADE_TIME_MULTIPLIER);

        // check if really close to 0 so it doesnt stay at 0.000001 because of floating point error
        if (Math.Abs(Value.r - Target.r) <= DIST_ZERO)
        {
            // Once a channel is within DIST_ZERO of its target, it is set to the target exactly,
            // so comparisons with Target come out equal.
            Value.r = Target.r;
        }
        if (Math.Abs(Value.g - Target.g) <= DIST_ZERO)
        {
            Value.g = Target.g;
        }
        if (Math.Abs(Value.b - Target.b) <= DIST_ZERO)
        {
            Value.b = Target.b;
        }
        if (Math.Abs(Value.a - Target.a) <= DIST_ZERO)
        {
            Value.a = Target.a;
        }
    }
}
