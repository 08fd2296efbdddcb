using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Wraps a TMP_Dropdown so that a chosen index maps back to a typed entry. It closes the list on a
/// click outside it or after a timeout, and removes the list's own blocker and canvases when it
/// opens.
/// </summary>
public class GenericDropdown : MonoBehaviour
{
    private const string LOG_TAG = "[GenericDropdown]"; // Log tag.
    private const string FRONT_UI_TAG = "FrontUI"; // Tag used to search the main Front UI Canvas.
    private const string DROPDOWN_UI_TAG = "DropdownUI"; // Tag used to check if the user clicked inside or outside the dropdown list.
    private const string BLOCKER_GAME_OBJECT_NAME = "Blocker"; // Name of the game object with the blocker component for dropdown lists.

    [Range(0, 120), Tooltip("If non 0, the dropdown will be automatically close after a few seconds.")] public int CloseAfterSeconds;
    public TMP_Dropdown MainDropdown;

    private bool isOpen; // Stores if the dropdown list is open.
    private bool wasListenerAdded; // Stores if the dropdown changed listener was already added to the main dropdown component.
    private float hasBeenOpenFor; // Stores for how many seconds the dropdown UI has been open for. Only for auto closing.
    private IGenericDropdownCallback dropdownContentObject; // Stores the dropdown content object.
    private List<IGenericDropdownEntryCallback> allDropdownEntriesList; // Stores all entries of the dropdown content object in a list in the same rder as they are shown.
    private Canvas mainFrontUICanvas; // Stores the main Front UI canvas instance.

    [EditorCools.Button]
    private void loadData_TEST() // Testing purposes.
    {
        if (!Application.isPlaying)
        {
            return;
        }

        GenericDropdownContent<string> testItems = new GenericDropdownContent<string>();
        testItems.DropdownID = "TestID";
        List<GenericDropdownEntry<string>> dropdownEntryList = new List<GenericDropdownEntry<string>>();
        dropdownEntryList.Add(new GenericDropdownEntry<string>("Test ID 123", "Test Content 123", false, Colors.Color.TextValid, "SomeData", itemSelected_TEST));
        int random = RandomHelper.RandomIntInclusive(0, 1);
        for (int i = 0; i < random; i++)
        {
            string title = "Item: " + StringHelper.GetRandomString(RandomHelper.RandomIntInclusive(6, 11));
            Color titleColor = RandomHelper.RandomBool() ? Colors.Color.TextValid : Colors.Color.TextInvalid;
            dropdownEntryList.Add(new GenericDropdownEntry<string>("AAA", title, false, titleColor, "AAA", itemSelected_TEST));
        }
        dropdownEntryList.Clear();

        testItems.DropdownEntries = dropdownEntryList;
        testItems.EntrySelectedCallback = anyItemSelected_TEST;

        UpdateDropdownContent(testItems, true);
    }

    private void anyItemSelected_TEST(GenericDropdownEntry<string> arg0)
    {
    }

    private void itemSelected_TEST(GenericDropdownEntry<string> entry) // Testing purposes.
    {
    }

    private void Update()
    {
        if (isOpen)
        {
            hasBeenOpenFor += Time.deltaTime;

            // Auto closing happens only when CloseAfterSeconds is 2 or more. With 5, for example,
            // the list closes once 5 seconds have built up since DropdownListOpened reset the
            // counter.
            bool shouldCloseAuto = (CloseAfterSeconds > 1 && hasBeenOpenFor >= CloseAfterSeconds); // Close because this dropdown UI was open for way too long.
            // Any left click that hits no object tagged DropdownUI counts as a click outside the
            // list.
            bool shouldCloseManual = (Input.GetMouseButtonDown(0) && !cursorIsOnDropdownUIRightNow()); // The mouse was clicked, but not on the dropdown menu. Close.

            // If the list was closed some other way, such as by picking an item, only the flag is
            // reset and no hiding is done.
            if (!MainDropdown.IsExpanded) // The dropdown isn't expanded anymore.
            {
                isOpen = false;
                return;
            }

            if (shouldCloseAuto || shouldCloseManual)
            {
                isOpen = false;
                if (MainDropdown.IsExpanded) // Hide dropdown if still expanded.
                {
                    MainDropdown.Hide();
                }
            }
        }
    }

