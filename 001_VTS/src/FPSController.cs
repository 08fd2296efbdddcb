using UnityEngine;

/// <summary>
/// The frame rate chosen in the settings.
/// </summary>
public class FPSController : MonoBehaviour
{
    public enum FPSOption
    {
        FPS_30,
        FPS_60,
        VSYNC,
        VSYNC_HALF
    }

    public FPSOption CurrentFPSOption = FPSOption.FPS_60;

    public FPSOption GetCurrentFPSOption()
    {
        return CurrentFPSOption;
    }
}
