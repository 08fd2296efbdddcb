using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Typed content for one dropdown. InvokeCallback finds the chosen entry by reference, runs that
/// entry's own callback first, then EntrySelectedCallback.
/// </summary>
public class GenericDropdownContent<T> : IGenericDropdownCallback // Object with all values for a specific dropdown UI element.
{
    public List<GenericDropdownEntry<T>> DropdownEntries; // The entries that will get to be shown.
    public UnityAction<GenericDropdownEntry<T>> EntrySelectedCallback;

    public string DropdownID = string.Empty; // You can give this dropdown an ID, in case there are multiple ones in one context.

    public void InvokeCallback(IGenericDropdownEntryCallback dropdownEntryCallbackInterface)
    {
        // Without a list-wide callback nothing runs, not even the entry's own callback.
        if (EntrySelectedCallback != null && DropdownEntries != null && DropdownEntries.Count > 0) // Execute callback.
        {
            foreach (GenericDropdownEntry<T> iteratedDropdownEntry in DropdownEntries)
            {
                if (iteratedDropdownEntry == dropdownEntryCallbackInterface)
                {
                    iteratedDropdownEntry.InvokeCallback();
                    EntrySelectedCallback.Invoke(iteratedDropdownEntry);
                    return;
                }
            }
        }
    }
}
