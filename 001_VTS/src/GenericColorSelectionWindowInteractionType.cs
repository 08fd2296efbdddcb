/// <summary>
/// The type of interaction that occurred in a generic color selection window.
/// </summary>
public enum GenericColorSelectionWindowInteractionType
{
    #pragma warning disable CS1591 

    /// <summary>
    /// The implicit values follow declaration order; Window_New_Color comes during editing, before
    /// either Done value.
    /// </summary>
    Window_Done_Success,
    Window_Done_Cancel,
    Window_New_Color
}
