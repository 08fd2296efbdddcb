/*
 * Keeps fixed values for chosen Live2D parameters and writes them onto those parameters every
 * LateUpdate while SetActive has enabled it. Other code adds, queries and clears overrides through
 * the singleton. A separate physics flag reports as on only while overrides are enabled.
 */
using Live2D.Cubism.Core;
using System.Collections.Generic;
using UnityEngine;

public class AnimationWindowLive2DParameterOverride : SingletonMonoBehaviour<AnimationWindowLive2DParameterOverride>
{
    private Dictionary<CubismParameter, float> overrides = new Dictionary<CubismParameter, float>();
    private VTubeStudioModel vtsModel;

    private bool doOverrides = false;
    private bool physicsOverrideActive = false;

    void Awake()
    {
        InitializeSingleton(this);
    }

    void LateUpdate()
    {
        // Runs every LateUpdate, replacing whatever value each overridden parameter held at that
        // point in the frame.
        if (doOverrides && 
            vtsModel != null &&
            overrides.Count > 0)
        {
            runParamOverride();
        }
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    private void runParamOverride()
    {
        foreach (KeyValuePair<CubismParameter, float> pair in overrides)
        {
            setParam(pair);
        }
    }

    private void setParam(KeyValuePair<CubismParameter, float> param)
    {
        // AddOverride rejects null, but a stored Unity object can compare equal to null once
        // destroyed; such keys are skipped.
        if (param.Key != null)
        {
            param.Key.Value = param.Value;
        }
    }

    public void ClearOverrides()
    {
        overrides.Clear();
    }

    /// <summary>
    /// Setting the same parameter again replaces its value.
    /// </summary>
    public void AddOverride(CubismParameter param, float overrideValue)
    {
        if (param != null)
        {
            if (overrides.ContainsKey(param))
            {
                overrides[param] = overrideValue;
            }
            else
            {
                overrides.Add(param, overrideValue);
            }
        }
    }

    public void SetPhysicsOverrideActive(bool newPhysicsOverrideActive)
    {
        physicsOverrideActive = newPhysicsOverrideActive;
    }

    public bool PhysicsOverrideActive()
    {
        return doOverrides && physicsOverrideActive;
    }

    public bool HasOverride(CubismParameter param)
    {
        return param != null && overrides.ContainsKey(param);
    }

    /// <summary>
    /// Returns 0 when no override exists, so use HasOverride to tell that apart from an override of
    /// 0.
    /// </summary>
    public float GetOverride(CubismParameter param)
    {
        float rtn;

        if (param != null && overrides.TryGetValue(param, out rtn))
        {
            return rtn;
        }
        else
        {
            return 0f;
        }
    }

    public bool OverridesActive()
    {
        return doOverrides;
    }

    public void SetActive(bool active)
    {
        doOverrides = active;

        // Disabling also clears the physics flag, and enabling again does not restore it.
        if(!doOverrides)
        {
            physicsOverrideActive = false;
        }
    }
}
