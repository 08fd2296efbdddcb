using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Lean.Gui;
namespace PlatformTests
{
    /// <summary>
    /// A simple clickable button who's purpose it is to display a dropdown-like selection window
    /// and let the user pick one of several clearly defined options. The button itself displays a name (inactive field
    /// not allowing for text editing) and opens the window when clicked. When the window closes with a selection the
    /// selection is displayed on the button.
    ///
    /// The idea is to be able to implement dropdown-like selections that can be used in the project. The reason for
    /// all this is that dropdowns in Unity are not editable anymore (due to some licensing issue) and the other available
    /// dropdowns for Unity are more on the visuals-end of the spectrum and not so much functionality driven.
    ///
    /// For our use-case a simple and efficient list of selectable entries is better than a more fancy option that allows
    /// scrolling. Since the amount of entries can be assumed to be generally small, scrolling shouldn't be necessary.
    /// </summary>
    public class DropdownButton : MonoBehaviour
    {
        public LeanButton MainButton;
        public TextMeshProUGUI MainButtonText;
        public TextMeshProUGUI SelectionText;
        public ItemSelectionWindow SelectionWindow;

        /// <summary>
        /// ID of the event to use for the selection window. Needs to be a unique event identifier to avoid conflicts in case
        /// of parallel-displayed selection windows.
        /// </summary>
        private string NewDropdownEntrySelectedEventID = ItemSelectionWindow.EventID("GenericDropdownSelection_"+Guid.NewGuid());

        private DropdownButtonRequest currentRequest;

        /// <summary>
        /// Registration happens in Start, so a button only hears selection events once it has
        /// started. Inactive buttons never register.
        /// </summary>
        private void Start()
        {
            DropdownButtonManager.Register(this);
        }

        /// <summary>
        /// Initializes this dropdown button with the given selection entries and selects one of these entries as the default value.
        /// </summary>
        /// <param name="entries">ID-indexed dictionary of all entries available in this dropdown button</param>
        /// <param name="initialSelection">ID of the entry that should be the default selection</param>
        /// <returns>ID of the default selection, so you can use the return value "inline"</returns>
        public int InitializeWith(Dictionary<int,string>entries, int initialSelection)
        {
            // The dictionary indexer throws KeyNotFoundException if initialSelection is not among
            // the entries. The request itself is not stored here, so a later selection still needs
            // ShowSelectionList.
            SelectionText.text = entries[initialSelection];
            return initialSelection;
        }

        /// <summary>
        /// Opens the selection dialog with all the entries of this dropdown button
        /// </summary>
        /// <param name="dropdownData">Data container with the specific entries and functions to call</param>
        public void ShowSelectionList(DropdownButtonRequest dropdownData)
        {
            if (dropdownData == null)
            {
                return;
            }

            // The request is kept so the result callback knows whom to notify. Opening again
            // before a result replaces it.
            currentRequest = dropdownData;

            List<ItemSelectionWindowEntry> selectionEntries = new List<ItemSelectionWindowEntry>();

            // Entries go to the window in dictionary enumeration order with their IDs dropped. The
            // selectedID that comes back is passed on as the key.
            foreach (KeyValuePair<int,string>entry in currentRequest.GetSelectionItems())
            {
                selectionEntries.Add(new ItemSelectionWindowEntry()
                {
                    title = entry.Value,
                    selectable = true,
                    preSelected = false
                });
            }

            string title = dropdownData.GetSelectionWindowTitle();
            bool allowCancel = dropdownData.IsCancelAllowed;
            bool allowFilter = dropdownData.IsFilterAllowed;

            SelectionWindow.ShowForResult( NewDropdownEntrySelectedEventID, title, selectionEntries,
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
                allowCancel, allowFilter, null,null,false);
        }

        /// <summary>
        /// Callback for the event over of the item selection window.
        /// </summary>
        /// <param name="eventID">Event ID. Only callback if this matched the stored event ID for this button</param>
        /// <param name="success">Flag if the selection was successful (if not, the selection was just aborted)</param>
        /// <param name="selectedID">ID of the entry that was selected</param>
        /// <param name="selectedString">Description of the entry that was selected.</param>
        public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
        {
            // Every registered button receives every dropdown result, so this ID check is what
            // routes a result to its owner.
            if (eventID.Equals(NewDropdownEntrySelectedEventID))
            {
                // A cancelled window leaves both the displayed text and the request unchanged.
                if (success)
                {
                    SelectionText.text = selectedString;
                    currentRequest.ItemSelected(selectedID);
                }
            }
        }
    }
}
