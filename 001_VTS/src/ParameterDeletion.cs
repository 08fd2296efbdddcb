using System;

/// <summary>
/// Client wants to delete a custom input parameter (i.e. remove it from the VTS parameter list)
/// </summary>
[Serializable]
public class ParameterDeletionRequest : IAPIMessage
{
    /// <summary>
    /// A name that does not exist, or one used by a loaded Expression, returns an error.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ParameterDeletionRequest";

    /// <summary>
    /// Required.
    /// Custom input parameter name to "create", can be any user-chosen string. This removes said custom input parameter from VTube Studio's parameter list and saves that to the user's _settings.json file. The parameter name must not collide with any built-in parameter names (e.g. FaceAngleX). Deleting a non-existing parameter returns an error message letting you know that it doesn't exist.
    /// Only use this function to delete permanent custom inputs. If you want to create dynamic inputs that only matter for certain effect states, use <see cref="InjectParameterDataRequest"/>, which can create temporary parameters.
    /// You also cannot delete custom parameters that are in use by a loaded Expression, in which case you'll get an error response.
    /// </summary>
    public string parameterName = string.Empty;
}

/// <summary>
/// Return in form of just what your parameter name is at the moment.
/// The prefix "c_" was removed, if a client requested it to be.
/// </summary>
[Serializable]
public class ParameterDeletionResponse : IAPIMessage
{
    /// <summary>
    /// This echoes the name that was removed.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ParameterDeletionResponse";

    /// <summary>
    /// Just for identification.
    /// </summary>
    public string parameterName;
}
