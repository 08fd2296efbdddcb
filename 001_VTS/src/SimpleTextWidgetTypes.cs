/// <summary>
/// Widget kinds; None is 0, so an unset field reads as None.
/// </summary>
public enum SimpleTextWidgetTypes
{
    None,
    Controller
}
