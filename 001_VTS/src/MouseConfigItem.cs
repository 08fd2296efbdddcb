/*
 * Edits and persists the screen rectangle used to map mouse input and shows which mouse buttons
 * are currently pressed. Awake loads the four bounds from config, forces them into a valid range,
 * writes them into the input fields and hands them to MouseInput. Each field's change handler
 * accepts a new bound only when it keeps min below max; an accepted value is pushed to MouseInput
 * and saved, and a rejected one is undone by rewriting the field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityRawInput;

public class MouseConfigItem : MonoBehaviour
{
    public GameObject LeftButton;
    public GameObject RightButton;
    public GameObject MiddleButton;

    public MouseInput input;

    public TMP_InputField xMinField;
    public TMP_InputField xMaxField;
    public TMP_InputField yMinField;
    public TMP_InputField yMaxField;
 
    int xMin;
    int xMax;
    int yMin;
    int yMax;

    // Support for extreme displays: https://en.wikipedia.org/wiki/Extreme_Virtual_Display
    // However 10x its max width is used as maximum, as this should be enough.
    private const int MAX_PIXEL_VALUE = 1048576;

    /// <summary>
    /// Missing config values default to the full current screen resolution, starting at 0,0.
    /// </summary>
    private void Awake()
    {
        xMin = ConfigManager.GetInt(ConfigManager.C_MOUSE_X_MIN, 0);
        xMax = ConfigManager.GetInt(ConfigManager.C_MOUSE_X_MAX, Screen.currentResolution.width);
        yMin = ConfigManager.GetInt(ConfigManager.C_MOUSE_Y_MIN, 0);
        yMax = ConfigManager.GetInt(ConfigManager.C_MOUSE_Y_MAX, Screen.currentResolution.height);

        // Clamp
        if (xMin <= -MAX_PIXEL_VALUE) xMin = -MAX_PIXEL_VALUE;
        if (yMin <= -MAX_PIXEL_VALUE) yMin = -MAX_PIXEL_VALUE;
        if (xMax <= -MAX_PIXEL_VALUE) xMax = -MAX_PIXEL_VALUE;
        if (yMax <= -MAX_PIXEL_VALUE) yMax = -MAX_PIXEL_VALUE;
        if (xMin >= MAX_PIXEL_VALUE) xMin = MAX_PIXEL_VALUE;
        if (yMin >= MAX_PIXEL_VALUE) yMin = MAX_PIXEL_VALUE;
        if (xMax >= MAX_PIXEL_VALUE) xMax = MAX_PIXEL_VALUE;
        if (yMax >= MAX_PIXEL_VALUE) yMax = MAX_PIXEL_VALUE;

        // Make sure at the very least xMin/yMin are less than their opposite
        if (xMax <= xMin) xMax = xMin + 512;
        if (yMax <= yMin) yMax = yMin + 512;

        // SetTextWithoutNotify fills the fields without firing the Changed handlers, so loading
        // does not trigger a save.
        xMinField.SetTextWithoutNotify(xMin.ToString());
        xMaxField.SetTextWithoutNotify(xMax.ToString());
        yMinField.SetTextWithoutNotify(yMin.ToString());
        yMaxField.SetTextWithoutNotify(yMax.ToString());

        input.RegionUpdated(xMin, xMax, yMin, yMax);
    }

    /// <summary>
    /// Mirrors the raw mouse state onto the three indicator objects, calling SetActive only when
    /// the shown state differs from the pressed state.
    /// </summary>
    private void Update()
    {
        if (LeftButton.activeSelf != RawKeyInput.CurrentMouseState.left)
            LeftButton.SetActive(RawKeyInput.CurrentMouseState.left);
        if (RightButton.activeSelf != RawKeyInput.CurrentMouseState.right)
            RightButton.SetActive(RawKeyInput.CurrentMouseState.right);
        if (MiddleButton.activeSelf != RawKeyInput.CurrentMouseState.mid)
            MiddleButton.SetActive(RawKeyInput.CurrentMouseState.mid);
    }

    /// <summary>
    /// Accepts the typed value only if it parses, lies within plus or minus MAX_PIXEL_VALUE and
    /// stays below xMax. The other three handlers follow the same pattern with the matching bound.
    /// </summary>
    public void ChangedXMin(string newVal)
    {
        int val = 0;
        if (int.TryParse(newVal, out val) && validPixelNumber(val) && val < xMax) xMin = val;

        // When xMin ends up equal to the parsed value, all bounds are applied and saved; otherwise
        // the field is rewritten with the kept value, undoing the rejected input.
        if (xMin == val)
            Save();
        else
            xMinField.SetTextWithoutNotify(xMin.ToString());
    }

    public void ChangedXMax(string newVal)
    {
        int val = 0;

        if (int.TryParse(newVal, out val) && validPixelNumber(val) && val > xMin) xMax = val;

        if (xMax == val)
            Save();
        else
            xMaxField.SetTextWithoutNotify(xMax.ToString());
    }

    public void ChangedYMin(string newVal)
    {
        int val = 0;
        if (int.TryParse(newVal, out val) && validPixelNumber(val) && val < yMax) yMin = val;

        if (yMin == val)
            Save();
        else
            yMinField.SetTextWithoutNotify(yMin.ToString());
    }

    public void ChangedYMax(string newVal)
    {
        int val = 0;
        if (int.TryParse(newVal, out val) && validPixelNumber(val) && val > yMin) yMax = val;

        if (yMax == val)
            Save();
        else
            yMaxField.SetTextWithoutNotify(yMax.ToString());
    }

    /// <summary>
    /// Updates MouseInput first, then writes all four bounds to config, even though only one has
    /// changed.
    /// </summary>
    private void Save()
    {
        input.RegionUpdated(xMin, xMax, yMin, yMax);
        ConfigManager.SetInt(ConfigManager.C_MOUSE_X_MIN, xMin);
        ConfigManager.SetInt(ConfigManager.C_MOUSE_X_MAX, xMax);
        ConfigManager.SetInt(ConfigManager.C_MOUSE_Y_MIN, yMin);
        ConfigManager.SetInt(ConfigManager.C_MOUSE_Y_MAX, yMax);
    }

    private bool validPixelNumber(int pixel)
    {
        return pixel <= MAX_PIXEL_VALUE && pixel >= -MAX_PIXEL_VALUE;
    }
}
