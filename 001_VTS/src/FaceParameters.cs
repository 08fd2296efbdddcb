/*
 * Keeps one float per FaceTrackingParam with a key set fixed at construction. The constructor sets
 * every allowed key to 0, TryAddValue overwrites only those keys and turns invalid numbers into 0,
 * and callers read values one at a time or all at once through GetAll.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FaceParameters : JSONSerializable<FaceParameters>
{
    Dictionary<FaceTrackingParamInfo.FaceTrackingParam, float> faceParameters;

    [NonSerialized]
    public long timestamp;

    /// <summary>
    /// Returns the live dictionary rather than a copy, so any change made through it is seen by
    /// every other reader.
    /// </summary>
    public Dictionary<FaceTrackingParamInfo.FaceTrackingParam, float> GetAll()
    {
        return faceParameters;
    }

    public FaceParameters(List<FaceTrackingParamInfo.FaceTrackingParam> parameterNames)
    {
        // Distinct is needed because ToDictionary throws ArgumentException on a repeated key.
        faceParameters = parameterNames.Distinct().ToDictionary(x => x, y => 0f);
    }
    
    public bool CheckIfParametersSupported(List<FaceTrackingParamInfo.FaceTrackingParam> parameterNames)
    {
        // Stops at the first missing name and logs only that one; an empty list returns true.
        foreach(var p in parameterNames)
        {
            if (!faceParameters.ContainsKey(p))
            {
                Debug.LogError($"Requested parameter \"{p}\" not available in current converter.");
                return false;
            }
        }
        return true;
    }

    public bool TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam parameterName, out float value)
    {
        return faceParameters.TryGetValue(parameterName, out value);
    }

    public bool TryAddValue(FaceTrackingParamInfo.FaceTrackingParam parameterName, float value)
    {
        if (!value.IsValidNumber())
        {
            value = 0;
        }
        if (faceParameters.ContainsKey(parameterName))
        {
            faceParameters[parameterName] = value;
            return true;
        }
        return false;
    }



}
