using System;

/// <summary>
/// A client is requsting a permission grant.
/// </summary>
[Serializable]
public class PermissionRequest : IAPIMessage
{
    /// <summary>
    /// This carries the name of one permission to request.
    /// </summary>
    [NonSerialized]
    public const string NAME = "PermissionRequest";

    public string requestedPermission;
}

/// <summary>
/// A server has asnwered over permissions + if user has accepted sent request.
/// </summary>
[Serializable]
public class PermissionResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "PermissionResponse";

    [Serializable]
    public class PermissionPayload
    {
        public string name;
        /// <summary>
        /// false with a pending request means the user has been asked but has not granted it yet.
        /// </summary>
        public bool granted; // If false, will have requested.
    }

    /// <summary>
    /// This reports the outcome of the requested permission. The permissions array lists the state
    /// of all of them.
    /// </summary>
    public bool grantSuccess;
    public PermissionResponse.PermissionPayload[] permissions;
    public string requestedPermission = String.Empty;
}
