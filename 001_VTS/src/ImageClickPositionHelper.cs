using UnityEngine;
using UnityEngine.UI;

public static class ImageClickPositionHelper
{
    /// <summary>
    /// Where the screen point falls on the image, 0..1 from its lower left corner; false if the
    /// point can't be placed on the image's plane.
    /// </summary>
    public static bool GetPositionOnImage01(Image image, Vector2 screenPosition, out Vector2 positionOnImage01)
    {
        positionOnImage01 = Vector2.zero;
        if (image == null)
        {
            return false;
        }
        RectTransform rt = image.rectTransform;
        Camera camera = image.canvas != null && image.canvas.renderMode != RenderMode.ScreenSpaceOverlay ? image.canvas.worldCamera : null;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPosition, camera, out Vector2 local))
        {
            return false;
        }
        Rect rect = rt.rect;
        positionOnImage01 = new Vector2((local.x - rect.x) / Mathf.Max(rect.width, 0.0001f), (local.y - rect.y) / Mathf.Max(rect.height, 0.0001f));
        return true;
    }
}
