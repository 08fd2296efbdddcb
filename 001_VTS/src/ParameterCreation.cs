using System;

/// <summary>
/// Client wants to create a custom input parameter (i.e. register it so that it shows up in the VTS UI)
/// </summary>
[Serializable]
public class ParameterCreationRequest : IAPIMessage
{
    /// <summary>
    /// Sending this again for an existing name only updates min, max and default, and returns no
    /// error.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ParameterCreationRequest";

    /// <summary>
    /// Required.
    /// Custom input parameter name to "create", can be any user-chosen string. This adds said custom input parameter to VTube Studio's parameter list and saves that to the user's _settings.json file. The parameter name must not collide with any built-in parameter names (e.g. FaceAngleX). Creating an already existing parameter does not return any error and simply updates the min, max and default values.
    /// Only use this function to create permanent custom inputs that make sense to users. If you want to create dynamic inputs that only matter for certain effect states, use <see cref="InjectParameterDataRequest"/>, which can create temporary parameters.
    /// </summary>
    public string parameterName = string.Empty;

    /// <summary>
    /// Short string explaining what your parameter will do. Can be empty or missing.
    /// </summary>
    public string explanation = string.Empty;

    /// <summary>
    /// Optional, leave as float.MaxValue if you don't want to specify.
    /// The Custom input parameter's minimum allowed value. This must be smaller than <see cref="max"/>.
    /// </summary>
    public float min = float.MaxValue;

    /// <summary>
    /// Optional, leave as float.MaxValue if you don't want to specify.
    /// The Custom input parameter's maximum allowed value. This must be greater than <see cref="min"/>.
    /// </summary>
    public float max = float.MaxValue;

    /// <summary>
    /// Optional, leave as float.MaxValue if you don't want to specify.
    /// The Custom input parameter's default value. This must be between <see cref="min"/> and <see cref="max"/>.
    /// </summary>
    public float defaultValue = float.MaxValue;
}

/// <summary>
/// Return in form of just what your parameter name is at the moment.
/// The prefix "c_" was removed, if a client requested it to be.
/// </summary>
[Serializable]
public class ParameterCreationResponse : IAPIMessage
{
    /// <summary>
    /// The returned name is the stored one, which can differ from the name that was requested.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ParameterCreationResponse";

    /// <summary>
    /// Just for identification.
    /// </summary>
    public string parameterName;
}
