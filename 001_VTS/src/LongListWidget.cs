using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Lean.Gui;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Text.RegularExpressions;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// Scrolling selection list driving recycled cell views; it owns the data list, selection rules,
/// optional top slider, toggle, filter and save/cancel buttons.
/// </summary>
public class LongListWidget : IVTSWidgetMainScript, IEnhancedScrollerDelegate
{
    /// <summary>
    /// Every widget between load and unload, so the static drag check can query all open lists.
    /// </summary>
    static List<LongListWidget> allLoadedLongListWidgets = new List<LongListWidget>();

    const string LOG_TAG = "[RecycleList]";

    const int SIZE_WIDGET_DEFAULT_PIXELS = 2300;
    const int CELL_HEIGHT = 130;
    const int CELL_HEIGHT_WITH_ONE_SLIDER = 220;
    /// <summary>
    /// Row heights must match the cell prefab layout; two-slider rows need extra height so the
    /// second slider is not clipped by the mask.
    /// </summary>
    const int CELL_HEIGHT_WITH_TWO_SLIDERS = 320;

    #region State / Unity Inspector

    [SerializeField] public TextMeshProUGUI TopText;
    [SerializeField] public EnhancedScroller Scroller;
    [SerializeField] public RectTransform ListMainContentHolderForResizing; // For resizing it, then the EnhancedScroller resizes itself based on this element
    [SerializeField] public RectTransform WidgetMainTransformForResizing; // so we can increase or decrease its size when resizing the list contents
    [SerializeField] public Slider ItemListSlider; // Position control slider when scrolling
    [SerializeField] public ScrollRect ListScrollRect; // Can set horizontal, vertical scrolling enabled here
    [SerializeField] public EnhancedScrollerCellView SimpleCellViewPrefab;
    [SerializeField] public GameObject SaveButton;
    [SerializeField] public LeanToggle GeneralToggle;
    [SerializeField] public TextMeshProUGUI GeneralToggleText;
    [SerializeField] public GameObject CancelButton;
    [SerializeField] public LeanButtonData SaveButtonData;
    [SerializeField] public LeanButtonData CancelButtonData;
    [SerializeField] public GenericSlider ListSlider;
    [SerializeField] public TextMeshProUGUI SliderMinText;
    [SerializeField] public TextMeshProUGUI SliderMaxText;
    [SerializeField] public TextMeshProUGUI SliderHandleText;
    [SerializeField] public SearchBarReuse FilterBar;

    #endregion


    bool allowDeselect;
    bool allowMultiSelect;

    #region Loaded Once (when passing in master list)

    bool initialized = false;

    private Action saveButtonCallback;
    private Action cancelButtonCallback;
    private Action<bool> toggleToggledCallback;
    private Action<List<LongListSimpleTextCell_Data>, LeanButtonData, LeanButtonData> saveCancelButtonInteractableCallback;
    private Action<string> filterFunction;

    bool hasTopSlider;
    bool showValueOnSlider;

    #endregion

    #region Updated Multiple Times (using functions below, called by main script)

    List<LongListSimpleTextCell_Data> allListData = new List<LongListSimpleTextCell_Data>();

    /// <summary>
    /// Set only for the duration of a selection triggered by the top slider, so SelectedCell can
    /// tell slider scrubbing from clicks.
    /// </summary>
    bool cellSelectionFromSlider;
    /// <summary>
    /// Set while the top slider is moved by code to follow a click, so its value-changed handler
    /// does not scroll or reselect, which would loop.
    /// </summary>
    bool sliderMovementFromCellClick;

    #endregion


    #region Set Up Initial Data

