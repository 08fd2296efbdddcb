using UnityEngine;

public static class MouseUtils
{
    /// <summary>
    /// The cursor on the desktop, origin top left; on smartphones -1/-1 when nothing touches.
    /// </summary>
    public static Point GetSystemMousePos()
    {
        if (PlatformHelper.IsSmartphone && Input.touchCount == 0)
        {
            return new Point(-1, -1);
        }
        Vector3 mouse = Input.mousePosition;
        return new Point((int)mouse.x, Screen.height - (int)mouse.y);
    }
}
