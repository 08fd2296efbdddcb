using UnityEngine;

/// <summary>
/// Knows the screen size the AR camera background is drawn at.
/// </summary>
public class CameraResolutionManager : MonoBehaviour
{
    public bool ResolutionKnown()
    {
        return Screen.width > 0 && Screen.height > 0;
    }

    public Vector2Int GetScreenResolutionARBackgroundRenderer()
    {
        return new Vector2Int(Screen.width, Screen.height);
    }
}
