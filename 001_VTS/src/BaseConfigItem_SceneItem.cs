using System;
using UnityEngine;

/// <summary>
/// A config item class for items in the scene.
/// 
/// Contains the paths to the file (or identifier) for the scene item (idle jump, scene, prop, or background)
/// </summary>
[Serializable]
public class BaseConfigItem_SceneItem : BaseConfigItem
{
    /// <summary>
    /// Strings cannot be interpolated, so Value jumps to Target on the next fade call.
    /// </summary>
    public string Value;
    public string Target;
    public string Default;

    /// <summary>
    /// Button label and callback are only stored on this class; nothing else here reads them.
    /// </summary>
    public string GenericButtonText; // can be for "idle jump test", for example
    public Action<MultiSelectionItem, MultiSelectionItemGenericButtonInteractionType> GenericButtonCallback;

    public static BaseConfigItem_SceneItem Create(string _ID)
    {
        BaseConfigItem_SceneItem config = new(_ID);
        return config;
    }

    private BaseConfigItem_SceneItem(string _ID)
    {
        DataType = GetConfigType(this);
        ID = _ID;
    }
    public BaseConfigItem_SceneItem SetDefault(string defaultVal)
    {
        Default = defaultVal;
        Value = defaultVal;
        Target = defaultVal;
        return this;
    }

    public BaseConfigItem_SceneItem SetGenericButtonCallback(Action<MultiSelectionItem, MultiSelectionItemGenericButtonInteractionType> buttonCallback)
    {
        GenericButtonCallback = buttonCallback;
        return this;
    }

    public BaseConfigItem_SceneItem SetGenericButtonText(string buttonText)
    {
        GenericButtonText = buttonText;
        return this;
    }
    public override void ResetTargetToDefault()
    {
        Target = Default;
    }

    /// <summary>
    /// No smoothing; the change takes effect on the first fade call.
    /// </summary>
    public override void FadeValueToTarget()
    {
        Value = Target;
    }
}
