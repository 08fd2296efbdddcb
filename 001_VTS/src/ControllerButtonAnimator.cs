/*
 * Draws one controller control in a pressed or released look. Face buttons, shoulders, triggers
 * and the touchpad share it by assigning only the image fields that apply, since UpdateButton
 * skips any unassigned image and Reset draws the released look.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ControllerButtonAnimator : MonoBehaviour
{
    public RawImage ButtonImage;
    public RawImage ButtonImageShoulder;
    public RawImage ButtonImageTrigger;
    public RawImage TouchpadButtonImage;
    public TextMeshProUGUI ButtonTextTrigger;

    public Color NonPressedColor;
    public Color PressedColor;
    [Range(0.5f, 1.5f)] public float SizeNonPressed;
    [Range(0.5f, 1.5f)] public float SizePressed;

    void Awake()
    {
    }

    /// <summary>
    /// buttonPressed picks between the two colours and sizes, while triggerPressed blends them
    /// instead: 0.5 gives a colour and scale halfway between released and pressed.
    /// </summary>
    public void UpdateButton(bool buttonPressed, float triggerPressed)
    {
        if(ButtonImage != null)
        {
            ButtonImage.color = (buttonPressed) ? PressedColor : NonPressedColor;
            ButtonImage.transform.localScale = (buttonPressed) ? new Vector2(SizePressed, SizePressed) : new Vector2(SizeNonPressed, SizeNonPressed);
        }

        if(ButtonImageShoulder != null)
        {
            ButtonImageShoulder.color = (buttonPressed) ? PressedColor : NonPressedColor;
            ButtonImageShoulder.rectTransform.anchoredPosition = new Vector2(0f, (buttonPressed) ? -10f : 0f);
        }

        if(TouchpadButtonImage != null)
        {
            TouchpadButtonImage.color = (buttonPressed) ? PressedColor : NonPressedColor;
            TouchpadButtonImage.rectTransform.anchoredPosition = new Vector2(0f, (buttonPressed) ? -1f : 0f);
            TouchpadButtonImage.transform.localScale = (buttonPressed) ? new Vector2(SizePressed, SizePressed) : new Vector2(SizeNonPressed, SizeNonPressed);
            // The touchpad image is drawn only while pressed, so its released colour and scale
            // never show.
            TouchpadButtonImage.enabled = buttonPressed;
        }

        if(ButtonImageTrigger != null)
        {
            ButtonImageTrigger.color = Color.Lerp(NonPressedColor, PressedColor, triggerPressed.Clamp01());
            // The trigger image shifts down only on the pressed flag, regardless of the analogue
            // value.
            ButtonImageTrigger.rectTransform.anchoredPosition = new Vector2(0f, (buttonPressed) ? -15f : 0f);
            float lerpedScale = Mathf.Lerp(SizeNonPressed, SizePressed, triggerPressed.Clamp01());
            ButtonImageTrigger.transform.localScale = new Vector2(lerpedScale, lerpedScale);
        }
    }

    public void Reset()
    {
        UpdateButton(false, 0f);
    }
}
