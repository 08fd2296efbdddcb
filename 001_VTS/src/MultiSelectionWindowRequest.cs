using System;
using System.Collections.Generic;
using UnityEngine;

/*Multi Selection windows are very powerful. It allows you to create a window that displays any string lists you want.*/
public class MultiSelectionWindowRequest {
    /// <summary>
    /// Value for AllowedItems meaning the number of active items is unlimited.
    /// </summary>
    public const int INFINITE_ITEMS_ACTIVE_ALLOWED = -1;

    public string ExplanationString;

    public bool ShowHelp;

    public bool HideMainWindow; //make this true if you are just displaying an animating indicator of some kind, that will be closed by the requester, i.e. a decision animation. This option also hides the submit button, and the X - the user can't do anything but wait.
    public bool ShowColorButton;
    public bool ColorSelectorOnSide;

    //You can set an override that will be show higher priority than HelpURL
    public string HelpString;
    public string HelpURL;

    public MultiSelectionRequestSortMode ReSortMode;

    /*the selector can be made so you simply have to double-click a button to complete your interaction - otherwise, you have to hit enter to submit.*/
    public bool DoubleClickTriggersSubmit;
    public bool ShowFreezeModelButton;

    /// <summary>
    /// int.MinValue marks AllowedItems as unset; IsValid rejects a request until the caller assigns
    /// it.
    /// </summary>
    public int AllowedItems = int.MinValue;

    public bool ShowOnLeft;

    public bool ShowAreYouSureOnSubmit;
    public string AreYouSureOnSubmitText = string.Empty;

    /*The main window defaults to 50%. Due to the weird way I'm anchoring, there's no easy way to set the main window to different heights. If you want other sizes, set the main window percentage here.*/
    public int SetMainWindowHeightPercent = -1;

    public bool HideCancelButton = false;

    /*Provides an optional bottom graph that will show values as long as the callback called by the submit button keeps calling "Plot" every frame it's active.*/
    public bool ShowAnimationGraph = false;

    public bool DeactivateSecondaryBackground;

    /// <summary>
    /// These functions take a string and two ints, and returning false blocks the corresponding
    /// action.
    /// </summary>
    public Func<string, int, int, bool> OkCheckFunction;
    public Func<string, int, int, bool> CancelCheckFunction;

    //Int1 is selected ids, int 2 is active ids.
    public Func<string, int, int, bool> AskBeforSubmitFunction;

    public Func<string> OkButtonBlockedTooltip;

    public bool HasTextInput;
    public string DefaultTextFieldText;
    public string BehindTextFieldText;

    public string OkButtonTextOverride;
    public string CancelButtonTextOverride;

    public string FullWindowExplanationText;

    public bool HideFilterField;
    public bool ShowBird;

    public bool ShowTopButton;
    public string TopButtonText;
    public bool TopButtonHasCancel;

    public bool HasTopOnOffIndicator;
    public Func<float> TopOnOffIndicatorCallback;

    public Color InitialColor = Color.white;
    public Color CurrentColor = Color.white;

    public Tuple<Texture2D, bool, bool> IconTextureAboveList = new Tuple<Texture2D, bool, bool>(null, false, false);

    public Action MainTopButtonClickedCallback;

    public Action DeleteButtonCallback;
    public bool DeleteButtonUseCleanIcon;

    public Action<MultiSelectionWindowCloseType> WindowClosedCallback;

    public MultiSelectionWindowFillBarConfig ProgressBarA;
    public MultiSelectionWindowFillBarConfig ProgressBarB;

    public object GenericPerRequestData;

    public List<MultiSelectionItemData> DataList;

    public bool DragList_Show;
    public bool DragList_ShowOrder;

    public bool DragList_AllowAddingItems = true;
    public bool DragList_AllowTextChange = true;
    public bool DragList_AllowDelete = true;
    public bool DragList_AllowColorChange = true;

    public bool DragList_BlockScrolling;
    public Texture2D DragList_AddDragItemTexture;

