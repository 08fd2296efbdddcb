/*
 * Describes one entry of a multi-selection list: its text lines, icon, help link, button callbacks
 * and tooltips, plus the value the entry edits. That value can be an on/off state, a slider
 * number, a min/max range, text or a color, each kept as a current/default/initial set. Every Set
 * method assigns its field or fields and returns the same instance, so a whole entry can be built
 * in one chained expression. Only SetRequiredRangeMinimum changes its input before storing it.
 * UIEntryItem and UISectionDividerEntry are public back-references that no method in this class
 * assigns.
 */
using System;

using UnityEngine;

public class MultiSelectionItemData
{
    public GenericRequestEventID ID;
    public string FirstLine;
    public string SecondLine;
    public string ThirdLine;
    public string HelpLine;
    public string ItemHelpURL;
    public string GenericButtonText;
    /// <summary>
    /// Called with the owning item and the kind of interaction on the generic button; this class
    /// stores the delegate but never invokes it.
    /// </summary>
    public Action<MultiSelectionItem, MultiSelectionItemGenericButtonInteractionType> GenericButtonCallback;
    /// <summary>
    /// Returns a four-part tuple of a texture, a float, a bool and a float; this class only stores
    /// the delegate and never calls it.
    /// </summary>
    public Func<(Texture2D, float, bool, float)> TexturePreviewCallback;
    public Action<MultiSelectionItem> InfoButtonCallback;
    public Action<MultiSelectionItem> ResetButtonCallback;
    /// <summary>
    /// Tooltips are delegates rather than fixed strings, so the text is produced per item each time
    /// it is requested.
    /// </summary>
    public Func<MultiSelectionItem, string> GenericButtonTooltip;
    public Func<MultiSelectionItem, string> InfoButtonTooltip;
    public Action<MultiSelectionItem> ItemBodyClickedCallback;

    public string SelfDownloadingIconURL;
    public SelfDownloadingImageScaling SelfDownloadingIconScalingType;

    /// <summary>
    /// InitiallyOn and CurrentlyOn are independent fields; setting one never updates the other.
    /// </summary>
    public bool InitiallyOn;
    public bool CurrentlyOn;
    public bool OnlyIntegers;
    /// <summary>
    /// All five start at 0 until set. Nothing here clamps CurrentValue into MinValue..MaxValue or
    /// rounds values when OnlyIntegers is true.
    /// </summary>
    public float MinValue, MaxValue, InitialValue, CurrentValue, DefaultValue;

    public string CurrentText, DefaultText, InitialText;

    /// <summary>
    /// Unlike ColorDotColor, these three colors have no initializer.
    /// </summary>
    public Color CurrentColor, DefaultColor, InitialColor;
    public bool ColorIncludeAlpha;

    public MultiSelectionRequestUIInfoType InfoType;
    public MultiSelectionRequestUIIconType IconType;
    public MultiSelectionRequestUIEntryType SelectionRequestType;
    public MultiSelectionItemSectionDividerFilterMode SelectionDividerFilterType;

    public MultiSelectionRequestUIEntryTextValidationType ItemTextValidationType;

    /// <summary>
    /// Separate from DeleteResetButton below; each flag is stored on its own and neither setter
    /// touches the other.
    /// </summary>
    public bool HideResetButtonForGenericButton;

    public bool DeleteResetButton;
    public bool SingleSelectableIsUnSelectable;
    public bool PreventFiltering;
    /// <summary>
    /// A complete long-list window configuration tied to the generic button, stored as given.
    /// </summary>
    public MultiSelectionLongListGenericSelectionData GenericButtonList;

    public bool DoNotResetWhenResetButtonClicked;
    public Texture2D ResetButtonTexture;

    /// <summary>
    /// Opaque payload; this class never reads or casts it.
    /// </summary>
    public object GenericData;
    /// <summary>
    /// Back-references to the UI objects built for this entry; they stay null unless assigned from
    /// outside this class.
    /// </summary>
    public MultiSelectionItem UIEntryItem;
    public MultiSelectionItemSectionDivider UISectionDividerEntry;
    public MultiSelectionItemSectionDividerType SectionTitleType;

    /// <summary>
    /// Nullable, so null means no range was set; the Set…Range methods below wrap their two floats
    /// in a new MinMax.
    /// </summary>
    public MinMax? CurrentRange, DefaultRange, InitialRange;
    public string MinMaxSliderMinTextOverride, MinMaxSliderMaxTextOverride;
    /// <summary>
    /// Non-negative only when written through SetRequiredRangeMinimum; assigning the public field
    /// directly skips the clamp.
    /// </summary>
    public float RequiredRangeMinimum;
    public bool RangeMaxConsideredInfinite;

