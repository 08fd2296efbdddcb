/*
 * Animates a UI button's scale and vertical offset toward hover and press targets, adds a fading
 * wobble on click and raises Clicked. Each input method sets a target, enables the component and
 * queues an empty one-second Invoke. Update advances the two faders, applies the result to
 * ButtonMainTransform, and disables itself once no Invoke is pending, so the component only runs
 * while something is animating.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class HoverScaleButton : MonoBehaviour
{
    [Range(0.1f, 5.0f)]
    public float ButtonScaleNoHover = 1.0f;
    [Range(0.1f, 5.0f)]
    public float ButtonScaleHover = 1.1f;
    [Range(-3.0f, 3.0f)]
    public float ButtonClickWobbleAmount = 0.2f;

    FadeFloat buttonScale = new FadeFloat(0.1f, 1.0f);
    FadeFloat buttonY = new FadeFloat(0.1f, 0.0f);
    public RectTransform ButtonMainTransform;
    public Image ButtonImage;
    public float ButtonYPress = -10.0f;

    [Range(0.0f, 10.0f)]
    public float LockAfterClickingFor = 0.0f;
    bool currentlyHovering = false;
    bool currentlyPressing = false;

    public float ButtonYNoPress;
    private float buttonWobble = 0.0f;
    private float wobbleFadeOut = 0.0f;

    public UnityEvent Clicked;

    /// <summary>
    /// Both faders are rebuilt here so their starting values come from the inspector-set rest scale
    /// and rest position rather than from the field initializers.
    /// </summary>
    void Awake()
    {
        buttonScale = new FadeFloat(0.1f, ButtonScaleNoHover);
        buttonY = new FadeFloat(0.05f, ButtonYNoPress);
    }

    public void HoverStartStop(bool started)
    {
        currentlyHovering = started;
        buttonScale.Target = started ? ButtonScaleHover : ButtonScaleNoHover;
        enabled = true;
        Invoke("waitAnimDone", 1.0f);
    }

    public void ButtonClicked() 
    {
        currentlyPressing = false;
        buttonY.Target = ButtonYNoPress;

        buttonWobble = Mathf.PI * 10f; // same as 5 full rectangular wobbles
        // The phase counter runs down over one second, while this fade drops by 2.3 per second, so
        // the wobble's amplitude reaches zero after about 0.43 s.
        wobbleFadeOut = 1.0f;

        // Turning off raycasts blocks further clicks until allowClicking runs; the lock time is
        // clamped to 0–10 s.
        ButtonImage.raycastTarget = false;
        Invoke("allowClicking", LockAfterClickingFor.ClampBetween(0f, 10f));

        enabled = true;
        Invoke("waitAnimDone", 1.0f);
        if (Clicked != null)
        {
            Clicked?.Invoke();
        }
    }

    public void ButtonPressedUpDown(bool buttonPressedDown)
    {
        currentlyPressing = buttonPressedDown;
        buttonY.Target = buttonPressedDown ? ButtonYPress : ButtonYNoPress;
        enabled = true;
        Invoke("waitAnimDone", 1.0f);
        return;
    }

    void allowClicking()
    {
        ButtonImage.raycastTarget = true;
    }

    /// <summary>
    /// Does nothing; its pending Invoke keeps IsInvoking true for one second, which keeps Update
    /// running.
    /// </summary>
    void waitAnimDone()
    {

    }

    void Update()
    {
        // Scale fade
        buttonScale.Update();
        float usedScale = buttonScale.Value;

        buttonY.Update();
        float usedY = buttonY.Value;

        // Wobble
        float buttonWobbleBonusScale = 1f;
        if (buttonWobble > 0)
        {
            buttonWobble -= Time.deltaTime * Mathf.PI * 10f; // decrease by 5 * 2pi per second (= 5 rev per second).
            wobbleFadeOut = (wobbleFadeOut - Time.deltaTime * 2.3f).Clamp01();
            // Example: 0.05 s after a click the phase is 9.5π, so the sine is −1 and the fade is
            // 0.885; with the default amount of 0.2 the scale factor is about 0.823.
            buttonWobbleBonusScale = 1f + Mathf.Sin(buttonWobble) * ButtonClickWobbleAmount * wobbleFadeOut;
        }

        ButtonMainTransform.localScale = new Vector3(usedScale * buttonWobbleBonusScale, usedScale * buttonWobbleBonusScale, 1.0f);
        ButtonMainTransform.anchoredPosition = new Vector2(ButtonMainTransform.anchoredPosition.x, usedY);

        // Any pending Invoke keeps the component enabled, including the click lock.
        if (!IsInvoking())
        {
            enabled = false;
        }
    }
}
