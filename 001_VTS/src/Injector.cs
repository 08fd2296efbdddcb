using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Rendering;
using Live2D.Cubism.Framework.Physics;
using Live2D.Cubism.Framework.UserData;

[Serializable]
public class ActiveAPITrackingDataParam
{
    /// <summary>
    /// For reference
    /// 
    /// - there can be one override only
    /// - there can be multiple adds
    /// 
    /// </summary>


    [SerializeField] private string parameterName;
    /// <summary>
    /// Only one plugin can set a value; a new set replaces it.
    /// </summary>
    [SerializeField] private bool hasOverridePlugin;

    [SerializeField] private bool hasAddPlugins;
    [SerializeField] private bool isCustom;


    [SerializeField] private int addPluginCount;



    // timeout, over-ride, sticky
    // name of --> plugin's name
    private InjectParameterValue overridePluginValue;
    // name of plugins vs add
    private Dictionary<string, InjectParameterValue> addPluginValues = new Dictionary<string, InjectParameterValue>();


    

    public ActiveAPITrackingDataParam(string parameterName, bool isCustom)
    {
        this.isCustom = isCustom;
        this.parameterName = parameterName;
    }


    public bool HasOverrideFromOtherPlugin(string pluginName, out string otherPlugin)
    {
        if (hasOverridePlugin && overridePluginValue != null)
        {
            otherPlugin = overridePluginValue.GetPluginName();
            // Compared case-insensitively, so a plugin differing only in case counts as the same
            // plugin.
            return !otherPlugin.Equals(pluginName, StringComparison.OrdinalIgnoreCase);
        }

        otherPlugin = null;
        return false;
    }


    public void AddData(APITrackingDataParamRequest newTrackingParam, InjectParameterDataMode paramMode)
    {
        InjectParameterValue data = new InjectParameterValue(
                newTrackingParam.SentByPlugin,
                newTrackingParam.Value,
                newTrackingParam.Weight,
                newTrackingParam.Timeout);

        if (paramMode == InjectParameterDataMode.set)
        {
            // Override and additive values are tracked separately and can coexist.
            hasOverridePlugin = true;
            overridePluginValue = data;
        }
        else if (paramMode == InjectParameterDataMode.add)
        {
            hasAddPlugins = true;
            

            // update
            if (addPluginValues.ContainsKey(newTrackingParam.SentByPlugin))
            {
                addPluginValues[newTrackingParam.SentByPlugin] = data;
            }
            else
            {
                addPluginValues.Add(newTrackingParam.SentByPlugin, data); 
            }
        }
    }


    /// <summary>
    /// Return true to keep, false to remove parameter entirely from resolver.
    /// </summary>
    public bool ProgressTimeout(float deltaTime)
    {
        // Each call advances timeouts by deltaTime; expired entries are dropped.
        if (hasOverridePlugin && overridePluginValue.ProgressTimeout(deltaTime))
        {
            hasOverridePlugin = false;
            overridePluginValue = null;
        }

        
        if (hasAddPlugins)
        {
            // find out which ones timed out, then remove all of them; leaving the "not timed out" ones unaffected
            addPluginValues = addPluginValues.Where((pair) => !pair.Value.ProgressTimeout(deltaTime)).ToDictionary((pair) => pair.Key, pair => pair.Value);

            addPluginCount = addPluginValues.Count;
            hasAddPlugins = addPluginCount > 0; // remove flag if no values left
        }
        else
        {
            addPluginCount = 0;
        }

        // False once neither an override nor any add is left, meaning the parameter can be
        // removed.
        return hasAddPlugins || hasOverridePlugin;
    }


    // get final value, or cached value if no api active
    public float GetValue(float nonAPIValue)
    {
        float finalValue = nonAPIValue;
        

        // -- IF an override exists, set up the final value for it
        // -- AND STILL ADD ADDITIONS
        // -- multiply override progressively towards the starting value

        if (hasOverridePlugin)
        {
            float factor = overridePluginValue.GetWeight(); // 0 -- no effect, 1 -- full override effect
            float overrideValue = overridePluginValue.GetValue();
            // Weighted blend, e.g. weight 0.25, override 8, tracked 4 gives 0.25*8 + 0.75*4 = 5.
            finalValue = factor * overrideValue + (1 - factor) * nonAPIValue; // e.g. 0.5 * avatarValue + 0.5 * apiValue
        }


        // ---  finally add ADD VALUES AFTER OVERRIDE --- !
        foreach (InjectParameterValue data in addPluginValues.Values)
        {
            // Adds apply on top of the blended value, e.g. 5 plus adds of 1 and 2 gives 8.
            finalValue += data.GetValue();
        }

        return finalValue;
    }

    public float GetValueRaw()
    {
        // Ignores tracked input and weight: override value plus all adds, or the adds alone when
        // there is no override.
        float total = hasOverridePlugin ? overridePluginValue.GetValue() : 0;

        foreach (InjectParameterValue data in addPluginValues.Values)
        {
            total += data.GetValue();
        }
        return total;
    }

    public string GetParameterName()
    {
        return parameterName;
    }

    public bool IsCustom()
    {
        return isCustom;
    }
}

/// <summary>
/// 
/// Value injector plugin info
/// 
/// </summary>
[Serializable]
public class APITrackingDataParamRequest
{
    // custom parameter names need to match the name requirements (only alpha etc..)
    public string ParameterName;

    // which plugin did it?
    public string SentByPlugin;

    // is custom?
    public bool IsCustom;

    // value, weight, timeout and mode
    public float Value;
    public float Weight;
    public float Timeout;


    public InjectParameterDataMode ParamMode;


    public APITrackingDataParamRequest(string ParameterName, InjectParameterDataMode ParamMode, string SentByPlugin, bool IsCustom, float Value, float Weight, float Timeout)
    {

        // custom parameter names need to match the name requirements (only alpha etc..)
        this.ParameterName = ParameterName.ToLower();
        this.ParamMode = ParamMode;
        this.IsCustom = IsCustom;
        this.SentByPlugin = SentByPlugin;


        this.Weight = Weight;
        this.Timeout = Timeout;

        
        this.Value = Value;
    }
}
