using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// One recycled row of the long list; the scroller reuses this view for different data items, so
/// every visual property is rewritten from data on each refresh rather than kept from a previous
/// item.
/// </summary>
public class LongListSimpleTextCell_View : EnhancedScrollerCellView
{
    static readonly Vector3 OnScale_Main = new Vector3(1.0f, 1.0f, 1.0f);
    static readonly Vector3 OffScale_Main = new Vector3(0.9620f, 0.9620f, 1.0f);

    /// <summary>
    /// Example: on a slider ranging 0 to 200 the snap window is 0.0073 * 200 = 1.46, so any value
    /// within 1.46 of the sticky default becomes the default.
    /// </summary>
    const float SLIDER_STICKY_THRESHOLD_PERCENT = 0.0073f; // 0.73% of the slider range


    #region State / Unity Inspector

    [SerializeField] public Color OnColor_A;
    [SerializeField] public Color OnColor_B;
    [SerializeField] public Color OffColor_A;
    [SerializeField] public Color OffColor_B;
    [SerializeField] public Color OnColor_Text;
    [SerializeField] public Color OffColor_Text;
    [SerializeField] public TextMeshProUGUI TextA;
    [SerializeField] public TextMeshProUGUI TextB;
    [SerializeField] public TextMeshProUGUI ColorIndicatorText;
    [SerializeField] public Image MainCellImage; // Gets scaled up / down
    [SerializeField] public Shadow MainCellShadow;
    [SerializeField] public Image ColorIndicatorImage;
    [SerializeField] public Image HighlightImage;
    [SerializeField] public Slider SliderA;
    [SerializeField] public Slider SliderB;
    [SerializeField] public TextMeshProUGUI SliderAValueText;
    [SerializeField] public TextMeshProUGUI SliderBValueText;
    [SerializeField] public TextMeshProUGUI SliderALabelText;
    [SerializeField] public TextMeshProUGUI SliderBLabelText;

    #endregion


    #region Inheriting EnhancedScrollerCellView

    /// <summary> Make sure we run an every-frame update if this cell has an every-frame-update function set by outside code </summary>
    private void LateUpdate()
    {
        // Runs every frame while a data item is bound; the callback receives this view, so it must
        // cope with the view being rebound to another item by recycling.
        if (data != null && data.EveryFrameUpdateFunction != null) { data.EveryFrameUpdateFunction(this); }
    }

    #endregion


    private LongListSimpleTextCell_Data data;
    private LongListWidget listWidget;

    /// <summary>
    /// Set while values are pushed from data into the sliders, so the value-changed handlers ignore
    /// those programmatic changes instead of treating them as user input.
    /// </summary>
    private bool settingUpSliders = false;
    /// <summary> Are we currently dragging, hovering over, or modifying via keyboard / controller any slider control on this item? Otherwise we could have a highlight conflict with the list, if there's a selection </summary>
    private bool sliderInteractedWith = false;

    /// <summary>
    /// True when the slider value was changed by the user and the value-changed callback has not been called yet.
    /// The callback is called on PointerUp instead of on every value change during drag.
    /// </summary>
    private bool sliderACallbackPending = false;
    /// <summary>
    /// Kept per slider so releasing one slider only fires the callback for the slider that actually
    /// changed.
    /// </summary>
    private bool sliderBCallbackPending = false;

    /// <summary> Whether <see cref="SliderPointerUpHandler"/> has been added to the slider GameObjects </summary>
    private bool sliderPointerUpTriggersAdded = false;


    #region Refresh UI and Call Back Into Data

    /// <summary>
    /// Both references are replaced on every bind because the view is recycled; stale data from the
    /// previous row would otherwise receive slider and click events.
    /// </summary>
    public void SetData(LongListSimpleTextCell_Data data, LongListWidget listWidget)
    {
        this.data = data;
        this.listWidget = listWidget;

        RefreshCellView();
    }

    public LongListSimpleTextCell_Data GetData() { return data; }

    /// <summary>
    /// True when the cell's sliders are currently being dragged (value changes actively applying),
    /// not just visible.
    /// </summary>
    public bool IsSliderBeingDragged()
    {
        // The pending flags stay set from the first value change until pointer-up, so this reports
        // an active drag rather than mere visibility.
        return sliderACallbackPending || sliderBCallbackPending;
    }

