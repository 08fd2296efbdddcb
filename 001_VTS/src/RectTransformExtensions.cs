using UnityEngine;

public static class RectTransformExtensions
{
    public static void SetLeft(this RectTransform rt, float left)
    {
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
    }

    public static void SetRight(this RectTransform rt, float right)
    {
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    public static void SetTop(this RectTransform rt, float top)
    {
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }

    /// <summary>
    /// True if any corner of the rect is on the camera's screen.
    /// </summary>
    public static bool IsVisibleFrom(this RectTransform rt, Camera camera)
    {
        if (rt == null || camera == null)
        {
            return false;
        }
        Rect screen = new Rect(0f, 0f, Screen.width, Screen.height);
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        foreach (Vector3 corner in corners)
        {
            if (screen.Contains(camera.WorldToScreenPoint(corner)))
            {
                return true;
            }
        }
        return false;
    }
}