    /// <summary>
    /// Must run before any selection or update; it numbers the items, positions the list and sizes
    /// the widget from the top text height.
    /// </summary>
    public void SetInitialData(
        string _newListText,
        string _newSaveButtonTextOverride,
        string _newCancelButtonTextOverride,
        List<LongListSimpleTextCell_Data> _listData,
        Action<string> _filterFunction,
        Action _saveClickedCallback,
        Action _cancelClickedCallback,
        Action<List<LongListSimpleTextCell_Data>, LeanButtonData, LeanButtonData> _saveCancelButtonInteractableCallback,
        Action<bool> _toggleToggledCallback,
        bool _toggleOn,
        string _toggleText,
        bool _allowDeselect,
        bool _allowMultiSelect,
        bool _hasSlider,
        bool _showNumberOnSlider,
        string _sliderMin,
        string _sliderMax
    )
    {
        allowDeselect = _allowDeselect;
        allowMultiSelect = _allowMultiSelect;

        // If we only have 1 item, then we dont show a slider, and we never need to scroll (we'd have nothing to scroll to)
        if (_listData.Count < 2)
        {
            // With fewer than two items the slider range would be zero or negative.
            _hasSlider = false;
            _showNumberOnSlider = false;
        }

        // If the toggle is enabled, we cant also have the cancel button, since that requires a different pause manager state
        if (_toggleToggledCallback != null) { _cancelClickedCallback = null; }

        // Now we can enable the filter bar, if given a filter function
        bool useFilter = _filterFunction != null;
        filterFunction = _filterFunction;
        FilterBar?.Activate(useFilter);

        hasTopSlider = _hasSlider;
        showValueOnSlider = _showNumberOnSlider;

        int indexOfFirstSelected = -1;
        int order = 0;
        int count = _listData.Count;
        foreach (LongListSimpleTextCell_Data dataItem in _listData)
        {
            // OrderInList is later used to map a cell back to its top slider position, so it must
            // match the list index.
            dataItem.OrderInList = order;
            dataItem.TotalListSize = _listData.Count;

            if (dataItem.Selected && indexOfFirstSelected == -1) { indexOfFirstSelected = order; }

            order++;
        }

        // Example: first selected index 2 of 10 gives 1 - 2/10 = 0.8; with nothing selected it is
        // 1.
        float startingPercent = indexOfFirstSelected == -1 ? 1 : 1.0f - indexOfFirstSelected / (float)count; // inverse since the slider moves the other way
        startingPercent = startingPercent.Clamp01();

        // Keep texts intact, with newline in the end if itsemppty
        TopText.text = StringHelper.AddZeroSizeDotAtEnd(_newListText);

        allListData = _listData;

        Scroller.Delegate = this;
        Scroller.lookAheadBefore = 500.0f;
        Scroller.lookAheadAfter = 500.0f;

        // Reload the data so the scroller knows about and positions cells.
        if (hasTopSlider)
        {
            // Set before and after the reload because reloading the scroller can move the position
            // slider.
            ItemListSlider.value = startingPercent;
            Scroller.ReloadData(0f);
            ItemListSlider.value = startingPercent;
        }
        else
        {
            Scroller.ReloadData(0f);
        }

        // In both cases, we want to scroll to the selected cell
        Scroller.JumpToDataIndex(indexOfFirstSelected, 0.38f, 0.0f, true, EnhancedScroller.TweenType.immediate, 0.0f, null, EnhancedScroller.LoopJumpDirectionEnum.Closest, false);

        bool enableToggle = _toggleToggledCallback != null;
        GeneralToggle.enabled = enableToggle;
        GeneralToggle.gameObject.SetActive(enableToggle);
        GeneralToggleText.text = string.Empty;

        if (enableToggle)
        {
            GeneralToggle.SetWithoutNotify(_toggleOn);
            GeneralToggleText.text = _toggleText == null ? string.Empty : _toggleText;
        }

        toggleToggledCallback = _toggleToggledCallback;

        string saveButtonText = _newSaveButtonTextOverride == null || _newSaveButtonTextOverride.IsNullOrEmptyOrWhitespace() ? removeBoldTags(L.GetString("ok_b_1")) : _newSaveButtonTextOverride;
        string cancelButtonText = _newCancelButtonTextOverride == null || _newCancelButtonTextOverride.IsNullOrEmptyOrWhitespace() ? removeBoldTags(L.GetString("cancel")) : _newCancelButtonTextOverride;

        SaveButton.GetComponentInChildren<TextMeshProUGUI>().text = saveButtonText;
        CancelButton.GetComponentInChildren<TextMeshProUGUI>().text = cancelButtonText;

        bool showSaveButton = _saveClickedCallback != null;
        bool showCancelButton = _cancelClickedCallback != null;
        bool showBottomBar = showSaveButton || showCancelButton;

        SaveButton.SetActive(showSaveButton);
        CancelButton.SetActive(showCancelButton);
        saveButtonCallback = _saveClickedCallback;
        cancelButtonCallback = _cancelClickedCallback;

        if (hasTopSlider)
        {
            // Bottom controls move up 100 units when the top slider is shown; calling this setup
            // twice on one widget would shift them twice.
            SaveButton.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 100);
            CancelButton.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 100);
            GeneralToggle.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 100);
        }

        // Now we know how many lines of top text we have. We need a bigger list if we have more lines
        // (Since the scroller size is constant, we must adjust the list contents area)
        TopText.ForceMeshUpdate(true);
        // Example: top text rendering 240 high with buttons and a top slider gives 240 + 100 + 90
        // + 100 = 530 as the top inset.
        int desiredListSize = ((int)TopText.renderedHeight) + 100; // +100 is so there's a bit more space in the top
        if (showBottomBar) { desiredListSize += 90; }

        // Since the slider is above the list, we have to increase the entire list size by that amount so that all items can be seen
        if (hasTopSlider) { desiredListSize += 100; }

        RectTransformExtensions.SetTop(ListMainContentHolderForResizing, desiredListSize);

        float newWidgetHeight = WidgetMainTransformForResizing.sizeDelta.y;
        // The list contents shrink by however much the widget is below its default 2300 height, so
        // a smaller widget still fits its list.
        float sizeDifference = SIZE_WIDGET_DEFAULT_PIXELS - newWidgetHeight;
        float newListContentsHeight = ListMainContentHolderForResizing.sizeDelta.y - sizeDifference;
        ListMainContentHolderForResizing.sizeDelta = new Vector2(ListMainContentHolderForResizing.sizeDelta.x, newListContentsHeight);

        bool listExtendsOffScreen = Scroller.NeedsScrollbar();

        // If the list fits, jump to the start and shrink the widget to remove the empty space after the last item
        if (!listExtendsOffScreen)
        {
            Scroller.JumpToDataIndex(0, 0.38f, 0.0f, true, EnhancedScroller.TweenType.immediate, 0.0f, null, EnhancedScroller.LoopJumpDirectionEnum.Closest, false);
            float cellSpaceBeyond = Scroller.GetSpaceAfterLastItem();
            Vector2 v = ListMainContentHolderForResizing.sizeDelta;
            Vector2 w = WidgetMainTransformForResizing.sizeDelta;
            // Trims the empty space after the last row but leaves 100 units of it; example: 350
            // units of empty space removes 250 from both heights.
            v.y -= (cellSpaceBeyond - 100.0f).ClampBetween(0, 100000);
            w.y -= (cellSpaceBeyond - 100.0f).ClampBetween(0, 100000);
            ListMainContentHolderForResizing.sizeDelta = v;
            WidgetMainTransformForResizing.sizeDelta = w;
        }

        ListScrollRect.horizontal = false;
        ListScrollRect.vertical = listExtendsOffScreen;

        // If we have no top slider, hide it
        if (!_hasSlider)
        {
            ListSlider.gameObject.SetActive(false);
        }


        // The top slider ranges over all items
        ListSlider.SliderRange = count - 1;
        ListSlider.Initialize("longlist_slider", "longlist_slider", false, false);
        ListSlider.enabled = _hasSlider;
        if (_hasSlider)
        {
            // The top slider runs opposite to the list; example: 10 items with index 2 selected
            // gives slider value 7.
            int sliderValue = indexOfFirstSelected == -1 ? -1 : count - 1 - indexOfFirstSelected; // Since for the top slider, high numbers are on the left, so we must switch those around too

            // Deferred to the end of the frame because the slider components are not ready to take
            // a value yet.
            StartCoroutine(initializeSliderValue_Top(sliderValue));
        }
        else if (listExtendsOffScreen)
        {
            int valueToSetInitially = indexOfFirstSelected == -1 ? 0 : indexOfFirstSelected; // If nothing is selected, we scroll to the top

            StartCoroutine(scrollTo_Side(valueToSetInitially));
        }


        SliderMinText.text = _sliderMin == null || _sliderMin.IsNullOrEmptyOrWhitespace() ? string.Empty : _sliderMin;
        SliderMaxText.text = _sliderMax == null || _sliderMax.IsNullOrEmptyOrWhitespace() ? string.Empty : _sliderMax;

        // When the value change callback fires, it sets whatever data.TextToShowOnSlider returns as the text on the slider handle
        if (_showNumberOnSlider == false)
        {
            SliderHandleText.text = string.Empty;
            SliderHandleText.gameObject.SetActive(false);
        }


        if (_saveCancelButtonInteractableCallback == null)
        {
            saveCancelButtonInteractableCallback = null;
            SaveButtonData.SetButtonActive(true);
            CancelButtonData.SetButtonActive(true);
        }
        else
        {
            saveCancelButtonInteractableCallback = _saveCancelButtonInteractableCallback;
            // Called once here so the buttons' state matches the initial selection before any
            // click.
            saveCancelButtonInteractableCallback(allListData, SaveButtonData, CancelButtonData);
        }

        initialized = true;
    }

    public void SetTopText(string _newListText)
    {
        // Keep texts intact, with newline in the end if its empty
        TopText.text = StringHelper.AddZeroSizeDotAtEnd(_newListText);
    }

    /// <summary> Waits until everything is set up, and then initializes list slider position </summary>
    private IEnumerator initializeSliderValue_Top(int valueToSetInitially)
    {
        // Wait one frame so all the slider components have time to load in, so we get clean data
        yield return new WaitForEndOfFrame();
        if (hasTopSlider)
        {
            if (valueToSetInitially >= 0) { ListSlider.SetValueManual(valueToSetInitially); }
            else
            {
                // Flagged so setting the slider to the far end does not select the last item when
                // nothing was selected.
                sliderMovementFromCellClick = true;
                int maxValue = allListData.Count - 1;
                ListSlider.SetValueManual(maxValue);
                sliderMovementFromCellClick = false;
            }

        }

        // Called again after the deferred positioning, since moving the slider can change the
        // selection.
        saveCancelButtonInteractableCallback?.Invoke(allListData, SaveButtonData, CancelButtonData);
    }

    /// <summary> Waits until everything is set up, and then initializes list slider position. We jump on each of 3 frames, because the Scroller may not be ready for the first frames </summary>
    private IEnumerator scrollTo_Side(int valueToSetInitially)
    {
        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForEndOfFrame();
            Scroller.JumpToDataIndex(valueToSetInitially, 0.38f, 0.0f, true, EnhancedScroller.TweenType.immediate, 0.0f, null, EnhancedScroller.LoopJumpDirectionEnum.Closest, false);
        }

        saveCancelButtonInteractableCallback?.Invoke(allListData, SaveButtonData, CancelButtonData);
    }

    #endregion


    #region Functions Called by User Interaction

    /// <summary> Called when the slider above the list item changes value, called from the inspector </summary>
    public void TopSliderValueChanged(string sliderName, int paramRawValue, float paramPercent)
    {
        // List is in opposite order of the possible values in the slider
        int cellIndex = allListData.Count - 1 - paramRawValue;

        LongListSimpleTextCell_Data dataItem = allListData[cellIndex];
        if (showValueOnSlider)
        {
            string textToShowOnSlider = dataItem.TextToShowOnSlider == null ? string.Empty : dataItem.TextToShowOnSlider(dataItem);
            SliderHandleText.text = textToShowOnSlider == null ? string.Empty : textToShowOnSlider; // We do not know where the handle is, so setting text is the only way to update this correctly
        }

        // Stop the event loop if the slider was moved by a cell click
        if (sliderMovementFromCellClick) { return; }

        // Scroll to make the item visible, in case it went off screen
        Scroller.JumpToDataIndex(cellIndex, 0.38f, 0.0f, true, EnhancedScroller.TweenType.immediate, 0.0f, null, EnhancedScroller.LoopJumpDirectionEnum.Closest, false);

        // If we are highlighting items while can select many, we dont want to select items that we are currently scrolling over
        if (allowMultiSelect)
        {
            // While dragging in multi-select mode an already highlighted item is left alone, so
            // scrubbing only moves the highlight without selecting.
            if (dataItem.Highlighted && ListSlider.IsBeingDragged()) { return; }
        }
        else
        {
            // Don't focus-click the cell if it's marked as selected, and we are using a slider (we are dragging)
            if (dataItem.Selected && ListSlider.IsBeingDragged()) { return; }
        }

        // The flag is reset in finally so a throwing callback cannot leave later clicks treated as
        // slider selections.
        try
        {
            cellSelectionFromSlider = true;
            SelectedCell(dataItem);
        }
        finally
        {
            cellSelectionFromSlider = false;
        }
    }

    /// <summary> This is the function we call back to the MAIN SCRIPT (when any cell is selected), so it's our main/only cell processing function. </summary>
    public void SelectedCell(LongListSimpleTextCell_Data selectedCell)
    {
        // We must call initialize cells first, then we can set cells and know the tell the enhanced scroller to update cell contents
        if (initialized == false)
        {
            Debug.LogError(LOG_TAG + " Tried to set selected cell of uninitialized list widget.");
            return;
        }

        if (selectedCell == null)
        {
            Debug.LogError(LOG_TAG + " Tried to select NULL cell in initialized list widget.");
            return;
        }


        // If we are clicking, and not using the functionality to select with slider, and we can deselect cells, we check if we are trying to deselect the cell that is currently selected
        bool allowSelection = allowDeselect && !cellSelectionFromSlider ? !selectedCell.Selected : true;


        // Then we go through all cells in all cases, to deselect all
        if (allowMultiSelect == false)
        {
            foreach (LongListSimpleTextCell_Data item in allListData)
            {
                item.Selected = false;
            }

            // And now, if allowed, we select the currently selected cell
            if (allowSelection)
            {
                selectedCell.Selected = true;
            }
        }
        else // Check if we are selecting cells or highlighting cells
        {
            // If we are multi-selecting, then we want to ignore colors and click triggers, and just highlight the cells scrolling past
            if (cellSelectionFromSlider)
            {
                // Only one item is highlighted at a time; the slider moves the highlight across
                // items without changing their selection.
                foreach (LongListSimpleTextCell_Data item in allListData)
                {
                    item.Highlighted = false;
                }

                selectedCell.Highlighted = true;
            }
            else
            {
                // If we cant use the slider method, we must just focus-click the cell, which selects it, without deselecting the other cells (if multiselect is allowed)                
                selectedCell.Selected = allowSelection;
            }
        }


        // On the other hand, if this cell selection did NOT come from the slider (we were clicking) AND we have a slider
        if (hasTopSlider && !cellSelectionFromSlider && !allowMultiSelect)
        {
            // Then we must move the slider behind the scenes, flagged so that we dont scroll the list to that item (it's already showing, the user is clicking on it)
            int sliderPosition = allListData.Count - 1 - selectedCell.OrderInList;
            sliderMovementFromCellClick = true;
            ListSlider.SetValueManual(sliderPosition);
            sliderMovementFromCellClick = false;
        }

        // Tell the enhanced scroller to update the cell views
        Scroller.RefreshActiveCellViews();

        // True only while the slider scrubs a multi-select list, so the info bar is not shown for
        // every item passed over.
        bool highlightingDuringSliderMovement = cellSelectionFromSlider && allowMultiSelect && selectedCell.Highlighted;

        if (highlightingDuringSliderMovement == false && selectedCell.TextToShowOnInfoBar != null)
        {
            // If the info bar function returns NULL or an empty string, it means the info bar should IGNORE the string (not even attempt to show it)
            string infoBarText = selectedCell.TextToShowOnInfoBar(selectedCell);

            // If null or empty, then it means do NOT add it - so we ignore that line
            // (Not useful to show a big filled box with no text, thats what the function might return NULL to stop)
            if (infoBarText != null && infoBarText.IsNotNullOrEmpty())
            {
                InfoBar.GetInstance().ShowOnBar(infoBarText, 2.1f);
            }
        }

        if (showValueOnSlider && allowMultiSelect == false)
        {
            string textToShowOnSlider = selectedCell.TextToShowOnSlider == null ? string.Empty : selectedCell.TextToShowOnSlider(selectedCell);
            SliderHandleText.text = textToShowOnSlider == null ? string.Empty : textToShowOnSlider; // We do not know where the handle is, so setting text is the only way to update this correctly
        }

        if (selectedCell != null && selectedCell.ItemClickedEvent != null)
        {
            selectedCell.ItemClickedEvent(selectedCell, highlightingDuringSliderMovement, allListData);
        }

        Scroller.RefreshActiveCellViews();

        saveCancelButtonInteractableCallback?.Invoke(allListData, SaveButtonData, CancelButtonData);
    }

    public void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        if (PlatformHelper.IsDesktop)
        {
            // Only on desktop; keeps the position slider in step with the scroll position.
            ItemListSlider.normalizedValue = newScrollRectPos.y;
        }
    }

    /// <summary> True if this widget's top slider or any visible cell slider is currently being dragged </summary>
    private bool isDraggingSlider()
    {
        if (hasTopSlider && ListSlider.IsBeingDragged()) { return true; }
        // Only visible cell views exist, so only those can have a slider being dragged.
        for (int i = Scroller.StartCellViewIndex; i <= Scroller.EndCellViewIndex; i++)
        {
            if (Scroller.GetCellViewAtDataIndex(i) is LongListSimpleTextCell_View cell && cell.IsSliderBeingDragged())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary> Static helper used when checking if we should stop updating something when a slider is being dragged </summary>
    public static bool AnySliderDraggedInAnyLongListWidget()
    {
        // If no widgets are loaded, nothing can be dragged
        if (allLoadedLongListWidgets.Count == 0) { return false; }

        // True if any loaded widget has a top slider or visible cell slider in a drag.
        return allLoadedLongListWidgets.Where(widget => widget.isDraggingSlider()).Any();
    }

    /// <summary> Called when the save button is released </summary>
    public void SaveClicked()
    {
        saveButtonCallback?.Invoke();
    }

    public void CancelClicked()
    {
        cancelButtonCallback?.Invoke();
    }

    public void ToggleToggled(bool newToggleState)
    {
        toggleToggledCallback?.Invoke(newToggleState);
    }

    #endregion


    #region External Widget Interfacing Functions

    public override void WidgetLoadStarted(VTSWidgetStartOptions startOptions)
    {
        allLoadedLongListWidgets.AddIfNotContainedAndNotNull(this);

        Debug.Log(LOG_TAG + " Loaded LongListWidget. Loaded: " + allLoadedLongListWidgets.Count + ".");
    }

    public override void WidgetUnloadStarted()
    {
        // Removal happens here, so a widget leaves the static list before it fades out and is
        // deleted.
        allLoadedLongListWidgets.RemoveIfContained(this);

        Debug.Log(LOG_TAG + " Unloaded LongListWidget. Loaded: " + allLoadedLongListWidgets.Count + ".");
    }

    public override void WidgetFadedOutWillDeleteWidgetNow()
    {
        // We dont unregister the widget here, it was unregistered in widgetUnloadStarted already
    }

    /// <summary> Function needed by EnhancedScroller 3rd party control. Returns number of cells </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return allListData.Count;
    }

    /// <summary> Function needed by EnhancedScroller 3rd party control. Returns cell size. Sized based on how many sliders the cell has: two sliders need more height so the second slider is not clipped by the list's ScrollRect mask. </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // dataIndex must be valid for the current allListData; the scroller asks for sizes after
        // each reload.
        int sliderCount = allListData[dataIndex].SliderCount;

        if (sliderCount >= 2) { return CELL_HEIGHT_WITH_TWO_SLIDERS; }
        if (sliderCount == 1) { return CELL_HEIGHT_WITH_ONE_SLIDER; }
        return CELL_HEIGHT;
    }

    /// <summary> Function needed by EnhancedScroller 3rd party control.
    ///           We just create the object of type "LongListSimpleTextCell_View", and move it from one cell to the next (a lot more efficient than creating a new one each time).           
    ///           Called every time a new cell is shown in the scroller.
    ///           (Will only create cells for the start to end indexes that @GetNumberOfCells() returns) </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // Reuses a recycled view when one is free; SetData rewrites all its content for this row.
        LongListSimpleTextCell_View cell_View = scroller.GetCellView(SimpleCellViewPrefab) as LongListSimpleTextCell_View;
        LongListSimpleTextCell_Data data = allListData[dataIndex];

        cell_View.SetData(data, this);

        return cell_View;
    }

    /// <summary> Should be called when the list items that we have get updated, 
    ///           but we are NOT generating a new list
    ///           (the data/order of the items is changed) </summary>
    public void UpdateActiveData(List<LongListSimpleTextCell_Data> newListData)
    {
        if (initialized == false)
        {
            Debug.LogError(LOG_TAG + " Tried to update active data of uninitialized list widget.");
        }

        if (newListData == null) { newListData = new List<LongListSimpleTextCell_Data>(); } // Callers can pass null, treat it as an empty list

        // Replaces the list without renumbering OrderInList, so callers must keep those values
        // matching the new order for top slider sync.
        allListData = newListData;
        UpdateViews();
    }

    public void UpdateViews()
    {
        // A full reload so row count and heights follow the new data; the scroll bar is enabled
        // only if rows no longer fit.
        Scroller.ReloadData(0f);

        bool listExtendsOffScreen = Scroller.NeedsScrollbar();
        ListScrollRect.horizontal = false;
        ListScrollRect.vertical = listExtendsOffScreen;
    }

    public void UpdateTopText(string newTopText)
    {
        if (newTopText == null) { newTopText = string.Empty; }

        TopText.text = StringHelper.AddZeroSizeDotAtEnd(newTopText);
    }


    public SearchBarReuse GetSearchBar()
    {
        return FilterBar;
    }

    public void FilterChanged(string newFilter)
    {
        // Both null and empty filters reach the filter function as an empty string.
        if (newFilter == null || newFilter.IsNullOrEmpty())
        {
            filterFunction?.Invoke(string.Empty);
        }
        else
        {
            filterFunction?.Invoke(newFilter);
        }
    }

    #endregion


    private static string removeBoldTags(string inputWithBoldTags)
    {
        inputWithBoldTags = inputWithBoldTags == null ? string.Empty : inputWithBoldTags.Trim();
        // Removes opening and closing b tags in any case, such as "<B>OK</b>" becoming "OK".
        return Regex.Replace(inputWithBoldTags, "</?b>", "", RegexOptions.IgnoreCase);
    }
}
