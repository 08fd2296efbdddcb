/*
 * Keeps a background image and camera in step with a color picker, shows or hides the picker
 * through an animator flag, and saves the chosen color to config once a second. The first save
 * tick restores the last stored color into the picker instead of writing, and Update then copies
 * it to the image and camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPickerBackground : MonoBehaviour
{
    public Animator ColorPickerAnimator;
    public Color SelectedColor;
    public Color? SavedColor;
    public RawImage BackgroundImage;
    public FlexibleColorPicker ColorPicker;
    public GameObject BackgroundGameObject;
    public Camera backgroundCamera;
    public InfoWindowNamespace.InfoWindow Info;

    private bool colorPickerOpen;

	private void Awake()
	{
        // On smartphones the background object is removed and no save ticks start, so
        // SaveCurrentColor never runs there.
        if (PlatformHelper.IsSmartphone)
        {
            Destroy(BackgroundGameObject);
            return;
        }

        BackgroundImage.color = Color.white;
        InvokeRepeating("SaveCurrentColor", 1f, 1f);
    }

	private void Update()
	{
        if (SelectedColor != ColorPicker.color)
        {
            SelectedColor = ColorPicker.color;
            BackgroundImage.color = ColorPicker.color;
            //backgroundCamera doesn't support alpha
            Color imgColor = ColorPicker.color;
            // Alpha is zeroed for the camera clear color only; the image keeps the picker's alpha.
            imgColor.a = 0;
            backgroundCamera.backgroundColor = imgColor;
        }
    }

    public void BackgroundSelected()
    {
        float minimumStartDeltaTime = 12.2f;
        // Clicks within the first 12.2 seconds after startup do not open the picker, though the
        // desktop hint below still shows.
        if (Time.realtimeSinceStartup > minimumStartDeltaTime)
        {
            ColorPickerAnimator.SetBool("Show", true);
            colorPickerOpen = true;
        }

        // do not overwite advanced user preferences!
        if (PlatformHelper.IsDesktop)
        {
            int priority = L.IsJapanese() ? 3 : 2;
            Info.ShowInfo(L.GetString("use_transparency_not_greenscreen"), null, true, false, priority);
        }
    }

    public void BackgroundDeselected()
    {
        ColorPickerAnimator.SetBool("Show", false);
        colorPickerOpen = false;
    }

    public void ColorPickerHidden()
    {
        ColorPickerAnimator.SetBool("Show", false);
        colorPickerOpen = false;
    }

    public bool IsColorPickerShown()
    {
        return colorPickerOpen;
    }

	private void SaveCurrentColor()
	{
        if (!SavedColor.HasValue)
        {
            if (!ColorUtility.TryParseHtmlString(ConfigManager.GetString(ConfigManager.C_LAST_COLOR, ""), out Color newColor))
            {
                newColor = Color.white;
            }

            // The restored color is forced opaque; with no valid stored string it falls back to
            // white.
            newColor.a = 1;

            SavedColor = newColor;
            ColorPicker.color = newColor;
            return;
        }

        if (SavedColor != SelectedColor)
        {
            SavedColor = SelectedColor;
            // Written with alpha, so opaque red becomes "#FF0000FF".
            string finalColor = "#" + ColorUtility.ToHtmlStringRGBA(SelectedColor);
            ConfigManager.SetString(ConfigManager.C_LAST_COLOR, finalColor);
        }
    }
}