    public Action<MultiSelectionItem, MinMaxSlider, bool, bool, float, float> RangeChangedCallback;
    public Action<MultiSelectionItem, GenericSlider, bool, bool, float> ValueChangedCallback;
    public Action<MultiSelectionItem, bool> OnOffCallback;
    public Action<MultiSelectionItem, string> TextChangedCallback;
    public Action<MultiSelectionItem, string> TextChangeDoneCallback;
    public Action<MultiSelectionItem, Color> ColorUpdatedCallback;

    /// <summary>
    /// Like every Set method in this class, this assigns and returns this, so calls chain as new
    /// MultiSelectionItemData().SetFirstLine(a).SetSecondLine(b); calling a setter twice keeps the
    /// last value.
    /// </summary>
    public MultiSelectionItemData SetFirstLine(string _FirstLine)
    {
        FirstLine = _FirstLine;
        return this;
    }

    public MultiSelectionItemData SetSecondLine(string _SecondLine)
    {
        SecondLine = _SecondLine;
        return this;
    }

    public MultiSelectionItemData SetThirdLine(string _ThirdLine)
    {
        ThirdLine = _ThirdLine;
        return this;
    }

    public MultiSelectionItemData SetHelpLine(string _HelpLine)
    {
        HelpLine = _HelpLine;
        return this;
    }

    /// <summary>
    /// The method name differs from the field it fills, ItemHelpURL.
    /// </summary>
    public MultiSelectionItemData SetHelpURLMoreInfo(string _ItemHelpURL)
    {
        ItemHelpURL = _ItemHelpURL;
        return this;
    }

    public MultiSelectionItemData SetGenericButtonText(string _GenericButtonText)
    {
        GenericButtonText = _GenericButtonText;
        return this;
    }

    public MultiSelectionItemData SetGenericButtonCallback(Action<MultiSelectionItem, MultiSelectionItemGenericButtonInteractionType> _GenericButtonCallback)
    {
        GenericButtonCallback = _GenericButtonCallback;
        return this;
    }

    public MultiSelectionItemData SetTexturePreviewCallback(Func<(Texture2D, float, bool, float)> _TexturePreviewCallback)
    {
        TexturePreviewCallback = _TexturePreviewCallback;
        return this;
    }

    public MultiSelectionItemData SetInfoButtonCallback(Action<MultiSelectionItem> _InfoButtonCallback)
    {
        InfoButtonCallback = _InfoButtonCallback;
        return this;
    }

    public MultiSelectionItemData SetGenericButtonTooltip(Func<MultiSelectionItem, string> _GenericButtonTooltip)
    {
        GenericButtonTooltip = _GenericButtonTooltip;
        return this;
    }
    public MultiSelectionItemData SetInfoButtonTooltip(Func<MultiSelectionItem, string> _InfoButtonTooltip)
    {
        InfoButtonTooltip = _InfoButtonTooltip;
        return this;
    }
    public MultiSelectionItemData SetItemBodyClickedCallback(Action<MultiSelectionItem> _ItemBodyClickedCallback)
    {
        ItemBodyClickedCallback = _ItemBodyClickedCallback;
        return this;
    }

    public MultiSelectionItemData SetSelfDownloadingIconURL(string _SelfDownloadingIconURL)
    {
        SelfDownloadingIconURL = _SelfDownloadingIconURL;
        return this;
    }

    public MultiSelectionItemData SetIconScaling(SelfDownloadingImageScaling _SelfDownloadingIconScalingType)
    {
        SelfDownloadingIconScalingType = _SelfDownloadingIconScalingType;
        return this;
    }

    public MultiSelectionItemData SetInitiallyOn(bool _InitiallyOn)
    {
        InitiallyOn = _InitiallyOn;
        return this;
    }

    public MultiSelectionItemData SetCurrentlyOn(bool _CurrentlyOn)
    {
        CurrentlyOn = _CurrentlyOn;
        return this;
    }

    public MultiSelectionItemData SetGenericData(object _GenericData)
    {
        GenericData = _GenericData;
        return this;
    }

    public MultiSelectionItemData SetMinValue(float _MinValue)
    {
        MinValue = _MinValue;
        return this;
    }

    public MultiSelectionItemData SetMaxValue(float _MaxValue)
    {
        MaxValue = _MaxValue;
        return this;
    }

