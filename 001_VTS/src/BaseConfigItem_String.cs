using System;
using UnityEngine;

/// <summary>
/// A config item class for working with strings to persistently apply to Post Processing effects. Fades from old value to target value.
/// </summary>
[Serializable]
public class BaseConfigItem_String : BaseConfigItem
{
    public string Value;
    public string Target;
    public string Default;

    public static BaseConfigItem_String Create(string _ID)
    {
        BaseConfigItem_String config = new(_ID);
        return config;
    }

    private BaseConfigItem_String(string _ID)
    {
        DataType = GetConfigType(this);
        ID = _ID;
    }

    public BaseConfigItem_String SetDefault(string defaultVal)
    {
        Default = defaultVal;
        Value = defaultVal;
        Target = defaultVal;
        return this;
    }

    public override void ResetTargetToDefault()
    {
        Target = Default;
    }

    /// <summary>
    /// Strings cannot be blended, so the switch is immediate on the next fade call.
    /// </summary>
    public override void FadeValueToTarget()
    {
        Value = Target;
    }
}
