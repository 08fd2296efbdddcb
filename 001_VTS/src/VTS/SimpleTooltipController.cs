using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace VTS
{
    public class SimpleTooltipController : MonoBehaviour
    {
        public TextMeshProUGUI ToolTipTextLeft;
        public Image TooltipBackgroundImage;
        public Canvas UICanvas;
        public CanvasScaler UICanvasScaler;

        public CanvasGroup TooltipVisibility;
        public RectTransform TooltipRectTransform;

        [Range(0.01f, 2f)]
        public float TooltipDelay = 0.47f;

        private const float MOVE_FADE_TIME_TOOLTIP = 0.053f;

        private static string currentTooltipText = string.Empty;

        /// <summary>
        /// The value -1 means idle. ShowTooltip sets it to 2, and the tooltip appears once it
        /// reaches 0, giving text layout frames to settle.
        /// </summary>
        private static int showInFrames = -1;
        private static bool showNow = false;
        private static bool resetPosition = true;

        private static readonly string zeroSizeDot = StringHelper.ZeroSizeDot();

        private static FadeFloat fadeX = new FadeFloat(MOVE_FADE_TIME_TOOLTIP, 0f);
        private static FadeFloat fadeY = new FadeFloat(MOVE_FADE_TIME_TOOLTIP, 0f);
        
        private static SimpleTooltip currentlyShownTooltip = null;

        void Awake()
        {
            if (!PlatformHelper.SupportsTooltips)
            {
                Destroy(this);
                Destroy(gameObject);
                return;
            }

            HideTooltip();
        }

        private void Update()
        {
            if (!PlatformHelper.SupportsTooltips)
            {
                return;
            }

            // The text is reassigned every frame, so SetText takes effect on the next Update.
            ToolTipTextLeft.text = currentTooltipText;

            resizeToMatchText();
            
            updateShow();
        }

        private void resizeToMatchText()
        {        
            // You need to wait a frame anyway for the text to be positioned correctly, so might as well resize it here.
            if (showNow)
            {
                ToolTipTextLeft.ForceMeshUpdate();
                
                // Width is text width plus both horizontal margins plus 15. Height is text height
                // plus twice margin.y.
                var bgPadding = 15;

                var newBackgroundHeight = ToolTipTextLeft.textBounds.size.y;

                float newBackgroundWidth = ToolTipTextLeft.textBounds.size.x + ToolTipTextLeft.margin.x * 2f + bgPadding;
                float dotWidth = ToolTipTextLeft.margin.y * 2f;
                
                TooltipRectTransform.sizeDelta = new Vector2(newBackgroundWidth, newBackgroundHeight + dotWidth);
            }
        }
        
        /// <summary>
        /// If the tooltip is not meant to be shown yet (invoke for delay) the reduce the delay.
        /// This makes sure, that if the player hovered on a button and cancel the tooltip by moving to another
        /// button, the tooltip has to wait shorter.
        /// </summary>
        private void updateShow()
        {
            if (!showNow)
            {
                // Each frame the tooltip is not showing, the hover delay reduction decays by about
                // 1.24 per second.
                SimpleTooltip.IncreaseTooltipDelay(Time.deltaTime * 1.2417f * 1f);
            }

            // The counter stops at 0 while showing. showNow stays true until
            // HideTooltip resets it.
            if (showInFrames != -1)
            {
                if (showInFrames == 0)
                {
                    showNow = true;
                }

                if (showNow)
                {
                    // Compute mouse position scale percentages. These values are in the range 0 to 1
                    Vector3 m = Input.mousePosition;
                    float px = m.x / Screen.width;
                    float py = m.y / Screen.height;
                    // Screen fractions are mapped to canvas units using the reference height and
                    // the screen aspect. For example, at 1920x1080 with a reference height of
                    // 1080, a mouse x of 960 gives x = 960.
                    float aspect = (float)Screen.width / (float)Screen.height;

                    Vector2 percent = new Vector2(px, py);

                    Vector2 origin = UICanvasScaler.referenceResolution;

                    // Compute actual X & Y coordinates
                    float x = origin.y * aspect * percent.x;
                    float y = origin.y * percent.y;

                    var tooltipCursorPositioning = currentlyShownTooltip.CursorPositioning;

                    if (tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.BottomLeftDefault)
                    {
                        x -= 4;
                        y -= 7;
                    }
                    else if(tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.TopLeft)
                    {
                        x += 28f;
                        y -= 1f;
                    }
                    else if(tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.BottomRight)
                    {
                        x -= 0;
                        y -= 0;
                    }
                    else if(tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.TopRight)
                    {
                        x -= 0;
                        y -= 0;
                    }
                    
                    // Refresh the tooltip's opaque message geometry with the latest text. Must be done before checking its current size, if we want to fade it even when its text content has changed.
                    ToolTipTextLeft.ForceMeshUpdate();

                    // Get the tooltip background's UI size to know how to forcefully clamp it within the Spout asset screen bounds.
                    float width = TooltipRectTransform.sizeDelta.x;
                    float height = TooltipRectTransform.sizeDelta.y;

                    // Check for first time reset position flag. On first shown, snap to target location.
                    if (resetPosition)
                    {
                        resetPosition = false;

                        fadeX.Value = x;
                        fadeY.Value = y;
                    }

                    // Set fade X & Y target locations and update them
                    fadeX.Target = x;
                    fadeY.Target = y;

                    fadeX.Update();
                    fadeY.Update();

                    // Read smooth fade animation values
                    var aniX = fadeX.Value;
                    var aniY = fadeY.Value;

                    // Right and top anchoring subtract the tooltip size after smoothing, so only
                    // the cursor point is animated.
                    if (tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.BottomRight
                     || tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.TopRight)
                    {
                        aniX -= width;
                    }

                    if (tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.TopRight
                     || tooltipCursorPositioning == SimpleTooltip.TooltipCursorPositioning.TopLeft)
                    {
                        aniY -= height;
                    }
                    
                    // Apply our final location to the tooltip's RectTransform container
                    TooltipRectTransform.anchoredPosition = new Vector2(aniX, aniY);

                    // refresh tooltip visibility
                    if (TooltipVisibility.alpha <= 0.0001)
                    {
                        TooltipVisibility.alpha = 0.0002f; // (Make the tooltip visible and let next fade smoothing update catch up with the animation.)
                    }
                    else
                    {
                        TooltipVisibility.alpha = MathExtensions.Clamp01(TooltipVisibility.alpha + Time.deltaTime * 8.738f);
                    }
                }

                if (showInFrames > 0)
                {
                    showInFrames--;
                }
            }
        }

        /// <summary>
        /// Callback for hovering or exiting, so we update with new value.
        /// </summary>
        /// <param name="text">Text to show</param>
        public void SetText(string text)
        {
            if (text == null || StringHelper.IsNullOrEmptyOrWhitespace(text))
            {
                text = SimpleTooltip.TOOLTIP_DEFAULT_EMPTY;
            }
            
            // The text is wrapped in zero-size dots on both ends. The dot height is covered by the
            // margin.y term in the resize.
            currentTooltipText = zeroSizeDot + text + zeroSizeDot;
        }

        public void ShowTooltip(SimpleTooltip tooltipToShow)
        {
            // A request during an ongoing countdown or show does not restart the frame delay.
            if (showInFrames == -1)
            {
                showInFrames = 2;
            }

            currentlyShownTooltip = tooltipToShow;
            
            ToolTipTextLeft.enabled = true;
            TooltipBackgroundImage.enabled = true;
        }

        public void HideTooltip()
        {
            resetPosition = true;
            showInFrames = -1;
            showNow = false;
            
            // The tooltip is parked far off-screen as well as hidden, so any leftover geometry
            // stays invisible.
            TooltipRectTransform.anchoredPosition = new Vector2(Screen.currentResolution.width + 99999, Screen.currentResolution.height + 99999);
            TooltipVisibility.alpha = 0.0f;
            
            ToolTipTextLeft.enabled = false;
            TooltipBackgroundImage.enabled = false;
        }
    }
}