    public MultiSelectionItemData SetInitialValue(float _InitialValue)
    {
        InitialValue = _InitialValue;
        return this;
    }

    public MultiSelectionItemData SetCurrentValue(float _CurrentValue)
    {
        CurrentValue = _CurrentValue;
        return this;
    }

    public MultiSelectionItemData SetDefaultValue(float _DefaultValue)
    {
        DefaultValue = _DefaultValue;
        return this;
    }

    public MultiSelectionItemData SetCurrentText(string _CurrentText)
    {
        CurrentText = _CurrentText;
        return this;
    }

    public MultiSelectionItemData SetDefaultText(string _DefaultText)
    {
        DefaultText = _DefaultText;
        return this;
    }

    public MultiSelectionItemData SetInitialText(string _InitialText)
    {
        InitialText = _InitialText;
        return this;
    }

    public MultiSelectionItemData SetCurrentColor(Color _CurrentColor)
    {
        CurrentColor = _CurrentColor;
        return this;
    }

    public MultiSelectionItemData SetDefaultColor(Color _DefaultColor)
    {
        DefaultColor = _DefaultColor;
        return this;
    }

    public MultiSelectionItemData SetInitialColor(Color _InitialColor)
    {
        InitialColor = _InitialColor;
        return this;
    }

    public MultiSelectionItemData SetColorIncludeAlpha(bool include)
    {
        ColorIncludeAlpha = include;
        return this;
    }

    public MultiSelectionItemData SetInfoType(MultiSelectionRequestUIInfoType _InfoType)
    {
        InfoType = _InfoType;
        return this;
    }

    public MultiSelectionItemData SetIconType(MultiSelectionRequestUIIconType _IconType)
    {
        IconType = _IconType;
        return this;
    }

    /// <summary>
    /// Declared between the setters; it starts as white, unlike the other color fields.
    /// </summary>
    public Color ColorDotColor = Color.white;

    public MultiSelectionItemData SetColorDotColor(Color _ColorDotColor)
    {
        ColorDotColor = _ColorDotColor;
        return this;
    }

    public MultiSelectionItemData SetRequestType(MultiSelectionRequestUIEntryType _SelectionRequestType)
    {
        SelectionRequestType = _SelectionRequestType;
        return this;
    }

    public MultiSelectionItemData SetSectionDividerFilterType(MultiSelectionItemSectionDividerFilterMode _SelectionDividerFilterType)
    {
        SelectionDividerFilterType = _SelectionDividerFilterType;
        return this;
    }

    public MultiSelectionItemData SetSingleSelectableIsUnSelectable(bool _SingleSelectableIsUnSelectable)
    {
        SingleSelectableIsUnSelectable = _SingleSelectableIsUnSelectable;
        return this;
    }

    public MultiSelectionItemData SetOnlyIntegers(bool _OnlyIntegers)
    {
        OnlyIntegers = _OnlyIntegers;
        return this;
    }

