/*
 * Abstract base for one configurable setting: identity and display text, a change callback and an
 * active-state flag. Its chainable setters return the item, so an item can be built in one
 * expression. Subclasses supply the value logic through ResetTargetToDefault and
 * FadeValueToTarget, and set DataType from GetConfigType in their constructors.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class BaseConfigItem
{
    public string ID;

    public string Name;
    public string Expl;
    public string Help;

    public ConfigItemType DataType;
    protected float fadeVelocity = 0;
    public Action<BaseConfigItem> ChangeCallback;


    public bool IsActiveStateConfig;


    protected float DIST_ZERO = 0.0001f;

    public abstract void ResetTargetToDefault();

    public abstract void FadeValueToTarget();



    /// <summary>
    /// Checks the listed subclasses in order and returns the type of the first one that thisItem's
    /// runtime type is assignable from; if none matches, it logs an error and falls back to Float.
    /// </summary>
    public ConfigItemType GetConfigType(BaseConfigItem thisItem)
    {
        if (thisItem.GetType().IsAssignableFrom(typeof(BaseConfigItem_Float))){
            return ConfigItemType.Float;
        }
        else if (thisItem.GetType().IsAssignableFrom(typeof(BaseConfigItem_Int))){
            return ConfigItemType.Int;
        }
        else if (thisItem.GetType().IsAssignableFrom(typeof(BaseConfigItem_Color))){
            return ConfigItemType.Color;
        }
        else if (thisItem.GetType().IsAssignableFrom(typeof(BaseConfigItem_Bool))){
            return ConfigItemType.Bool;
        }
        else if (thisItem.GetType().IsAssignableFrom(typeof(BaseConfigItem_String))){
            return ConfigItemType.String;
        }
        else if (thisItem.GetType().IsAssignableFrom(typeof(BaseConfigItem_SceneItem))) {
            return ConfigItemType.SceneItem;
        }
        UnityEngine.Debug.LogError($"[DynamicLog] Invalid config type. Returning default: {ConfigItemType.Float}");
        return ConfigItemType.Float;
    }

    public BaseConfigItem SetFirstLine(string line){
      this.Name = line;
      return this;
    }

    public BaseConfigItem SetSecondLine(string line){
      this.Expl = line;
      return this;
    }

    public BaseConfigItem SetHelpLine(string line){
      this.Help = line;
      return this;
    }

    /// <summary>
    /// Only one callback is held; a later call replaces the earlier one.
    /// </summary>
    public BaseConfigItem SetChangeCallback(Action<BaseConfigItem> changeCallback){
      this.ChangeCallback = changeCallback;
      return this;
    }

    public BaseConfigItem SetIsActiveStateConfig(bool isActiveStateConfig = true){
      this.IsActiveStateConfig = isActiveStateConfig;
      return this;
    }

}
