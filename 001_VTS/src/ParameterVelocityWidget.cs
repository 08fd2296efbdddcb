/*
 * Shows one Live2D parameter live on three bars: its value, its velocity and the velocity at its
 * last change, each with the trigger ranges set for it. Update calls
 * getNewestParamValuesAndUpdateUI each frame. That method crossfades between the parameter panel
 * and the no-parameter panel and animates the trigger flash from the checker's last trigger time.
 * When the checker is ready and has a parameter, it reads the current values and trigger settings
 * and passes them to doUIUpdateNow, which positions the markers and range overlays. Labels that
 * only change with the parameter are written once after SetTriggerChecker or NewParameterSelected
 * clears the initialized flag.
 */
using Live2D.Cubism.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ParameterVelocityWidget : IVTSWidgetMainScript
{
    #region Private Variables
    private const string LOG_TAG = "[ParamVelocityWidget]";
    /// <summary>
    /// After a trigger the flash stays fully opaque for TRIGGER_INDICATOR_HOLD_SECS, then fades to
    /// zero over this many seconds, so it is invisible 0.36 s after the trigger.
    /// </summary>
    private const float TRIGGER_INDICATOR_FADE_OUT_SECS = 0.27f;
    private const float TRIGGER_INDICATOR_HOLD_SECS = 0.09f;
    /// <summary>
    /// Scale the flash shrinks to. It reaches this 0.36 s after a trigger, because the shrink uses
    /// its own 0.24 * 1.5 duration.
    /// </summary>
    private const float TRIGGER_INDICATOR_SCALE_MIN = 0.78f;
    #endregion
    #region Values For The UI

    //Canvas Group Of Parameter Info
    public TextMeshProUGUI ParamNameText;

    //For The Range
    public TextMeshProUGUI Value_NameText;
    public TextMeshProUGUI Value_ValueText;
    public TextMeshProUGUI Value_MinText;
    public TextMeshProUGUI Value_MaxText;
    public TextMeshProUGUI Value_MidText;
    public RectTransform Value_BarTransform;
    public RectTransform Value_ValueTransform;
    public RectTransform Value_Range1Transform;
    public RectTransform Value_Range2Transform;
    public RectTransform Value_ValuePassRightToLeftTransform;
    public RectTransform Value_ValuePassLeftToRightTransform;

    //For The Velocity
    public TextMeshProUGUI Velocity_NameText;
    public TextMeshProUGUI Velocity_ValueText;
    public TextMeshProUGUI Velocity_MinText;
    public TextMeshProUGUI Velocity_MaxText;
    public TextMeshProUGUI Velocity_MidText;
    public RectTransform Velocity_BarTransform;
    public RectTransform Velocity_ValueTransform;
    public RectTransform Velocity_Range1Transform;
    public RectTransform Velocity_Range2Transform;

    //For The Velocity Change
    public TextMeshProUGUI VelocityChange_NameText;
    public TextMeshProUGUI VelocityChange_ValueText;
    public TextMeshProUGUI VelocityChange_MinText;
    public TextMeshProUGUI VelocityChange_MaxText;
    public TextMeshProUGUI VelocityChange_MidText;
    public RectTransform VelocityChange_BarTransform;
    public RectTransform VelocityChange_ValueTransform;
    public RectTransform VelocityChange_Range1Transform;
    public RectTransform VelocityChange_Range2Transform;    

    //No Parameter Selected UI
    public TextMeshProUGUI NoParamSelectedText;
    public TextMeshProUGUI TriggerDeactivatedText;
    public CanvasGroup ParamSelectedCanvasGroup;
    public CanvasGroup NoParamSelectedCanvasGroup;
    public CanvasGroup TriggerFlashCanvasGroup;

    #endregion

    #region Private Vars
    /// <summary>
    /// Supplies the parameter, its trigger settings, its velocity readings and its last trigger
    /// time. A null value means nothing is selected.
    /// </summary>
    private ParameterSoundTriggerChecker soundTriggerChecker;
    /// <summary>
    /// False until doUIUpdateNow has written the names, the min/max/mid labels and the localized
    /// strings. Clearing it makes the next update rewrite them for the current parameter.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// True only when a checker exists and reports ready. It drives which panel fades in.
    /// </summary>
    private bool hasValidParam;
    /// <summary>
    /// Localized bar titles, fetched during each one-time label setup.
    /// </summary>
    private string STRING_VALUE = string.Empty;
    private string STRING_VELOCITY = string.Empty;
    private string STRING_LAST_VELOCITY_CHANGE = string.Empty;
    #endregion

    #region Public Vars
    public float ParamValue;
    public float ParamVelocity;
    public MinMaxValues ParamVelocityRange1;
    public MinMaxValues ParamVelocityRange2;
    public float ParamVelocityChange;
    public MinMaxValues ParamVelocityChangeRange1;
    public MinMaxValues ParamVelocityChangeRange2;
    #endregion

    #region Mono Functions
    /// <summary>
    /// Both messages get their text once here. Later frames only switch which of the two is
    /// enabled.
    /// </summary>
    private void Awake()
    {
        NoParamSelectedText.text = L.GetString("g_no_param_selected");
        TriggerDeactivatedText.text = L.GetString("sfx_p_trigger_deactivated");
    }
    void Update()
    {
        getNewestParamValuesAndUpdateUI();
    }
    #endregion

    #region Private Functions
    private void getNewestParamValuesAndUpdateUI()
    {

        #region Canvas Group Management
        // While a parameter is ready, the parameter panel fades in at 3.3 alpha per second, about
        // 0.3 s from zero to full. Otherwise it fades out at 10.3 per second, about 0.1 s, so
        // losing the parameter shows faster than gaining one.
        if (hasValidParam)
        {
            NoParamSelectedCanvasGroup.alpha = Mathf.Clamp01(NoParamSelectedCanvasGroup.alpha - 3.3f * Time.deltaTime);
            ParamSelectedCanvasGroup.alpha = Mathf.Clamp01(ParamSelectedCanvasGroup.alpha + 3.3f * Time.deltaTime);
        }
        else
        {
            NoParamSelectedCanvasGroup.alpha = Mathf.Clamp01(NoParamSelectedCanvasGroup.alpha + 10.3f * Time.deltaTime);
            ParamSelectedCanvasGroup.alpha = Mathf.Clamp01(ParamSelectedCanvasGroup.alpha - 10.3f * Time.deltaTime);

            // With no checker, or a checker whose trigger is active, the no-parameter message is
            // shown. A checker whose trigger is inactive shows the trigger-deactivated message
            // instead. The enabled test makes the swap happen only when the state actually
            // changes.
            if (soundTriggerChecker == null || soundTriggerChecker.IsTriggerActive())
            {
                if (!NoParamSelectedText.enabled)
                {
                    NoParamSelectedText.enabled = true;
                    TriggerDeactivatedText.enabled = false;
                }
            }
            else
            {
                if (NoParamSelectedText.enabled)
                {
                    NoParamSelectedText.enabled = false;
                    TriggerDeactivatedText.enabled = true;
                }
            }
        }
        #endregion        

        // This is refreshed after the fade step, so the crossfade reacts to a change one frame
        // later. SetTriggerChecker sets it directly, so a new checker is seen on the next frame.
        hasValidParam = soundTriggerChecker != null && soundTriggerChecker.IsReady();

        if (soundTriggerChecker != null && TriggerFlashCanvasGroup != null)
        {
            // Worked example: 0.2 s after a trigger, fade = (0.2 - 0.09) / 0.27 ≈ 0.41, so alpha ≈
            // 0.59. The shrink strength is 0.2 / 0.36 ≈ 0.56, so scale ≈ 1 - 0.22 * 0.56 ≈ 0.88.
            // Before any trigger the elapsed time is large, so the flash stays hidden at the
            // minimum scale.
            float elapsed = Time.time - soundTriggerChecker.GetLastTriggeredTime();
            float fade = Mathf.Clamp01((elapsed - TRIGGER_INDICATOR_HOLD_SECS) / TRIGGER_INDICATOR_FADE_OUT_SECS);
            TriggerFlashCanvasGroup.alpha = 1f - fade;

            float effectStrength = Mathf.Clamp01(elapsed / (0.24f * 1.5f));
            float scale = Mathf.Lerp(1f, TRIGGER_INDICATOR_SCALE_MIN, effectStrength);
            TriggerFlashCanvasGroup.transform.localScale = new Vector3(scale, scale, 1f);
        }

        // The bars are left as they were until a ready checker with a parameter exists. The fading
        // panel therefore keeps showing the last values.
        if (!hasValidParam)
            return;
        if (soundTriggerChecker.GetParameter() == null)
            return;

        CubismParameter param = soundTriggerChecker.GetParameter();
        string paramName = soundTriggerChecker.GetParameterNameOrIDIfUnavailable();
        ParameterSoundTrigger trigger = soundTriggerChecker.GetTrigger();

        float velocity = soundTriggerChecker.GetVelocity();
        // The velocity at the last change fills the third bar.
        float velocityChange = soundTriggerChecker.GetVelocityAtLastChange();

        // Each trigger range is passed as its on flag followed by min and max. The two value-pass
        // triggers pass their on flag and a single threshold.
        doUIUpdateNow(
            paramName,
            param.MinimumValue,
            param.MaximumValue,
            velocityChange,

            param.Value,
            velocity,
            velocityChange,

            trigger.ValueTrigger1On,
            trigger.ValueTrigger1.Min,
            trigger.ValueTrigger1.Max,

            trigger.ValueTrigger2On,
            trigger.ValueTrigger2.Min,
            trigger.ValueTrigger2.Max,

            trigger.VelocityTrigger1On,
            trigger.VelocityTrigger1.Min,
            trigger.VelocityTrigger1.Max,

            trigger.VelocityTrigger2On,
            trigger.VelocityTrigger2.Min,
            trigger.VelocityTrigger2.Max,

            trigger.DirChangeTrigger1On,
            trigger.DirChangeTrigger1.Min,
            trigger.DirChangeTrigger1.Max,

            trigger.DirChangeTrigger2On,
            trigger.DirChangeTrigger2.Min,
            trigger.DirChangeTrigger2.Max,

            trigger.ValuePassRightToLeftTriggerOn,
            trigger.ValuePassRightToLeftTrigger,

            trigger.ValuePassLeftToRightTriggerOn,
            trigger.ValuePassLeftToRightTrigger
        );
    }

    /// <summary>
    /// The value bar is scaled by the parameter's own min and max. The velocity and velocity-change
    /// bars use a fixed -1..1 scale. All markers are positioned relative to the centre of their
    /// bar.
    /// </summary>
    private void doUIUpdateNow(string paramName, float paramMinVal, float paramMaxVal, float lastVelocityChange,
            float paramCurrentVal, float velocityCurrentVal, float velocityChangeCurrentVal,
            bool valueRange1On, float valueRange1Start, float valueRange1End,
            bool valueRange2On, float valueRange2Start, float valueRange2End,
            bool velocityRange1On, float velocityRange1Start, float velocityRange1End,
            bool velocityRange2On, float velocityRange2Start, float velocityRange2End,
            bool dirChangeRange1On, float dirChangeRange1Start, float dirChangeRange1End,
            bool dirChangeRange2On, float dirChangeRange2Start, float dirChangeRange2End,
            bool valuePassRTLOn, float valuePassRTLThreshold,
            bool valuePassLTROn, float valuePassLTRThreshold)
    {

        // Labels here are set only on the first call after initialized is cleared. For a parameter
        // from -30 to 30 the labels read -30.00, 30.00 and 0.00. An empty name is shown as "?".
        if (!initialized)
        {
            string paramNameLocal = string.IsNullOrEmpty(paramName)?StringHelper.EmphasisNonBold("?"):StringHelper.EmphasisNonBold(paramName);
            STRING_VALUE = L.GetString("sfx_vw_value");
            STRING_VELOCITY = L.GetString("sfx_vw_velocity");
            STRING_LAST_VELOCITY_CHANGE = L.GetString("sfx_vw_last_velocity_change");

            Value_NameText.text = STRING_VALUE;
            Value_MinText.text = paramMinVal.ToString("0.00");
            Value_MaxText.text = paramMaxVal.ToString("0.00");
            Value_MidText.text = ((paramMinVal + paramMaxVal) * 0.5f).ToString("0.00");

            Velocity_NameText.text = STRING_VELOCITY;
            Velocity_MinText.text = "-1.00";
            Velocity_MaxText.text = "1.00";
            Velocity_MidText.text = "0.00";

            VelocityChange_NameText.text = STRING_LAST_VELOCITY_CHANGE;
            VelocityChange_MinText.text = "-1.00";
            VelocityChange_MaxText.text = "1.00";
            VelocityChange_MidText.text = "0.00";

            ParamNameText.text = paramNameLocal;



            initialized = true;
        }

        // Live readouts are rewritten every frame with two decimals.
        Value_ValueText.text = StringHelper.EmphasisNonBold(paramCurrentVal.ToString("0.00"));
        Velocity_ValueText.text = StringHelper.EmphasisNonBold(velocityCurrentVal.ToString("0.00"));
        VelocityChange_ValueText.text = StringHelper.EmphasisNonBold(velocityChangeCurrentVal.ToString("0.00"));

        // Bar widths are read every frame, so the markers follow layout changes.
        float widthBarVal = Value_BarTransform.rect.width;
        float widthBarVelocity = Velocity_BarTransform.rect.width;
        float widthBarVelocityChange = VelocityChange_BarTransform.rect.width;

        // Mathf.InverseLerp clamps to 0..1, so values outside the parameter range sit at a bar
        // end. Worked example: min 0, max 1, value 0.75 and a 200-wide bar give t = 0.75, so the
        // marker sits at x = 50 from the centre.
        float tVal = Mathf.InverseLerp(paramMinVal, paramMaxVal, paramCurrentVal);
        float posXVal = (tVal - 0.5f) * widthBarVal;
        Value_ValueTransform.anchoredPosition = new Vector2(posXVal, Value_ValueTransform.anchoredPosition.y);

        // Range overlays are stretched by offsets. offsetMin.x is the start's distance from the
        // bar's left edge, and offsetMax.x is the end's negative distance from the right edge.
        float tRange1Start = Mathf.InverseLerp(paramMinVal, paramMaxVal, valueRange1Start);
        float tRange1End = Mathf.InverseLerp(paramMinVal, paramMaxVal, valueRange1End);

        tRange1Start = Mathf.Clamp01(tRange1Start);
        tRange1End = Mathf.Clamp01(tRange1End);

        if (tRange1End < tRange1Start) //swap if needed because end must be greater than start
        {
            float tmp = tRange1Start;
            tRange1Start = tRange1End;
            tRange1End = tmp;
        }

        // Worked example: with a 200-wide bar and a range at t 0.25..0.5, offsetMin.x = 50 and
        // offsetMax.x = 100 - 200 = -100.
        float posXRange1Start = tRange1Start * widthBarVal;
        float posXRange1End = tRange1End * widthBarVal;

        Value_Range1Transform.offsetMin = new Vector2(posXRange1Start, Value_Range1Transform.offsetMin.y);
        Value_Range1Transform.offsetMax = new Vector2(posXRange1End - widthBarVal, Value_Range1Transform.offsetMax.y);
        // The overlay is laid out even when its trigger is off. SetActive only hides it.
        Value_Range1Transform.gameObject.SetActive(valueRange1On);

        // The second value range follows the same mapping, clamping, ordering and offsets as the
        // first.
        float tRange2Start = Mathf.InverseLerp(paramMinVal, paramMaxVal, valueRange2Start);
        float tRange2End = Mathf.InverseLerp(paramMinVal, paramMaxVal, valueRange2End);

        tRange2Start = Mathf.Clamp01(tRange2Start);
        tRange2End = Mathf.Clamp01(tRange2End);

        if (tRange2End < tRange2Start)
        {
            float tmp = tRange2Start;
            tRange2Start = tRange2End;
            tRange2End = tmp;
        }

        float posXRange2Start = tRange2Start * widthBarVal;
        float posXRange2End = tRange2End * widthBarVal;

        Value_Range2Transform.offsetMin = new Vector2(posXRange2Start, Value_Range2Transform.offsetMin.y);
        Value_Range2Transform.offsetMax = new Vector2(posXRange2End - widthBarVal, Value_Range2Transform.offsetMax.y);
        Value_Range2Transform.gameObject.SetActive(valueRange2On);

        // Velocity is mapped from -1..1 to 0..1 before positioning, so 0.5 becomes 0.75 and the
        // marker sits a quarter of the bar width right of centre. The 0.005 and 0.995 bounds keep
        // the value marker just inside the bar ends.
        float tVelocity = ((velocityCurrentVal + 1f) * 0.5f).ClampBetween(0.005f, 0.995f);
        float posXVelocity = (tVelocity - 0.5f) * widthBarVelocity;
        Velocity_ValueTransform.anchoredPosition = new Vector2(posXVelocity, Velocity_ValueTransform.anchoredPosition.y);

        // These endpoints use the same -1..1 mapping with no InverseLerp, so Clamp01 is what keeps
        // them on the bar. For example, -1.4 maps to -0.2 and is clamped to 0.
        float tVelocityRange1Start = (velocityRange1Start + 1f) * 0.5f;
        float tVelocityRange1End = (velocityRange1End + 1f) * 0.5f;

        tVelocityRange1Start = Mathf.Clamp01(tVelocityRange1Start);
        tVelocityRange1End = Mathf.Clamp01(tVelocityRange1End);

        if (tVelocityRange1End < tVelocityRange1Start)
        {
            float tmp = tVelocityRange1Start;
            tVelocityRange1Start = tVelocityRange1End;
            tVelocityRange1End = tmp;
        }

        float posXVelocityRange1Start = tVelocityRange1Start * widthBarVelocity;
        float posXVelocityRange1End = tVelocityRange1End * widthBarVelocity;

        Velocity_Range1Transform.offsetMin = new Vector2(posXVelocityRange1Start, Velocity_Range1Transform.offsetMin.y);
        Velocity_Range1Transform.offsetMax = new Vector2(posXVelocityRange1End - widthBarVelocity, Velocity_Range1Transform.offsetMax.y);
        Velocity_Range1Transform.gameObject.SetActive(velocityRange1On);

        // The second velocity range is handled exactly like the first.
        float tVelocityRange2Start = (velocityRange2Start + 1f) * 0.5f;
        float tVelocityRange2End = (velocityRange2End + 1f) * 0.5f;

        tVelocityRange2Start = Mathf.Clamp01(tVelocityRange2Start);
        tVelocityRange2End = Mathf.Clamp01(tVelocityRange2End);

        if (tVelocityRange2End < tVelocityRange2Start)
        {
            float tmp = tVelocityRange2Start;
            tVelocityRange2Start = tVelocityRange2End;
            tVelocityRange2End = tmp;
        }

        float posXVelocityRange2Start = tVelocityRange2Start * widthBarVelocity;
        float posXVelocityRange2End = tVelocityRange2End * widthBarVelocity;

        Velocity_Range2Transform.offsetMin = new Vector2(posXVelocityRange2Start, Velocity_Range2Transform.offsetMin.y);
        Velocity_Range2Transform.offsetMax = new Vector2(posXVelocityRange2End - widthBarVelocity, Velocity_Range2Transform.offsetMax.y);
        Velocity_Range2Transform.gameObject.SetActive(velocityRange2On);

        // The velocity-change bar shares the velocity bar's fixed -1..1 scale and marker bounds.
        float tVelocityChange = ((velocityChangeCurrentVal + 1f) * 0.5f).ClampBetween(0.005f, 0.995f);
        float posXVelocityChange = (tVelocityChange - 0.5f) * widthBarVelocityChange;
        VelocityChange_ValueTransform.anchoredPosition = new Vector2(posXVelocityChange, VelocityChange_ValueTransform.anchoredPosition.y);

        // The direction-change trigger ranges are drawn as overlays on the velocity-change bar.
        float tDirChangeRange1Start = (dirChangeRange1Start + 1f) * 0.5f;
        float tDirChangeRange1End = (dirChangeRange1End + 1f) * 0.5f;

        tDirChangeRange1Start = Mathf.Clamp01(tDirChangeRange1Start);
        tDirChangeRange1End = Mathf.Clamp01(tDirChangeRange1End);

        if (tDirChangeRange1End < tDirChangeRange1Start)
        {
            float tmp = tDirChangeRange1Start;
            tDirChangeRange1Start = tDirChangeRange1End;
            tDirChangeRange1End = tmp;
        }

        float posXDirChangeRange1Start = tDirChangeRange1Start * widthBarVelocityChange;
        float posXDirChangeRange1End = tDirChangeRange1End * widthBarVelocityChange;

        VelocityChange_Range1Transform.offsetMin = new Vector2(posXDirChangeRange1Start, VelocityChange_Range1Transform.offsetMin.y);
        VelocityChange_Range1Transform.offsetMax = new Vector2(posXDirChangeRange1End - widthBarVelocityChange, VelocityChange_Range1Transform.offsetMax.y);
        VelocityChange_Range1Transform.gameObject.SetActive(dirChangeRange1On);

        float tDirChangeRange2Start = (dirChangeRange2Start + 1f) * 0.5f;
        float tDirChangeRange2End = (dirChangeRange2End + 1f) * 0.5f;

        tDirChangeRange2Start = Mathf.Clamp01(tDirChangeRange2Start);
        tDirChangeRange2End = Mathf.Clamp01(tDirChangeRange2End);

        if (tDirChangeRange2End < tDirChangeRange2Start)
        {
            float tmp = tDirChangeRange2Start;
            tDirChangeRange2Start = tDirChangeRange2End;
            tDirChangeRange2End = tmp;
        }

        float posXDirChangeRange2Start = tDirChangeRange2Start * widthBarVelocityChange;
        float posXDirChangeRange2End = tDirChangeRange2End * widthBarVelocityChange;

        VelocityChange_Range2Transform.offsetMin = new Vector2(posXDirChangeRange2Start, VelocityChange_Range2Transform.offsetMin.y);
        VelocityChange_Range2Transform.offsetMax = new Vector2(posXDirChangeRange2End - widthBarVelocityChange, VelocityChange_Range2Transform.offsetMax.y);
        VelocityChange_Range2Transform.gameObject.SetActive(dirChangeRange2On);

        // The right-to-left pass marker sits at its threshold on the value bar, shifted left by
        // half its own width. Worked example: min 0, max 1, threshold 0.25, bar width 200 and
        // marker width 20 give x = -50 - 10 = -60.
        float tValuePassRTL = Mathf.Clamp01(Mathf.InverseLerp(paramMinVal, paramMaxVal, valuePassRTLThreshold));
        float posXValuePassRTL = (tValuePassRTL - 0.5f) * widthBarVal;
        float widthBarValueRTL = Value_ValuePassRightToLeftTransform.rect.width * 0.5f;
        Value_ValuePassRightToLeftTransform.anchoredPosition = new Vector2(posXValuePassRTL - widthBarValueRTL, Value_ValuePassRightToLeftTransform.anchoredPosition.y);
        Value_ValuePassRightToLeftTransform.gameObject.SetActive(valuePassRTLOn);

        // The left-to-right pass marker is shifted right by half its width instead, so the two
        // markers sit on opposite sides of their thresholds.
        float tValuePassLTR = Mathf.Clamp01(Mathf.InverseLerp(paramMinVal, paramMaxVal, valuePassLTRThreshold));
        float posXValuePassLTR = (tValuePassLTR - 0.5f) * widthBarVal;
        float widthBarValueLTR = Value_ValuePassLeftToRightTransform.rect.width * 0.5f;
        Value_ValuePassLeftToRightTransform.anchoredPosition = new Vector2(posXValuePassLTR + widthBarValueLTR, Value_ValuePassLeftToRightTransform.anchoredPosition.y);
        Value_ValuePassLeftToRightTransform.gameObject.SetActive(valuePassLTROn);
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// A null checker is accepted and leads to the no-parameter panel. Clearing initialized makes
    /// the next drawn frame rebuild the name and range labels for the new checker's parameter.
    /// </summary>
    public void SetTriggerChecker(ParameterSoundTriggerChecker triggerChecker)
    {
        initialized = false;
        soundTriggerChecker = triggerChecker;

        hasValidParam = soundTriggerChecker != null && soundTriggerChecker.IsReady();
    }
    
    /// <summary>
    /// Only the labels are reset. The next frame that has a ready checker and a parameter rewrites
    /// them.
    /// </summary>
    public void NewParameterSelected()
    {
        initialized = false;        
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Loading and unloading only write a log line. This widget's state is driven entirely by
    /// Update and the two public setters.
    /// </summary>
    public override void WidgetLoadStarted(VTSWidgetStartOptions startOptions)
    {
        Debug.Log($"{LOG_TAG} Loading parameter velocity widget.");
    }
    public override void WidgetUnloadStarted()
    {
        Debug.Log($"{LOG_TAG} Unloading parameter velocity widget");
    }
    public override void WidgetFadedOutWillDeleteWidgetNow()
    {

    }
    #endregion
}