    /// <summary>
    /// Update this dropdown menu with new items that will be shown.
    /// </summary>
    /// <typeparam name="T">The type of your data that will be stored in the dropdown entries.</typeparam>
    /// <param name="dropdownContent">New dropdown content.</param>
    /// <param name="closeIfOpen">If the dropdown is already open, close it if it is open. True is recommended.</param>
    public void UpdateDropdownContent<T>(GenericDropdownContent<T> dropdownContent, bool closeIfOpen)
    {
        // This runs before the null check, so an open list is closed even when the new content is
        // rejected.
        if (closeIfOpen && IsDropdownOpen())
        {
            CloseDropdownNowIfOpen();
        }

        if (dropdownContent == null)
        {
            Debug.LogError($"{LOG_TAG} Invalid dropdown content object: Cannot be NULL.");
            return;
        }

        if (dropdownContent.DropdownEntries == null || dropdownContent.DropdownEntries.Count == 0)
        {
            // An empty list is still applied. EnsureOnlyOneSelected returns -1 for it, and that
            // value is written to the dropdown.
            dropdownContent.DropdownEntries ??= new List<GenericDropdownEntry<T>>();
            Debug.LogWarning($"{LOG_TAG} Updated dropdown with empty list.");
        }

        MainDropdown.ClearOptions();

        // Make sure that only the first selected item will stay selected, everything else needs to be deselected.
        int entryNumberShownAsSelected = GenericDropdownEntry<T>.EnsureOnlyOneSelected(dropdownContent.DropdownEntries);

        // Load entries.
        List<TMP_Dropdown.OptionData> changeDropdownEntries = new List<TMP_Dropdown.OptionData>();
        // Options are added in DropdownEntries order. The index the dropdown reports is used to
        // look up allDropdownEntriesList, which is built from the same list.
        foreach (GenericDropdownEntry<T> entry in dropdownContent.DropdownEntries)
        {
            // Prepare text that will be shown in the dropdown list.
            string title = entry.Title ?? String.Empty;
            title = entry.TitleColor.HasValue && entry.TitleColor.HasValue ? StringHelper.GetInColor(title, entry.TitleColor.Value) : title;

            // Add content as TMP_Dropdown entry.
            TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData(title);
            changeDropdownEntries.Add(data);
        }

        // A separate list, so later changes to the caller's list do not shift the indexes the
        // listener resolves.
        allDropdownEntriesList = new List<IGenericDropdownEntryCallback>(dropdownContent.DropdownEntries);
        dropdownContentObject = dropdownContent;
        MainDropdown.AddOptions(changeDropdownEntries);

        // On the first update the listener is attached only after this line. On later updates, a
        // changed value reaches the listener the same way a user pick does.
        MainDropdown.value = entryNumberShownAsSelected;
        MainDropdown.RefreshShownValue();

        // Guarded so that repeated content updates never stack more than one listener.
        if (!wasListenerAdded)
        {
            wasListenerAdded = true;
            MainDropdown.onValueChanged.AddListener(dropdownValueChangedListener);
        }
    }

    private void dropdownValueChangedListener(int selectedListEntry)
    {
        if (allDropdownEntriesList != null && dropdownContentObject != null && selectedListEntry >= 0 && selectedListEntry < allDropdownEntriesList.Count)
        {
            IGenericDropdownEntryCallback iteratedSelectedEntry = allDropdownEntriesList[selectedListEntry];
            dropdownContentObject.InvokeCallback(iteratedSelectedEntry);
        }
    }

    public void DropdownListOpened() // OnClick event subscription. Gets executed when the user taps on the dropdown menu.
    {
        hasBeenOpenFor = 0.0f;

        // A second click while the list is open is treated as a request to close it.
        if (isOpen) // Clicking the dropdown when it's already open will close it. This fixes that thing.
        {
            isOpen = false;
            if (MainDropdown.IsExpanded) // Hide dropdown if still expanded.
            {
                MainDropdown.Hide();
            }
            return;
        }

        isOpen = true; // Change status.

        // Get rid of the ugly blocker-to-outside-and-everything-else layer when clicking on a dropdown. Removing this layer also allows us to auto-close the
        // dropdown when taping anywhere else, so this removing needs to happen anyway.
        // This part is kinda shared over all GenericDropdown GameObjects... each one just destroys the grapchic components of all children, so all dropdown
        // UI items get removed basically.
        foreach (GraphicRaycaster component in MainDropdown.GetComponentsInChildren<GraphicRaycaster>())
        {
            // Raycasters are removed before canvases because GraphicRaycaster requires a Canvas on
            // the same object.
            Destroy(component);
        }
        foreach (Canvas component in MainDropdown.GetComponentsInChildren<Canvas>())
        {
            Destroy(component);
        }
        // Expects an object tagged FrontUI that has a Canvas; without one this line throws.
        mainFrontUICanvas = GameObject.FindGameObjectWithTag(FRONT_UI_TAG).GetComponent<Canvas>();
        // The blocker is expected to be the last child of the Front UI canvas. Only a child with
        // exactly that name is destroyed; any other last child is left alone. A canvas with no
        // children gives index -1.
        Transform lastUIItem = mainFrontUICanvas.transform.GetChild(mainFrontUICanvas.transform.childCount - 1);
        if (StringHelper.EQ(lastUIItem.name, BLOCKER_GAME_OBJECT_NAME))
        {
            Destroy(lastUIItem.gameObject);
        }
    }

    /// <summary>
    /// Only clears the flag, since the dropdown hides its own list after an item is picked.
    /// </summary>
    public void ItemSelectedInDropdown()
    {
        isOpen = false;
    }

    /// <summary>
    /// Both flags are checked, so a list expanded without going through DropdownListOpened is still
    /// hidden.
    /// </summary>
    public void CloseDropdownNowIfOpen()
    {
        if (isOpen || MainDropdown.IsExpanded)
        {
            isOpen = false;
            MainDropdown.Hide();
        }
    }

    public bool IsDropdownOpen()
    {
        return isOpen;
    }

    public static Color GetNormalColor()
    {
        return Colors.Color.TextValid;
    }

    public static Color GetRedInvalidColor()
    {
        return Colors.Color.TextInvalid;
    }

    /// <summary>
    /// Raycasts every UI object under the mouse. A hit on any object tagged DropdownUI counts as
    /// inside, even one that lies under the topmost hit.
    /// </summary>
    private bool cursorIsOnDropdownUIRightNow()
    {
        PointerEventData pointerPosition = new PointerEventData(EventSystem.current);
        pointerPosition.position = Input.mousePosition;
        List<RaycastResult> overObjectList = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerPosition, overObjectList);

        foreach (RaycastResult iteratedResult in overObjectList)
        {
            if (iteratedResult.gameObject.CompareTag(DROPDOWN_UI_TAG))
            {
                return true;
            }
        }

        return false;
    }
}
