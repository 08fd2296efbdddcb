using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class MouseHelper
{
    public static bool IsHoveringElementWithTag(string tag)
    {
        if (EventSystem.current == null)
        {
            return false;
        }
        PointerEventData pointer = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, results);
        return results.Exists(r => r.gameObject != null && r.gameObject.CompareTag(tag));
    }

    /// <summary>
    /// The mouse position from 0 to 1 over the screen, or from -1 to 1 around its centre if
    /// centered.
    /// </summary>
    public static Vector2 GetMousePositionNormalized(bool centered)
    {
        Vector3 mouse = Input.mousePosition;
        Vector2 normalized = new Vector2(mouse.x / Mathf.Max(1, Screen.width), mouse.y / Mathf.Max(1, Screen.height));
        return centered ? normalized * 2f - Vector2.one : normalized;
    }
}
