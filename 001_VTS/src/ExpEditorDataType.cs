/// <summary>
/// Gives the functional role of a data object in an expression editor.
/// </summary>
public enum ExpEditorDataType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; append new kinds at the end.
    /// </summary>
    ExpressionParameter,
    Header,
    Space,
    Rat
}
