using System;

/// <summary>
/// The client is sending a new input parameter value they want to inject into a model.
/// </summary>
[Serializable]
public class InjectParameterDataRequest : IAPIMessage
{
    /// <summary>
    /// Each call carries an array, so several parameters can be injected in one message.
    /// </summary>
    [NonSerialized]
    public const string NAME = "InjectParameterDataRequest";

    /// <summary>
    /// Information about the new injected input parameter value.
    /// </summary>
    [Serializable]
    public class ParameterValue
    {
        /// <summary>
        /// Required.
        /// custom input parameter name to set, can be any user-chosen string. If this parameter does not exist, it will be created. Use the same string every time you want to set this input parameter. Re-use identical IDs to your other plugins if you want them to act on the same values you put in.
        /// 
        /// Use the <see cref="InputParameterListRequest"/> API endpoint to get a list of all currently available parameter names and values.
        /// </summary>
        public string id = string.Empty;

        /// <summary>
        /// Required.
        /// The new value you want to set this input parameter to.
        /// </summary>
        public float value = float.MinValue;
        
        /// <summary>
        /// optional. Values can range from -3.4E38 to 3.4E38.
        /// Weight of this parameter value in the total blending of multiple input parameters. The new value will be blended into the existing character state using this as the ratio of blending. Otherwise put, a weight of 0.5 means that the final value will be at halfway between the current parameter value and the newly injected value.
        /// </summary>
        public float weight = 1f;
    }

    /// <summary>
    /// faceFound is sent together with the values. It tells the server whether the client currently
    /// sees a face.
    /// </summary>
    public bool faceFound;
    /// <summary>
    /// Every entry needs an id and a value. value defaults to float.MinValue and weight to 1,
    /// meaning a full overwrite when no weight is given.
    /// </summary>
    public ParameterValue[] parameterValues;
    /// <summary>
    /// mode is a free string. Its accepted values are decided by the server.
    /// </summary>
    public string mode;
}

/// <summary>
/// Answer to the above
/// </summary>
[Serializable]
public class InjectParameterDataResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "InjectParameterDataResponse";
}

/// <summary>
/// A little class where server will save unfinished injected input parameter changes.
/// </summary>
public class InjectParameterValue
{
    /// <summary>
    /// This holds the server-side state of one pending injection: the owning plugin, the value and
    /// its blend weight, plus the seconds left before it expires.
    /// </summary>
    private string pluginName;
    private float value;
    private float weight;
    private float timeout;

    /// <summary>
    /// timeout is in seconds, counted down by ProgressTimeout. A value of 0 or below makes the
    /// first ProgressTimeout call report it as expired.
    /// </summary>
    public InjectParameterValue(string pluginName, float value, float weight, float timeout)
    {
        this.pluginName = pluginName;
        this.value = value;
        this.weight = weight;
        this.timeout = timeout;
    }

    /// <summary>
    /// Get the plugin name of this injected parameter.
    /// </summary>
    /// <returns>Plugin name.</returns>
    public string GetPluginName()
    {
        return pluginName;
    }

    /// <summary>
    /// Progresses the timeout.
    /// </summary>
    /// <param name="deltaTime">Time passed since last update.</param>
    /// <returns>True if this inject is done, and should be deleted, false otherwise.</returns>
    public bool ProgressTimeout(float deltaTime)
    {
        // deltaTime is not clamped. A negative delta would extend the lifetime.
        timeout -= deltaTime;

        // The expiry test includes exactly zero. For example, timeout 1.0 with two 0.5 ticks
        // expires on the second tick.
        return timeout <= 0;
    }

    public float GetValue()
    {
        return value;
    }

    public float GetWeight()
    {
        return weight;
    }
}
