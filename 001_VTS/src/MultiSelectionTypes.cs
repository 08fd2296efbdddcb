/// <summary>
/// Declares the enums that describe a multi-selection window: entry kinds, interactions, text
/// validation, sort modes, icon and info types, divider filtering and how the window closes. In
/// this first enum, Clicked, Pressed, PressedMain and PressedDefault are extra names that all equal
/// PressedButton (0), so a switch can hold only one case for them and ToString on 0 may print any
/// of those names.
/// </summary>
public enum MultiSelectionItemGenericButtonInteractionType
{
    PressedButton,
    PressedReset,
    Clicked = PressedButton,
    Pressed = PressedButton,
    PressedMain = PressedButton,
    PressedDefault = PressedButton
}

public enum MultiSelectionItemSectionDividerFilterMode
{
    Never,
    NormalIfMatching,
    AlwaysWhenAnyRegularItemFiltered,
    FilterWhenSectionEmpty
}

public enum MultiSelectionItemSectionDividerType
{
    Default,
    SimpleNoLine
}

public enum MultiSelectionLongListGenericSelectionDataResult
{
    Success,
    Canceled,
    ClosedX
}

public enum MultiSelectionRequestSortMode
{
    DoNotReSort,
    ReSortActiveOnTop,
    ReSortInactiveOnTop,
    ReSortNonDefaultValueOnTop
}

/// <summary>
/// Values follow declaration order, so Item_RangeChanged is 21; adding new interactions at the end
/// keeps the earlier numbers.
/// </summary>
public enum MultiSelectionRequestUIEntryInteractionType
{
    Window_Done_Success,
    Window_Done_Cancel,
    Window_HelpClicked,
    Window_TopIconClicked,
    Window_ChangedText,
    Item_Toggled,
    Item_ValueChanged,
    Item_HelpClicked,
    Item_BodyClicked,
    Item_ChangedText,
    Window_ColorButtonClicked,
    Window_ColorChanged,
    DragWindow_OrdersChanged,
    DragItem_Added,
    DragItem_Deleted,
    DragItem_TextChanged,
    DragItem_BodyClicked,
    DragItem_ColorChanged,
    Item_ChangedColor,
    Window_Top_Button_Clicked,
    Window_Top_Cancel_Clicked,
    Item_RangeChanged
}

public enum MultiSelectionRequestUIEntryTextValidationType
{
    None,
    Alphanumeric,
    AlphanumericAndSpace,
    Numeric_Integer
}

public enum MultiSelectionRequestUIEntryType
{
    Unset,
    OnOff,
    Value,
    OnOffValue,
    SingleSelectionWithIcon,
    TextRegular,
    Color,
    GenericButton,
    Range,
    OnOffRange,
    OnOffText,
    OnOffGenericButton,
    SectionTitleSpecial,
    GroupSetupSpecial
}

public enum MultiSelectionRequestUIIconType
{
    Masked,
    Unmasked
}

public enum MultiSelectionRequestUIInfoType
{
    None,
    Questionmark,
    Eye,
    Verified,
    ColorDot,
    Keyboard,
    /// <summary>
    /// InfoButton is another name for Questionmark (1), not a new value; a switch can't list both
    /// as separate cases.
    /// </summary>
    InfoButton = Questionmark
}

public enum MultiSelectionWindowCloseType
{
    ClosedOK,
    ClosedCancel
}
