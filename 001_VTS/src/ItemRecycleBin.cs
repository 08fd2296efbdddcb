/*
 * Shows a recycle bin while a scene item is dragged over it and reports through IsActive whether a
 * drop there should delete the item. Hover runs a coroutine that decides only after the item's own
 * drag-and-drop handling has run. It arms the bin and marks non-VNet items for deletion, while
 * VNet items are refused. ItemAdded separately plays a one-time example animation when the first
 * item is added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemRecycleBin : MonoBehaviour
{
    public Animator RecycleBinMainAnimator = null;
    public Animator RecycleBinArrowAnimator = null;

    public ItemController SceneItemController = null;

    private bool readyToDelete = false;

    private SceneItem draggedItem = null;

    private bool firstItemAdded = false;

    public void Hover(bool enter)
    {
        StartCoroutine(DoDelayedEnter(enter));
    }

    private IEnumerator DoDelayedEnter(bool enter)
    {
        yield return new WaitForEndOfFrame(); // two waits are required because dragging and dropping should be handled first in the scene item
        yield return null;
        // Set before the checks, so entering while nothing is being dragged still reports the bin
        // as active without showing it.
        readyToDelete = enter;

        if (enter)
        {
            SceneItem dragItem = SceneItemController.DraggedItem();
            bool isVNet = dragItem != null && dragItem.ItemInfo != null && dragItem.IsAnyVNet();

            if (dragItem != null) { 
                if(!isVNet)
                {
                    RecycleBinMainAnimator.SetBool("visible", true);
                    dragItem.SetDeleteHover(true);
                    draggedItem = dragItem;
                }
                else
                {
                    // VNet items can't be deleted this way, so deletion is disarmed and the bin
                    // stays hidden.
                    readyToDelete = false;
                    draggedItem = null;
                }
            }
        }
        else
        {
            RecycleBinMainAnimator.SetBool("visible", false);
            // Null-conditional because leaving can happen without an earlier non-VNet hover having
            // stored an item.
            draggedItem?.SetDeleteHover(false);
            draggedItem = null;
        }

        yield return null;

    }

    public bool IsActive()
    {
        return readyToDelete;
    }

    public void Deactivate()
    {
        draggedItem = null;
        RecycleBinMainAnimator.SetBool("visible", false);
    }

    public void Activate()
    {
        Hover(true);
    }

    /// <summary>
    /// The example animation plays once, for the first item added other than by hotkey or VNet. If
    /// a hotkey or VNet item arrives first, the example is skipped permanently.
    /// </summary>
    public void ItemAdded(SceneItem item, ItemController.ItemAction action)
    {
        if (item != null && item.ItemInfo != null)
        {
            if (item.ItemInfo.FromHotkey || item.IsAnyVNet())
            {
                firstItemAdded = true;
                RecycleBinMainAnimator.SetTrigger("skip_example"); // disables this animation from even starting first time
                return;
            }
            
            if (!firstItemAdded)
            {
                firstItemAdded = true;
                RecycleBinMainAnimator.SetTrigger("show_example");
                RecycleBinArrowAnimator.SetTrigger("show");
            }
        }
    }
}