    public void ItemClicked()
    {
        // If a slider was just interacted with, don't count this as a cell click (which happens on every Pointer.Up event).
        // Since a long press on a slider triggers its handle in the center, sliderInteractedWith is set in the slider handler functions
        if (sliderInteractedWith)
        {
            // Cleared here so only the one click that ends a slider interaction is swallowed; the
            // next click selects the cell normally.
            sliderInteractedWith = false;
            return;
        }

        // Selection state lives in the data and is applied by the widget, which then refreshes the
        // visible cells.
        listWidget.SelectedCell(data);
    }

    public override void RefreshCellView()
    {
        bool isSelected = data.Selected;
        // Null texts become empty so a recycled row never keeps the previous item's text.
        TextA.text = data.TextA == null ? "" : data.TextA;
        TextB.text = data.TextB == null ? "" : data.TextB;
        TextA.color = isSelected ? OnColor_Text : OffColor_Text;
        TextB.color = isSelected ? OnColor_Text : OffColor_Text;
        MainCellImage.color = isSelected ? OnColor_A : OffColor_A;
        MainCellShadow.effectColor = isSelected ? OnColor_B : OffColor_B;
        HighlightImage.gameObject.SetActive(data.Highlighted);

        // Since a color indicator can only work when we also have a color to use, we double-check both
        bool useColorIndicator = data.UseColorIndicator && data.ColorIndicatorColor != null;

        ColorIndicatorText.text = data.TextColorIndicator == null ? "" : data.TextColorIndicator;
        // Cast is guarded by useColorIndicator, which already requires a non-null color.
        ColorIndicatorImage.color = useColorIndicator ? (Color)data.ColorIndicatorColor : Color.white;
        ColorIndicatorImage.gameObject.SetActive(useColorIndicator);

        // Unselected rows are drawn at 96.2% size so the selected row stands out.
        MainCellImage.transform.localScale = isSelected ? OnScale_Main : OffScale_Main;

        setupSliders();
    }

    /// <summary>
    /// Shows zero, one or two sliders from SliderCount; B is only configured when the count is at
    /// least two, and nothing beyond visibility is touched when the count is zero.
    /// </summary>
    private void setupSliders()
    {
        bool aActivated = data.SliderCount >= 1;
        bool bActivated = data.SliderCount >= 2;

        SliderA.gameObject.SetActive(aActivated);
        SliderB.gameObject.SetActive(bActivated);
        SliderAValueText.gameObject.SetActive(aActivated);
        SliderBValueText.gameObject.SetActive(bActivated);
        SliderALabelText.gameObject.SetActive(aActivated);
        SliderBLabelText.gameObject.SetActive(bActivated);

        if (!aActivated)
        {
            return;
        }

        // Must be set before min, max and value are assigned, since each assignment can raise the
        // value-changed event.
        settingUpSliders = true;

        // Add a pointer-up trigger to the slider a single time
        if (sliderPointerUpTriggersAdded == false)
        {
            // Handlers are added only once per view; because the view is recycled, adding them on
            // every refresh would stack several components firing the same callback.
            SliderA.gameObject.AddComponent<SliderPointerUpHandler>().Callback = sliderADragEnded;
            SliderB.gameObject.AddComponent<SliderPointerUpHandler>().Callback = sliderBDragEnded;
            sliderPointerUpTriggersAdded = true;
        }

        // Range is set before value so the value is not clamped against the previous item's range.
        SliderA.minValue = data.SliderAMin;
        SliderA.maxValue = data.SliderAMax;
        SliderA.value = data.SliderAValue;
        updateSliderValueText(SliderAValueText, data.SliderAValue, data.SliderADecimals);

        if (bActivated)
        {
            SliderB.minValue = data.SliderBMin;
            SliderB.maxValue = data.SliderBMax;
            SliderB.value = data.SliderBValue;
            updateSliderValueText(SliderBValueText, data.SliderBValue, data.SliderBDecimals);
        }

        SliderALabelText.text = data.SliderALabel == null ? "" : data.SliderALabel;
        if (bActivated) { SliderBLabelText.text = data.SliderBLabel == null ? "" : data.SliderBLabel; }

        // Reset only on this path; the early return above never sets the flag, so it cannot be
        // left stuck on.
        settingUpSliders = false;
    }

