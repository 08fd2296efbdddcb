/*
 * Shows a status dot in one of three states by setting the canvas group alpha and the image color.
 * Active and Blocked are visible, using the active or inactive color. Hidden has zero alpha and
 * the inactive color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorDot : MonoBehaviour
{

    public CanvasGroup BaseCanvas;
    public RawImage DotImage;

    public Color ActiveColor;
    public Color InactiveColor;

    public enum ColorDotState
	{
        Active,
        Blocked,
        Hidden
	}

    /// <summary>
    /// A value outside the three states leaves the dot unchanged.
    /// </summary>
    public void SetDot(ColorDotState newState)
	{
        if (newState == ColorDotState.Active)
        {
            BaseCanvas.alpha = 1f;
            DotImage.color = ActiveColor;
        }
        else if(newState == ColorDotState.Blocked)
		{
            BaseCanvas.alpha = 1f;
            DotImage.color = InactiveColor;
        }
        else if(newState == ColorDotState.Hidden)
		{
            BaseCanvas.alpha = 0f;
            DotImage.color = InactiveColor;
        }
	}
}
