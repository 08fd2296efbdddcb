using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VTS
{
    [DisallowMultipleComponent]
    public class SimpleTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public const string LOG_TAG = "[Tooltip]";
    
        public enum TooltipCursorPositioning
        {
            BottomLeftDefault = 0,
            TopLeft = 1,
            BottomRight = 2,
            TopRight = 3
        }

        public TooltipCursorPositioning CursorPositioning = TooltipCursorPositioning.BottomLeftDefault;

        public const string TOOLTIP_DEFAULT_EMPTY = "<color=#00000000>__</color>";

        [Help("When using initial text, you can include strings to be localized in tr(...) tags. Newlines in the text box work too, but use <br> instead of \\n. You can also use all TMP tags, but %s and other VTS replacement tags will be ignored. \n\n" +
              "For dynamic tooltips, use SetTooltipDataSource(...) which takes a function that returns a string. \n" +
              "The emphasis color used in VTS is <color=#FF00AA></color> \n ", MessageType.Info)]
        public bool UseInitialText = true;
        
        [TextArea]
        public string mainTooltipText = "Tooltip";
        
        [Range(0f, 1f)]
        public float Visibility = 0.8f;
        [Range(1f, 3f)]
        public float ShowSpeed = 1f;

        private static SimpleTooltipController tooltipController = null;
        private static EventSystem eventSystem = null;
        private Func<string>getTooltipDataFunction = null;

        private static float TooltipDelayReduction = 0f;
        
        private bool cursorInside = false;
        private bool isUIObject = false;
        private bool showing = false;
        
        #region Unity_Callbacks
        
        /// <summary>
        /// Make sure the tooltip system exists (or else, destroy this one)
        /// and initialize the text element of the tooltip if initial text should be used.
        /// Find the event system as well, because it is needed for mouse-over events
        /// </summary>
        private void Awake()
        {
            // On platforms without tooltips, the component removes itself before touching the
            // static controller.
            if (!PlatformHelper.SupportsTooltips)
            {
                Destroy(this);
                return;
            }

            // The controller and event system are static and found once, then shared by all
            // tooltips. A scene change can leave them pointing to destroyed objects.
            if (tooltipController == null)
            {
                tooltipController = FindFirstObjectByType<SimpleTooltipController>();
            }

            if (UseInitialText)
            {
                parseInitialTooltip();
            }
            else
            {
                // Without initial text, a transparent placeholder is used. This keeps the
                // controller's text non-empty until a data source supplies real text.
                mainTooltipText = TOOLTIP_DEFAULT_EMPTY;
            }

            if (mainTooltipText == null || StringHelper.IsNullOrEmptyOrWhitespace(mainTooltipText))
            {
                mainTooltipText = TOOLTIP_DEFAULT_EMPTY;
            }

            if (eventSystem == null)
            {
                eventSystem = FindFirstObjectByType<EventSystem>();
            }

            if (GetComponent<RectTransform>())
            {
                isUIObject = true;
            }
        }

        /// <summary>
        /// Use this to set where the tooltip should get its text from. If this is used, it will override
        /// the initial text and replace it with dynamic data. The dynamic data should be provided by the given data provider function.
        /// </summary>
        /// <param name="tooltipDataSource">Function to call if the tooltip text is needed</param>
        public void SetTooltipDataSource(Func<string> tooltipDataSource)
        {
            getTooltipDataFunction = tooltipDataSource;
        }

        public static void IncreaseTooltipDelay(float reductionAmount)
        {
            if (TooltipDelayReduction > 0f)
            {
                // Despite its name, this lowers the stored reduction, which lengthens the next
                // delay. It is clamped to the range 0–2 and never goes below 0.
                TooltipDelayReduction = MathExtensions.ClampBetween(TooltipDelayReduction - reductionAmount, 0f, 2f);
            }
        }

        private void parseInitialTooltip()
        {
            if (mainTooltipText == null || StringHelper.IsNullOrEmpty(mainTooltipText))
            {
                mainTooltipText = string.Empty;
            }

            // Each tr(key) is replaced with its localized string. For example, "Hi tr(a)" becomes
            // "Hi " followed by L.GetString("a"). Keys cannot contain ")".
            string pattern = @"tr\(([^)]+)\)";

            // Use Regex.Replace with a MatchEvaluator function
            string result = Regex.Replace(mainTooltipText, pattern, translateMatchEvaluator);

            mainTooltipText = result;
        }

        private string translateMatchEvaluator(Match match)
        {
            return L.GetString(match.Groups[1].Value);
        }
        
        /// <summary>
        /// While the cursor is on this object, refresh the tooltip text from the dynamic data source (if one is set),
        /// remove the show delay and keep the tooltip controller showing this tooltip.
        /// </summary>
        private void Update()
        {
            if (cursorInside && PlatformHelper.SupportsTooltips)
            {
                if(getTooltipDataFunction != null)
                {
                    mainTooltipText = getTooltipDataFunction();
                    tooltipController?.SetText(mainTooltipText);
                }

                // While hovered, the full delay is stored as the reduction. The controller then
                // decays it, so moving quickly to another tooltip shows that one almost at once.
                TooltipDelayReduction = tooltipController.TooltipDelay;

                tooltipController.ShowTooltip(this);
            }
        }
        
        #endregion

        #region Collider_Hover_Callbacks
        private void OnMouseOver()
        {
            // Objects with a RectTransform use the pointer handlers instead, so each tooltip
            // reacts to only one hover path.
            if (isUIObject) return;

            // A UI element over the 3D collider hides this tooltip, so it does not show through
            // the UI.
            if (eventSystem && eventSystem.IsPointerOverGameObject())
            {
                HideTooltip();
            }
            else
            {
                ShowTooltip();
            }
        }

        private void OnMouseExit()
        {
            if (isUIObject) return;

            HideTooltip();
        }
        #endregion
        
        #region UI_Canvas_Hover_Callbacks

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isUIObject) return;

            ShowTooltip();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!isUIObject) return;

            HideTooltip();
        }
        #endregion
        
         
        
        /// <summary>
        /// Callbacks to tell the tooltip controller if the mouse is currently hovering an element that provides
        /// a tooltip (set text and show). First starts an invoke timer to show the text after a set amount of time (cursor is still hovering).
        /// </summary>
        public void ShowTooltip()
        {
            // Cancelling first means repeated enters restart a single timer instead of stacking
            // several.
            CancelInvoke("showNow");

            // ShowSpeed 1 keeps the full delay. ShowSpeed 3 scales it by 0.03. Values in between
            // scale it down toward 0.03.
            float showSpeedTimeMod = MathExtensions.MapAndClamp(ShowSpeed, 1f, 3f, 1f, 0.03f);
            
            // Example: a 0.47 delay at speed 1 with a 0.3 reduction waits 0.17 s. The result is
            // clamped to between 0.001 and 5 s.
            float showTime = MathExtensions.ClampBetween((tooltipController.TooltipDelay * showSpeedTimeMod) - TooltipDelayReduction, 0.001f, 5f);
            
            Invoke("showNow", showTime);
        }

        private void showNow()
        {
            if (!UseInitialText)
            {
                string dynamicTooltip = getTooltipDataFunction?.Invoke();
                
                // A dynamic tooltip with no text is not shown at all. Resetting cursorInside also
                // stops Update from polling it.
                if (dynamicTooltip == null || StringHelper.IsNullOrEmptyOrWhitespace(dynamicTooltip))
                {
                    showing = false;
                    cursorInside = false;
                    return;
                }
            }
         
            showing = true;
            cursorInside = true;
            
            tooltipController.SetText(mainTooltipText);
            tooltipController.ShowTooltip(this);
            
            var tooltipBackground = tooltipController.TooltipBackgroundImage;
            tooltipBackground.color = tooltipBackground.color.WithAlpha(Visibility);
        }

        /// <summary>
        /// Tell the tooltip controller to hide the text on pointer exit.
        /// </summary>
        public void HideTooltip()
        {
            CancelInvoke("showNow");

            // Hiding a tooltip that never showed does not call the controller. This keeps one
            // tooltip from hiding another that is currently shown.
            if (!showing)
            {
                return;
            }
            
            showing = false;
            cursorInside = false;
            
            tooltipController.HideTooltip();
        }

        private void OnDisable()
        {
            CancelInvoke("showNow");

            if (showing)
            {
                HideTooltip();
            }
        }
    }
}
