namespace VTS.Core
{
    /// <summary>
    /// Error types the Live2D Cubism Editor names in Live2DEditorErrorData.
    /// </summary>
    public enum Live2DAPIErrorID
    {
        Unknown,
        InvalidMessage,
        PluginNotRegistered,
        PermissionDenied,
        ModelNotFound
    }
}
