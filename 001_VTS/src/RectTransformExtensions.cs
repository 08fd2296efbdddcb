using UnityEngine;

/// <summary>
/// Edge offsets of UI rects; a transform that is no RectTransform is left as it is.
/// </summary>
public static class RectTransformExtensions
{
    public static void SetLeft(this Transform t, float left)
    {
        if (!(t is RectTransform rt))
        {
            return;
        }
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
    }

    public static void SetRight(this Transform t, float right)
    {
        if (!(t is RectTransform rt))
        {
            return;
        }
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    public static void SetTop(this Transform t, float top)
    {
        if (!(t is RectTransform rt))
        {
            return;
        }
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }

    /// <summary>
    /// True if any corner of the rect is on the camera's screen.
    /// </summary>
    public static bool IsVisibleFrom(this RectTransform rt, Camera camera)
    {
        return cornersOnScreen(rt, camera) > 0;
    }

    public static bool IsFullyVisibleFrom(this RectTransform rt, Camera camera)
    {
        return cornersOnScreen(rt, camera) == 4;
    }

    private static int cornersOnScreen(RectTransform rt, Camera camera)
    {
        if (rt == null || camera == null)
        {
            return 0;
        }
        Rect screen = new Rect(0f, 0f, Screen.width, Screen.height);
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        int onScreen = 0;
        foreach (Vector3 corner in corners)
        {
            if (screen.Contains(camera.WorldToScreenPoint(corner)))
            {
                onScreen++;
            }
        }
        return onScreen;
    }
}
