/*
 * Drives a reorderable list window. InitializeDragList fills it from DragListEntryData.Entries
 * when it receives a request, and RequestDone closes it, hiding it and destroying the rows two
 * seconds later unless a new request cancels that. The row count lives in static fields and sets
 * target sizes that Update eases toward each frame. The background grows and the add button moves
 * down until sixteen rows, after which the size stays fixed and a slider appears. Add, delete,
 * grab and drop events all end in updateListPositions, which renumbers rows by on-screen height,
 * re-sorts the shared data, then notifies MultiSelect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;

/// <summary>
/// Other code reaches this instance through SingletonMonoBehaviour&lt;DragList&gt;.Instance(), as
/// DragListEntry does when a row is deleted. Its drag and sizing state is held in static fields.
/// </summary>
public class DragList : SingletonMonoBehaviour<DragList>
{
    /// <summary>
    /// Sizes are in UI units. For n rows up to sixteen, height is 107 + max(n,2)*155 and the add
    /// button sits at -300 - max(n,2)*155. At n = 16 these give exactly 2587 and -2780, so the
    /// fixed values used above sixteen continue the curve without a jump.
    /// </summary>
    private const int MIN_SIZE_ITEMS = 2;
    private const int NUM_ITEMS_UNTIL_LIST_GROW_STOP = 16;
    private const int LIST_BASE_SIZE = 107;
    private const int PER_ITEM_SIZE = 155;
    private const int ADD_BUTTON_BASE = -300;
    private const int FINAL_LIST_HEIGHT = 2587;
    private const int FINAL_ADD_BUTTON_POS = -2780;

    #region Variables

    [Header("References")]
    public ReorderableList ReorderList;
    public Texture DefaultAddButtonTexture;
    public DragListEntry EntryTemplate;
    public RectTransform ListContentHolderTransform;
    public Slider ListSlider;
    public ScrollRect ListRect;
    public RectTransform ListBackground;
    public GameObject AddItemButton;
    public RectTransform AddItemButtonRectTransform;
    public Button AddItemButtonScript;
    public CanvasGroup AddItemButtonCanvasGroup;
    public Animator NoItemEntryAnimator;
    public Animator SliderAnimator;
    public RawImage AddDragItemImage;
    public MultiSelectionWindow MultiSelect;
    public GameObject BottomWindowMainObject;
    public TextMeshProUGUI BottomWindowText;
    public RectTransform DragListBottomWindowMainContentHolderForResizing;

    /// <summary>
    /// Mirrors dragItems.Count after each build, renumber or clear so it shows in the Inspector; no
    /// logic here reads it.
    /// </summary>
    [SerializeField]
    private int dragEntryCount;

    /// <summary>
    /// Set by ItemGrabbed and cleared by ItemDropped or RequestDone; it holds the row currently
    /// held so that scrolling can re-send that row's drag event.
    /// </summary>
    private ReorderableList.ReorderableListEventStruct? draggingItem;
    private MultiSelectionWindowRequest request;

    /// <summary>
    /// These statics outlive any single opening of the list. on gates both the Update animation and
    /// IsDragging. The velocity fields must persist across frames because SmoothDamp updates them
    /// by reference.
    /// </summary>
    private static bool isDraggingItem = false;
    private static bool isDraggingScrollRect = false;
    private static bool isDraggingSlider = false;
    /// <summary>
    /// Rows created for the current request, re-sorted by order after each renumber. itemCount can
    /// briefly differ from this list's Count after a delete, because the count drops at once and
    /// the row is removed two frames later.
    /// </summary>
    private static List<DragListEntry> dragItems = new List<DragListEntry>();
    private static int itemCount = 0;
    private static float targetHeight = 0;
    private static float targetButtonPos = 0;
    private static float heightVelocity = 0;
    private static float buttonVelocity = 0;
    private static bool on = false;

    #endregion

    #region Unity functions

    private void Awake()
    {
        InitializeSingleton();
    }

    private void Start()
    {
        // Moves the template out of ListContentHolderTransform and hides it, so it is never
        // collected by GetComponentsInChildren when rows are renumbered. Clones made from it are
        // still parented to the content holder.
        EntryTemplate.transform.SetParent(EntryTemplate.transform.parent.parent, false);
        EntryTemplate.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!on)
        {
            return;
        }

        // Eases the background height toward targetHeight over about 0.07 s and the add button
        // toward targetButtonPos over about 0.1 s; both targets change whenever the row count
        // changes.
        float actualHeight = Mathf.SmoothDamp(ListBackground.sizeDelta.y, targetHeight, ref heightVelocity, 0.07f);
        ListBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, actualHeight);

        Vector2 pos = AddItemButtonRectTransform.anchoredPosition;
        pos.y = Mathf.SmoothDamp(pos.y, targetButtonPos, ref buttonVelocity, 0.1f);
        AddItemButtonRectTransform.anchoredPosition = pos;
    }

    #endregion

    #region Button Functions

    public void InitializeDragList(MultiSelectionWindowRequest currentRequest)
    {
        // Cancels the delayed clear from a previous RequestDone, so it cannot destroy the rows
        // about to be built, along with any pending add-button reactivation.
        CancelInvoke("clearListNow");
        CancelInvoke("reactivateAddButton");

        // Failsafe
        clearListNow();

        ReorderList.AllowMovingBetweenLists = false;
        request = currentRequest;
        AddDragItemImage.texture = request.DragList_AddDragItemTexture == null ? DefaultAddButtonTexture : request.DragList_AddDragItemTexture;
        AddDragItemImage.gameObject.SetActive(currentRequest.DragList_AllowAddingItems);
        SliderAnimator.SetBool("SliderVisible", false);

        BottomWindowMainObject.SetActive(currentRequest.DragList_Bottom_Show);
        BottomWindowText.text = StringHelper.AddZeroSizeDotAtEnd(currentRequest.DragList_Bottom_Text ?? string.Empty);

        // When the request hides the list, the object is deactivated and no rows are built, so
        // itemCount stays 0 after the failsafe clear.
        on = currentRequest.DragList_Show;

        if (!on)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        // Call this to determine the height of the text
        BottomWindowText.ForceMeshUpdate();
        // ForceMeshUpdate above makes renderedHeight reflect the new text. The holder is then set
        // to that height plus one row height, so 60 units of text give 215.
        int bottomWindowTextHeight = (int)BottomWindowText.renderedHeight + PER_ITEM_SIZE;
        DragListBottomWindowMainContentHolderForResizing.sizeDelta = new Vector2(DragListBottomWindowMainContentHolderForResizing.sizeDelta.x, bottomWindowTextHeight);

        // With scrolling blocked, the slider is hidden and the scroll rect neither receives
        // raycasts nor reacts to the wheel.
        bool showSlider = !request.DragList_BlockScrolling;
        ListSlider.gameObject.SetActive(showSlider);
        ListRect.gameObject.GetComponent<Image>().raycastTarget = showSlider;
        ListRect.scrollSensitivity = showSlider ? 45 : 0;

        // Builds one row per existing data record, in the order Entries is sorted; each row shows
        // its stored ItemOrder as its number.
        foreach (DragListEntryData dragItem in DragListEntryData.Entries)
        {
            GameObject dragEntry = Instantiate(EntryTemplate.gameObject, ListContentHolderTransform);
            dragEntry.SetActive(true);
            DragListEntry dragListEntry = dragEntry.GetComponent<DragListEntry>();
            dragListEntry.Initialize(dragItem, dragItem.ItemOrder,
                dragItem.ItemName, dragItem.ItemInfoText, dragItem.ItemColor,
                request.DragList_ItemIconTexture, request.DragList_ShowOrder, request.DragList_AllowTextChange,
                request.DragList_AllowDelete, request.DragList_AllowColorChange, request.DragList_ShowDragIcon,
                request.DragList_TextCheckFunction, request.DragList_AskBeforeDeleteCheckFunction, request.DragList_AskBeforeDeleteStringFunction);
            dragItems.Add(dragListEntry);
            itemCount++;
        }

        // Uses the same sizing rule as createNewItemFromDefaults and ItemDeleted. Five rows give
        // height 107 + 5*155 = 882 and a button position of -300 - 775 = -1075, while zero or one
        // row still reserve space for two (417 and -610).
        if (itemCount > NUM_ITEMS_UNTIL_LIST_GROW_STOP)
        {
            targetHeight = FINAL_LIST_HEIGHT;
            targetButtonPos = FINAL_ADD_BUTTON_POS;
            SliderAnimator.SetBool("SliderVisible", true);
        }
        else
        {
            int multSize = itemCount > MIN_SIZE_ITEMS ? itemCount : MIN_SIZE_ITEMS;
            targetHeight = LIST_BASE_SIZE + (multSize * PER_ITEM_SIZE);
            targetButtonPos = ADD_BUTTON_BASE - (multSize * PER_ITEM_SIZE);
            SliderAnimator.SetBool("SliderVisible", false);
        }

        NoItemEntryAnimator.SetBool("NoItemVisible", itemCount == 0);

        AddItemButtonCanvasGroup.alpha = 1;
        AddItemButtonScript.enabled = request.DragList_AllowAddingItems;

        StartCoroutine(waitOneFrameThenScrollUp());
        dragEntryCount = dragItems.Count;
    }

    private IEnumerator waitOneFrameThenScrollUp()
    {
        // Waits for three ends of frame so the new rows and sizes are laid out before the scroll
        // position is set; a normalized value of 1 is the top of a vertical scroll view.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ListSlider.normalizedValue = 1;
        ListRect.normalizedPosition = new Vector2(ListRect.normalizedPosition.x, 1);
    }

    public void AddItemButtonClicked()
    {
        // Also ignores a click that arrives before any request has been received.
        if (request == null || !request.DragList_AllowAddingItems)
        {
            return;
        }

        DragListEntry newDragListEntry = createNewItemFromDefaults();
        // Passing the new row as the added entry makes updateListPositions call
        // MultiSelect.DragItemAddedToList after the renumber.
        StartCoroutine(updateListPositions(newDragListEntry, null));
    }

    private DragListEntry createNewItemFromDefaults()
    {
        GameObject dragEntry = Instantiate(EntryTemplate.gameObject, ListContentHolderTransform);
        dragEntry.SetActive(true);
        DragListEntry dragListEntry = dragEntry.GetComponent<DragListEntry>();
        // The count is read before the increment further down, so with 3 rows the new one is shown
        // as 4.
        int thisEntryOrder = itemCount + 1; // +1 because the counter already was increased
        // A null data object makes DragListEntry.Initialize create a new DragListEntryData through
        // CreateAndAdd, which appends it to the shared Entries list.
        dragListEntry.Initialize(null, thisEntryOrder, request.DragList_DefaultTextForNewItems, request.DragList_DefaultInfoForNewItems, request.DragList_DefaultColorForNewItems,
            request.DragList_ItemIconTexture, request.DragList_ShowOrder, request.DragList_AllowTextChange,
                request.DragList_AllowDelete, request.DragList_AllowColorChange, request.DragList_ShowDragIcon,
                request.DragList_TextCheckFunction, request.DragList_AskBeforeDeleteCheckFunction, request.DragList_AskBeforeDeleteStringFunction);

        itemCount++;

        dragItems.Add(dragListEntry);

        // Past sixteen rows the list stops growing, so the view is also scrolled to the bottom
        // where the new row was placed.
        if (itemCount > NUM_ITEMS_UNTIL_LIST_GROW_STOP)
        {
            targetHeight = FINAL_LIST_HEIGHT;
            targetButtonPos = FINAL_ADD_BUTTON_POS;
            SliderAnimator.SetBool("SliderVisible", true);
            StartCoroutine(waitOneFrameThenScrollToBottom());
        }
        else
        {
            int multSize = itemCount > MIN_SIZE_ITEMS ? itemCount : MIN_SIZE_ITEMS;
            targetHeight = LIST_BASE_SIZE + (multSize * PER_ITEM_SIZE);
            targetButtonPos = ADD_BUTTON_BASE - (multSize * PER_ITEM_SIZE);
            SliderAnimator.SetBool("SliderVisible", false);
        }
        NoItemEntryAnimator.SetBool("NoItemVisible", itemCount == 0);

        // Disables and dims the add button, so a second add is refused for 0.3 s.
        // reactivateAddButton restores it unless InitializeDragList cancels that call first.
        AddItemButtonScript.enabled = false;
        AddItemButtonCanvasGroup.alpha = 0.4f;
        Invoke("reactivateAddButton", 0.3f);


        return dragListEntry;
    }

    private void reactivateAddButton()
    {
        AddItemButtonScript.enabled = true;
        AddItemButtonCanvasGroup.alpha = 1;
    }

    private IEnumerator waitOneFrameThenScrollToBottom()
    {
        // The constant only sets the number of frames here: the bottom position is re-applied at
        // the end of each of the next sixteen frames.
        for (int i = 0; i < NUM_ITEMS_UNTIL_LIST_GROW_STOP; i++)
        {
            yield return new WaitForEndOfFrame();
            ListSlider.normalizedValue = 0;
            ListRect.normalizedPosition = new Vector2(ListRect.normalizedPosition.x, 0);
        }
    }

    #endregion

    #region List functions

    public void ItemClicked(DragListEntry dragListEntry)
    {
        MultiSelect.DragItemClicked(dragListEntry);
    }

    public void ItemTextModified(DragListEntry dragListEntry)
    {
        MultiSelect.DragItemTextModified(dragListEntry);
    }

    /// <summary>
    /// Acts only when the list has more than sixteen rows and can scroll. The step shrinks as rows
    /// are added: with 20 rows the factor is 0.27 / ((20 - 16) * 2) = 0.03375, so an input of 0.95
    /// moves the slider by about 0.032 of its range per call.
    /// </summary>
    public void ScrollFromDragItem(float scrollAmount)
    {
        if (itemCount > NUM_ITEMS_UNTIL_LIST_GROW_STOP)
        {
            float slider = ListSlider.normalizedValue;
            scrollAmount *= 0.27f / ((itemCount - NUM_ITEMS_UNTIL_LIST_GROW_STOP) * 2);
            slider += scrollAmount;
            ListSlider.normalizedValue = slider;

            invokeDragCheckEventForDraggingElement();
        }
    }

    // Keep the currently grabbed/selected item in the UI up to date, so it can be properly
    // moved around.
    private void invokeDragCheckEventForDraggingElement()
    {
        if (isDraggingItem && draggingItem != null && draggingItem.Value.ListElement != null)
        {
            draggingItem.Value.ListElement.OnDrag(null);
        }
    }

    public void ItemDeleted(DragListEntry deletedDragListEntry)
    {
        // The count drops right away so the sizing below already reflects the removal; the row
        // itself leaves dragItems in updateListPositions two frames later.
        itemCount--;
        StartCoroutine(updateListPositions(null, deletedDragListEntry));
        StartCoroutine(itemDeletedUpdateScrollbar());

        if (itemCount > NUM_ITEMS_UNTIL_LIST_GROW_STOP)
        {
            targetHeight = FINAL_LIST_HEIGHT;
            targetButtonPos = FINAL_ADD_BUTTON_POS;
            SliderAnimator.SetBool("SliderVisible", true);
        }
        else
        {
            int multSize = itemCount > MIN_SIZE_ITEMS ? itemCount : MIN_SIZE_ITEMS;
            targetHeight = LIST_BASE_SIZE + (multSize * PER_ITEM_SIZE);
            targetButtonPos = ADD_BUTTON_BASE - (multSize * PER_ITEM_SIZE);
            SliderAnimator.SetBool("SliderVisible", false);
        }
        NoItemEntryAnimator.SetBool("NoItemVisible", itemCount == 0);
    }

    private IEnumerator itemDeletedUpdateScrollbar()
    {
        // Saves the scroll position before the layout shrinks, then restores both the scroll rect
        // and the slider to it after the frame.
        Vector2 savedPos = ListRect.normalizedPosition;
        yield return new WaitForEndOfFrame();
        ListSlider.normalizedValue = savedPos.y;
        ListRect.normalizedPosition = savedPos;
    }

    public void DraggingItem_ListOrdersMayHaveChanged()
    {
        StartCoroutine(updateListPositions(null, null));
    }

    private IEnumerator updateListPositions(DragListEntry addedDragListEntry, DragListEntry deletedDragListEntry)
    {
        // Two end-of-frame waits let the UI reorder the children before their positions are read.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // A deleted row still exists for 0.3 s before it is destroyed, so it may appear in this
        // list; the numbering loop below skips it.
        List<DragListEntry> dragListEntries = ListContentHolderTransform.gameObject.GetComponentsInChildren<DragListEntry>().ToList();

        // If an item was deleted
        if (deletedDragListEntry != null)
        {
            // Delete is the safe choice, as wee need the List's order
            dragItems.Remove(deletedDragListEntry);
        }

        // Sometimes, the list is not up to date when (deletedDragListEntry == null && addedDragListEntry == null), i.e. a recycled item is being dragged
        // in front of a non deleted item, then the dragged item is not in dragListEntries. Added rarely happens by itself (Voice Entry Title),
        // deleted only together, therefore I think we can ignore, at least for the moment, this issue of whether or not "added" might also not be in
        // dragListEntries when it happens, as well.

        // Problems:
        // This function might be delayed a bit after the "Drag" function is called, therefore when we sort, we need to make sure
        // that the currently dragging item is inserted into the sorting.
        if (draggingItem != null && draggingItem != null && draggingItem.Value.ListElement != null)
        {
            DragListEntry draggingDragListEntry = draggingItem.Value.ListElement.GetComponent<DragListEntry>();

            if (draggingDragListEntry != null && !dragListEntries.Contains(draggingDragListEntry))
            {
                dragListEntries.Add(draggingDragListEntry);
            }
        }
        // End of problems

        dragListEntries = dragListEntries.OrderByDescending(entry => entry.transform.position.y).ToList();

        int index = 1;
        foreach (DragListEntry dragListEntry in dragListEntries)
        {
            if (deletedDragListEntry == null || deletedDragListEntry != dragListEntry)
            {
                dragListEntry.OrderChanged(index);
                index++;
            }
        }

        // Both dragItems and the shared Entries are re-sorted by the new numbers, so readers of
        // either list see screen order.
        dragItems.Sort((DragListEntry a, DragListEntry b) => a.GetOrder().CompareTo(b.GetOrder()));
        dragEntryCount = dragItems.Count;

        DragListEntryData.ListOrdersMaybeChanged();

        // Need to invoke those afterwards because they might change list orders again potentially
        if (addedDragListEntry != null)
        {
            MultiSelect.DragItemAddedToList(addedDragListEntry);
        }
        if (deletedDragListEntry != null)
        {
            MultiSelect.DragItemDeletedFromList(deletedDragListEntry);
        }
        MultiSelect.DragItemListOrderModified();
    }

    public void ItemGrabbed(ReorderableList.ReorderableListEventStruct item)
    {
        isDraggingItem = true;
        draggingItem = item;
    }

    public void ItemDropped(ReorderableList.ReorderableListEventStruct item)
    {
        // The renumber runs two frames later, after draggingItem has already been cleared below,
        // so the dropped row is counted only if it is among the content children by then.
        StartCoroutine(updateListPositions(null, null));
        isDraggingItem = false;
        draggingItem = null;
    }

    public void ScrollRectMoved(Vector2 normalizedValue)
    {
        // Keeps the slider in step with the scroll rect and, while a row is held, re-sends its
        // drag event.
        ListSlider.normalizedValue = normalizedValue.y;
        invokeDragCheckEventForDraggingElement();
    }

    public void RequestDone()
    {
        // Clears every drag flag and finishes any held row's drag, so nothing stays grabbed after
        // the window closes. Setting on to false stops the Update animation.
        isDraggingItem = false;
        isDraggingScrollRect = false;
        isDraggingSlider = false;

        if (draggingItem != null && draggingItem != null && draggingItem.Value.ListElement != null)
        {
            draggingItem.Value.ListElement.OnEndDrag(null);
        }
        draggingItem = null;

        on = false;

        // Rows are destroyed two seconds later. A new InitializeDragList within that time cancels
        // this call and clears the rows at once instead.
        Invoke("clearListNow", 2.0f);
    }

    private void clearListNow()
    {
        // The null checks skip rows already destroyed by their own delayed delete, since Unity
        // reports destroyed objects as equal to null. DragListEntryData.Entries is left untouched
        // here.
        foreach (DragListEntry dragListEntry in dragItems)
        {
            if (dragListEntry != null && dragListEntry.gameObject != null)
            {
                Destroy(dragListEntry.gameObject);
            }
        }

        itemCount = 0;
        dragEntryCount = 0;

        dragItems.Clear();
    }

    // To prevent stuff from closing when user drags item and releases it outside the window. Since we have no window background as child for
    // canvas, this is called once when a drag operation starts, and once it ends.
    // This is getting called also when "Edit Text Input Field" is emoji'fied (hopefully also unicode'd in general!) 
    public static bool IsDragging()
    {
        // Returns false whenever the list is off, even if a drag flag was left set.
        return on && (isDraggingItem || isDraggingScrollRect || isDraggingSlider);
    }

    public void DraggingScrollRect(bool dragState)
    {
        isDraggingScrollRect = dragState;
    }

    public void DraggingSlider(bool dragState)
    {
        isDraggingSlider = dragState;
    }

    #endregion

    #region Getter functions

    public List<DragListEntry> GetCurrentListData()
    {
        // Returns the live static list rather than a copy, so callers see later renumbering and
        // clearing.
        return dragItems;
    }

    #endregion

    #region Bottom Window

    public void BottomWindowOKButtonClicked()
    {
        // The callback runs only when the request shows the bottom window and supplies a callback.
        if (request != null && request.DragList_Bottom_Show && request.DragList_Bottom_DoneButtonCallback != null)
        {
            request.DragList_Bottom_DoneButtonCallback();
        }
    }

    #endregion
}
