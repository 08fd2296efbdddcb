/// <summary>
/// Build flags of the bundled tracker executables; only their names are used here, to tell which
/// flag a check refers to.
/// </summary>
public static class CodeHelper
{
    public const bool SHOW_WEBCAM = false;
    public const bool ALLOW_KEYBOARD_INPUT = false;
}