    public MultiSelectionItemData SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType _ItemTextValidationType)
    {
        ItemTextValidationType = _ItemTextValidationType;
        return this;
    }

    public MultiSelectionItemData SetHideResetButtonForGenericButton(bool hide)
    {
        HideResetButtonForGenericButton = hide;
        return this;
    }

    public MultiSelectionItemData SetDeleteResetButton(bool _DeleteResetButton)
    {
        DeleteResetButton = _DeleteResetButton;
        return this;
    }


    /// <summary>
    /// The two arguments go to MinMax in the given order; this method does not swap them if min
    /// exceeds max.
    /// </summary>
    public MultiSelectionItemData SetCurrentRange(float _MinRange, float _MaxRange)
    {
        CurrentRange = new MinMax(_MinRange, _MaxRange);
        return this;
    }

    /// <summary>
    /// Both overrides are written together, so passing null for one replaces any earlier value for
    /// that side.
    /// </summary>
    public MultiSelectionItemData SetRangeMinMaxTextOverride(string _MinTextOverride, string _MaxTextOverride)
    {
        MinMaxSliderMinTextOverride = _MinTextOverride;
        MinMaxSliderMaxTextOverride = _MaxTextOverride;
        return this;
    }

    public MultiSelectionItemData SetDefaultRange(float _MinRange, float _MaxRange)
    {
        DefaultRange = new MinMax(_MinRange, _MaxRange);
        return this;
    }

    public MultiSelectionItemData SetInitialRange(float _MinRange, float _MaxRange)
    {
        InitialRange = new MinMax(_MinRange, _MaxRange);
        return this;
    }

    /// <summary>
    /// ClampBetween keeps the value inside 0..float.MaxValue: for example -5 is stored as 0, while
    /// 2.5 stays 2.5.
    /// </summary>
    public MultiSelectionItemData SetRequiredRangeMinimum(float _rangeWidthMin)
    {
        RequiredRangeMinimum = _rangeWidthMin.ClampBetween(0, float.MaxValue);
        return this;
    }


    public MultiSelectionItemData SetRangeChangedCallback(Action<MultiSelectionItem, MinMaxSlider, bool, bool, float, float> _RangeChangedCallback)
    {
        RangeChangedCallback = _RangeChangedCallback;
        return this;
    }

    public MultiSelectionItemData SetValueChangedCallback(Action<MultiSelectionItem, GenericSlider, bool, bool, float> _ValueChangedCallback)
    {
        ValueChangedCallback = _ValueChangedCallback;
        return this;
    }

    public MultiSelectionItemData SetRangeMaxConsideredInfinite(bool _RangeMaxConsideredInfinite)
    {
        RangeMaxConsideredInfinite = _RangeMaxConsideredInfinite;
        return this;
    }


    public MultiSelectionItemData SetOnOffCallback(Action<MultiSelectionItem, bool> _OnOffCallback)
    {
        OnOffCallback = _OnOffCallback;
        return this;
    }


    public MultiSelectionItemData SetTextChangedCallback(Action<MultiSelectionItem, string> _TextChangedCallback)
    {
        TextChangedCallback = _TextChangedCallback;
        return this;
    }


    public MultiSelectionItemData SetTextChangeDoneCallback(Action<MultiSelectionItem, string> _TextChangeDoneCallback)
    {
        TextChangeDoneCallback = _TextChangeDoneCallback;
        return this;
    }

    public MultiSelectionItemData SetDoNotResetWhenResetButtonClicked(bool doNotReset)
    {
        DoNotResetWhenResetButtonClicked = doNotReset;
        return this;
    }


    public MultiSelectionItemData SetResetButtonCallback(Action<MultiSelectionItem> _ResetButtonCallback)
    {
        ResetButtonCallback = _ResetButtonCallback;
        return this;
    }

    public MultiSelectionItemData SetResetButtonTexture(Texture2D _ResetButtonTexture)
    {
        ResetButtonTexture = _ResetButtonTexture;
        return this;
    }

    public MultiSelectionItemData SetColorUpdatedCallback(Action<MultiSelectionItem, Color> _ColorUpdateCallback)
    {
        ColorUpdatedCallback = _ColorUpdateCallback;
        return this;
    }

    public MultiSelectionItemData SetPreventFiltering(bool _PreventFiltering)
    {
        PreventFiltering = _PreventFiltering;
        return this;
    }
    public MultiSelectionItemData SetGenericButtonPressSelectionList(MultiSelectionLongListGenericSelectionData _GenericButtonList)
    {
        GenericButtonList = _GenericButtonList;
        return this;
    }

    public MultiSelectionItemData SetSectionTitleType(MultiSelectionItemSectionDividerType _SectionTitleType)
    {
        SectionTitleType = _SectionTitleType;
        return this;
    }

    /// <summary>
    /// Changes nothing and ignores its argument; because it returns this, it can sit inside a chain
    /// of Set calls without breaking it.
    /// </summary>
    public MultiSelectionItemData SectionDivider_______________________________________________________________________________________(string a = null)
    {
        return this;
    }

    /// <summary>
    /// These three strings start as empty rather than null.
    /// </summary>
    public string GroupSetupItemButtonTextA = string.Empty;
    public string GroupSetupItemButtonTextB = string.Empty;
    public string GroupSetupItemTextInputIfEmpty = string.Empty;


    public MultiSelectionItemData SetGroupSetupItemButtonTextA(string _GroupSetupItemButtonTextA)
    {
        GroupSetupItemButtonTextA = _GroupSetupItemButtonTextA;
        return this;
    }
    public MultiSelectionItemData SetGroupSetupItemButtonTextB(string _GroupSetupItemButtonTextB)
    {
        GroupSetupItemButtonTextB = _GroupSetupItemButtonTextB;
        return this;
    }

    public MultiSelectionItemData SetGroupSetupItemTextInputIfEmpty(string _GroupSetupItemTextInputIfEmpty)
    {
        GroupSetupItemTextInputIfEmpty = _GroupSetupItemTextInputIfEmpty;
        return this;
    }
}
