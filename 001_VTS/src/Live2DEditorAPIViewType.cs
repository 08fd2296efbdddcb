namespace VTS.Core
{
    /// <summary>
    /// The editor's active view, parsed from the edit mode name it reports.
    /// </summary>
    public enum Live2DEditorAPIViewType
    {
        Unknown,
        Modeling,
        ModelingMeshEdit,
        Physics,
        Animation
    }
}
