using UnityEngine;

public static class FocusHelper
{
    public static bool AppHasFocus => Application.isFocused;
}
