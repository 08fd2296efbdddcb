using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Events;

/// <summary>
/// Custom parameters, can be used as IDs in ART MESH color tinting,
/// CAN ALSO BE USED in expressions!!! You can make key frames with these custom parameters.
/// This means the value of these custom parameters can be used e.g. for eye-open / eye-close
/// </summary>
[Serializable]
public class CustomParam
{
    public string ParameterName;
    public string CreatedBy;
    public string Explanation;
    public float MinimumValue;
    public float MaximumValue;
    public float DefaultValue;

    /// <summary>
    /// Runtime value only; not written to the saved JSON.
    /// </summary>
    [NonSerialized]
    public float Value;
}


/// <summary>
/// File wrapper holding the list of saved custom parameters.
/// </summary>
public class CustomParamJSON : JSONSerializable<CustomParamJSON>
{
    public List<CustomParam> CustomParameters;
}


/// <summary>
/// Informs anyone who needs it that custom paramters have been changed
/// </summary>
public class CustomParamsChangedBroadcast : MonoBehaviour
{
    [Serializable]
    public class CustomParamsChangedEvent : UnityEvent<Dictionary<string, CustomParam>>
    {
    }

    public CustomParamsChangedEvent CustomParamsChanged;

    /// <summary>
    /// Listeners receive the current parameter table, read at call time.
    /// </summary>
    public void Notify()
    {
        if (CustomParamsChanged != null)
        {
            Dictionary<string, CustomParam> newData = Executor_ParameterCreationRequest.GetCustomParams();
            CustomParamsChanged.Invoke(newData);
        }
    }
}
