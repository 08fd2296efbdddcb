/*
 * Boolean setting with no fade: FadeValueToTarget copies Target straight into Value, and
 * SetDefault sets Default, Value and Target together so a fresh item starts settled. Instances
 * come only from Create, since the constructor is private.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseConfigItem_Bool : BaseConfigItem
{
    public bool Value;
    public bool Target;
    public bool Default;


    // PUBLIC STATIC - CONSTRUCTOR
    public static BaseConfigItem_Bool Create(string _ID){
        return new BaseConfigItem_Bool(_ID);
    }

    // PUBLIC SETTERS TO CHAIN
    public BaseConfigItem_Bool SetDefault(bool defaultVal){
        this.Default = defaultVal;
        this.Value = defaultVal;
        this.Target = defaultVal;
        return this;
    }




    // PRIVATE CONSTRUCTOR
    private BaseConfigItem_Bool(string _ID){
        this.DataType = this.GetConfigType(this);
        this.ID = _ID;
    }

    public override void ResetTargetToDefault(){
        this.Target = this.Default;
    }

    public override void FadeValueToTarget(){
        this.Value = this.Target;
    }
}
