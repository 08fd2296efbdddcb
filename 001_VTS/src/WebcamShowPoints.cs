using UnityEngine;

/// <summary>
/// The webcam preview with the tracked face points drawn over it.
/// </summary>
public class WebcamShowPoints : MonoBehaviour
{
    public bool visible;
    public bool hasFullPoints;
    public bool menuOpenedBefore;

    public void setState(bool isVisible, bool showFullPoints)
    {
        visible = isVisible;
        hasFullPoints = showFullPoints;
    }

    public void MenuOpenedForFirstTime(bool isSelected)
    {
        menuOpenedBefore |= isSelected;
    }
}
