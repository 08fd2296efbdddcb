using System;

/// <summary>
/// A plugin is attempting to load a new Live2D model by ID.
/// The model needs to exist and the user can of course cancel the request.
/// One plugin or the user can however only load one model at a time, so the request can be denied.
/// </summary>
[Serializable]
public class ModelLoadRequest : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "ModelLoadRequest";

    /// <summary>
    /// This is a model ID. Null is the default, meaning no model is named.
    /// </summary>
    public string modelID = null;
}

/// <summary>
/// Server informs about request being aproved by replying with modelID.
/// If this replied modelID is ^[0] then loading failed.
/// </summary>
[Serializable]
public class ModelLoadResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "ModelLoadResponse";

    /// <summary>
    /// Compare this against the requested ID to see whether the load was approved.
    /// </summary>
    public string modelID;
}
