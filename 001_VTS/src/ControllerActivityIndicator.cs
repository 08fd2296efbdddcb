    /*
     * Shows controller activity by fading and enlarging two indicator images, one for buttons and
     * one for axes. Awake derives an off colour and an on colour from the button image's colour.
     * SetActivity, or ResetActivity for zero, then blends each image between those colours and
     * scales it by an activity level.
     */
    using UnityEngine;
    using UnityEngine.UI;

    public class ControllerActivityIndicator : MonoBehaviour
    {
        private const float ACTIVITY_SCALE_WHEN_ON = 1.08f;
        private const float ACTIVITY_SCALE_WHEN_OFF = 1.0f;

        private const float ACTIVITY_ALPHA_WHEN_ON = 1.0f;
        private const float ACTIVITY_ALPHA_WHEN_OFF = 0.86f;

        public RawImage IndicatorImage_Buttons;
        public RawImage IndicatorImage_Axes;
        public RectTransform IndicatorTransform_Buttons;
        public RectTransform IndicatorTransform_Axes;

        private Color baseColor = Color.black;
        private Color activityColorOn;
        private Color activityColorOff;

        /// <summary>
        /// Must run before SetActivity, or both colours keep their default value. Both images,
        /// including the axes image, take their colour from the button image; only the alpha
        /// differs.
        /// </summary>
        void Awake()
        {
            baseColor = IndicatorImage_Buttons.color;
            activityColorOff = baseColor;
            activityColorOff.a = ACTIVITY_ALPHA_WHEN_OFF;
            activityColorOn = baseColor;
            activityColorOn.a = ACTIVITY_ALPHA_WHEN_ON;
        }

        public void SetActivity(float activityButtons, float activityAxes)
        {
            applyActivity(IndicatorImage_Buttons, IndicatorTransform_Buttons, activityButtons.Clamp01());
            applyActivity(IndicatorImage_Axes, IndicatorTransform_Axes, activityAxes.Clamp01());
        }

        /// <summary>
        /// Color.Lerp and Mathf.Lerp clamp the factor to 0..1. For example, activity 0.5 gives
        /// alpha 0.93 and scale 1.04 in X and Y, while Z stays 1.
        /// </summary>
        private void applyActivity(RawImage image, RectTransform rectTransform, float activity)
        {
            image.color = Color.Lerp(activityColorOff, activityColorOn, activity);
            float scaleFactor = Mathf.Lerp(ACTIVITY_SCALE_WHEN_OFF, ACTIVITY_SCALE_WHEN_ON, activity);
            rectTransform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
        }

        public void ResetActivity()
        {
            SetActivity(0, 0);
        }
    }
