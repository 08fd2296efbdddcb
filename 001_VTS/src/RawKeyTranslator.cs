using UnityEngine;
using UnityRawInput;

/// <summary>
/// Translates the engine's key codes (foreground key events) into the raw keys hotkeys are bound to;
/// null for keys no hotkey can use.
/// </summary>
public static class RawKeyTranslator
{
    public static RawKey? GetRawKeyFromKeyCode(KeyCode keyCode)
    {
        if (keyCode >= KeyCode.A && keyCode <= KeyCode.Z)
        {
            return (RawKey) ((int) RawKey.A + (keyCode - KeyCode.A));
        }
        if (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9)
        {
            return (RawKey) ((int) RawKey.N0 + (keyCode - KeyCode.Alpha0));
        }
        if (keyCode >= KeyCode.Keypad0 && keyCode <= KeyCode.Keypad9)
        {
            return (RawKey) ((int) RawKey.Numpad0 + (keyCode - KeyCode.Keypad0));
        }
        if (keyCode >= KeyCode.F1 && keyCode <= KeyCode.F15)
        {
            return (RawKey) ((int) RawKey.F1 + (keyCode - KeyCode.F1));
        }
        switch (keyCode)
        {
            case KeyCode.Backspace: return RawKey.Back;
            case KeyCode.Tab: return RawKey.Tab;
            case KeyCode.Return: return RawKey.Return;
            case KeyCode.KeypadEnter: return RawKey.Return;
            case KeyCode.Pause: return RawKey.Pause;
            case KeyCode.Escape: return RawKey.Escape;
            case KeyCode.Space: return RawKey.Space;
            case KeyCode.Comma: return RawKey.OEMComma;
            case KeyCode.Minus: return RawKey.OEMMinus;
            case KeyCode.Period: return RawKey.OEMPeriod;
            case KeyCode.Equals: return RawKey.OEMPlus;
            case KeyCode.Delete: return RawKey.Delete;
            case KeyCode.Insert: return RawKey.Insert;
            case KeyCode.Home: return RawKey.Home;
            case KeyCode.End: return RawKey.End;
            case KeyCode.PageUp: return RawKey.Prior;
            case KeyCode.PageDown: return RawKey.Next;
            case KeyCode.UpArrow: return RawKey.Up;
            case KeyCode.DownArrow: return RawKey.Down;
            case KeyCode.LeftArrow: return RawKey.Left;
            case KeyCode.RightArrow: return RawKey.Right;
            case KeyCode.KeypadPeriod: return RawKey.Decimal;
            case KeyCode.KeypadDivide: return RawKey.Divide;
            case KeyCode.KeypadMultiply: return RawKey.Multiply;
            case KeyCode.KeypadMinus: return RawKey.Subtract;
            case KeyCode.KeypadPlus: return RawKey.Add;
            case KeyCode.Numlock: return RawKey.NumLock;
            case KeyCode.CapsLock: return RawKey.CapsLock;
            case KeyCode.ScrollLock: return RawKey.ScrollLock;
            case KeyCode.LeftShift: return RawKey.LeftShift;
            case KeyCode.RightShift: return RawKey.RightShift;
            case KeyCode.LeftControl: return RawKey.LeftControl;
            case KeyCode.RightControl: return RawKey.RightControl;
            case KeyCode.LeftAlt: return RawKey.LeftMenu;
            case KeyCode.RightAlt: return RawKey.RightMenu;
            case KeyCode.Mouse0: return RawKey.LeftMouseButton;
            case KeyCode.Mouse1: return RawKey.RightMouseButton;
            case KeyCode.Mouse2: return RawKey.MiddleMouseButton;
            default: return null;
        }
    }
}
