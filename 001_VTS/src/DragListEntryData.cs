/*
 * Holds one list row's current values, the values it started with, and flags for new, deleted and
 * modified state. A static Entries list collects every record made through CreateAndAdd, the only
 * way to construct one. That list is re-sorted by ItemOrder on each add and whenever DragList
 * renumbers, and Reset empties it and restarts the numbering.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DragListEntryData
{
    #region Variables

    #region Data

    public string custom_GenericIdentifier;
    public object custom_GenericData; // can be anything, depending on what you need
    public GenericRequestEventID ID;

    public string ItemInfoText;

    // Current data of entry
    public int ItemOrder = -1;
    public string ItemName;
    public Color ItemColor = Color.white;

    // Initial Data before user made any modification of this idea
    public int ItemOrder_Initial = -1;
    public string ItemName_Initial;
    public Color ItemColor_Initial = Color.white;

    public bool IsNew;
    public bool WasDeleted;

    public bool ModifiedColor;
    public bool ModifiedName;
    public bool ModifiedOrder;
    public bool WasModified;

    /// <summary>
    /// WasModified becomes true when any of the three field flags is set; callers set those flags
    /// before calling this.
    /// </summary>
    public void UpdateModified()
    {
        WasModified = ModifiedColor || ModifiedName || ModifiedOrder;
    }

    #endregion

    #region Static
    
    public static int EntryCounter = 0;
    public static List<DragListEntryData> Entries = new List<DragListEntryData>();
    #endregion

    #endregion

    #region Functions

    public static void Reset()
    {
        EntryCounter = 0;
        Entries?.Clear();
    }

    /// <summary>
    /// Private, so records are made only through CreateAndAdd and therefore always land in Entries.
    /// </summary>
    private DragListEntryData() { }

    public static DragListEntryData CreateAndAdd(string _ItemName, string _ItemInfoText, Color _ItemColor, 
        string _customID = null, object _customData = null)
    {
        // New records are numbered after those created since the last Reset, so the third one gets
        // order 3. Each starts with its initial values equal to its current ones.
        DragListEntryData newDragListEntryData = new DragListEntryData()
        {
            ID = new GenericRequestEventID(),
            ItemOrder = EntryCounter + 1,
            ItemName = _ItemName,
            ItemInfoText = _ItemInfoText,
            ItemColor = _ItemColor
        };

        newDragListEntryData.ItemOrder_Initial = newDragListEntryData.ItemOrder;
        newDragListEntryData.ItemName_Initial = newDragListEntryData.ItemName;
        newDragListEntryData.ItemColor_Initial = newDragListEntryData.ItemColor;
        newDragListEntryData.custom_GenericIdentifier = _customID;
        newDragListEntryData.custom_GenericData = _customData;
        push(newDragListEntryData);
        EntryCounter++;

        return newDragListEntryData;
    }

    private static void push(DragListEntryData dragListEntryData)
    {
        Entries.Add(dragListEntryData);
        ListOrdersMaybeChanged();
    }

    public static void ListOrdersMaybeChanged()
    {
        // List.Sort is not stable, so records with equal ItemOrder may swap places.
        Entries.Sort(delegate (DragListEntryData dragListEntry1, DragListEntryData dragListEntry2) {
            return dragListEntry1.ItemOrder.CompareTo(dragListEntry2.ItemOrder);
        });
    }
    #endregion
}
