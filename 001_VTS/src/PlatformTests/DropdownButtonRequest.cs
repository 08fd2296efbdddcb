/*
 * Holds the entries, title and flags a dropdown button needs to open its selection window. After a
 * pick, it stores the chosen ID and text and hands itself to the caller's callback. Entries go in
 * through Add before the button reads them with GetSelectionItems.
 */
using System;
using System.Collections.Generic;
namespace PlatformTests
{
	/// <summary>
	/// Data structure that holds the information that is required to show a selection window and which actions
	/// to perform when a selection has been made.
	/// </summary>
	public class DropdownButtonRequest
	{
		public int CurrentSelectionInt { get; private set; }
		public string CurrentSelectionString { get; private set; }
		public bool IsCancelAllowed { get; private set; }
		public bool IsFilterAllowed { get; private set; }

		private string selectionWindowTitle;
		private Dictionary<int, string>selectionItems = new Dictionary<int, string>();
		private Action<DropdownButtonRequest>ItemSelectedCallback = null;

		public DropdownButtonRequest(Action<DropdownButtonRequest> itemSelectedCallback, string selectionTitle = null, bool cancel = true, bool filter = false)
		{
			ItemSelectedCallback = itemSelectedCallback;
			IsCancelAllowed = cancel;
			IsFilterAllowed = filter;

			// A null, empty or whitespace-only title falls back to a generic localized title.
			if (selectionTitle == null || StringHelper.IsNullOrEmptyOrWhitespace(selectionTitle))
			{
				selectionTitle = L.GetString("generic_selection_e_select_one");
			}

			selectionWindowTitle = selectionTitle;
		}

		public void Add(int id, string text)
		{
			// The text is treated as a localization key; when L.GetString returns null, the raw
			// text is stored instead.
			string localizedText = L.GetString(text);

			// Dictionary.Add throws ArgumentException if the same ID is added twice.
			selectionItems.Add(id, (localizedText==null ? text : localizedText));
		}

		public void ItemSelected(int selectedID)
		{
			CurrentSelectionInt = selectedID;

			// For an ID that is not in the entries, CurrentSelectionInt takes the new ID while
			// CurrentSelectionString keeps its earlier value.
			if (selectionItems.TryGetValue(CurrentSelectionInt, out string selectedString))
			{
				CurrentSelectionString = selectedString;
			}

			// The callback gets this request, so it can read both CurrentSelection properties.
			ItemSelectedCallback?.Invoke(this);
		}

		public string GetSelectionWindowTitle()
		{
			return selectionWindowTitle;
		}

		public Dictionary<int, string> GetSelectionItems()
		{
			// Returns the stored dictionary itself, so later Add calls change what the caller
			// holds.
			return selectionItems;
		}

	}
}
