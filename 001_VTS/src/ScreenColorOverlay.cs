using UnityEngine;

/// <summary>
/// The scene's screen colour overlay: tints models (and items, if included) with a static colour or with the
/// average colour of the captured screen parts (left, middle, right), mixed as BaseValue % white plus
/// OverlayValue % of that colour and smoothed over Smoothing frames. No screen or window capture is present
/// here, so captured parts stay black.
/// </summary>
public class ScreenColorOverlay : MonoBehaviour
{
    private ScreenColorOverlaySetting config = new ScreenColorOverlaySetting();
    private Color32 colorLeft = new Color32(0, 0, 0, 255);
    private Color32 colorMiddle = new Color32(0, 0, 0, 255);
    private Color32 colorRight = new Color32(0, 0, 0, 255);
    private Color currentColor = Color.white;

    public bool SetFromHotkey(ScreenColorOverlaySetting setting)
    {
        if (setting == null)
        {
            return false;
        }
        config = JsonUtility.FromJson<ScreenColorOverlaySetting>(JsonUtility.ToJson(setting));
        config.Sanitize();
        return true;
    }

    public ScreenColorOverlaySetting GetCurrentConfig() => config;

    public bool IsOn() => config.On;

    public bool ItemsIncluded() => config.IncludeItems;

    public bool CurrentCaptureIsWindowCapture() => config.Display == -1;

    public Color32 GetColorLeft() => colorLeft;

    public Color32 GetColorMiddle() => colorMiddle;

    public Color32 GetColorRight() => colorRight;

    public Color32 GetAverageColor()
    {
        if (config.IsStaticColor)
        {
            return config.StaticColor;
        }
        Color sum = Color.black;
        int parts = 0;
        if (config.IncludeLeft) { sum += colorLeft; parts++; }
        if (config.IncludeMid) { sum += colorMiddle; parts++; }
        if (config.IncludeRight) { sum += colorRight; parts++; }
        return parts == 0 ? new Color32(0, 0, 0, 255) : (Color32) (sum / parts);
    }

    public Color GetColor() => currentColor;

    public Color GetColorForItems() => config.IncludeItems ? currentColor : Color.white;

    private void Update()
    {
        Color target = Color.white;
        if (config.On)
        {
            Color average = GetAverageColor();
            target = Color.white * (config.BaseValue / 100f) + average * (config.OverlayValue / 100f);
            target = new Color(Mathf.Clamp01(target.r), Mathf.Clamp01(target.g), Mathf.Clamp01(target.b), 1f);
        }
        currentColor = Color.Lerp(currentColor, target, 1f / (config.Smoothing + 1));
    }
}
