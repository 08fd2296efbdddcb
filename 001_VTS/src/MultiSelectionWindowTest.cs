/*
 * Editor-only harness that fills one MultiSelectionWindowRequest with many kinds of window
 * entries, shows it, and logs what comes back through MultiSelectWindowEvent and the per-entry
 * callbacks. A generic button starts a scene item selection through ItemSelectionProxy. The chosen
 * file name is saved in PlayerPrefs and loaded as a cached image into the hidden
 * ItemPreviewSprite. The SPAWN button clones that sprite, places it relative to the bounce camera
 * and pushes it with random impulse and torque. Clones go into spawnedViewers for StartFight and
 * DeleteAllSpawnedViewers. Spawning does nothing until a selection has loaded a usable image,
 * because only loadPreviewForCurrentItem sets currentCachedImage.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MultiSelectionWindowTest : MonoBehaviour, IMultiSelectionWindowResultReceiver
{
	/// <summary>
	/// PlayerPrefs key holding the last selected item file name across sessions; it is written with
	/// the chosen name on a successful selection and with an empty string on reset.
	/// </summary>
	private const string PREFS_KEY_LAST_SELECTED_ITEM = "MultiSelectionWindowTest_LastSelectedItem";
	
	/// <summary>
	/// Clones created by spawnClickedCallback. A clone's GameObject can be destroyed while its
	/// entry is still in the list, so DeleteAllSpawnedViewers prunes entries that compare equal to
	/// null before using them.
	/// </summary>
	private readonly List<SpawnedTwitchViewer> spawnedViewers = new List<SpawnedTwitchViewer>();
	private bool runTest = true; // NOTE: Using a boolean here because the test keeps getting started when the component is activated!!!
	/// <summary>
	/// Used as the icon of the drag list's add-item entry.
	/// </summary>
	public Texture2D TestTexture;

	/// <summary>
	/// Serves both as the preview target for the selected item and as the template every spawned
	/// clone is instantiated from; Awake hides it so only clones show up.
	/// </summary>
	public CachedImageViewSprite ItemPreviewSprite;
	/// <summary>
	/// Its orthographicSize decides where clones appear, and each clone's SpawnedTwitchViewer
	/// receives it before Init.
	/// </summary>
	public Camera BounceCamera;
	
	/// <summary>
	/// Set only by loadPreviewForCurrentItem, and reused by every spawn until another selection
	/// replaces it.
	/// </summary>
	private CachedImageNormalOrAnimated currentCachedImage;
	/// <summary>
	/// Becomes each clone's sortingOrder before being incremented, so later clones draw above
	/// earlier ones.
	/// </summary>
	private int spawnCount = 0;
	
	/// <summary>
	/// Returned unchanged as the fourth element of the preview tuple built by extraTextureCallback.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float maxAlpha = 1.0f;

	/// <summary>
	/// Null, empty or whitespace all mean that no item is selected, and every reader checks it with
	/// IsNullOrEmptyOrWhitespace.
	/// </summary>
	private string lastSelectedItemFileName;
	
	/// <summary>
	/// Kept after showing so MultiSelectWindowEvent can map incoming ids to entry data and dispose
	/// the request on OK or cancel.
	/// </summary>
	private MultiSelectionWindowRequest testRequest;

	/// <summary>
	/// Copied into ShowAnimationGraph each time the request is built.
	/// </summary>
	private bool includeGraph;

	private void Awake()
	{
		// The default is null, so a missing key and a stored whitespace-only value both end up as
		// null here.
		lastSelectedItemFileName = PlayerPrefs.GetString(PREFS_KEY_LAST_SELECTED_ITEM, null);
		if (StringHelper.IsNullOrEmptyOrWhitespace(lastSelectedItemFileName))
			lastSelectedItemFileName = null;

		// Only the template is hidden; clones are switched on right after Instantiate.
		if (ItemPreviewSprite != null)
			ItemPreviewSprite.gameObject.SetActive(false);
	
		// By default, disable ALL the seperate twitch viewer collision objects
		// These will only get enabled when we spawn our own emotes!
		var spawnedViewer = ItemPreviewSprite != null ? ItemPreviewSprite.GetComponent<SpawnedTwitchViewer>() : null;
		// Clones copy the template's current state when instantiated, so this collision object
		// starts disabled in each of them as well.
		if (spawnedViewer != null && spawnedViewer.CollisionGameObject != null)
			spawnedViewer.CollisionGameObject.SetActive(false);
	}

	private void Start()
	{
	}

	private void Update()
	{
		
	}

	/// <summary>
	/// Returns silently unless running in the editor, in play mode and with the window reporting
	/// ready, so the request is never built against a window that can't show it.
	/// </summary>
	public void RunTest()
	{
		if (!runTest || !Application.isEditor || !Application.isPlaying || !MultiSelectionWindow.GetInstance().IsReady())
		{
			return;
		}
		
		testMultiSelectionWindow();
	}

	private void testMultiSelectionWindow()
	{
		testRequest = new MultiSelectionWindowRequest();
		testRequest.AllowedItems = -1;
		testRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
		testRequest.ShowHelp = true;
		testRequest.ShowColorButton = true;
		testRequest.InitialColor = Color.red;
		testRequest.ColorSelectorOnSide = false;
		testRequest.HideFilterField = false;
		testRequest.HasTextInput = false;
		testRequest.HelpString = "This text is shown when you click the questionmark button.";
		testRequest.ExplanationString = "This is a test multi selection request to see if the multi selection window is working as expected.";
		testRequest.ShowAnimationGraph = includeGraph;

		// Section title at the very top of the list, before the SPAWN button.
		testRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial).SetFirstLine("Config: Top");

		{ // CUSTOM SPAWN
			// The only entry wired to spawnClickedCallback; every other button entry uses
			// genericButtonCallback.
			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
				.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
				.SetGenericButtonCallback(spawnClickedCallback)
				.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
				.SetFirstLine("SPAWN")
				.SetSecondLine("SPAWN")
				.SetGenericButtonText("SPAWN");
		}

		// Six passes of seven entries each (on/off button, random title, button, on/off text and
		// three range sliders) add 42 entries.
		for (int i = 0; i < 6; i++)
		{
			// The only entry with a texture preview callback, so its thumbnail follows
			// lastSelectedItemFileName through extraTextureCallback.
			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
				.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
				.SetGenericButtonCallback(genericButtonCallback)
				.SetTexturePreviewCallback(extraTextureCallback)
				.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
				.SetFirstLine("Text entry")
				.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
				.SetGenericButtonText("text on button asdf 1234")
				.SetMinValue(0)
				.SetMaxValue(1)
				.SetInitiallyOn(false);

			// GetRandomString makes each pass's section title different on every build.
			testRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial).SetSectionTitleType(MultiSelectionItemSectionDividerType.SimpleNoLine).SetFirstLine("Config: " + StringHelper.GetRandomString(8));

			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
				.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
				.SetGenericButtonCallback(genericButtonCallback)
				.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
				.SetFirstLine("Text entry")
				.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
				.SetGenericButtonText("text on button asdf 1234")
				.SetMinValue(0)
				.SetMaxValue(1)
				.SetInitiallyOn(false);

			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.OnOffText)
				.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
				.SetOnOffCallback(textCallback1)
				.SetTextChangedCallback(textCallback2)
				.SetFirstLine("Text entry")
				.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
				.SetCurrentText("hehe 2")
				.SetDefaultText("aaaaaaaaa 2")
				.SetMinValue(0)
				.SetMaxValue(1)
				.SetInitiallyOn(false);
			
			// Non-integer slider: limits 11.111 to 99.999, current and initial range 12.34 to
			// 56.78, default 30 to 40, required range minimum 10, initially on.
			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
				.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
				.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
				.SetFirstLine("Range slider test")
				.SetSecondLine("You can set a range using this slider")
				.SetMinValue(11.111f)
				.SetMaxValue(99.999f)
				.SetCurrentRange(12.34f, 56.78f)
				.SetInitialRange(12.34f, 56.78f)
				.SetDefaultRange(30, 40)
				.SetRequiredRangeMinimum(10)
				.SetRangeChangedCallback(rangeChangedCallback)
				.SetOnlyIntegers(false)
				.SetCurrentlyOn(true)
				.SetInitiallyOn(true);
			
			// Integer slider whose current range 20 to 30 differs from its initial range 0 to 10;
			// its generic data string is echoed back by rangeChangedCallback.
			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
				.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
				.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
				.SetFirstLine("Range slider test")
				.SetSecondLine("You can set a range using this slider")
				.SetMinValue(0)
				.SetMaxValue(30)
				.SetCurrentRange(20, 30)
				.SetInitialRange(0, 10)
				.SetDefaultRange(0, 10)
				.SetRequiredRangeMinimum(5)
				.SetRangeChangedCallback(rangeChangedCallback)
				.SetGenericData("test range 123")
				.SetOnlyIntegers(true)
				.SetCurrentlyOn(false)
				.SetInitiallyOn(false);
			
			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
				.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
				.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
				.SetFirstLine("Range slider test")
				.SetSecondLine("You can set a range using this slider")
				.SetMinValue(0)
				.SetMaxValue(30)
				.SetCurrentRange(20, 30)
				.SetInitialRange(0, 10)
				.SetDefaultRange(0, 10)
				.SetRequiredRangeMinimum(5)
				.SetRangeChangedCallback(rangeChangedCallback)
				.SetGenericData("test range 123")
				.SetOnlyIntegers(true)
				.SetCurrentlyOn(false)
				.SetInitiallyOn(false);
		}
		// The three plain text entries from here on differ only in validation type: None,
		// Alphanumeric and AlphanumericAndSpace.
		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.None)
			.SetFirstLine("Text entry")
			.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
			.SetMinValue(0)
			.SetMaxValue(1)
			.SetInitiallyOn(false);
		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.Alphanumeric)
			.SetFirstLine("Text entry")
			.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
			.SetMinValue(0)
			.SetMaxValue(1)
			.SetInitiallyOn(false);
		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
			.SetFirstLine("Text entry")
			.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
			.SetMinValue(0)
			.SetMaxValue(1)
			.SetInitiallyOn(false);

		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetGenericButtonCallback(genericButtonCallback)
			.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
			.SetFirstLine("Text entry")
			.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
			.SetGenericButtonText("text on button asdf 1234")
			.SetMinValue(0)
			.SetMaxValue(1)
			.SetInitiallyOn(false);
		
		{ // ADD DRAG ITEMS
			// Drag list setup: adding, recoloring, deleting and renaming are allowed, and order
			// numbers are shown.
			testRequest.DragList_AddDragItemTexture = TestTexture;
			testRequest.DragList_AllowAddingItems = true;
			testRequest.DragList_AllowColorChange = true;
			testRequest.DragList_AllowDelete = true;
			testRequest.DragList_AllowTextChange = true;
			testRequest.DragList_TextCheckFunction = (entry) =>
			{
				// Accepts new text of at most 16 characters; a 17-character name is rejected.
				return entry.GetNewlySetText().Length <= 16;
			};
			testRequest.DragList_AskBeforeDeleteCheckFunction = (entry) =>
			{
				// A delete confirmation is asked for only when the entry's order is above 10, for
				// example order 11 but not order 10.
				return entry.GetOrder() > 10;
			};
			testRequest.DragList_AskBeforeDeleteStringFunction = (entry) =>
			{
				// The confirmation message itself is built by getDeleteText.
				return getDeleteText(entry);
			};
			testRequest.DragList_DefaultInfoForNewItems = "New folder";
			testRequest.DragList_DefaultTextForNewItems = "123";
			testRequest.DragList_Show = true;
			testRequest.DragList_ShowOrder = true;
			testRequest.DragList_Callback_ListOrdersUpdated = ordersChangedCallback;
			// DragListEntryData is used through static calls, so Reset runs before the 33 entries
			// labelled "A 0" to "A 32" and "X 0" to "X 32", each with a random color, are created.
			DragListEntryData.Reset();
			for (int i = 0; i < 33; i++)
			{
				DragListEntryData.CreateAndAdd("A " + i, "X " + i, ColorHelper.GetRandomColor(), null, null);
			}
		}

		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetFirstLine("Text entry")
			.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
			.SetCurrentText("hehe")
			.SetDefaultText("aaaaaaaaa")
			.SetMinValue(0)
			.SetMaxValue(1)
			.SetInitiallyOn(false);

		// 34 on/off value sliders from -15 to 15, each fetching its own icon from the public image
		// URL; those with i divisible by 3 (0, 3, ..., 33, twelve in all) start on.
		for (int i = 0; i < 34; i++)
		{
			testRequest.AddNewItemWithIDFromBuilder()
				.SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
				.SetInfoType(MultiSelectionRequestUIInfoType.Eye)
				.SetFirstLine(StringHelper.GetRandomString(8))
				.SetSecondLine("This entry has an on/off toggle and a value slider.")
				.SetMinValue(-15)
				.SetMaxValue(15)
				.SetSelfDownloadingIconURL("https://picsum.photos/256")
				.SetInitiallyOn(i % 3 == 0);
		}
		
		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetFirstLine("Text entry")
			.SetSecondLine("asdkjasdkashdkhaskdhakdhk")
			.SetCurrentText("hehe 2")
			.SetDefaultText("aaaaaaaaa 2")
			.SetMinValue(0)
			.SetMaxValue(1)
			.SetInitiallyOn(false);
			
		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
			.SetFirstLine("Range slider test")
			.SetSecondLine("You can set a range using this slider")
			.SetMinValue(11.111f)
			.SetMaxValue(99.999f)
			.SetCurrentRange(12.34f, 56.78f)
			.SetInitialRange(12.34f, 56.78f)
			.SetDefaultRange(30, 40)
			.SetRequiredRangeMinimum(10)
			.SetRangeChangedCallback(rangeChangedCallback)
			.SetOnlyIntegers(false)
			.SetCurrentlyOn(true)
			.SetInitiallyOn(true);
			
		testRequest.AddNewItemWithIDFromBuilder()
			.SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
			.SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
			.SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
			.SetFirstLine("Range slider test")
			.SetSecondLine("You can set a range using this slider")
			.SetMinValue(0)
			.SetMaxValue(30)
			.SetCurrentRange(20, 30)
			.SetInitialRange(0, 10)
			.SetDefaultRange(0, 10)
			.SetRequiredRangeMinimum(5)
			.SetRangeChangedCallback(rangeChangedCallback)
			.SetGenericData("test range 123")
			.SetOnlyIntegers(true)
			.SetCurrentlyOn(false)
			.SetInitiallyOn(false);

		// Called only after every entry and the drag list settings are in place on the request.
		MultiSelectionWindow.GetInstance().ShowForResult(testRequest);
	}

	/// <summary>
	/// Logs every entry in the reported list with the frame count, so entries reported in the same
	/// frame can be grouped.
	/// </summary>
	private void ordersChangedCallback(List<DragListEntry> obj)
	{ 
		foreach (var item in obj)
		{
			UnityEngine.Debug.Log("[" + Time.frameCount + "] Order changed: " + item.GetEntryData().ItemName + " " + item.GetEntryData().ItemOrder);
		}
	}

	private void textCallback1(MultiSelectionItem arg1, bool arg2)
	{
		UnityEngine.Debug.Log("TEST_A " + arg2);
	}

	private void textCallback2(MultiSelectionItem arg1, string arg2)
	{
		UnityEngine.Debug.Log("TEST_B " + arg2);
	}

	/// <summary>
	/// The id and generic data are read from the item. The cast expects a string, the only kind of
	/// generic data set in this file, and entries without generic data log "NULL".
	/// </summary>
	private void rangeChangedCallback(MultiSelectionItem changedItem, MinMaxSlider slider, bool on, bool dragging, float newMin, float newMax)
	{
		string multiSelectionWindowRequestItemId = changedItem.GetID().ToString();
		object genericDataObject = changedItem.GetData().GenericData;
		string genericData = "NULL";
		if (genericDataObject != null)
			genericData = (string) genericDataObject;
		UnityEngine.Debug.Log("[" + multiSelectionWindowRequestItemId + "] Range changed callback (generic data: \"" + genericData + "\") invoked: " + " " + newMin + "  " + newMax);
	}

	/// <summary>
	/// PressedButton starts a scene item selection and passes the clicked item along as the generic
	/// object that OnItemSelectionEventOver casts back. PressedReset clears the selection and
	/// persists the cleared value. Any other interaction type is ignored.
	/// </summary>
	private void genericButtonCallback(MultiSelectionItem clickedItem, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
	{
		if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedButton)
		{
			clickedItem.FirstTextLine.text = "button clicked";

			ItemSelectionProxy.Instance().StartSceneItemSelection(OnItemSelectionEventOver, clickedItem);
		} 
		else if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
		{
			clickedItem.FirstTextLine.text = "reset";
			clickedItem.SecondTextLine.text = "";
			// An empty string rather than null, which every later check still treats as no
			// selection.
			lastSelectedItemFileName = "";
			PlayerPrefs.SetString(PREFS_KEY_LAST_SELECTED_ITEM, lastSelectedItemFileName);
			UnityEngine.Debug.Log("Set test file: " + lastSelectedItemFileName);
		}
	}

	/// <summary>
	/// On success the chosen name goes into the second line of the item that started the selection,
	/// is persisted and triggers the preview load; on failure nothing changes.
	/// </summary>
	public void OnItemSelectionEventOver(bool success, int selectedID, string selectedString, ItemMetadata selectedMetadata, object lastClickedItemGenericObject)
	{
		if (success)
		{
			((MultiSelectionItem) lastClickedItemGenericObject).SecondTextLine.text = selectedString;
			lastSelectedItemFileName = selectedString;
			PlayerPrefs.SetString(PREFS_KEY_LAST_SELECTED_ITEM, lastSelectedItemFileName);
			UnityEngine.Debug.Log("Set test file: " + lastSelectedItemFileName);
			
			loadPreviewForCurrentItem();
		}
	}

	/// <summary>
	/// Builds the delete prompt from the localized general question, then the quoted, emphasized
	/// name enlarged to 117 percent and indented three spaces, then the localized folder line with
	/// the order inserted into its format. The three blocks are separated by blank lines; for
	/// example, order 12 puts an emphasized "12" into the last block.
	/// </summary>
	private string getDeleteText(DragListEntry entry)
	{
		int index = entry.GetOrder();
		string name = entry.GetCurrentText();

		string part1 = L.GetString("ask_item_delete_general_s");
		string part2 = "\"" + StringHelper.EmphasisNonBold(name) + "\"";
		string part3 = StringHelper.SizePercent(part2, 117);
		string part4 = string.Format(L.GetString("items_in_folder_m"), StringHelper.EmphasisNonBold(index.ToString()));
		return part1 + "\n\n" + "   " + part3 + "\n\n" + part4;
	}

	/// <summary>
	/// Ignores any id that the current request doesn't know; for known ids it logs the interaction
	/// type, then the details for that type.
	/// </summary>
	public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
	{
		if (!runTest) return;

		if (testRequest != null && testRequest.TryGetData(id, out MultiSelectionItemData data))
		{
			UnityEngine.Debug.Log(string.Format("[{0}] Got interaction of type \"{1}\".", id, interaction.InteractionType));
			switch (interaction.InteractionType)
			{
				case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
					UnityEngine.Debug.Log(string.Format("[{0}] User clicked OK button in window. Save/apply new values.", id));
					// OK and cancel both dispose the request after logging.
					testRequest.Dispose();
					break;
				case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
					UnityEngine.Debug.Log(string.Format("[{0}] User clicked cancel button in window. Discard any changes.", id));
					testRequest.Dispose();
					break;
				case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:
					UnityEngine.Debug.Log(string.Format("[{0}] User clicked help button in window.", id));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:
					UnityEngine.Debug.Log(string.Format("[{0}] User clicked top icon in window.", id));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
					UnityEngine.Debug.Log(string.Format("[{0}] User toggled a list entry to \"{1}\".", id, StringHelper.OnOff(data.CurrentlyOn)));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
					UnityEngine.Debug.Log(string.Format("[{0}] User changed slider value to {1}.", id, data.CurrentValue));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_HelpClicked:
					UnityEngine.Debug.Log(string.Format("[{0}] User clicked help/info button in list item.", id));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:
					UnityEngine.Debug.Log(string.Format("[{0}] User clicked item body in list item.", id));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_RangeChanged:
					MinMax minMax = interaction.NewRange;
					UnityEngine.Debug.Log(string.Format("[{0}] User changed range:  {1}   {2}", id, minMax.Min, minMax.Max));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:
					UnityEngine.Debug.Log(string.Format("[{0}] User changed text in text field to \"{1}\".", id, interaction.NewText));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_ChangedText:
					UnityEngine.Debug.Log(string.Format("[{0}] User changed text in item text field to \"{1}\".", id, interaction.NewText));
					break;
				case MultiSelectionRequestUIEntryInteractionType.Window_ColorButtonClicked:
					UnityEngine.Debug.Log(string.Format("[{0}] User clicked color button \"{1}\".", id, interaction.NewToggleState));
					break;
				// Color changes of the window and of items arrive here but are not logged.
				case MultiSelectionRequestUIEntryInteractionType.Window_ColorChanged:
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_ChangedColor:
					break;
				case MultiSelectionRequestUIEntryInteractionType.DragWindow_OrdersChanged:
					UnityEngine.Debug.Log("DragItems - Order changed!");
					break;
				case MultiSelectionRequestUIEntryInteractionType.DragItem_Added:
					// Drag list interactions carry the affected entry on the interaction object.
					DragListEntry addedEntry = interaction.DragEntry;
					UnityEngine.Debug.Log("DragItems - Added: Item " + addedEntry.GetCurrentText());
					break;
				case MultiSelectionRequestUIEntryInteractionType.DragItem_Deleted:
					DragListEntry deletedEntry = interaction.DragEntry;
					UnityEngine.Debug.Log("DragItems - Deleted: Item " + deletedEntry.GetCurrentText());
					break;
				case MultiSelectionRequestUIEntryInteractionType.DragItem_TextChanged:
					UnityEngine.Debug.Log("DragItems - Text Changed: Item " + interaction.DragEntry.GetCurrentText());
					break;
				case MultiSelectionRequestUIEntryInteractionType.DragItem_BodyClicked:
					DragListEntry clickedEntry = interaction.DragEntry;
					UnityEngine.Debug.Log("DragItems - Clicked: Item " + clickedEntry.GetOrder());
					break;
				case MultiSelectionRequestUIEntryInteractionType.DragItem_ColorChanged:
					DragListEntry changedEntry = interaction.DragEntry;
					UnityEngine.Debug.Log("DragItems - Changed drag item color: Color is now " + changedEntry.GetColor());
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Returns texture, a float, a success flag and maxAlpha. With no selection it returns no
	/// texture, 1.0 and true; otherwise it returns the cached thumbnail, with 1.24 and true if one
	/// was found or 0.65 and false if not.
	/// </summary>
	private (Texture2D,float,bool,float) extraTextureCallback()
	{
		if (lastSelectedItemFileName == null || StringHelper.IsNullOrEmptyOrWhitespace(lastSelectedItemFileName))
			return (null, 1.0f, true, maxAlpha);
		else
		{
			Texture2D thumbnail = ItemSelectionProxy.Instance().ItemThumbnails.GetItemThumbnailCached(lastSelectedItemFileName);
			bool success = thumbnail != null; 
			return (thumbnail, success ? 1.24f : 0.65f, success, maxAlpha);
		}
	}

	private void loadPreviewForCurrentItem()
	{
		// Without a preview target or a selected name there is nothing to load, so
		// currentCachedImage keeps its previous value.
		if (ItemPreviewSprite == null || StringHelper.IsNullOrEmptyOrWhitespace(lastSelectedItemFileName))
			return;

		// Matches the stored file name against the available items; the null-conditional turns a
		// missing item list into a not-found warning instead of an exception.
		ItemMetadata foundMetadata = ItemController.Instance().FindAvailableItems()?.Find(x => x.ItemFileName == lastSelectedItemFileName);
		if (foundMetadata == null)
		{
			UnityEngine.Debug.LogWarning("[MultiSelectionWindowTest] Could not find metadata for item: " + lastSelectedItemFileName);
			return;
		}
		else
		{
			// Only still images, GIFs and animation folders can be shown in the sprite; other
			// asset types are logged and skipped.
			if (foundMetadata.AssetType != ItemAssetType.Image && foundMetadata.AssetType != ItemAssetType.AnimationGIF && foundMetadata.AssetType != ItemAssetType.AnimationFolder)
			{
				UnityEngine.Debug.LogWarning("[MultiSelectionWindowTest] Item type not supported for preview: " + foundMetadata.AssetType);
				return;
			}
		}
		
		// Goes through the full path via CreateOrGetCachedFromFilePath, and the same cached image
		// is then reused by every later spawn.
		currentCachedImage = CachedImageNormalOrAnimated.CreateOrGetCachedFromFilePath(foundMetadata.ItemFileNameWithFullPath);
		ItemPreviewSprite.SetImage(currentCachedImage);
	}

	// callback for when user presses some item's generic button!
	private void spawnClickedCallback(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType type)
	{
		// A no-op until a supported preview has been loaded and is valid.
		if (ItemPreviewSprite == null || currentCachedImage == null || !currentCachedImage.valid)
			return;

		UnityEngine.Debug.Log("SPAWNING!!! AAAAAAAAA");
		
		var itemTransform = ItemPreviewSprite.transform;
		// The clone shares the template's parent and copies its local rotation and scale. It is
		// activated explicitly because the template is inactive.
		var emoteGO = Instantiate(ItemPreviewSprite.gameObject, itemTransform.parent);
		emoteGO.SetActive(true);
		emoteGO.transform.localRotation = itemTransform.localRotation;
		emoteGO.transform.localScale = itemTransform.localScale;
		
		if (BounceCamera != null)
		{
			// Get outer top of viewer area in WORLD SPACE
			float y = BounceCamera.orthographicSize + 25;
			float x = 0f;

			Vector3 pos = new Vector3(x, y, itemTransform.position.z);
			
			// Put it in the scene when we shot it!
			emoteGO.transform.position = pos;
		}
		else
		{
			// Fallback to drawing without camera
			emoteGO.transform.localPosition = itemTransform.localPosition;
		}

		// With spawnCount at 0 the first clone gets sortingOrder 0, the next 1, and so on.
		var sprite = emoteGO.GetComponent<SpriteRenderer>();
		if (sprite != null)
		{
			if (sprite != null) sprite.sortingOrder = spawnCount;
		}
		spawnCount++;

		var spriteController = emoteGO.GetComponent<CachedImageViewSprite>();
		if (spriteController != null)
			spriteController.SetImage(currentCachedImage);

		// Enables the clone's circle collider if it has one.
		var emoteCollider = emoteGO.GetComponent<CircleCollider2D>();
		if (emoteCollider != null)
			emoteCollider.enabled = true;

		var emoteRigidbody = emoteGO.GetComponent<Rigidbody2D>();
		// The camera is assigned before Init so Init runs with it in place; only clones with a
		// SpawnedTwitchViewer are tracked in spawnedViewers.
		var viewer = emoteGO.GetComponent<SpawnedTwitchViewer>();
		if (viewer != null)
		{
			viewer.BounceCamera = BounceCamera;
			viewer.	Init();
			spawnedViewers.Add(viewer);
		}

		// Apply a small random force to bounce the emote around and give it life
		if (emoteRigidbody != null)
		{
			// Sideways impulse is drawn from -43 to 43 and torque from -4000 to 4000; no vertical
			// impulse is added.
			float randomRange = 43f;

			float randomXForce = RandomHelper.RandomFloatInclusive(-randomRange, randomRange);
			emoteRigidbody.AddForce(new Vector2(randomXForce, 0f), ForceMode2D.Impulse);
			emoteRigidbody.AddTorque(RandomHelper.RandomFloatInclusive(-4000f, 4000f));
		}
	}

	public void DeleteAllSpawnedViewers()
	{
		// Destroyed clones are pruned first so ExpireNow is only called on live ones; the list is
		// then cleared whatever ExpireNow does to each clone.
		spawnedViewers.RemoveAll(v => v == null);
		foreach (var viewer in spawnedViewers)
		{
			viewer.ExpireNow();
		}

		spawnedViewers.Clear();
	}

	/// <summary>
	/// Forwards StartFight to every tracked clone without pruning the list first.
	/// </summary>
	public void StartFight()
	{
		foreach (var viewer in spawnedViewers)
		{
			viewer?.StartFight();
		}
	}
}