    public Texture2D DragList_ItemIconTexture;
    public bool DragList_ShowDragIcon;

    public Action<List<DragListEntry>> DragList_Callback_ListOrdersUpdated;

    /// <summary>
    /// Defaults accept every text, never ask before deleting, and supply a general localized prompt
    /// text.
    /// </summary>
    public Func<DragListEntry, bool> DragList_TextCheckFunction = v => true;
    public Func<DragListEntry, bool> DragList_AskBeforeDeleteCheckFunction = v => false;
    public Func<DragListEntry, string> DragList_AskBeforeDeleteStringFunction = v => L.GetString("ask_item_delete_general_s");

    public string DragList_DefaultTextForNewItems = string.Empty;
    public string DragList_DefaultInfoForNewItems = string.Empty;
    public Color DragList_DefaultColorForNewItems = Color.white;

    /*if you click "done" on the bottom bar, what happens.*/
    public bool DragList_Bottom_Show;
    public string DragList_Bottom_Text;
    public Action DragList_Bottom_DoneButtonCallback;

    private bool disposed;

    private Dictionary<GenericRequestEventID, MultiSelectionItemData> itemDictionary;

    private GenericRequestEventID ID;

    public MultiSelectionWindowRequest() {
        // Construction resets the shared drag-list entry state, so creating a second request
        // clears whatever the first one put there.
        DragListEntryData.Reset();

        ID = new GenericRequestEventID();
    }

    /*Allows for quick error checking - make sure all text, etc is non-null.*/
    public bool IsValid() {
        if (disposed) {
            return false;
        }

        if (ExplanationString == null) {
            ExplanationString = string.Empty;
        }

        if (DataList == null) {
            DataList = new List<MultiSelectionItemData>();
        }

        if (AllowedItems == int.MinValue) {
            return false;
        }

        return true;
    }

    public MultiSelectionItemData AddNewItemWithIDFromBuilder() {
        if (disposed) {
            return null;
        }

        // Every item gets a fresh ID and is entered in both the list and the lookup, so TryGetData
        // can find it; items added to DataList directly cannot be looked up.
        MultiSelectionItemData item = new MultiSelectionItemData();

        GenericRequestEventID newRequestEventID = new GenericRequestEventID();

        item.ID = newRequestEventID;

        if (DataList == null) {
            DataList = new List<MultiSelectionItemData>();
        }

        if (itemDictionary == null) {
            itemDictionary = new Dictionary<GenericRequestEventID, MultiSelectionItemData>();
        }

        DataList.Add(item);
        itemDictionary.Add(newRequestEventID, item);

        return item;
    }

    //Note: this sorts once and only once. If you add new elements after this point they won't get sorted in this way.
    public void PresortAlphabetically(bool useSecondLine = false) {
        // Uses culture-sensitive String.Compare; null lines sort before all others.
        DataList.Sort((x, y) =>
                String.Compare(useSecondLine ? x.SecondLine : x.FirstLine, useSecondLine ? y.SecondLine : y.FirstLine));
    }

    public GenericRequestEventID GetID() {
        return ID;
    }

    public bool TryGetData(GenericRequestEventID id, out MultiSelectionItemData data) {
        if (disposed) {
            data = null;
            return false;
        }

        // The request's own ID counts as found but yields null data, so callers must check data as
        // well as the return value.
        if (ID.Equals(id)) {
            data = null;
            return true;
        }

        if (itemDictionary != null) {
            return itemDictionary.TryGetValue(id, out data);
        }

        data = null;
        return false;
    }

    /// <summary>
    /// Calling this again does nothing; after the first call IsValid, TryGetData and
    /// AddNewItemWithIDFromBuilder refuse to work.
    /// </summary>
    public void Dispose() {
        if (disposed == false) {
            disposed = true;

            itemDictionary?.Clear();
            DataList?.Clear();
            DragListEntryData.Reset();
        }
    }
}
