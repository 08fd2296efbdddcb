/*
 * Drives an on-screen controller picture either from live input or, during a setup walkthrough,
 * from scripted animation. An outside caller runs UpdateUIToShowControllerData once per frame and
 * switches modes through SetAnimatorState. The next update notices the change, restarts the pulse
 * and ramp clocks, and tells MainWidget whether the back view must show. In NoSetup mode every
 * button, stick, trigger, touchpad and swipe mirrors ControllerData, and the images tilt with the
 * nudge value. In any other step, every control is reset each frame and only the control for that
 * step is animated, with the setup canvas shown instead of the normal one.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerAnimator : MonoBehaviour
{
    [Header("Rotation Settings")]
    public float ReturnSpeed = 12.11f;

    [Header("Animation Settings")]
    [Range(0.3f, 3f)] public float SetupAnimationSpeed = 1.31f;
    /// <summary>
    /// Degrees of image tilt per unit of ControllerData.ControllerNudge, applied in
    /// updateRotationAccordingToInputs.
    /// </summary>
    [Range(0.3f, 3f)] public float NudgeStrength = 1.48f;
    /// <summary>
    /// Weight of the scale curves in handleFadeIn; the rest of the scale is fixed at 1, so at 0.85
    /// a curve value of 0 still leaves a scale of 0.15.
    /// </summary>
    [Range(0.1f, 1f)] public float FadeInCurveStrength = 0.85f;

    /// <summary>
    /// Step requested through SetAnimatorState; it is compared with lastAnimatorState once per
    /// update to detect a switch.
    /// </summary>
    private ControllerSetupStep currnetAnimatorState;
    private ControllerSetupStep lastAnimatorState;
    /// <summary>
    /// Time.time at which the current on/off pulse cycle began; it is reset only on the frame the
    /// step changes.
    /// </summary>
    private float pulseStartTime;
    /// <summary>
    /// Time.time at which the current ramp cycle starts; it is set one ramp-up duration after the
    /// switch, so the value stays at zero for a pause before the first rise.
    /// </summary>
    private float rampStartTime;
    /// <summary>
    /// Seconds summed over UpdateUIToShowControllerData calls, driving the one-time fade-in; it
    /// counts only while updates are being called, not since the object loaded.
    /// </summary>
    private float widgetLoadedFor;
    private Quaternion controllerImageTargetRotation;

    public RectTransform FrontTransform;
    public RectTransform BackTransform;
    public CanvasGroup ControllerFrontBackCanvasGroup;
    public AnimationCurve FadeInCurveAlpha;
    public AnimationCurve FadeInCurveScale_Front;
    public AnimationCurve FadeInCurveScale_Back;
    public ControllerStickAnimator LeftStickAnimator;
    public ControllerStickAnimator LeftStickAnimator_In;
    public ControllerStickAnimator RightStickAnimator;
    public ControllerStickAnimator RightStickAnimator_In;
    public ControllerButtonAnimator ButtonOption_Left;
    public ControllerButtonAnimator ButtonOption_Right;
    public ControllerButtonAnimator ButtonTriangle_Up;
    public ControllerButtonAnimator ButtonSquare_Left;
    public ControllerButtonAnimator ButtonCircle_Right;
    public ControllerButtonAnimator ButtonCross_Down;
    public ControllerButtonAnimator ButtonDPad_Up;
    public ControllerButtonAnimator ButtonDPad_Left;
    public ControllerButtonAnimator ButtonDPad_Right;
    public ControllerButtonAnimator ButtonDPad_Down;
    public ControllerButtonAnimator ButtonShoulder_Left;
    public ControllerButtonAnimator ButtonShoulder_Right;
    public ControllerButtonAnimator ButtonTrigger_Left;
    public ControllerButtonAnimator ButtonTrigger_Right;
    public ControllerButtonAnimator ButtonCenter;
    public ControllerButtonAnimator TouchpadButton;
    public ControllerWidget MainWidget;
    public ArrowGizmo RotationIndicatorArrows;
    public ControllerTouchpadAnimator TouchpadTouchPositionAnimator;
    public Image OrientationResetIndicator;
    public CanvasGroup SetupCanvas;
    public CanvasGroup NonSetupCanvas;
    public CanvasGroup RotationIndicatorCanvasGroup;
    public TextMeshProUGUI SetupMainText;

    [Header("Swipe Settings")]
    public bool ShowSwipes;
    public CanvasGroup SwipeContainer;
    public GameObject Swipe_Left, Swipe_Right, Swipe_Up, Swipe_Down;

    void Awake()
    {
        // Both states start equal, so the first update reports no change and neither restarts the
        // clocks nor calls the widget.
        currnetAnimatorState = ControllerSetupStep.NoSetup;
        lastAnimatorState = ControllerSetupStep.NoSetup;
    }

    void Start()
    {
        // The indicator starts hidden and fades in through UpdateUIToShowControllerData once
        // ControllerData.HasDualSenseData is true.
        RotationIndicatorCanvasGroup.alpha = 0f;
        OrientationResetIndicator.fillAmount = 0f;
        Swipe_Left.SetActive(false);
        Swipe_Right.SetActive(false);
        Swipe_Up.SetActive(false);
        Swipe_Down.SetActive(false);
        // ShowSwipes is read only here: when it is false the container is made transparent, but
        // the swipe objects are still toggled each frame.
        if(!ShowSwipes)
        {
            SwipeContainer.alpha = 0f;
        }
    }

    public void UpdateUIToShowControllerData()
    {
        // Time is added before handleFadeIn runs, so even the first call samples the curves
        // slightly past zero.
        widgetLoadedFor = widgetLoadedFor + Time.deltaTime;
        handleFadeIn();
        // Alpha rises at 2.36 per second while data is present and falls at 6.52 per second
        // otherwise, so hiding is almost three times faster: from 1, the alpha reaches 0 after
        // about 0.15 s.
        RotationIndicatorCanvasGroup.alpha = (ControllerData.HasDualSenseData) ? (RotationIndicatorCanvasGroup.alpha + (Time.deltaTime * 2.36f)).Clamp01() : (RotationIndicatorCanvasGroup.alpha - (Time.deltaTime * 6.52f)).Clamp01();
        // Input blocking switches on the same frame the flag changes, without waiting for the
        // alpha fade.
        RotationIndicatorCanvasGroup.blocksRaycasts = ControllerData.HasDualSenseData;
        RotationIndicatorCanvasGroup.interactable = ControllerData.HasDualSenseData;
        OrientationResetIndicator.fillAmount = ControllerData.OrientationResetPercent;

        // Must run exactly once per update, because it copies the current step into
        // lastAnimatorState; a second call in the same frame would report no change.
        bool animatorStateChanged = animatorStateChangedThisFrame();
        if(animatorStateChanged)
        {
            // Passes true for every setup step, ReleaseAllButtons included, and false on the frame
            // the mode returns to NoSetup.
            bool isBackVisible = currnetAnimatorState != ControllerSetupStep.NoSetup;
            MainWidget.ForceVisibleFromSetup(isBackVisible);
        }
        if(currnetAnimatorState == ControllerSetupStep.NoSetup)
        {
            // Live mode: the controls mirror ControllerData and the images tilt, while the setup
            // canvas is hidden and its text cleared.
            updateControllerAccordingToInputs();
            updateRotationAccordingToInputs();
            SetupCanvas.alpha = 0f;
            SetupCanvas.interactable = false;
            SetupCanvas.blocksRaycasts = false;
            NonSetupCanvas.alpha = 1f;
            NonSetupCanvas.interactable = true;
            NonSetupCanvas.blocksRaycasts = true;
            SetupMainText.text = string.Empty;
        }
        else if(currnetAnimatorState == ControllerSetupStep.ReleaseAllButtons)
        {
            // Every control is shown idle while the user is asked to let go, and no pulse or ramp
            // is started.
            resetControllerAndRotation();
            SetupCanvas.alpha = 1f;
            SetupCanvas.interactable = true;
            SetupCanvas.blocksRaycasts = true;
            NonSetupCanvas.alpha = 0f;
            NonSetupCanvas.interactable = false;
            NonSetupCanvas.blocksRaycasts = false;
            SetupMainText.text = L.GetString("controller_setup_release", null);
        }
        else
        {

            SetupCanvas.alpha = 1f;
            SetupCanvas.interactable = true;
            SetupCanvas.blocksRaycasts = true;
            NonSetupCanvas.alpha = 0f;
            NonSetupCanvas.interactable = false;
            NonSetupCanvas.blocksRaycasts = false;
            // Resetting every control first returns the previous step's control to idle; the
            // branches below then redraw only the control for the current step, overriding the
            // reset within the same frame.
            resetControllerAndRotation();

            // Both clocks restart on the frame the step changes, so each new step begins its
            // animation at the start of a cycle.
            bool pulseBool = getPulseBool(animatorStateChanged);
            float rampValue = getRampValue(animatorStateChanged);

            // The separate if-chains below are grouped by control family; because the state holds
            // a single value, at most one branch across all of them runs.
            if(currnetAnimatorState == ControllerSetupStep.Cross)
            {
                ButtonCross_Down.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.Circle)
            {
                ButtonCircle_Right.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.Square)
            {
                ButtonSquare_Left.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.Triangle)
            {
                ButtonTriangle_Up.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }

            if(currnetAnimatorState == ControllerSetupStep.DPad_Left)
            {
                ButtonDPad_Left.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.DPad_Right)
            {
                ButtonDPad_Right.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.DPad_Up)
            {
                ButtonDPad_Up.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.DPad_Down)
            {
                ButtonDPad_Down.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }

            if(currnetAnimatorState == ControllerSetupStep.LeftStick_Left)
            {
                // The outer and inner stick images always receive identical values.
                LeftStickAnimator.UpdateStick(new Vector2(-rampValue, 0f), false);
                LeftStickAnimator_In.UpdateStick(new Vector2(-rampValue, 0f), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.LeftStick_Right)
            {
                LeftStickAnimator.UpdateStick(new Vector2(rampValue, 0f), false);
                LeftStickAnimator_In.UpdateStick(new Vector2(rampValue, 0f), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.LeftStick_Up)
            {
                LeftStickAnimator.UpdateStick(new Vector2(0f, rampValue), false);
                LeftStickAnimator_In.UpdateStick(new Vector2(0f, rampValue), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.LeftStick_Down)
            {
                LeftStickAnimator.UpdateStick(new Vector2(0f, -rampValue), false);
                LeftStickAnimator_In.UpdateStick(new Vector2(0f, -rampValue), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.LeftStick_Press)
            {
                // Press steps keep the stick centred and pulse only the click flag.
                LeftStickAnimator.UpdateStick(new Vector2(0f, 0f), pulseBool);
                LeftStickAnimator_In.UpdateStick(new Vector2(0f, 0f), pulseBool);
                SetupMainText.text = L.GetString("controller_setup_press_stick", null);
            }

            if(currnetAnimatorState == ControllerSetupStep.RightStick_Left)
            {
                RightStickAnimator.UpdateStick(new Vector2(-rampValue, 0f), false);
                RightStickAnimator_In.UpdateStick(new Vector2(-rampValue, 0f), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.RightStick_Right)
            {
                RightStickAnimator.UpdateStick(new Vector2(rampValue, 0f), false);
                RightStickAnimator_In.UpdateStick(new Vector2(rampValue, 0f), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.RightStick_Up)
            {
                RightStickAnimator.UpdateStick(new Vector2(0f, rampValue), false);
                RightStickAnimator_In.UpdateStick(new Vector2(0f, rampValue), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.RightStick_Down)
            {
                RightStickAnimator.UpdateStick(new Vector2(0f, -rampValue), false);
                RightStickAnimator_In.UpdateStick(new Vector2(0f, -rampValue), false);
                SetupMainText.text = L.GetString("controller_setup_stick", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.RightStick_Press)
            {
                RightStickAnimator.UpdateStick(new Vector2(0f, 0f), pulseBool);
                RightStickAnimator_In.UpdateStick(new Vector2(0f, 0f), pulseBool);
                SetupMainText.text = L.GetString("controller_setup_press_stick", null);
            }

            if(currnetAnimatorState == ControllerSetupStep.ShoulderButton_Left)
            {
                ButtonShoulder_Left.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_shoulder", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.Trigger_Left)
            {
                // Triggers follow the analogue ramp instead of the pulse, with the pressed flag
                // held false.
                SetupMainText.text = L.GetString("controller_setup_trigger", null);
                ButtonTrigger_Left.UpdateButton(false, rampValue);
            }

            if(currnetAnimatorState == ControllerSetupStep.ShoulderButton_Right)
            {
                ButtonShoulder_Right.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_shoulder", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.Trigger_Right)
            {
                ButtonTrigger_Right.UpdateButton(false, rampValue);
                SetupMainText.text = L.GetString("controller_setup_trigger", null);
            }

            // CenterButton_Left and CenterButton_Right animate the option buttons, while
            // CenterButton_Middle uses ButtonCenter.
            if(currnetAnimatorState == ControllerSetupStep.CenterButton_Left)
            {
                ButtonOption_Left.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.CenterButton_Right)
            {
                ButtonOption_Right.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }
            else if(currnetAnimatorState == ControllerSetupStep.CenterButton_Middle)
            {
                ButtonCenter.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_button", null);
            }

            if(currnetAnimatorState == ControllerSetupStep.TouchpadClick)
            {
                TouchpadButton.UpdateButton(pulseBool, 0f);
                SetupMainText.text = L.GetString("controller_setup_touchpad", null);
            }
        }
    }

    /// <summary>
    /// Returns every control to unpressed, centres the sticks and clears swipes; the front and back
    /// images are straightened.
    /// </summary>
    void resetControllerAndRotation()
    {
        LeftStickAnimator.Reset();
        LeftStickAnimator_In.Reset();
        RightStickAnimator.Reset();
        RightStickAnimator_In.Reset();
        ButtonOption_Left.Reset();
        ButtonOption_Right.Reset();
        ButtonTriangle_Up.Reset();
        ButtonSquare_Left.Reset();
        ButtonCircle_Right.Reset();
        ButtonCross_Down.Reset();
        ButtonShoulder_Left.Reset();
        ButtonShoulder_Right.Reset();
        ButtonTrigger_Left.Reset();
        ButtonTrigger_Right.Reset();
        ButtonDPad_Up.Reset();
        ButtonDPad_Left.Reset();
        ButtonDPad_Right.Reset();
        ButtonDPad_Down.Reset();
        ButtonCenter.Reset();
        TouchpadButton.Reset();
        // Both images are straightened so the front and back layers stay aligned.
        FrontTransform.localRotation = Quaternion.identity;
        BackTransform.localRotation = Quaternion.identity;
        
        Swipe_Left.SetActive(false);
        Swipe_Right.SetActive(false);
        Swipe_Up.SetActive(false);
        Swipe_Down.SetActive(false);
    }

    /// <summary>
    /// Copies the whole ControllerData snapshot onto the picture each live frame; every control is
    /// written, so no state carries over from a setup step.
    /// </summary>
    void updateControllerAccordingToInputs()
    {
        LeftStickAnimator.UpdateStick(ControllerData.LeftStick, ControllerData.LeftStickClick);
        LeftStickAnimator_In.UpdateStick(ControllerData.LeftStick, ControllerData.LeftStickClick);
        RightStickAnimator.UpdateStick(ControllerData.RightStick, ControllerData.RightStickClick);
        RightStickAnimator_In.UpdateStick(ControllerData.RightStick, ControllerData.RightStickClick);
        ButtonOption_Left.UpdateButton(ControllerData.ButtonOptionLeft, 0f);
        ButtonOption_Right.UpdateButton(ControllerData.ButtonOptionRight, 0f);
        ButtonTriangle_Up.UpdateButton(ControllerData.ButtonUp_Triangle, 0f);
        ButtonSquare_Left.UpdateButton(ControllerData.ButtonLeft_Square, 0f);
        ButtonCircle_Right.UpdateButton(ControllerData.ButtonRight_Circle, 0f);
        ButtonCross_Down.UpdateButton(ControllerData.ButtonDown_Cross, 0f);
        ButtonShoulder_Left.UpdateButton(ControllerData.LeftShoulder, 0f);
        ButtonShoulder_Right.UpdateButton(ControllerData.RightShoulder, 0f);
        // Triggers use only the analogue value, and their pressed flag stays false.
        ButtonTrigger_Left.UpdateButton(false, ControllerData.LeftTrigger);
        ButtonTrigger_Right.UpdateButton(false, ControllerData.RightTrigger);
        // D-pad directions come from the sign of each axis: a diagonal such as (1, 1) lights Up
        // and Right together, and (0, 0) lights none.
        ButtonDPad_Up.UpdateButton(ControllerData.DPad.y > 0f, 0f);
        ButtonDPad_Left.UpdateButton(ControllerData.DPad.x < 0f, 0f);
        ButtonDPad_Right.UpdateButton(ControllerData.DPad.x > 0f, 0f);
        ButtonDPad_Down.UpdateButton(ControllerData.DPad.y < 0f, 0f);
        ButtonCenter.UpdateButton(ControllerData.ButtonHome, 0f);
        TouchpadButton.UpdateButton(ControllerData.ButtonTouchpad, 0f);
        RotationIndicatorArrows.IsShown = ControllerData.HasDualSenseData;
        RotationIndicatorArrows.SetRotation(ControllerData.Orientation);
        // Each touch coordinate passes through MapAndClamp, with source range -1..1 and target
        // range 0..1, before reaching the touchpad animator.
        TouchpadTouchPositionAnimator.SetTouchData(ControllerData.TouchpadFinger1Active_Left, ControllerData.TouchpadFinger2Active_Right, ControllerData.TouchpadFinger1Pos_Left.x.MapAndClamp(-1f, 1f, 0f, 1f), ControllerData.TouchpadFinger1Pos_Left.y.MapAndClamp(-1f, 1f, 0f, 1f), ControllerData.TouchpadFinger2Pos_Right.x.MapAndClamp(-1f, 1f, 0f, 1f), ControllerData.TouchpadFinger2Pos_Right.y.MapAndClamp(-1f, 1f, 0f, 1f));
        // All swipes are cleared first and then at most one is shown; when several flags are set,
        // left wins over right, then up, then down.
        Swipe_Left.SetActive(false);
        Swipe_Right.SetActive(false);
        Swipe_Up.SetActive(false);
        Swipe_Down.SetActive(false);
        if(ControllerData.Hotkey_SwipeLeft)
        {
            Swipe_Left.SetActive(true);
        }
        else if(ControllerData.Hotkey_SwipeRight)
        {
            Swipe_Right.SetActive(true);
        }
        else if(ControllerData.Hotkey_SwipeUp)
        {
            Swipe_Up.SetActive(true);
        }
        else if(ControllerData.Hotkey_SwipeDown)
        {
            Swipe_Down.SetActive(true);
        }
    }

    void updateRotationAccordingToInputs()
    {
        // Quaternion.Euler takes degrees, so a nudge of 10 with NudgeStrength 1.48 tilts both
        // images 14.8° about Z.
        controllerImageTargetRotation = Quaternion.Euler(0f, 0f, ControllerData.ControllerNudge * NudgeStrength);
        FrontTransform.localRotation = controllerImageTargetRotation;
        BackTransform.localRotation = controllerImageTargetRotation;
    }

    /// <summary>
    /// Square wave for digital controls that is true during the pressed part of each cycle. At
    /// speed 1 a cycle is 0.5 s pressed plus 0.2 s released: 0.6 s after a reset, 0.6 % 0.7 = 0.6
    /// is not below 0.5, so the result is false; at 0.75 s the remainder is 0.05, so it is true.
    /// </summary>
    bool getPulseBool(bool reset)
    {
        float pressedDuration = 0.5f * (1f / SetupAnimationSpeed);
        float releasedDuration = 0.2f * (1f / SetupAnimationSpeed);
        float totalCycleDuration = pressedDuration + releasedDuration;

        // reset is the step-changed flag, so each new step starts in the pressed part.
        if(reset)
        {
            pulseStartTime = Time.time;
        }

        return (Time.time - pulseStartTime) % totalCycleDuration < pressedDuration;
    }

    /// <summary>
    /// Analogue pattern for sticks and triggers: a smooth rise from 0 to 1, a hold at 1, then 0 for
    /// the last part. At speed 1 the cycle is 0.5 + 0.15 + 0.1 = 0.75 s.
    /// </summary>
    float getRampValue(bool reset)
    {
        float rampUpDuration = 0.5f * (1f / SetupAnimationSpeed);
        float holdDuration = 0.15f * (1f / SetupAnimationSpeed);
        float rampDownDuration = 0.1f * (1f / SetupAnimationSpeed);
        float totalCycleDuration = rampUpDuration + holdDuration + rampDownDuration;

        if(reset)
        {
            // Right after a reset the elapsed time is negative. C# % keeps the sign, so
            // timeInCycle is below 0, the normalized time is below 0, and Mathf.SmoothStep clamps
            // it, holding the value at 0 for the first 0.5 s before the first rise.
            rampStartTime = Time.time + rampUpDuration;
        }

        float timeInCycle = (Time.time - rampStartTime) % totalCycleDuration;

        if (timeInCycle < rampUpDuration)
        {
            float normalizedTime = timeInCycle / rampUpDuration;
            return Mathf.SmoothStep(0f, 1f, normalizedTime);
        }
        else if (timeInCycle < rampUpDuration + holdDuration)
        {
            return 1f;
        }
        else
        {
            // The last segment returns 0 at once rather than easing down, so the control snaps
            // back before the next rise.
            return 0f;
        }
    }

    /// <summary>
    /// Edge detector on the step value; because it overwrites lastAnimatorState, it can be read
    /// only once per update.
    /// </summary>
    bool animatorStateChangedThisFrame()
    {
        bool animatorStateChanged = (currnetAnimatorState != lastAnimatorState);
        lastAnimatorState = currnetAnimatorState;
        return animatorStateChanged;
    }

    /// <summary>
    /// Only records the step; the visuals, clock resets and widget call happen on the next
    /// UpdateUIToShowControllerData.
    /// </summary>
    public void SetAnimatorState(ControllerSetupStep newState)
    {
        currnetAnimatorState = newState;
    }

    /// <summary>
    /// Plays the opening appearance during the first 1.5 s of summed update time. The alpha time
    /// reaches the curve end after about 0.91 s (1 / 1.1) and the scale time after about 0.71 s (1
    /// / 1.4); after that the final curve values are rewritten each frame until the cutoff stops
    /// all writes.
    /// </summary>
    void handleFadeIn()
    {
        if(widgetLoadedFor >= 1.5f)
        {
            return;
        }
        float faderMax = 1f;
        float alphaTime = Mathf.Min(widgetLoadedFor * 1.1f, faderMax);
        float scaleTime = Mathf.Min(widgetLoadedFor * 1.4f, faderMax);
        // Each part is skipped when its curve or its target is unassigned.
        if(FadeInCurveAlpha != null && ControllerFrontBackCanvasGroup != null)
        {
            ControllerFrontBackCanvasGroup.alpha = FadeInCurveAlpha.Evaluate(alphaTime);
        }
        if(FadeInCurveScale_Front != null && FrontTransform != null)
        {
            // Blends the curve toward a fixed 1: with strength 0.85 and a curve value of 0.5, the
            // scale is 0.425 + 0.15 = 0.575.
            float scaleFactor_Front = (FadeInCurveScale_Front.Evaluate(scaleTime) * FadeInCurveStrength) + ((1f - FadeInCurveStrength) * 1f);
            FrontTransform.localScale = new Vector3(scaleFactor_Front, scaleFactor_Front, 1f);
        }
        if(FadeInCurveScale_Back != null && BackTransform != null)
        {
            float scaleFactor_Back = (FadeInCurveScale_Back.Evaluate(scaleTime) * FadeInCurveStrength) + ((1f - FadeInCurveStrength) * 1f);
            BackTransform.localScale = new Vector3(scaleFactor_Back, scaleFactor_Back, 1f);
        }
    }
}
