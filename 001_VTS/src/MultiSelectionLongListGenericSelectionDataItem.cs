/*
 * One row of a long selection list. It holds two text lines, an opaque payload, selection and
 * issue flags, a click callback, and settings for up to two sliders, A and B. The constructor
 * copies every argument and limits only the slider decimal counts to 0..3. Unspecified sliders
 * default to range 0..1 with value 0 and no callback, label or sticky default.
 */
using System;

public class MultiSelectionLongListGenericSelectionDataItem
{
    /// <summary>
    /// Stored exactly as passed; adding an item to a list does not check this index for uniqueness.
    /// </summary>
    public int Index;

    public string FirstLine, SecondLine, TextToShowOnButtonIfThisIsSelected;
    public object GenericData;

    public bool IsSelected, HasIssue;

    public Action<MultiSelectionLongListGenericSelectionDataItem, bool> ClickCallback;

    /// <summary>
    /// Stored as given; the constructor does not restrict it to any range.
    /// </summary>
    public int SliderCount;

    public float SliderAMin, SliderAMax, SliderAValue;

    public Action<MultiSelectionLongListGenericSelectionDataItem, float> SliderAValueChangedCallback;
    public string SliderALabel;

    public int SliderADecimals;

    public float SliderBMin, SliderBMax, SliderBValue;

    public Action<MultiSelectionLongListGenericSelectionDataItem, float> SliderBValueChangedCallback;
    public string SliderBLabel;

    public int SliderBDecimals;

    /// <summary>
    /// Null when no sticky default is supplied.
    /// </summary>
    public float? SliderAStickyDefault;
    public float? SliderBStickyDefault;

    public MultiSelectionLongListGenericSelectionDataItem(int index, string firstLine, string secondLine, string textToShowOnButtonIfSelected, object genericData,
        bool isSelected, bool hasIssue, Action<MultiSelectionLongListGenericSelectionDataItem, bool> clickCallback,
        int sliderCount = 0, float sliderAMin = 0f, float sliderAMax = 1f, float sliderAValue = 0f, Action<MultiSelectionLongListGenericSelectionDataItem, float> sliderAValueChanged = null, string sliderALabel = null, int sliderADecimals = 0, float? sliderAStickyDefault = null,
        float sliderBMin = 0f, float sliderBMax = 1f, float sliderBValue = 0f, Action<MultiSelectionLongListGenericSelectionDataItem, float> sliderBValueChanged = null, string sliderBLabel = null, int sliderBDecimals = 0, float? sliderBStickyDefault = null)
    {
        Index = index;
        FirstLine = firstLine;
        SecondLine = secondLine;
        GenericData = genericData;
        IsSelected = isSelected;
        ClickCallback = clickCallback;
        HasIssue = hasIssue;
        TextToShowOnButtonIfThisIsSelected = textToShowOnButtonIfSelected;


        SliderCount = sliderCount;
        SliderAMin = sliderAMin;
        SliderAMax = sliderAMax;
        SliderAValue = sliderAValue;
        SliderAValueChangedCallback = sliderAValueChanged;
        SliderALabel = sliderALabel;

        // The count is clamped to 0..3. For example, -1 becomes 0, 5 becomes 3 and 2 stays 2.
        SliderADecimals = sliderADecimals < 0 ? 0 : sliderADecimals > 3 ? 3 : sliderADecimals;
        SliderAStickyDefault = sliderAStickyDefault;


        SliderBMin = sliderBMin;
        SliderBMax = sliderBMax;
        SliderBValue = sliderBValue;
        SliderBValueChangedCallback = sliderBValueChanged;
        SliderBLabel = sliderBLabel;

        SliderBDecimals = sliderBDecimals < 0 ? 0 : sliderBDecimals > 3 ? 3 : sliderBDecimals;
        SliderBStickyDefault = sliderBStickyDefault;

    }
}
