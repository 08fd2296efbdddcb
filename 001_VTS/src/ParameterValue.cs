using System;

/// <summary>
/// A client has requested the value of a tracking param.
/// </summary>
[Serializable]
public class ParameterValueRequest : IAPIMessage
{
    /// <summary>
    /// This is looked up by parameter name.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ParameterValueRequest";

    public string name;
}

/// <summary>
/// Server answers requested tracking param.
/// Will only detect the default ones.
/// </summary>
[Serializable]
public class ParameterValueResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "ParameterValueResponse";

    /// <summary>
    /// addedBy tells default parameters apart from ones a plugin added.
    /// </summary>
    public string name;
    public string addedBy;
    public float value;
    public float min;
    public float max;
    public float defaultValue;
}
