using System;

/// <summary>
/// The client is requesting a list of all currently existing Live2D parameters.
/// </summary>
[Serializable]
public class Live2DParameterListRequest : IAPIMessage
{
    /// <summary>
    /// The request has no filter, so every parameter of the loaded model is returned.
    /// </summary>
    [NonSerialized]
    public const string NAME = "Live2DParameterListRequest";
}

/// <summary>
/// The server is answering with a list of all currently existing Live2D parameters.
/// </summary>
[Serializable]
public class Live2DParameterListResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "Live2DParameterListResponse";

    /// <summary>
    /// Information about a Live2D parameter.
    /// </summary>
    [Serializable]
    public class AvailableLive2DParamsInModel
    {
        /// <summary>
        /// Name of this Live2D parameter.
        /// </summary>
        public string name;

        /// <summary>
        /// This parameter's value.
        /// </summary>
        public float value; // The current value.

        /// <summary>
        /// This parameter's minimum value.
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

    public bool modelLoaded = false;
    public string modelName;
    /// <summary>
    /// This is null when no model is loaded. Check modelLoaded first.
    /// </summary>
    public string modelID = null; // model's temporary runtime ID
    public AvailableLive2DParamsInModel[] parameters;
}
