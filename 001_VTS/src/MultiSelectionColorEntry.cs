/*
 * Shows a stored color as an opaque swatch, with an overlay whose opacity is the inverse of the
 * color's alpha and an "n/255" label that is hidden when the color is fully opaque.
 * SetCurrentColor only stores the value; DataWasUpdated must be called afterwards to refresh the
 * display.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiSelectionColorEntry : MonoBehaviour
{
    public Color SelectedColor;
    public Image ColorIndicator;
    public TextMeshProUGUI AlphaText_Number;
    public TextMeshProUGUI AlphaText_A;
    public Image AlphaIndicatorImage;

    #region New Data
    public void DataWasUpdated()
    {
        updateColorUI();
    }

    private void updateColorUI()
    {
        Color alphaColor = Color.white;
        alphaColor.a = 1 - SelectedColor.a;

        Color currentColor = SelectedColor;
        currentColor.a = 1;

        ColorIndicator.color = currentColor;
        AlphaIndicatorImage.color = alphaColor;

        // The value is truncated, so alpha 0.5 shows as 127/255, and the overlay above gets alpha
        // 0.5.
        int origAlpha = (int)(SelectedColor.a * 255);
        AlphaText_Number.text = origAlpha + "/255";

        if (SelectedColor.a == 1)
        {
            AlphaText_Number.enabled = false;
            AlphaText_A.enabled = false;
        }
        else
        {
            AlphaText_Number.enabled = true;
            AlphaText_A.enabled = true;
        }
    }
    #endregion

    #region Getter Setter

    public Color GetCurrentColor()
    {
        return SelectedColor;
    }

    public void SetCurrentColor(Color newColor)
    {
        SelectedColor = newColor;
    }
    #endregion
}