    #endregion


    #region Slider Handler Functions

    public void SliderAValueChanged(float newValue)
    {
        if (settingUpSliders || data == null) { return; }

        // Snap runs before clamping, so a default lying inside the range always wins when near,
        // and the result always stays within the data's min and max.
        newValue = snapToStickyDefault(newValue, SliderA, data.SliderAStickyDefault).ClampBetween(data.SliderAMin, data.SliderAMax);

        data.SliderAValue = newValue;
        // Marks the interaction so the pointer-up click that follows is not treated as a cell
        // selection.
        sliderInteractedWith = true;
        // Defers the data callback to pointer-up, so a drag produces one callback instead of one
        // per frame.
        sliderACallbackPending = true;
        updateSliderValueText(SliderAValueText, newValue, data.SliderADecimals);
        // Keyboard / controller changes have no pointer-up, so they report at once.
        if (!isPointerHeld(SliderA)) { sliderADragEnded(); }
    }
    public void SliderBValueChanged(float newValue)
    {
        if (settingUpSliders || data == null) { return; }

        newValue = snapToStickyDefault(newValue, SliderB, data.SliderBStickyDefault).ClampBetween(data.SliderBMin, data.SliderBMax);

        data.SliderBValue = newValue;
        sliderInteractedWith = true;
        sliderBCallbackPending = true;
        updateSliderValueText(SliderBValueText, newValue, data.SliderBDecimals);
        if (!isPointerHeld(SliderB)) { sliderBDragEnded(); }
    }

    /// <summary> Called by <see cref="SliderPointerUpHandler"/> when the user releases the A slider. </summary>
    private void sliderADragEnded()
    {
        // Ignores pointer-ups without a value change, such as a tap that did not move the handle.
        if (!sliderACallbackPending || data == null) { return; }
        sliderACallbackPending = false;
        data.SliderAValueChangedCallback?.Invoke(data, data.SliderAValue);
    }

    /// <summary> Called by <see cref="SliderPointerUpHandler"/> when the user releases the B slider. </summary>
    private void sliderBDragEnded()
    {
        if (!sliderBCallbackPending || data == null) { return; }
        sliderBCallbackPending = false;
        data.SliderBValueChangedCallback?.Invoke(data, data.SliderBValue);
    }

    /// <summary>
    /// Returns the default when the value lies within the threshold of it, and also moves the
    /// slider handle there without raising another value-changed event.
    /// </summary>
    private static float snapToStickyDefault(float value, Slider slider, float? stickyDefault)
    {
        // A missing default or one outside the slider range disables snapping.
        if (stickyDefault == null || stickyDefault.Value < slider.minValue || stickyDefault.Value > slider.maxValue)
        {
            return value;
        }

        float threshold = SLIDER_STICKY_THRESHOLD_PERCENT * (slider.maxValue - slider.minValue);
        if (Mathf.Abs(value - stickyDefault.Value) <= threshold)
        {
            slider.SetValueWithoutNotify(stickyDefault.Value);
            return stickyDefault.Value;
        }
        return value;
    }

    private static bool isPointerHeld(Slider slider)
    {
        SliderPointerUpHandler handler = slider.GetComponent<SliderPointerUpHandler>();
        return handler != null && handler.PointerHeld;
    }

    private static void updateSliderValueText(TextMeshProUGUI textField, float value, int decimals)
    {
        if (textField != null)
        {
            // Decimals are clamped to 0-3, so for example 2.345 with 5 decimals shows as "2.345",
            // and with -1 as "2".
            textField.text = value.ToString(string.Format("F{0}", Mathf.Clamp(decimals, 0, 3)));
        }
    }

    #endregion
}

/// <summary> Minimal MonoBehaviour that forwards IPointerUpHandler to a callback and tracks whether a pointer is held. </summary>
class SliderPointerUpHandler : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    public Action Callback;
    public bool PointerHeld;

    public void OnPointerDown(PointerEventData eventData) { PointerHeld = true; }

    /// <summary>
    /// Forwards the release of the pointer on the slider, which ends a drag.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData) { PointerHeld = false; Callback?.Invoke(); }
}
