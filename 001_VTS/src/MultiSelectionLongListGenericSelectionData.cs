/*
 * Holds the configuration and item list for a long-list selection window. The constructor
 * normalizes its options: a negative item limit becomes a large cap, empty button texts get
 * fallbacks, blank help text becomes null and only positive size axes are kept. The rest of the
 * class is getters for those options and callbacks, plus Add, which skips null and duplicate
 * items. Two static dictionaries keyed by window ID are shared by every instance with the same ID:
 * one counts down how many more times the drag indicator may show, the other remembers where a
 * window was closed. A null ID is replaced with an empty string before either dictionary is used.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class MultiSelectionLongListGenericSelectionData
{
    /// <summary>
    /// Plain holder pairing a full and a relative path with an existence flag, a selection flag and
    /// two slider values.
    /// </summary>
    public class FileInfoEntryHelper
    {
        public string FullPath;
        public string RelativePath;
        public bool Exists;
        public bool Selected;
        public float SliderAValue;
        public float SliderBValue;
    }

    /// <summary>
    /// Remaining drag-indicator shows per window ID; because it is static, the count persists
    /// across instances.
    /// </summary>
    private static Dictionary<string, int> dragIndicatorShowCounter = new Dictionary<string, int>();

    List<MultiSelectionLongListGenericSelectionDataItem> items;

    Action<MultiSelectionLongListGenericSelectionData> beforeCreatingListCallback;
    Action<MultiSelectionLongListGenericSelectionData> openedCallback;
    Action<MultiSelectionLongListGenericSelectionData, MultiSelectionLongListGenericSelectionDataResult> selectionDoneCallback;
    Action<MultiSelectionLongListGenericSelectionData> helpCallback;
    Func<MultiSelectionLongListGenericSelectionData, string> topTextCallback;
    Func<MultiSelectionLongListGenericSelectionData, string> buttonTextCallback;
    Action<MultiSelectionLongListGenericSelectionData, bool> toggleCallback;

    string initToggleText;

    bool initToggleState;

    string ID = string.Empty;

    bool showClickBlockerOnMSW;
    bool useFilterA;
    bool useFilterB;
    bool isDraggable;
    int showDragIndicatorTimes;

    bool hasCloseButtonX;
    bool hasCancelButton;
    bool hasOKButton;

    string helpWindowText;
    string helpWindowURL;

    /// <summary>
    /// -1 here means no limit; the constructor replaces any negative limit with a large cap.
    /// </summary>
    int maxAllowedItems = -1;
    /// <summary>
    /// -1 on an axis means that axis has no size override.
    /// </summary>
    Vector2 sizeOverride = new Vector2(-1, -1);
    bool shouldRememberPosition;
    Vector2? positionOverride;

    string okButtonText;
    string cancelButtonText;

    public MultiSelectionLongListGenericSelectionData(string windowID, bool showCloseButton,
        bool showCancelButton, bool showOkButton,
        string doneButtonTextOverride, string cancelButtonTextOverride,
        string helpText, string helpURL,
        int maxItems, Vector2? windowSizeOverride, Vector2? windowPositionOverride, bool shouldRememberWindowPosition,
        bool windowDraggable, int showDragIndicatorTimesCount,
        bool clickBlockMultiSelectionWindow,
        bool filterByFieldA, bool filterByFieldB,
        string toggleText, bool toggleState,
        Action<MultiSelectionLongListGenericSelectionData, bool> toggleToggledCallback,
        Action<MultiSelectionLongListGenericSelectionData> justBeforeCreatingListCallback,
        Action<MultiSelectionLongListGenericSelectionData> windowOpenedCallback,
        Action<MultiSelectionLongListGenericSelectionData, MultiSelectionLongListGenericSelectionDataResult> doneCallback, 
        Action<MultiSelectionLongListGenericSelectionData> helpClickedCallback,
        Func<MultiSelectionLongListGenericSelectionData, string> buttonTextOverrideCallback,
        Func<MultiSelectionLongListGenericSelectionData, string> textCallback)
    {
        ID = windowID;
        this.hasCloseButtonX = showCloseButton;
        this.hasCancelButton = showCancelButton;
        this.hasOKButton = showOkButton;

        // ClampBetween raises anything below -1 to -1, and the check further down turns a negative
        // limit into 999999999. For example, maxItems -5 becomes -1 and then 999999999, while 0
        // stays 0.
        this.maxAllowedItems = maxItems.ClampBetween(-1, int.MaxValue);

        this.isDraggable = windowDraggable;
        this.showDragIndicatorTimes = showDragIndicatorTimesCount;

        this.showClickBlockerOnMSW = clickBlockMultiSelectionWindow;

        this.useFilterA = filterByFieldA;
        this.useFilterB = filterByFieldB;

        this.openedCallback = windowOpenedCallback;
        this.beforeCreatingListCallback = justBeforeCreatingListCallback;
        this.selectionDoneCallback = doneCallback;
        this.helpCallback = helpClickedCallback;
        this.topTextCallback = textCallback;
        this.buttonTextCallback = buttonTextOverrideCallback;
        this.shouldRememberPosition = shouldRememberWindowPosition;

        this.items = new List<MultiSelectionLongListGenericSelectionDataItem>();

        if(this.maxAllowedItems < 0)
        {
            this.maxAllowedItems = 999999999;
        }

        this.initToggleText = toggleText;
        this.initToggleState = toggleState;
        this.toggleCallback = toggleToggledCallback;

        // A null or empty override falls back to the text from L.GetString with the given key.
        this.okButtonText = doneButtonTextOverride == null || doneButtonTextOverride.IsNullOrEmpty() ? L.GetString("done_b_1") : doneButtonTextOverride;
        this.cancelButtonText = cancelButtonTextOverride == null || cancelButtonTextOverride.IsNullOrEmpty() ? L.GetString("cancel") : cancelButtonTextOverride;
        // Blank or whitespace-only help text and URLs are stored as null, so GetHelpText and
        // GetHelpURL return either null or non-blank text.
        this.helpWindowText = helpText == null || helpText.IsNullOrEmptyOrWhitespace() ? null : helpText;
        this.helpWindowURL = helpURL == null || helpURL.IsNullOrEmptyOrWhitespace() ? null : helpURL;
        this.positionOverride = windowPositionOverride;

        // Each axis is copied only when it is positive and otherwise stays -1. For example, an
        // override of (400, 0) yields (400, -1).
        if (windowSizeOverride != null && windowSizeOverride.HasValue)
        {
            if(windowSizeOverride.Value.x > 0)
            {
                sizeOverride.x = windowSizeOverride.Value.x.ClampBetween(-1, int.MaxValue);
            }
            if (windowSizeOverride.Value.y > 0)
            {
                sizeOverride.y = windowSizeOverride.Value.y.ClampBetween(-1, int.MaxValue);
            }
        }
        else
        {
            this.sizeOverride = new Vector2(-1, -1);
        }
    }

    public bool ShouldShowClickBlockerOnMultiSelectionWindow()
    {
        return this.showClickBlockerOnMSW;
    }

    /// <summary>
    /// Recreates the list if it is null and returns the live list, so changes a caller makes to it
    /// change this object's items.
    /// </summary>
    public List<MultiSelectionLongListGenericSelectionDataItem> GetItems()
    {
        if(this.items == null)
        {
            this.items = new List<MultiSelectionLongListGenericSelectionDataItem>();
        }
        return this.items;
    }

    public Action<MultiSelectionLongListGenericSelectionData> GetOpenedCallback()
    {
        return this.openedCallback;
    }

    public Action<MultiSelectionLongListGenericSelectionData> GetBeforeCreatingListCallback()
    {
        return this.beforeCreatingListCallback;
    }

    public Action<MultiSelectionLongListGenericSelectionData, MultiSelectionLongListGenericSelectionDataResult> GetDoneCallback()
    {
        return this.selectionDoneCallback;
    }

    public Action<MultiSelectionLongListGenericSelectionData> GetHelpCallback()
    {
        return this.helpCallback;
    }

    public Func<MultiSelectionLongListGenericSelectionData, string> GetTextCallback()
    {
        return this.topTextCallback;
    }

    public Func<MultiSelectionLongListGenericSelectionData, string> GetButtonTextCallback()
    {
        return this.buttonTextCallback;
    }

    /// <summary>
    /// Skips null items and items already in the list. The item class does not override Equals, so
    /// "already in" means the same instance. insertAtFront puts the item at index 0. The
    /// maxAllowedItems limit is not checked here.
    /// </summary>
    public void Add(MultiSelectionLongListGenericSelectionDataItem item, bool insertAtFront = false)
    {
        List<MultiSelectionLongListGenericSelectionDataItem> theItems = this.GetItems();
        if (item != null && theItems != null)
        {
            if (!theItems.Contains(item))
            {
                if (insertAtFront)
                {
                    theItems.Insert(0, item);
                }
                else
                {
                    theItems.Add(item);
                }
            }
        }
    }

    public bool UseFilterA()
    {
        return this.useFilterA;
    }

    public bool UseFilterB()
    {
        return this.useFilterB;
    }
    public int GetMaxAllowedItems()
    {
        return this.maxAllowedItems;
    }

    public bool IsDraggable()
    {
        return this.isDraggable; 
    }

    /// <summary>
    /// Returns false without touching the counter when the window is not draggable. The first call
    /// for an ID seeds the count from showDragIndicatorTimes. The method then reports whether the
    /// count is positive and decrements it, even below zero. With 2, successive calls give true,
    /// true, false, false (count 1, 0, -1, -2). A later instance with the same ID reuses the
    /// existing count and ignores its own showDragIndicatorTimes.
    /// </summary>
    public bool CheckAndDecreaseDragIndicator()
    {
        if (!this.IsDraggable())
        {
            return false;
        }

        if (ID == null)
        {
            ID = string.Empty;
        }

        if (!dragIndicatorShowCounter.ContainsKey(ID))
        {
            dragIndicatorShowCounter[ID] = showDragIndicatorTimes;
        }
        bool result = dragIndicatorShowCounter[ID] > 0;
        dragIndicatorShowCounter[ID] = dragIndicatorShowCounter[ID] - 1;
        return result;
    }

    public string GetID()
    {
        return ID;
    }

    public bool HasCloseButtonX()
    {
        return this.hasCloseButtonX;
    }

    public bool HasCancelButton()
    {
        return this.hasCancelButton;
    }

    public bool HasOKButton()
    {
        return this.hasOKButton;
    }

    public string GetHelpText()
    {
        return this.helpWindowText;
    }

    public string GetHelpURL()
    {
        return this.helpWindowURL;
    }

    /// <summary>
    /// A null text is replaced with an empty string and kept, so this getter never returns null.
    /// </summary>
    public string GetOkButtonText()
    {

        if (okButtonText == null)
        {
            okButtonText = string.Empty;
        }

        return okButtonText;
    }

    public string GetCancelButtonText()
    {
        if (cancelButtonText == null)
        {
            cancelButtonText = string.Empty;
        }
        return cancelButtonText;
    }

    public Vector2 GetSizeOverride()
    {
        return sizeOverride;
    }

    /// <summary>
    /// Last closed position per window ID, shared by every instance.
    /// </summary>
    private static Dictionary<string, Vector2> positionsWhenClosed = new Dictionary<string, Vector2>();

    public Action<MultiSelectionLongListGenericSelectionData, bool> GetToggleCallback()
    {
        return this.toggleCallback;
    }

    public string GetInitToggleText()
    {
        return this.initToggleText;
    }

    public bool GetInitToggleState()
    {
        return this.initToggleState;

    }

    /// <summary>
    /// Records the position whether or not shouldRememberPosition is set, replacing any earlier
    /// value for the same ID.
    /// </summary>
    public void WidgetClosedAtPosition(Vector2 closedAtPosition)
    {
        if (ID == null)
        {
            ID = string.Empty;
        }
        positionsWhenClosed[ID] = closedAtPosition;
    }

    /// <summary>
    /// When shouldRememberPosition is set, a position recorded for this ID takes precedence over
    /// the constructor's override. Otherwise the constructor's override is returned, and it may be
    /// null.
    /// </summary>
    public Vector2? GetPositionOverride()
    {

        if (shouldRememberPosition)
        { 
            if (ID == null)
            { 
                ID = string.Empty;
            } 
            if (positionsWhenClosed.TryGetValue(ID, out Vector2 value))
            { 
                return value; 
            }


            return this.positionOverride; 
        }

        return this.positionOverride; 
    }

    /// <summary>
    /// Only replaces the stored state, so the next GetInitToggleState returns it; toggleCallback is
    /// not called.
    /// </summary>
    public void SetNewToggleState(bool newToggleState)
    {
        this.initToggleState = newToggleState;
    }
}
