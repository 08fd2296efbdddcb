/*
 * Tracks whether the background is transparent. Start restores the saved choice, and each new
 * choice is applied and saved. The overlay can also be shown briefly for a screenshot. On desktop
 * the overlay is otherwise shown only while transparency is off.
 */
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.Heat;
using Lean.Gui;

public class TransparencyManager : MonoBehaviour {
    public Camera       backgroundCamera;
    public LeanToggle   transparencyToggle;
    public Canvas       backgroundCanvas;
    public GameObject   transparentBackgroundOverlay;
    public GameObject   transparencyIndicatorInColorPicker;

    bool transparentBackground = false;

    public void Start () {
       transparentBackground = ConfigManager.GetBool(ConfigManager.C_LAST_COLOR_TRANSPARENT, false); 
       BackgroundModeSelected(transparentBackground);
       transparencyToggle.On = transparentBackground;
       transparencyIndicatorInColorPicker.SetActive(transparentBackground);
    }

    public void BackgroundModeSelected (bool transparencyOn) {
        transparentBackground = transparencyOn; // must save
        if(transparentBackgroundOverlay != null && PlatformHelper.IsDesktop)
            transparentBackgroundOverlay.SetActive(!transparentBackground);
        ConfigManager.SetBool(ConfigManager.C_LAST_COLOR_TRANSPARENT, transparentBackground);
        transparencyIndicatorInColorPicker.SetActive(transparentBackground);
    }

    public void MakeVisibleForScreenshot() {
        if (!transparentBackground) return;
        // Cancelling a pending restore first makes repeated calls restart the 5-second window, so
        // an earlier timer cannot hide the overlay too soon. With transparency off the method
        // returns at once, since the overlay is already shown.
        CancelInvoke("RestoreAfterScreenshotIfWasMadeVisible");
        if (transparentBackgroundOverlay != null && PlatformHelper.IsDesktop)
            transparentBackgroundOverlay.SetActive(true);
        Invoke("RestoreAfterScreenshotIfWasMadeVisible", 5.0f);
    }

    public void RestoreAfterScreenshotIfWasMadeVisible() {
        if(transparentBackgroundOverlay != null && PlatformHelper.IsDesktop)
            transparentBackgroundOverlay.SetActive(!transparentBackground);
    }
}
