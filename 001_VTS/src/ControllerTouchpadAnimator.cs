/*
 * Drives two touch-point markers on a touchpad graphic from normalized 0–1 coordinates and show
 * flags, which callers set through SetTouchData or the inspector fields. Each frame Update
 * converts each point's coordinates into a position inside that marker's anchor box on
 * TouchCanvas, eases the marker toward it, and fades its CanvasGroup in or out depending on the
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerTouchpadAnimator : MonoBehaviour
{
    /// <summary>
    /// Inner margins, as fractions of the anchor box, that bound where a marker can be placed so it
    /// stays inside the drawn pad.
    /// </summary>
    private const float MIN_X = 0.06f, MAX_X = 0.93f, MIN_Y = 0.11f, MAX_Y = 0.91f;

    /// <summary>
    /// Alpha change per second, so a full fade from 0 to 1 takes about 1 / 9.73 ≈ 0.10 s.
    /// </summary>
    private const float POINT_FADE_SPEED = 9.73f;

    public RectTransform TouchPointA, TouchPointB;
    public CanvasGroup PointVisibilityA, PointVisibilityB;
    public RectTransform TouchCanvas;

    [Range(0, 1)]
    public float xA, yA;

    [Range(0, 1)]
    public float xB, yB;

    public bool visA, visB;

    private void Start()
    {
        if (PointVisibilityA != null && PointVisibilityB != null)
        {
            PointVisibilityA.alpha = 0f;
            PointVisibilityB.alpha = 0f;
        }
    }

    private void Update()
    {
        // All five references are needed because each one is read or written below.
        if (TouchCanvas == null || TouchPointA == null || TouchPointB == null || PointVisibilityA == null || PointVisibilityB == null)
            { return; }

        // Turns the marker's anchors into a box in TouchCanvas local space. Example: rect min
        // (-100, -50), size (200, 100) and anchorMin (0, 0) give (-100, -50).
        Vector2 anchorAMin = TouchCanvas.rect.min + Vector2.Scale(TouchCanvas.rect.size, TouchPointA.anchorMin);
        Vector2 anchorAMax = TouchCanvas.rect.min + Vector2.Scale(TouchCanvas.rect.size, TouchPointA.anchorMax);

        Vector2 anchorBMin = TouchCanvas.rect.min + Vector2.Scale(TouchCanvas.rect.size, TouchPointB.anchorMin);
        Vector2 anchorBMax = TouchCanvas.rect.min + Vector2.Scale(TouchCanvas.rect.size, TouchPointB.anchorMax);

        // Keeps 10% of the old position and takes 90% of the target, so a jump from 0 to 100 gives
        // 90, then 99, then 99.9.
        TouchPointA.anchoredPosition =  TouchPointA.anchoredPosition * 0.1f + 0.9f * new Vector2(
            Mathf.Lerp(anchorAMin.x, anchorAMax.x, MathExtensions.MapAndClamp(xA, 0, 1, MIN_X, MAX_X)), 
            Mathf.Lerp(anchorAMin.y, anchorAMax.y, MathExtensions.MapAndClamp(yA, 0, 1, MIN_Y, MAX_Y)));

        TouchPointB.anchoredPosition =  TouchPointB.anchoredPosition * 0.1f + 0.9f * new Vector2(
            Mathf.Lerp(anchorBMin.x, anchorBMax.x, MathExtensions.MapAndClamp(xB, 0, 1, MIN_X, MAX_X)), 
            Mathf.Lerp(anchorBMin.y, anchorBMax.y, MathExtensions.MapAndClamp(yB, 0, 1, MIN_Y, MAX_Y)));

        if (visA)
        {
            // Clamp01 stops overshoot past 1 when deltaTime is large.
            if (PointVisibilityA.alpha < 1f) { PointVisibilityA.alpha = MathExtensions.Clamp01(PointVisibilityA.alpha + Time.deltaTime * POINT_FADE_SPEED); }
        }
        else
        {
            if (PointVisibilityA.alpha > 0f) { PointVisibilityA.alpha = MathExtensions.Clamp01(PointVisibilityA.alpha - Time.deltaTime * POINT_FADE_SPEED); }
        }
        
        if (visB)
        {
            if (PointVisibilityB.alpha < 1f) { PointVisibilityB.alpha = MathExtensions.Clamp01(PointVisibilityB.alpha + Time.deltaTime * POINT_FADE_SPEED); }

        }
        else
        {
            if (PointVisibilityB.alpha > 0f) { PointVisibilityB.alpha = MathExtensions.Clamp01(PointVisibilityB.alpha - Time.deltaTime * POINT_FADE_SPEED); }
        }
    }

    /// <summary>
    /// When a flag is false, that point's coordinates are left unchanged, so the marker fades out
    /// where it last was instead of jumping.
    /// </summary>
    public void SetTouchData(bool hasA, bool hasB, float aPosX, float aPosY, float bPosX, float bPosY)
    {
        visA = hasA;
        visB = hasB;

        if (hasA)
        {
            xA = aPosX;
            yA = aPosY;
        }

        if (hasB)
        {
            xB = bPosX;
            yB = bPosY;
        }
    }
}
