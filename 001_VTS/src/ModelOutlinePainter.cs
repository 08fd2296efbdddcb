/*
 * Draws a closed outline through a set of points by handing them, scaled to the painter rect, to a
 * UI line renderer on a screen-space overlay canvas. On desktop, Awake hides the lines, the object
 * and the debug camera and registers the singleton; on other platforms it destroys the camera and
 * the painter's parent object. SetPainterActive turns lines, object and camera on or off together.
 * Both Paint overloads draw only while active, or in the editor with activeOverride set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class ModelOutlinePainter : SingletonMonoBehaviour<ModelOutlinePainter>
{
    public UILineRenderer UILines;

    public bool activeOverride;

    public RectTransform PainterRect;
    public Camera LineDebugCamera;
    public Canvas LineCanvas;

    private bool isActive;

    private void Awake()
    {
        if (PlatformHelper.IsDesktop)
        {
            LineCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            UILines.Points = new Vector2[0];
            UILines.enabled = false;
            gameObject.SetActive(false);
            LineDebugCamera.gameObject.SetActive(false);
            InitializeSingleton(this);
        }
        else
        {
            isActive = false;
            Destroy(LineDebugCamera);
            Destroy(gameObject.transform.parent.gameObject);
        }
    }

    public void SetPainterActive(bool activeState)
    {
        if (PlatformHelper.IsDesktop)
        {
            // Old points are cleared on every toggle so a stale outline does not reappear when the
            // painter is switched on again.
            UILines.Points = new Vector2[0];
            isActive = activeState;
            UILines.enabled = isActive;
            gameObject.SetActive(isActive);
            LineDebugCamera.gameObject.SetActive(isActive);
        }
    }

    // Zero GC version that accepts an array and point count
    public void Paint(Vector2[] positions, int pointCount)
    {
        var count = pointCount;

        if (isActive || (Application.isEditor && activeOverride))
        {
            // Points arrive in the range -1..1 and are multiplied by half the rect size. Example:
            // an 800x600 rect gives (400, 300), so the point (0.5, -1) becomes (200, -300).
            var widthHalfed = PainterRect.rect.width / 2.0f;
            var heightHalfed = PainterRect.rect.height / 2.0f;
            var localRectSize = new Vector2(widthHalfed, heightHalfed);

            // One slot more than the point count, so the last slot can repeat the first point and
            // close the loop.
            UILines.Points = new Vector2[count + 1];

            for (var i = 0; i < count; i++)
            {
                UILines.Points[i] = positions[i] * localRectSize;
            }

            UILines.Points[count] = positions[0] * localRectSize; // Seal
        }
    }

    public void Paint(List<Vector2> positions)
    {
        var count = positions.Count;

        if (isActive || (Application.isEditor && activeOverride))
        {
            var widthHalfed = PainterRect.rect.width / 2.0f;
            var heightHalfed = PainterRect.rect.height / 2.0f;
            var localRectSize = new Vector2(widthHalfed, heightHalfed);

            UILines.Points = new Vector2[count + 1];

            for (var i = 0; i < count; i++)
            {
                UILines.Points[i] = positions[i] * localRectSize;
            }

            UILines.Points[count] = positions[0] * localRectSize; // Seal
        }
    }


}
