using System;

/// <summary>
/// The client is requesting a list of all currently existing input parameters.
/// </summary>
[Serializable]
public class InputParameterListRequest : IAPIMessage
{
    /// <summary>
    /// The request has no filter, so the response always covers both default and custom parameters.
    /// </summary>
    [NonSerialized]
    public const string NAME = "InputParameterListRequest";
}

/// <summary>
/// The server is answering with a list of all currently existing input parameters.
/// </summary>
[Serializable]
public class InputParameterListResponse : IAPIMessage
{
    /// <summary>
    /// The default and custom parameters come back in separate arrays with the same entry type.
    /// </summary>
    [NonSerialized]
    public const string NAME = "InputParameterListResponse";

    /// <summary>
    /// Information about an input parameter.
    /// </summary>
    [Serializable]
    public class AvailableInputParamsInModel
    {
        /// <summary>
        /// Name of this input parameter.
        /// </summary>
        public string name;

        /// <summary>
        /// Either default string, meaning that this input parameter exists by default (within VTube Studio), or the plugin name if it was added by a specific plugin.
        /// </summary>
        public string addedBy;

        /// <summary>
        /// This parameter's value.
        /// </summary>
        public float value; // The current value.

        /// <summary>
        /// This parameter's minumum value.
        /// </summary>
        public float min;

        /// <summary>
        /// This parameter's maximum value.
        /// </summary>
        public float max;

        /// <summary>
        /// This parameter's default value.
        /// </summary>
        public float defaultValue;
    }

	/// <summary>
	/// Check this before trusting modelID. modelID defaults to null when no model is loaded.
	/// </summary>
	public bool modelLoaded = false;
    public string modelName;
    public string modelID = null; // model's temporary runtime ID
    /// <summary>
    /// These are parameters built into the app. For them, addedBy holds the default marker rather
    /// than a plugin name.
    /// </summary>
    public AvailableInputParamsInModel[] defaultParameters;
    /// <summary>
    /// These were added by plugins. For them, addedBy holds the plugin name.
    /// </summary>
    public AvailableInputParamsInModel[] customParameters;
}
