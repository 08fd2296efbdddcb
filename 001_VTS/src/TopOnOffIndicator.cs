/*
 * Shows or hides an ON/OFF badge with its shadow and sets its label and color from the on flag. It
 * starts hidden and set to OFF.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TopOnOffIndicator : MonoBehaviour
{
    public GameObject OnOffMainObject;
    public GameObject OnOffMainObjectShadow;
    public TextMeshProUGUI OnOffText;
    public Image OnOffColorImage;

    public Color OnColor;
    public Color OffColor;

    private static string text_ON = "ON";
    private static string text_OFF = "OFF";

    void Awake()
    {
        SetState(false, false);
    }

    public void SetState(bool visible, bool on)
    {
        OnOffMainObject.SetActive(visible);
        OnOffMainObjectShadow.SetActive(visible);
        // The label and color update even while the badge is hidden, so it shows the right state
        // once made visible.
        SetOn(on);
    }

    public void SetOn(bool on)
    {
        OnOffText.text = on ? text_ON : text_OFF;
        OnOffColorImage.color = on ? OnColor : OffColor;
    }
}
