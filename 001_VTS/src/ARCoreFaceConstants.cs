using UnityEngine.XR.ARSubsystems;

/// <summary>
/// Constant data for some facial blendshapes provided by Google ARCore face tracking.
/// </summary>
public static class ARCoreFaceConstants
{
    #pragma warning disable CS1591
    /// <summary>
    /// The ID of the nose tip blendshape provided by ARCore.
    /// </summary>
    public const int ARCORE_FACE_VERTEX_ID_NOSE_TIP = 1;
    /// <summary>
    /// The name of the nose tip blendshape provided by ARCore.
    /// </summary>
    public const string ARCORE_FACE_NAME_NOSE_TIP = "NOSE_TIP";
    /// <summary>
    /// A constructed name for what is the eye midway point on screen.
    /// </summary>
    public const string ARCORE_FACE_NAME_FACE_MID = "FACE_MID";
    #pragma warning restore CS1591
}
