using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GenericDropdownEntry<T> : IGenericDropdownEntryCallback // An entry inside a generic dropdown UI element.
{
    public string ID { get; }
    public string Title { get; }
    public bool IsSelectedEntry { get; private set; }
    public Color? TitleColor { get; }
    public T Data { get; }

    public Action<GenericDropdownEntry<T>> DropdownEntrySelectedCallback { get; } // If set, this callback will be invoked, when the user selects this entry of the dropdown.

    public GenericDropdownEntry(string id, string title, bool isSelectedEntry, Color titleColor, T data, Action<GenericDropdownEntry<T>> dropdownEntrySelectedCallback)
    {
        ID = id;
        Title = title;
        IsSelectedEntry = isSelectedEntry;
        // Always set, so an entry made with this constructor never has a null TitleColor.
        TitleColor = titleColor;
        Data = data;

        DropdownEntrySelectedCallback = dropdownEntrySelectedCallback;
    }

    /// <summary>
    /// Keeps only the first selected entry selected. For example, flags [F,T,T] become [F,T,F] and
    /// 1 is returned. If no entry is selected, entry 0 becomes selected and 0 is returned.
    /// </summary>
    public static int EnsureOnlyOneSelected<S>(List<GenericDropdownEntry<S>> dropdownEntryList) // Returns the selected entry number or -1 if the list is null, empty or nothing is selected.
    {
        if (dropdownEntryList == null || dropdownEntryList.Count <= 0)
        {
            return -1;
        }

        bool wasFoundAlready = false;
        int firstSelectedEntryNumber = 0;

        int iteratedCount = 0;
        foreach (GenericDropdownEntry<S> iteratedDropdownEntry in dropdownEntryList)
        {
            if (iteratedDropdownEntry.IsSelectedEntry)
            {
                if (wasFoundAlready)
                {
                    iteratedDropdownEntry.IsSelectedEntry = false;
                }
                else
                {
                    firstSelectedEntryNumber = iteratedCount;
                    wasFoundAlready = true;
                }
            }
            iteratedCount++;
        }

        // Ensures any non-empty list ends up with exactly one selected entry, so the dropdown
        // starts on a valid index.
        if (!wasFoundAlready)
        {
            firstSelectedEntryNumber = 0;
            dropdownEntryList[0].IsSelectedEntry = true;
        }

        return firstSelectedEntryNumber;
    }

    public void InvokeCallback()
    {
        DropdownEntrySelectedCallback?.Invoke(this);
    }
}
