/*
 * Edits named groups of Live2D ArtMeshes that are stored in a model's JSON. The model's group list
 * is offered first. Picking an entry opens a settings window next to a long ArtMesh list.
 * Membership is changed by toggling list rows, by clicking on the model, or by bulk add and remove
 * through an ID substring or a UserData tag filter. On OK, closeArtMeshList writes the group into
 * ModelArtMeshGroups, saves the model, resets all per-edit fields and reopens the group list. The
 * same component also offers a plain group picker for other callers (SelectArtMeshGroup) and a
 * static cleanup of loaded groups (SanityCheckGroups).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Live2D.Cubism.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton component that edits the groups of one model at a time, held in vtsModel. Every
/// per-edit field below is filled in editOrCreateArtMeshGroup and cleared again in
/// closeArtMeshList, so only one editor session can be live at once.
/// </summary>
public class ArtMeshGroupSetup : SingletonMonoBehaviour<ArtMeshGroupSetup>
{
	public const string LOG_TAG = "[ArtMeshGroups]";

	/// <summary>
	/// The same text is passed as a literal request ID when the ArtMesh list is opened in
	/// editOrCreateArtMeshGroup.
	/// </summary>
	private const string ARTMESH_SELECTION_REQUEST_ID = "ArtMeshGroupSetup_ArtMeshSelectionRequest";

	/// <summary>
	/// Help page address for the group editor. The same address is also written inline at each
	/// help, info and list call below, so changing it here does not change those calls.
	/// </summary>
	public const string ARTMESH_GROUP_INFO_URL = "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups";

	private const string ARTMESH_GROUP_INFO_USERDATA_TAGS_URL = "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups#artmesh-userdata-tags";

	/// <summary>
	/// Longest group name shown in the group list on desktop before addGroupsFromModel shortens it
	/// with an ellipsis. The mobile limit below is used on every other platform.
	/// </summary>
	private const int MAX_CHARS_SHOW_GROUP_NAME_DESKTOP = 29;

	private const int MAX_CHARS_SHOW_GROUP_NAME_MOBILE = 16;

	/// <summary>
	/// Caps how many layer IDs are written into the save log line in closeArtMeshList.
	/// </summary>
	private const int MAX_LAYER_COUNT_TO_LOG = 120;

	/// <summary>
	/// Caps how many UserData tags appear in the tag help text and in the tag confirmation dialog.
	/// </summary>
	private const int MAX_TAGS_SHOW = 60;

	/// <summary>
	/// Alpha used to dim long ID and tag lists so that they read as secondary text.
	/// </summary>
	private const float LIGHT_TEXT_ALPHA = 0.7623f;

	private VTubeStudioModel vtsModel;

	/// <summary>
	/// True while the group editor is open. Update checks clicks on the model only while this is
	/// set.
	/// </summary>
	private bool artMeshListIsOpen;

	/// <summary>
	/// Last search text typed into the ArtMesh list, stored trimmed. The sort buttons reuse it to
	/// rebuild the list in a new order.
	/// </summary>
	private string currentArtMeshListFilter = string.Empty;

	private MultiSelectionWindow selectionWindow;

	private ArtMeshLongListWidget artMeshList;

	/// <summary>
	/// Maps every indexed ArtMesh ID of the model to whether it is in the group being edited. It is
	/// rebuilt with all keys on open, updated by list toggles and bulk decisions, and on OK it is
	/// the only source for the group's Entries.
	/// </summary>
	private Dictionary<string, bool> includedArtMeshesInCurrentlyEditingGroup = new Dictionary<string, bool>();

	/// <summary>
	/// Order of the visible ArtMesh list. ByArtMeshOrder keeps draw order; ByArtMeshID sorts by ID
	/// text.
	/// </summary>
	private ArtMeshSortType currentSortType;

	/// <summary>
	/// Raw text of the four bulk add/remove fields. getMatching trims it, and an empty or blank
	/// filter matches everything because every string contains the empty string.
	/// </summary>
	private string filter_AddByID = string.Empty;

	private string filter_RemoveByID = string.Empty;

	private string filter_AddByUserData = string.Empty;

	private string filter_RemoveByUserData = string.Empty;

	/// <summary>
	/// Highlight component attached to each drawable while the editor is open. closeArtMeshList
	/// removes these components again.
	/// </summary>
	private Dictionary<CubismDrawable, ArtMeshIdentification_SingleColor> artMeshIdentifiers = new Dictionary<CubismDrawable, ArtMeshIdentification_SingleColor>();

	/// <summary>
	/// Maps each trimmed UserData tag to the drawables that carry it. It is built by
	/// prepareUserDataTagMatcher and searched by getMatching for the UserData rows.
	/// </summary>
	private Dictionary<string, List<CubismDrawable>> artMeshTagsToArtMeshes = new Dictionary<string, List<CubismDrawable>>();

	/// <summary>
	/// UI rows whose second text line shows live match counts. These are null outside an editor
	/// session, so the updateUIItem methods must run only while the editor is open.
	/// </summary>
	private MultiSelectionItemData uiItem_AddByID;

	private MultiSelectionItemData uiItem_RemoveByID;

	private MultiSelectionItemData uiItem_AddByUserData;

	private MultiSelectionItemData uiItem_RemoveByUserData;

	/// <summary>
	/// Non-blank tags known when the editor opened, plus their dimmed comma list for help texts.
	/// </summary>
	private List<string> allUserDataTags = new List<string>();

	private string allUserDataTagsFormattedString = string.Empty;

	/// <summary>
	/// Tells whether OK updates currentGroup in place or creates and appends a new group. It also
	/// decides whether the delete button exists.
	/// </summary>
	private bool isEditingExistingGroup;

	/// <summary>
	/// The group being edited. It stays null for a new group until OK creates the group in
	/// closeArtMeshList.
	/// </summary>
	private ArtMeshGroup currentGroup;

	/// <summary>
	/// Set by prepareUserDataTagMatcher. It must be set before the tag help line is built, and it
	/// blocks the UserData buttons when false.
	/// </summary>
	private bool currentModelHasTags;

	/// <summary>
	/// Click detection on the model: a press counts as a click only if it is released less than
	/// clickThreshold pixels away and less than timeThreshold seconds later. For example, a 15 px
	/// drag or a 0.5 s hold is ignored.
	/// </summary>
	private Vector3 mouseDownPosition = Vector3.zero;

	private float mouseDownTime = 0f;

	private float clickThreshold = 10f;

	private float timeThreshold = 0.3f;

	/// <summary>
	/// True only between a press and its release seen by clickCheck. A release whose press happened
	/// before the editor opened is therefore ignored.
	/// </summary>
	private bool isPressing;

	public ArtMeshDataAdder ArtMeshDataAdderWindow;

	public Texture2D PlusTexture;

	public Texture2D MinusTexture;

	public Texture2D AddNewGroupIconTexture;

	/// <summary>
	/// Live group name from the text field, stored trimmed. The save button, the overwrite warning
	/// and the saved name all read it.
	/// </summary>
	private string groupName = string.Empty;

	/// <summary>
	/// Name of the group when the editor opened. It is used for the rename log and the delete
	/// prompt, so edits typed afterwards do not affect those.
	/// </summary>
	private string initialGroupName = string.Empty;

	/// <summary>
	/// Default colours for list-selected and unselected ArtMeshes. The colours actually used are
	/// loaded from config on each open and written back on each change.
	/// </summary>
	public static readonly Color DEFAULT_HIGHLIGHT_COLOR = new Color(1f, 0.3255f, 0.8902f, 1f);

	public static readonly Color DEFAULT_UNHIGHLIGHT_COLOR = new Color(0.3451f, 0.8667f, 1f, 1f);

	private Color highlightColor = DEFAULT_HIGHLIGHT_COLOR;

	private Color unhighlightColor = DEFAULT_UNHIGHLIGHT_COLOR;

	/// <summary>
	/// State of the plain group picker. It is set in SelectArtMeshGroup and cleared in
	/// artMeshGroupSelected. While active is true, further picker requests are refused.
	/// </summary>
	private bool genericSelection_active;

	private VTubeStudioModel genericSelection_vtsModel;

	private Action<VTubeStudioModel, bool, ArtMeshGroup> genericSelection_callback;

	/// <summary>
	/// True only during the CancelFast call inside ItemLoadedUnloaded. closeArtMeshList reads it to
	/// skip visualizer removal and to skip reopening the group list for a deleted item.
	/// </summary>
	private bool itemWasJustDeleted;

	private void Awake()
	{
		// Registers this component as the singleton in Awake. Unity runs Awake before any Start,
		// so the registration happens before the lookups that run in Start.
		InitializeSingleton(this);
	}

	private void Start()
	{
		// Caches the settings window and the ArtMesh list widget that every editor session drives.
		selectionWindow = MultiSelectionWindow.GetInstance();
		artMeshList = SingletonMonoBehaviour<ArtMeshLongListWidget>.Instance();
	}

	private void Update()
	{
		// Checks for model clicks only while an editor session is open for a set model.
		if (artMeshListIsOpen && !(vtsModel == null))
		{
			clickCheck();
		}
	}

	/// <summary>
	/// Shows the first screen: a fixed "add new group" entry at index 0, followed by one entry per
	/// existing group. newGroupOrEditGroupSelected relies on that fixed index 0 to tell creating
	/// from editing. Sets vtsModel, which the whole editor session then uses.
	/// </summary>
	public void OpenGroupSelectionListWindowFor(VTubeStudioModel model)
	{
		vtsModel = model;
		List<GenericSelectionItemMetadata<ArtMeshGroup>> selectionItems = new List<GenericSelectionItemMetadata<ArtMeshGroup>>();
		GenericSelectionItemMetadata<ArtMeshGroup> addNewGroupItem = new GenericSelectionItemMetadata<ArtMeshGroup>
		{
			ItemID = "AddNewGroup",
			ItemText = L.GetString("artm_grp_add_new_group"),
			ItemSubText = string.Empty,
			ItemGenericObject = null,
			IconRight = AddNewGroupIconTexture,
			BackgroundColor = Colors.Color.SpecialSelectionListItemColor
		};
		selectionItems.Add(addNewGroupItem);
		string editGroupPrefix = L.GetString("artm_grp_edit_group");
		// Appends the model's groups after the add entry and returns how many it added. The number
		// is used only for the log line.
		int groupCount = addGroupsFromModel(selectionItems, vtsModel, editGroupPrefix + " ");
		List<ArtMeshGroup> modelArtMeshGroups = vtsModel.ModelJSON.ArtMeshDetails.ModelArtMeshGroups;
		string selectionMessage = L.GetString("select_what_to_do_general");
		string helpString = L.GetString("artm_grp_main_help_info");
		string helpURL = "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups";
		bool allowSearch = true;
		string groupCountInfo = $"Model currently has {groupCount} layer group{StringHelper.Plural(groupCount)}.";
		if (vtsModel.IsItem())
		{
			Debug.Log("[ArtMeshGroups] Loading layer group list for item Live2D model \"" + (vtsModel.GetItemInfo().ItemName ?? "NO-NAME") + "\". " + groupCountInfo);
		}
		else
		{
			Debug.Log("[ArtMeshGroups] Loading layer group list for Live2D model \"" + (vtsModel.ModelJSON.Name ?? "NO-NAME") + "\". " + groupCountInfo);
		}
		// The picker answers asynchronously through newGroupOrEditGroupSelected.
		SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartGenericListSelection(newGroupOrEditGroupSelected, selectionItems, selectionMessage, helpString, helpURL, allowSearch);
	}

	/// <summary>
	/// Routes the group-list answer. A cancel leaves the editor flow. Index 0 with no group object
	/// means "add new group". A later index that carries a group means edit that group. Any other
	/// combination falls through without action.
	/// </summary>
	private void newGroupOrEditGroupSelected(bool success, int selectedItemOffsetInList, GenericSelectionItemMetadata<ArtMeshGroup> selectedItemMetadata)
	{
		if (!success)
		{
			artMeshGroupStuffAllDone();
		}
		else if (selectedItemOffsetInList == 0 && selectedItemMetadata.ItemGenericObject == null)
		{
			editOrCreateArtMeshGroup(null);
		}
		else if (selectedItemOffsetInList > 0 && selectedItemMetadata.ItemGenericObject != null)
		{
			editOrCreateArtMeshGroup(selectedItemMetadata.ItemGenericObject);
		}
	}

	/// <summary>
	/// Leaves the group flow after a cancel on the group list. For an item model it returns to that
	/// item's pin settings; for the main model it returns to the config window and the ArtMesh data
	/// action list.
	/// </summary>
	private void artMeshGroupStuffAllDone()
	{
		// Both values are read before vtsModel is cleared, because reading them needs the model.
		bool isItem = vtsModel.IsItem();
		SceneItem sceneItem = (isItem ? vtsModel.GetItemInfo().SceneItemComponent : null);
		vtsModel = null;
		if (isItem)
		{
			SingletonMonoBehaviour<ItemPinSettings>.Instance().ShowConfigForItem(sceneItem);
			return;
		}
		ConfigWindowController.Instance().Show();
		ArtMeshDataAdderWindow.ShowArtMeshDataAdderActionList();
	}

	/// <summary>
	/// Opens the editor for groupToEdit, or for a new group when groupToEdit is null. It fills the
	/// membership map, adds the highlight components, reads the tags, builds the settings window
	/// rows, opens the ArtMesh list and refreshes every count once.
	/// </summary>
	private void editOrCreateArtMeshGroup(ArtMeshGroup groupToEdit)
	{
		// A model with no indexed ArtMeshes or no JSON cannot be edited. The delayed close that
		// follows runs as a cancel, which saves nothing and reopens the group list.
		if (vtsModel == null || vtsModel.IndexedArtMeshes == null || vtsModel.IndexedArtMeshes.Count <= 0 || vtsModel.ModelJSON == null)
		{
			Debug.LogError("[ArtMeshGroups] Could not open ArtMesh group editor because the model is invalid or does not have any ArtMeshes.");
			InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("artm_grp_no_artmeshes"), null, false, true);
			StartCoroutine(waitThenCloseArtMeshList());
			return;
		}
		// Setting this first makes Update start click checks right away.
		artMeshListIsOpen = true;
		isEditingExistingGroup = groupToEdit != null;
		currentGroup = (isEditingExistingGroup ? groupToEdit : null);
		groupName = ((isEditingExistingGroup && groupToEdit.Name != null) ? groupToEdit.Name : string.Empty);
		// An existing group with null or empty Entries opens with nothing included.
		bool groupHasEntries = isEditingExistingGroup && groupToEdit.Entries != null && groupToEdit.Entries.Count > 0;
		string modelName = vtsModel.ModelJSON.Name;
		int artMeshCount = vtsModel.IndexedArtMeshes.Count;
		int includedCount = 0;
		// The map gets one key per indexed ArtMesh. When editing, a key starts as true only if the
		// group already lists that ID. For example, a group with 3 of 80 IDs gives 80 keys, of
		// which 3 are true.
		includedArtMeshesInCurrentlyEditingGroup.Clear();
		foreach (KeyValuePair<string, int> indexedArtMesh in vtsModel.IndexedArtMeshes)
		{
			bool included = groupHasEntries && currentGroup.HasArtMesh(indexedArtMesh.Key);
			includedArtMeshesInCurrentlyEditingGroup.Add(indexedArtMesh.Key, included);
			if (included)
			{
				includedCount++;
			}
		}
		string itemSuffix = (vtsModel.IsItem() ? " (item)" : "");
		string groupInfoLog = (isEditingExistingGroup ? string.Format("Editing existing group \"{0}\" with {1} included ArtMesh{2}.", groupName, includedCount, (includedCount == 1) ? "" : "es") : "Creating new group.");
		Debug.Log(string.Format("{0} Opening ArtMesh group editor for model \"{1}\"{2} with {3} ArtMesh{4}.", "[ArtMeshGroups]", modelName, itemSuffix, artMeshCount, (artMeshCount == 1) ? "" : "es"));
		Debug.Log("[ArtMeshGroups] " + groupInfoLog);
		// Adds the highlight components now; the visible list does not exist yet.
		addRemoveArtMeshVisualizers(vtsModel, add: true, itemDeleted: false);
		// Must run before the tag help line at the UserData rows is built, because that line reads
		// currentModelHasTags and the formatted tag list set here.
		prepareUserDataTagMatcher(vtsModel);
		// AllowedItems -1 is passed as given. The OK button is enabled only by enableSaveButton.
		// Before submitting, shouldShowOverwriteWarning decides whether to ask about overwriting a
		// same-named group. A delete button exists only when an existing group is edited.
		MultiSelectionWindowRequest multiSelectionWindowRequest = new MultiSelectionWindowRequest
		{
			AllowedItems = -1,
			ReSortMode = MultiSelectionRequestSortMode.DoNotReSort,
			ShowHelp = true,
			ShowAreYouSureOnSubmit = true,
			ShowFreezeModelButton = true,
			HelpString = L.GetString("artm_grp_main_help_info"),
			AreYouSureOnSubmitText = L.GetString("artm_grp_already_exists_overwrite"),
			HelpURL = "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups",
			ExplanationString = getMultiSelectionListTopText(),
			WindowClosedCallback = closeArtMeshList,
			OkCheckFunction = enableSaveButton,
			OkButtonBlockedTooltip = saveButtonBlockedTooltip,
			DeleteButtonCallback = (isEditingExistingGroup ? new Action(deleteCurrentlyEditingGroupButtonClicked) : null),
			AskBeforSubmitFunction = shouldShowOverwriteWarning
		};
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SectionDivider_______________________________________________________________________________________("General Group Info").SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
			.SetFirstLine(L.GetString("artm_grp_section_group_info"));
		// Captures the name as it was on open. The field uses it as its initial, current and
		// default text, and closeArtMeshList compares against it to log a rename.
		initialGroupName = groupName;
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.TextRegular).SetInfoType(MultiSelectionRequestUIInfoType.None)
			.SetFirstLine(L.GetString("artm_grp_group_name"))
			.SetSecondLine(string.Empty)
			.SetTextChangedCallback(textChanged_GroupName)
			.SetInitialText(initialGroupName)
			.SetCurrentText(initialGroupName)
			.SetDefaultText(initialGroupName);
		// Loads the stored highlight colour, falling back to the default. highlightColorUpdated
		// writes changes back to config right away.
		highlightColor = ConfigManager.GetColor(ConfigManager.C_LAYER_GROUP_HIGHLIGHT_COLOR, DEFAULT_HIGHLIGHT_COLOR);
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.Color).SetInfoType(MultiSelectionRequestUIInfoType.None)
			.SetColorUpdatedCallback(highlightColorUpdated)
			.SetFirstLine(L.GetString("artm_grp_highlight_color_a"))
			.SetSecondLine(L.GetString("artm_grp_highlight_color_b"))
			.SetColorIncludeAlpha(true)
			.SetInitialColor(highlightColor)
			.SetCurrentColor(highlightColor)
			.SetDefaultColor(DEFAULT_HIGHLIGHT_COLOR);
		unhighlightColor = ConfigManager.GetColor(ConfigManager.C_LAYER_GROUP_UNHIGHLIGHT_COLOR, DEFAULT_UNHIGHLIGHT_COLOR);
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.Color).SetInfoType(MultiSelectionRequestUIInfoType.None)
			.SetColorUpdatedCallback(unhighlightColorUpdated)
			.SetFirstLine(L.GetString("artm_grp_unhighlight_color_a"))
			.SetSecondLine(L.GetString("artm_grp_unhighlight_color_b"))
			.SetColorIncludeAlpha(true)
			.SetInitialColor(unhighlightColor)
			.SetCurrentColor(unhighlightColor)
			.SetDefaultColor(DEFAULT_UNHIGHLIGHT_COLOR);
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SectionDivider_______________________________________________________________________________________("Add or remove by ID").SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
			.SetFirstLine(L.GetString("artm_grp_section_add_remove_layer_a"));
		// Add-by-ID row. Its reset button shows the plus texture and is set not to clear the text,
		// so it acts as an "apply" button that opens the confirmation. Each edit of the text
		// refreshes the match counts.
		uiItem_AddByID = multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.TextRegular).SetInfoType(MultiSelectionRequestUIInfoType.None)
			.SetFirstLine(L.GetString("artm_grp_add_by_id"))
			.SetResetButtonTexture(PlusTexture)
			.SetSecondLine(string.Empty)
			.SetInitialText(string.Empty)
			.SetCurrentText(string.Empty)
			.SetDefaultText(string.Empty)
			.SetDoNotResetWhenResetButtonClicked(true)
			.SetTextChangedCallback(textChanged_AddByID)
			.SetResetButtonCallback(buttonClicked_AddByID);
		// Remove-by-ID row, built the same way with the minus texture.
		uiItem_RemoveByID = multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.TextRegular).SetInfoType(MultiSelectionRequestUIInfoType.None)
			.SetFirstLine(L.GetString("artm_grp_remove_by_id"))
			.SetResetButtonTexture(MinusTexture)
			.SetSecondLine(string.Empty)
			.SetInitialText(string.Empty)
			.SetCurrentText(string.Empty)
			.SetDefaultText(string.Empty)
			.SetDoNotResetWhenResetButtonClicked(true)
			.SetTextChangedCallback(textChanged_RemoveByID)
			.SetResetButtonCallback(buttonClicked_RemoveByID);
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SectionDivider_______________________________________________________________________________________("Add or remove by UserData").SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
			.SetFirstLine(L.GetString("artm_grp_section_add_remove_layer_b"));
		// Help text shared by both UserData rows. It lists all tags when the model has any, and
		// otherwise shows the no-tags text.
		string tagHelpLine = L.GetString("artm_grp_tag_info_1") + "\n\n" + L.GetString("artm_grp_tag_info_2") + "\n\n\n" + (currentModelHasTags ? (L.GetString("artm_grp_all_tags_list") + "\n\n" + allUserDataTagsFormattedString) : L.GetString("artm_grp_no_tags"));
		// Both UserData rows route their button to one handler, with the direction passed as Add
		// or Remove.
		uiItem_AddByUserData = multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.TextRegular).SetInfoType(MultiSelectionRequestUIInfoType.Questionmark).SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups#artmesh-userdata-tags")
			.SetHelpLine(tagHelpLine)
			.SetFirstLine(L.GetString("artm_grp_add_by_userdata"))
			.SetResetButtonTexture(PlusTexture)
			.SetSecondLine(string.Empty)
			.SetInitialText(string.Empty)
			.SetCurrentText(string.Empty)
			.SetDefaultText(string.Empty)
			.SetDoNotResetWhenResetButtonClicked(true)
			.SetTextChangedCallback(textChanged_AddByUserData)
			.SetResetButtonCallback(delegate
			{
				buttonClicked_AddOrRemoveByUserData(AddOrRemoveLayer.Add);
			});
		uiItem_RemoveByUserData = multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.TextRegular).SetInfoType(MultiSelectionRequestUIInfoType.Questionmark).SetHelpURLMoreInfo("https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups#artmesh-userdata-tags")
			.SetHelpLine(tagHelpLine)
			.SetFirstLine(L.GetString("artm_grp_remove_by_userdata"))
			.SetResetButtonTexture(MinusTexture)
			.SetSecondLine(string.Empty)
			.SetInitialText(string.Empty)
			.SetCurrentText(string.Empty)
			.SetDefaultText(string.Empty)
			.SetDoNotResetWhenResetButtonClicked(true)
			.SetTextChangedCallback(textChanged_RemoveByUserData)
			.SetResetButtonCallback(delegate
			{
				buttonClicked_AddOrRemoveByUserData(AddOrRemoveLayer.Remove);
			});
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SectionDivider_______________________________________________________________________________________("Layer Sorting").SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
			.SetFirstLine(L.GetString("artm_grp_section_sort"));
		// Two sort buttons. sortListButtonClicked acts only on a plain click interaction, and it
		// re-runs the stored text filter in the chosen order.
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).SetInfoType(MultiSelectionRequestUIInfoType.None)
			.SetHideResetButtonForGenericButton(true)
			.SetGenericButtonText(L.GetString("general_sort_m") + "  " + L.GetString("artm_grp_sort_m_order"))
			.SetFirstLine(L.GetString("artm_grp_sort_by_order"))
			.SetSecondLine(string.Empty)
			.SetGenericButtonCallback(delegate(MultiSelectionItem _, MultiSelectionItemGenericButtonInteractionType clickType)
			{
				sortListButtonClicked(ArtMeshSortType.ByArtMeshOrder, clickType);
			});
		multiSelectionWindowRequest.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.GenericButton).SetInfoType(MultiSelectionRequestUIInfoType.None)
			.SetHideResetButtonForGenericButton(true)
			.SetGenericButtonText(L.GetString("general_sort_m") + "  " + L.GetString("artm_grp_sort_m_id"))
			.SetFirstLine(L.GetString("artm_grp_sort_by_id"))
			.SetSecondLine(string.Empty)
			.SetGenericButtonCallback(delegate(MultiSelectionItem _, MultiSelectionItemGenericButtonInteractionType clickType)
			{
				sortListButtonClicked(ArtMeshSortType.ByArtMeshID, clickType);
			});
		// After the window is shown, the list state is reset to draw order with no filter, and the
		// cached draw order is refreshed before the list reads it.
		selectionWindow.ShowForResult(multiSelectionWindowRequest);
		currentSortType = ArtMeshSortType.ByArtMeshOrder;
		currentArtMeshListFilter = string.Empty;
		vtsModel.ArtMeshOrders.UpdateCachedOrders();
		// Only IDs whose map value is true are passed, so for a new group this list starts empty.
		List<string> simpleTextItems = includedArtMeshesInCurrentlyEditingGroup.Where((KeyValuePair<string, bool> kv) => kv.Value).Select((KeyValuePair<string, bool> kv) => kv.Key).ToList();
		Vector2 size = new Vector2(100f, 210f);
		string titleString = getMeshListTitleString();
		string bottomStringWhenHidden = null;
		string requestSpecialInfo = null;
		// Opens the ArtMesh list with artMeshListFilterChanged for its search bar, selected for
		// row toggles, helpClickedInArtMeshList for its help button, and sliderText and
		// infoBarText as text providers.
		artMeshList.OpenListForModel(vtsModel, "ArtMeshGroupSetup_ArtMeshSelectionRequest", true, false, false, false, true, -1, false, artMeshListFilterChanged, titleString, bottomStringWhenHidden, requestSpecialInfo, helpClickedInArtMeshList, selected, null, null, null, false, sliderText, infoBarText, null, null, null, size, simpleTextItems);
		InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("artm_grp_click_model_info"), "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups", true);
		// One refresh so that the counts and highlight colours match the starting selection before
		// any input.
		filterChangedUpdateUI();
	}

	/// <summary>
	/// Rewrites both headers: the list title and the settings window's explanation text.
	/// </summary>
	private void updateListTopText()
	{
		artMeshList.UpdateTopText(getMeshListTitleString());
		selectionWindow.ExplanationText.text = getMultiSelectionListTopText();
	}

	/// <summary>
	/// Two-line list title: "in group" with selected/total and "in list" with shown/total. For
	/// example, 12 selected and 30 shown of 80 ArtMeshes gives 12/80 and 30/80.
	/// </summary>
	private string getMeshListTitleString()
	{
		if (vtsModel == null || vtsModel.IndexedArtMeshes == null)
		{
			return "-";
		}
		System.Tuple<string, string> includedAndShownArtMeshStrings = getIncludedAndShownArtMeshStrings();
		return L.GetString("artm_grp_in_group") + " " + includedAndShownArtMeshStrings.Item1 + "\n" + L.GetString("artm_grp_in_list") + " " + includedAndShownArtMeshStrings.Item2;
	}

	/// <summary>
	/// Reads the selected and shown counts from the list widget, not from the membership map. The
	/// selected number gets the active colour, and each whole fraction gets the inactive colour.
	/// Without a model it returns two empty strings.
	/// </summary>
	private System.Tuple<string, string> getIncludedAndShownArtMeshStrings()
	{
		if (vtsModel == null || vtsModel.IndexedArtMeshes == null)
		{
			return new System.Tuple<string, string>(string.Empty, string.Empty);
		}
		int count = vtsModel.IndexedArtMeshes.Count;
		int numberOfShownArtMeshes = artMeshList.GetNumberOfShownArtMeshes();
		int numberOfSelectedArtMeshes = artMeshList.GetNumberOfSelectedArtMeshes();
		Color activeColor = Colors.Color.ArtMeshGroupColor_Active;
		Color inactiveColor = Colors.Color.ArtMeshGroupColor_Inactive;
		string selectedCountString = StringHelper.GetInColor(numberOfSelectedArtMeshes, activeColor);
		string includedString = StringHelper.GetInColor($"{selectedCountString}/{count}", inactiveColor);
		string shownString = StringHelper.GetInColor($"{numberOfShownArtMeshes}/{count}", inactiveColor);
		return new System.Tuple<string, string>(includedString, shownString);
	}

	/// <summary>
	/// Closes the editor as a cancel after a 0.1 s wait and two end-of-frame waits. It is used when
	/// the editor could not open.
	/// </summary>
	private IEnumerator waitThenCloseArtMeshList()
	{
		yield return new WaitForSeconds(0.1f);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		closeArtMeshList(MultiSelectionWindowCloseType.ClosedCancel);
	}

	/// <summary>
	/// Ends an editor session. It closes the list and removes the highlights. On OK it creates or
	/// updates the group, removes other groups with the same name, rebuilds Entries, and saves. It
	/// then clears every per-edit field and reopens the group list, unless the item being edited
	/// was just deleted.
	/// </summary>
	private void closeArtMeshList(MultiSelectionWindowCloseType closeType)
	{
		artMeshList.CloseListNow();
		// Removal is skipped inside addRemoveArtMeshVisualizers when the item was deleted, because
		// its drawables went with it.
		addRemoveArtMeshVisualizers(vtsModel, add: false, itemWasJustDeleted);
		artMeshList.ResetSavedPosition();
		artMeshListIsOpen = false;
		if (closeType == MultiSelectionWindowCloseType.ClosedOK)
		{
			if (!isEditingExistingGroup)
			{
				// A new group gets a UUID not used by any group of this model and is appended
				// before the duplicate check. The duplicate check therefore excludes it by
				// reference.
				string newGroupID = getNewArtMeshGroupIDForModel(vtsModel);
				currentGroup = new ArtMeshGroup
				{
					ID = newGroupID,
					Name = groupName,
					Entries = new List<string>()
				};
				vtsModel.ModelJSON.ArtMeshDetails.ModelArtMeshGroups.Add(currentGroup);
			}
			// The name set at creation is replaced here with the trimmed text, for both new and
			// edited groups.
			currentGroup.Name = groupName.Trim();
			// Every other group whose trimmed name equals this one, ignoring case, is removed, so
			// saving "Eyes" deletes an existing "eyes ". The ToList snapshot is needed because
			// removing from the list while enumerating it directly would throw.
			foreach (ArtMeshGroup duplicateGroup in (from g in vtsModel.ModelJSON.ArtMeshDetails.ModelArtMeshGroups
				where g != currentGroup && string.Equals(g.Name?.Trim(), currentGroup.Name, StringComparison.InvariantCultureIgnoreCase)
				select g).ToList())
			{
				vtsModel.ModelJSON.ArtMeshDetails.ModelArtMeshGroups.Remove(duplicateGroup);
				Debug.Log("[ArtMeshGroups] Removed existing group with name \"" + duplicateGroup.Name + "\" (" + duplicateGroup.ID + ") because a new group with the same name was created (" + currentGroup.ID + ").");
			}
			// Entries is rebuilt only from the map's true values. Any old entry whose ID is not
			// among the indexed ArtMeshes has no map key, so it is not kept.
			currentGroup.Entries.Clear();
			foreach (KeyValuePair<string, bool> artMeshInclusion in includedArtMeshesInCurrentlyEditingGroup)
			{
				if (artMeshInclusion.Value)
				{
					currentGroup.Entries.Add(artMeshInclusion.Key);
				}
			}
			// The comparison ignores case and outer spaces, so a rename that only changes case is
			// not logged.
			if (isEditingExistingGroup && !initialGroupName.Trim().Equals(groupName.Trim(), StringComparison.CurrentCultureIgnoreCase))
			{
				Debug.Log("[ArtMeshGroups] Changed layer group name from \"" + initialGroupName.Trim() + "\" to \"" + groupName.Trim() + "\" (" + currentGroup.ID + ").");
			}
			// At most MAX_LAYER_COUNT_TO_LOG IDs are listed, with the given text used when the
			// group is empty.
			string includedLayersLog = StringHelper.CommaListPlusAfter(currentGroup.Entries, MAX_LAYER_COUNT_TO_LOG, "The following layers are included: ", "Group contains no layers");
			Debug.Log(string.Format("{0} Saving group \"{1}\". Layer count is {2} and group ID is {3}. {4}.", "[ArtMeshGroups]", groupName.Trim(), currentGroup.Entries.Count, currentGroup.ID, includedLayersLog));
			VTubeStudioModelLoader.Instance().SaveModel(vtsModel.ModelJSON);
		}
		else if (isEditingExistingGroup)
		{
			Debug.Log("[ArtMeshGroups] Canceled layer group editing for group \"" + currentGroup.Name + "\" (" + currentGroup.ID + ").");
		}
		else
		{
			Debug.Log("[ArtMeshGroups] Canceled layer group editing for new group. No group will be created.");
		}
		// Clears every per-edit field so the next session starts from nothing. The four UI row
		// references are dropped, because the updateUIItem methods would otherwise touch rows of a
		// closed window.
		includedArtMeshesInCurrentlyEditingGroup.Clear();
		artMeshTagsToArtMeshes.Clear();
		artMeshIdentifiers.Clear();
		allUserDataTags.Clear();
		isEditingExistingGroup = false;
		currentModelHasTags = false;
		currentGroup = null;
		initialGroupName = string.Empty;
		groupName = string.Empty;
		allUserDataTagsFormattedString = string.Empty;
		currentArtMeshListFilter = string.Empty;
		uiItem_AddByID = null;
		uiItem_RemoveByID = null;
		uiItem_AddByUserData = null;
		uiItem_RemoveByUserData = null;
		filter_AddByID = string.Empty;
		filter_RemoveByID = string.Empty;
		filter_AddByUserData = string.Empty;
		filter_RemoveByUserData = string.Empty;
		currentSortType = ArtMeshSortType.ByArtMeshOrder;
		// After an item deletion there is no model to return to, so the reference is dropped
		// instead of reopening the group list.
		if (itemWasJustDeleted)
		{
			vtsModel = null;
		}
		else
		{
			OpenGroupSelectionListWindowFor(vtsModel);
		}
	}

	/// <summary>
	/// Returns a random UUID that no group of the model already uses as its ID, compared with
	/// StringHelper.EQ. It redraws until one is free. When the model, its JSON, or its group list
	/// is missing, the first UUID is returned without a check.
	/// </summary>
	private static string getNewArtMeshGroupIDForModel(VTubeStudioModel vtsModelToGenerateGroupIDFor)
	{
		List<ArtMeshGroup> groups;
		if (vtsModelToGenerateGroupIDFor == null)
		{
			groups = null;
		}
		else
		{
			ModelDefinitionJSON modelJSON = vtsModelToGenerateGroupIDFor.ModelJSON;
			if (modelJSON == null)
			{
				groups = null;
			}
			else
			{
				ArtMeshDetails artMeshDetails = modelJSON.ArtMeshDetails;
				groups = artMeshDetails?.ModelArtMeshGroups;
			}
		}
		string newID;
		if (groups == null)
		{
			return HashHelper.GetRandomUUID();
		}
		do
		{
			newID = HashHelper.GetRandomUUID();
		}
		while (groups.Any((ArtMeshGroup group) => StringHelper.EQ(group.ID, newID)));
		return newID;
	}

	/// <summary>
	/// Info text for the list's help button: the count and the IDs currently marked in the
	/// membership map, with at most 120 IDs listed, or the "none selected" text.
	/// </summary>
	private void helpClickedInArtMeshList()
	{
		List<string> includedIDs = (from kv in includedArtMeshesInCurrentlyEditingGroup
			where kv.Value
			select kv.Key).ToList();
		int count = includedIDs.Count;
		bool hasIncluded = count > 0;
		string includedIDList = StringHelper.GetWithAlphaModified(StringHelper.CommaListPlusAfter(includedIDs, 120, string.Empty, string.Empty, ",  "), LIGHT_TEXT_ALPHA);
		string infoString = (hasIncluded ? (string.Format(L.GetString("artm_grp_curr_sel_list"), StringHelper.EmphasisNonBold(count)) + "\n\n" + includedIDList) : (L.GetString("artm_grp_curr_sel_none") + "\n"));
		InfoWindowNamespace.InfoWindow.Instance().ShowInfo(infoString, "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups");
	}

	/// <summary>
	/// Enables OK only when the name has at least one non-blank character. The three window
	/// arguments are ignored. For example, "  " blocks saving.
	/// </summary>
	private bool enableSaveButton(string _1, int _2, int _3)
	{
		return groupName != null && !groupName.IsNullOrEmptyOrWhitespace() && groupName.Trim().Length > 0;
	}

	/// <summary>
	/// Tooltip shown while enableSaveButton blocks OK.
	/// </summary>
	private string saveButtonBlockedTooltip()
	{
		return L.GetString("artm_grp_invalid_group_name");
	}

	/// <summary>
	/// Uses the same rule as the duplicate removal on OK (trimmed name, case ignored, any group
	/// other than the one being edited). The prompt therefore appears exactly when saving would
	/// delete another group. For a new group every existing group is compared.
	/// </summary>
	private bool shouldShowOverwriteWarning(string _1, int _2, int _3)
	{
		return (from g in vtsModel.ModelJSON.ArtMeshDetails.ModelArtMeshGroups
			where (currentGroup == null || g != currentGroup) && string.Equals(g.Name?.Trim(), groupName.Trim(), StringComparison.InvariantCultureIgnoreCase)
			select g).ToList().Count > 0;
	}

	/// <summary>
	/// Stores the name trimmed; null becomes empty, which keeps OK disabled.
	/// </summary>
	private void textChanged_GroupName(MultiSelectionItem item, string newGroupName)
	{
		groupName = ((newGroupName == null) ? string.Empty : newGroupName.Trim());
	}

	/// <summary>
	/// Returns null for every cell, for both the slider-text provider and the info-bar provider
	/// given to the list.
	/// </summary>
	private string sliderText(LongListSimpleTextCell_Data data)
	{
		return null;
	}

	private string infoBarText(LongListSimpleTextCell_Data data)
	{
		return null;
	}

	/// <summary>
	/// Explanation text of the settings window: the editor title at 117 % size, two spacer lines at
	/// 101 % and 54 %, then the "in group" fraction. Only the first part of the tuple is used.
	/// </summary>
	private string getMultiSelectionListTopText()
	{
		System.Tuple<string, string> includedAndShownArtMeshStrings = getIncludedAndShownArtMeshStrings();
		Color inactiveColor = Colors.Color.ArtMeshGroupColor_Inactive;
		string inGroupLine = L.GetString("artm_grp_in_group") + " " + StringHelper.GetInColor(includedAndShownArtMeshStrings.Item1 ?? "", inactiveColor);
		return StringHelper.SizePercent(L.GetString("artm_grp_editor_top"), 117) + StringHelper.SizePercent("\n", 101) + StringHelper.SizePercent("\n", 54) + inGroupLine;
	}

	/// <summary>
	/// Single refresh point after any change to filters, selection, list contents or colours. It
	/// updates both headers, the four count lines and all highlight colours. It needs the four UI
	/// rows, so it is only valid inside an editor session.
	/// </summary>
	private void filterChangedUpdateUI()
	{
		updateListTopText();
		updateUIItem_AddByID();
		updateUIItem_RemoveByID();
		updateUIItem_AddByUserData();
		updateUIItem_RemoveByUserData();
		updateArtMeshVisualizers();
	}

	/// <summary>
	/// Shows how many ArtMeshes match the add-by-ID filter and how many of them would change. For
	/// example, "eye" matching 6 ArtMeshes, 2 of them already selected, shows 6 matching and 4
	/// adding.
	/// </summary>
	private void updateUIItem_AddByID()
	{
		Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> matching = getMatching(filter_AddByID, AddOrRemoveLayer.Add, AddOrRemoveBy.ArtMeshID);
		int matchingCount = matching.Item1.Count;
		int changingCount = matching.Item2.Count;
		uiItem_AddByID.UIEntryItem.SecondTextLine.text = string.Format(L.GetString("artm_grp_matching_adding"), matchingCount, StringHelper.EmphasisNonBold(changingCount));
	}

	/// <summary>
	/// Same for removal: of the matching ArtMeshes, only those currently selected are counted as
	/// changing.
	/// </summary>
	private void updateUIItem_RemoveByID()
	{
		Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> matching = getMatching(filter_RemoveByID, AddOrRemoveLayer.Remove, AddOrRemoveBy.ArtMeshID);
		int matchingCount = matching.Item1.Count;
		int changingCount = matching.Item2.Count;
		uiItem_RemoveByID.UIEntryItem.SecondTextLine.text = string.Format(L.GetString("artm_grp_matching_removing"), matchingCount, StringHelper.EmphasisNonBold(changingCount));
	}

	/// <summary>
	/// Counts for the add-by-UserData row. A drawable under two matching tags is counted once per
	/// tag.
	/// </summary>
	private void updateUIItem_AddByUserData()
	{
		Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> matching = getMatching(filter_AddByUserData, AddOrRemoveLayer.Add, AddOrRemoveBy.ArtMeshUserData);
		int matchingCount = matching.Item1.Count;
		int changingCount = matching.Item2.Count;
		uiItem_AddByUserData.UIEntryItem.SecondTextLine.text = string.Format(L.GetString("artm_grp_matching_adding"), matchingCount, StringHelper.EmphasisNonBold(changingCount));
	}

	private void updateUIItem_RemoveByUserData()
	{
		Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> matching = getMatching(filter_RemoveByUserData, AddOrRemoveLayer.Remove, AddOrRemoveBy.ArtMeshUserData);
		int matchingCount = matching.Item1.Count;
		int changingCount = matching.Item2.Count;
		uiItem_RemoveByUserData.UIEntryItem.SecondTextLine.text = string.Format(L.GetString("artm_grp_matching_removing"), matchingCount, StringHelper.EmphasisNonBold(changingCount));
	}

	/// <summary>
	/// Detects a short, still click on the model and filters the ArtMesh list to the ArtMeshes
	/// under the cursor. The search input is hidden and replaced by a "from click" label. A press
	/// and a release in the same frame are both handled in one call.
	/// </summary>
	private void clickCheck()
	{
		if (Input.GetMouseButtonDown(0))
		{
			mouseDownPosition = Input.mousePosition;
			mouseDownTime = Time.time;
			isPressing = true;
		}
		if (!Input.GetMouseButtonUp(0) || !isPressing)
		{
			return;
		}
		isPressing = false;
		float mouseMoveDistance = Vector3.Distance(mouseDownPosition, Input.mousePosition);
		float pressDuration = Time.time - mouseDownTime;
		// Either limit being reached, distance at least 10 px or duration at least 0.3 s, makes
		// the release count as a drag or a hold, which does nothing.
		if (!(mouseMoveDistance < clickThreshold) || !(pressDuration < timeThreshold))
		{
			return;
		}
		List<CubismDrawable> hitDrawables = vtsModel.RaycastAtMousePosition(false);
		// A click that hits no ArtMesh leaves the list and its filter unchanged.
		if (hitDrawables.Count > 0)
		{
			artMeshList.GetSearchBar().SetInputHidden(true);
			artMeshList.GetSearchBar().SetInputHiddenText(L.GetString("artm_grp_from_click"));
			artMeshList.FilterArtMeshes(hitDrawables.Select((CubismDrawable artMesh) => artMesh.Id).ToList());
			filterChangedUpdateUI();
		}
	}

	/// <summary>
	/// With add, attaches a new highlight component to each drawable and records it. Without add,
	/// destroys the highlight component found on each drawable. The map is cleared in both modes
	/// first. The final colour pass then does nothing after a removal, because the map is empty by
	/// then.
	/// </summary>
	private void addRemoveArtMeshVisualizers(VTubeStudioModel modelToAddArtMeshHighlightersTo, bool add, bool itemDeleted)
	{
		if (add)
		{
			Debug.Log("[ArtMeshGroups] Adding ArtMesh visualizers.");
		}
		else
		{
			int identifierCount = ((artMeshIdentifiers == null) ? 0 : artMeshIdentifiers.Count);
			Debug.Log(string.Format("{0} Removing ArtMesh visualizers ({1}).", "[ArtMeshGroups]", identifierCount));
		}
		artMeshIdentifiers.Clear();
		// When the item model was deleted, its drawables are gone, so no removal is attempted.
		if (!add && itemDeleted && modelToAddArtMeshHighlightersTo.IsItem())
		{
			Debug.Log("[ArtMeshGroups] Skipping ArtMesh visualizer removal because the item they are part of was already deleted.");
		}
		else if (modelToAddArtMeshHighlightersTo != null && modelToAddArtMeshHighlightersTo.Live2DModel != null)
		{
			CubismDrawable[] drawables = modelToAddArtMeshHighlightersTo.Live2DModel.Drawables;
			foreach (CubismDrawable cubismDrawable in drawables)
			{
				if (add)
				{
					ArtMeshIdentification_SingleColor identifier = cubismDrawable.gameObject.AddComponent<ArtMeshIdentification_SingleColor>();
					artMeshIdentifiers.Add(cubismDrawable, identifier);
					continue;
				}
				ArtMeshIdentification_SingleColor existingIdentifier = cubismDrawable.gameObject.GetComponent<ArtMeshIdentification_SingleColor>();
				if (existingIdentifier != null)
				{
					UnityEngine.Object.Destroy(existingIdentifier);
				}
			}
		}
		updateArtMeshVisualizers();
	}

	/// <summary>
	/// Collects the tags for the help text from ArtMeshColorTint's global unique tag list. It then
	/// builds the tag-to-drawable map from the ArtMeshColorTint components of the given model. Tags
	/// are trimmed, blank tags are skipped, and a drawable is added to a tag only once.
	/// </summary>
	private void prepareUserDataTagMatcher(VTubeStudioModel modelToReadUserDataFrom)
	{
		artMeshTagsToArtMeshes.Clear();
		allUserDataTags.Clear();
		allUserDataTagsFormattedString = string.Empty;
		// The tag list and currentModelHasTags come from this static call, not from the model
		// parameter.
		List<string> uniqueArtMeshTags = ArtMeshColorTint.GetUniqueArtMeshTags();
		currentModelHasTags = uniqueArtMeshTags != null && uniqueArtMeshTags.Count > 0;
		if (currentModelHasTags)
		{
			ListHelper.AddRangeIfNotNullOrEmptyOrWhitespace(allUserDataTags, uniqueArtMeshTags);
			string tagList = StringHelper.CommaListPlusAfter(allUserDataTags, MAX_TAGS_SHOW, string.Empty, string.Empty, ",  ");
			allUserDataTagsFormattedString = StringHelper.GetWithAlphaModified(tagList, LIGHT_TEXT_ALPHA);
			int count = allUserDataTags.Count;
			Debug.Log($"{"[ArtMeshGroups]"} The model has {count} UserData tag{StringHelper.Plural(count)}: {tagList}");
		}
		else
		{
			Debug.Log("[ArtMeshGroups] The model has no UserData tags.");
		}
		if (!(modelToReadUserDataFrom == null) && !(modelToReadUserDataFrom.Live2DModel == null) && modelToReadUserDataFrom.Live2DModel.Drawables != null)
		{
			CubismDrawable[] drawables = modelToReadUserDataFrom.Live2DModel.Drawables;
			foreach (CubismDrawable cubismDrawable in drawables)
			{
				ArtMeshColorTint artMeshColorTint = ((cubismDrawable != null) ? cubismDrawable.GetComponent<ArtMeshColorTint>() : null);
				if (!(artMeshColorTint == null) && artMeshColorTint.ArtMeshTags != null && artMeshColorTint.ArtMeshTags.Count > 0)
				{
					foreach (string artMeshTag in artMeshColorTint.ArtMeshTags)
					{
						if (artMeshTag != null && !artMeshTag.IsNullOrEmptyOrWhitespace() && !artMeshTag.Trim().IsNullOrEmptyOrWhitespace())
						{
							string tag = artMeshTag.Trim();
							// The tag key is created even when its drawable is rejected below.
							// Such a tag then matches filters with zero layers.
							if (!artMeshTagsToArtMeshes.TryGetValue(tag, out var taggedDrawables))
							{
								taggedDrawables = new List<CubismDrawable>();
								artMeshTagsToArtMeshes[tag] = taggedDrawables;
							}
							// A drawable is linked only when its tint has a drawable and a
							// non-blank ArtMesh ID.
							if (artMeshColorTint.ArtMeshDrawable != null && artMeshColorTint.ArtMeshID != null && !string.IsNullOrEmpty(artMeshColorTint.ArtMeshID.Trim()))
							{
								ListHelper.AddIfNotContainedAndNotNull(taggedDrawables, artMeshColorTint.ArtMeshDrawable);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Colour changes are saved to config immediately and apply to all groups, whether the editor
	/// later ends with OK or cancel.
	/// </summary>
	private void highlightColorUpdated(MultiSelectionItem item, Color newHighlightColor)
	{
		highlightColor = newHighlightColor;
		ConfigManager.SetColor(ConfigManager.C_LAYER_GROUP_HIGHLIGHT_COLOR, newHighlightColor);
		updateArtMeshVisualizers();
	}

	private void unhighlightColorUpdated(MultiSelectionItem item, Color newUnhighlightColor)
	{
		unhighlightColor = newUnhighlightColor;
		ConfigManager.SetColor(ConfigManager.C_LAYER_GROUP_UNHIGHLIGHT_COLOR, newUnhighlightColor);
		updateArtMeshVisualizers();
	}

	/// <summary>
	/// Colours each recorded drawable by the list widget's selection state: selected drawables get
	/// the highlight colour and unselected ones the other colour, each using its colour's alpha as
	/// the opacity argument.
	/// </summary>
	private void updateArtMeshVisualizers()
	{
		bool makeBright = false;
		foreach (KeyValuePair<CubismDrawable, ArtMeshIdentification_SingleColor> artMeshIdentifier in artMeshIdentifiers)
		{
			if (artMeshList.IsArtMeshSelected(artMeshIdentifier.Key))
			{
				artMeshIdentifier.Value.SetColor(highlightColor, makeBright, false, highlightColor.a);
			}
			else
			{
				artMeshIdentifier.Value.SetColor(unhighlightColor, false, false, unhighlightColor.a);
			}
		}
	}

	/// <summary>
	/// The confirmation names the group by the name it had when opened, trimmed and in quotes, not
	/// by the text currently in the field.
	/// </summary>
	private void deleteCurrentlyEditingGroupButtonClicked()
	{
		string quotedGroupName = StringHelper.GetInQuotes(StringHelper.EmphasisNonBold((initialGroupName == null) ? string.Empty : initialGroupName.Trim()));
		SingletonMonoBehaviour<YesNo>.Instance().Ask(userDecidedDeleteGroup, string.Format(L.GetString("artm_grp_ask_delete_group"), quotedGroupName));
	}

	/// <summary>
	/// On Yes, removes the edited group from the model and saves when there is a valid existing
	/// group, then closes the editor window through CancelFast. On No, only logs.
	/// </summary>
	private void userDecidedDeleteGroup(YesNoResult deleteRequestResult)
	{
		if (deleteRequestResult == YesNoResult.Yes)
		{
			if (isEditingExistingGroup && vtsModel != null && vtsModel.ModelJSON != null && currentGroup != null)
			{
				string deletedGroupName = initialGroupName ?? "<NO-GROUP-NAME>";
				Debug.Log("[ArtMeshGroups] User decided to delete group \"" + deletedGroupName + "\" (" + currentGroup.ID + ").");
				vtsModel.ModelJSON.ArtMeshDetails.ModelArtMeshGroups.RemoveIfContained(currentGroup);
				VTubeStudioModelLoader.Instance().SaveModel(vtsModel.ModelJSON);
			}
			selectionWindow.CancelFast(0f);
		}
		else
		{
			Debug.Log("[ArtMeshGroups] User decided not to delete group.");
		}
	}

	/// <summary>
	/// Keeps the membership map in step with row toggles in the list, keyed by the drawable's ID,
	/// then refreshes counts and colours.
	/// </summary>
	private void selected(string _1, ArtMeshLongListWidget.LongListSimpleTextCell_DataArtMesh mesh, bool _2, VTubeStudioModel _3)
	{
		includedArtMeshesInCurrentlyEditingGroup[mesh.Drawable.Id] = mesh.Selected;
		filterChangedUpdateUI();
	}

	/// <summary>
	/// Rebuilds the visible list from the cached draw order, reversed. For example, cached order A,
	/// B, C is listed as C, B, A. Each ID is kept if it contains the trimmed filter, ignoring case.
	/// The filter is stored for reuse by the sort buttons. In ID mode the result is sorted with the
	/// default string comparer.
	/// </summary>
	private void artMeshListFilterChanged(string newFilter)
	{
		bool noFilter = newFilter == null || newFilter.IsNullOrEmptyOrWhitespace();
		vtsModel.ArtMeshOrders.UpdateCachedOrders();
		List<string> filteredIDs = new List<string>();
		foreach (CubismDrawable drawable in vtsModel.ArtMeshOrders.GetOrderedArtMeshList_CACHED().AsEnumerable().Reverse())
		{
			// A null drawable or ID is listed under a placeholder text instead of being skipped.
			string artMeshID = ((drawable != null && drawable.Id != null) ? drawable.Id : "<INVALID ARTMESH>");
			if (artMeshID != null && (noFilter || artMeshID.Contains(newFilter.Trim(), StringComparison.InvariantCultureIgnoreCase)))
			{
				filteredIDs.Add(artMeshID);
			}
		}
		currentArtMeshListFilter = (noFilter ? string.Empty : newFilter.Trim());
		if (currentSortType != ArtMeshSortType.ByArtMeshOrder && currentSortType == ArtMeshSortType.ByArtMeshID)
		{
			filteredIDs.Sort();
		}
		// Shows the search input again, which replaces a filter that came from clicking on the
		// model.
		artMeshList.GetSearchBar().SetInputHidden(false);
		artMeshList.FilterArtMeshes(filteredIDs);
		filterChangedUpdateUI();
	}

	/// <summary>
	/// Returns the matching drawables, the subset whose selection would change, and the names of
	/// matched tags. ID mode tests each drawable's ID against the filter, including drawables
	/// hidden by the list search. UserData mode tests tag names, then takes every drawable of each
	/// matched tag. A drawable under two matched tags, for example "arm" and "armband" with the
	/// filter "arm", appears twice in both drawable lists.
	/// </summary>
	private Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> getMatching(string filter, AddOrRemoveLayer addOrRemove, AddOrRemoveBy addRemoveType)
	{
		// A null or blank filter becomes empty, and an empty filter matches every ID or tag.
		filter = ((filter == null || filter.IsNullOrEmptyOrWhitespace()) ? string.Empty : filter.Trim());
		List<string> matchedTags = new List<string>();
		List<CubismDrawable> matchedDrawables = new List<CubismDrawable>();
		List<CubismDrawable> changingDrawables = new List<CubismDrawable>();
		if (addRemoveType == AddOrRemoveBy.ArtMeshID)
		{
			CubismDrawable[] drawables = vtsModel.Live2DModel.Drawables;
			foreach (CubismDrawable cubismDrawable in drawables)
			{
				if (cubismDrawable.Id.Contains(filter, StringComparison.InvariantCultureIgnoreCase))
				{
					matchedDrawables.Add(cubismDrawable);
					// Add counts drawables the list shows as unselected; Remove counts those shown
					// as selected.
					if ((addOrRemove == AddOrRemoveLayer.Add && !artMeshList.IsArtMeshSelected(cubismDrawable)) || (addOrRemove == AddOrRemoveLayer.Remove && artMeshList.IsArtMeshSelected(cubismDrawable)))
					{
						changingDrawables.Add(cubismDrawable);
					}
				}
			}
		}
		else
		{
			foreach (KeyValuePair<string, List<CubismDrawable>> tagToArtMeshes in artMeshTagsToArtMeshes)
			{
				if (!tagToArtMeshes.Key.Contains(filter, StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}
				matchedTags.AddIfNotContainedAndNotNull(tagToArtMeshes.Key);
				foreach (CubismDrawable drawable in tagToArtMeshes.Value)
				{
					matchedDrawables.Add(drawable);
					if ((addOrRemove == AddOrRemoveLayer.Add && !artMeshList.IsArtMeshSelected(drawable)) || (addOrRemove == AddOrRemoveLayer.Remove && artMeshList.IsArtMeshSelected(drawable)))
					{
						changingDrawables.Add(drawable);
					}
				}
			}
		}
		return new Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>>(matchedDrawables, changingDrawables, matchedTags);
	}

	/// <summary>
	/// Each bulk filter field stores its raw text and refreshes all counts. getMatching trims the
	/// text when it is used.
	/// </summary>
	private void textChanged_AddByID(MultiSelectionItem item, string newText)
	{
		filter_AddByID = newText;
		filterChangedUpdateUI();
	}

	private void textChanged_RemoveByID(MultiSelectionItem item, string newText)
	{
		filter_RemoveByID = newText;
		filterChangedUpdateUI();
	}

	private void textChanged_AddByUserData(MultiSelectionItem item, string newText)
	{
		filter_AddByUserData = newText;
		filterChangedUpdateUI();
	}

	private void textChanged_RemoveByUserData(MultiSelectionItem item, string newText)
	{
		filter_RemoveByUserData = newText;
		filterChangedUpdateUI();
	}

	/// <summary>
	/// Asks for confirmation before adding the ArtMeshes matched by the add-by-ID filter that are
	/// not yet selected. The dialog shows the count, the total matches and up to 50 IDs, and the
	/// Yes answer goes to decided_AddOrRemoveByID with that ID list.
	/// </summary>
	private void buttonClicked_AddByID(MultiSelectionItem a)
	{
		Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> matching = getMatching(filter_AddByID, AddOrRemoveLayer.Add, AddOrRemoveBy.ArtMeshID);
		List<string> allArtMeshIDs_Filtered = matching.Item1.Select((CubismDrawable x) => x.Id).ToList();
		List<string> artMeshIDs_Adding = matching.Item2.Select((CubismDrawable x) => x.Id).ToList();
		string addingIDList = StringHelper.GetWithAlphaModified(StringHelper.CommaListPlusAfter(artMeshIDs_Adding, 50, string.Empty, string.Empty, ",  ", Colors.Color.EmphasisColor), LIGHT_TEXT_ALPHA);
		string matchingInfo = string.Format(L.GetString("artm_group_matching_m"), allArtMeshIDs_Filtered.Count);
		string infoString = L.GetString("artm_group_add_ask") + " " + StringHelper.EmphasisNonBold(artMeshIDs_Adding.Count) + "  " + matchingInfo + "\n\n" + addingIDList;
		bool adding = true;
		SingletonMonoBehaviour<YesNo>.Instance().Ask(delegate(YesNoResult yesNoResult)
		{
			decided_AddOrRemoveByID(yesNoResult, adding, artMeshIDs_Adding);
		}, infoString, "item_order_all_ok", "cancel");
	}

	/// <summary>
	/// Mirror of the add button: asks before removing the matched ArtMeshes that are currently
	/// selected.
	/// </summary>
	private void buttonClicked_RemoveByID(MultiSelectionItem a)
	{
		Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> matching = getMatching(filter_RemoveByID, AddOrRemoveLayer.Remove, AddOrRemoveBy.ArtMeshID);
		List<string> allArtMeshIDs_Filtered = matching.Item1.Select((CubismDrawable x) => x.Id).ToList();
		List<string> artMeshIDs_Removing = matching.Item2.Select((CubismDrawable x) => x.Id).ToList();
		string removingIDList = StringHelper.GetWithAlphaModified(StringHelper.CommaListPlusAfter(artMeshIDs_Removing, 50, string.Empty, string.Empty, ",  ", Colors.Color.EmphasisColor), LIGHT_TEXT_ALPHA);
		string matchingInfo = string.Format(L.GetString("artm_group_matching_m"), allArtMeshIDs_Filtered.Count);
		string infoString = L.GetString("artm_group_remove_ask") + " " + StringHelper.EmphasisNonBold(artMeshIDs_Removing.Count) + "  " + matchingInfo + "\n\n" + removingIDList;
		bool adding = false;
		SingletonMonoBehaviour<YesNo>.Instance().Ask(delegate(YesNoResult yesNoResult)
		{
			decided_AddOrRemoveByID(yesNoResult, adding, artMeshIDs_Removing);
		}, infoString, "item_order_all_ok", "cancel");
	}

	/// <summary>
	/// Handles both UserData buttons. It shows an info window instead of a question when the model
	/// has no tags or when no tag contains the filter; the second case lists all tags. Otherwise it
	/// lists the matched tags above the usual count and ID list and asks for confirmation.
	/// </summary>
	private void buttonClicked_AddOrRemoveByUserData(AddOrRemoveLayer addOrRemove)
	{
		if (!currentModelHasTags)
		{
			InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("artm_grp_no_tags"), "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups#artmesh-userdata-tags");
			return;
		}
		bool adding = addOrRemove == AddOrRemoveLayer.Add;
		// The filter field matching the direction is used, with the direction passed through so
		// the changing set fits it.
		Tuple<List<CubismDrawable>, List<CubismDrawable>, List<string>> matching = getMatching(adding ? filter_AddByUserData : filter_RemoveByUserData, addOrRemove, AddOrRemoveBy.ArtMeshUserData);
		List<string> matchedTags = matching.Item3;
		string matchedTagList = StringHelper.GetWithAlphaModified(StringHelper.CommaListPlusAfter(matchedTags, MAX_TAGS_SHOW, string.Empty, string.Empty, ",  "), LIGHT_TEXT_ALPHA);
		if (matchedTags.Count <= 0)
		{
			InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("artm_grp_filter_match_tag_none") + " " + L.GetString("artm_grp_all_tags_list") + "\n\n" + allUserDataTagsFormattedString, "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups#artmesh-userdata-tags");
			return;
		}
		string tagInfo = L.GetString("artm_grp_filter_match_tag_list") + "\n\n" + matchedTagList;
		List<string> allArtMeshIDs_Filtered = matching.Item1.Select((CubismDrawable x) => x.Id).ToList();
		List<string> artMeshIDs_AddingOrRemoving = matching.Item2.Select((CubismDrawable x) => x.Id).ToList();
		string askString = (adding ? L.GetString("artm_group_add_ask") : L.GetString("artm_group_remove_ask"));
		string layerIDList = StringHelper.GetWithAlphaModified(StringHelper.CommaListPlusAfter(artMeshIDs_AddingOrRemoving, 50, string.Empty, string.Empty, ",  ", Colors.Color.EmphasisColor), LIGHT_TEXT_ALPHA);
		string matchingInfo = string.Format(L.GetString("artm_group_matching_m"), allArtMeshIDs_Filtered.Count);
		string infoString = tagInfo + "\n\n" + askString + " " + StringHelper.EmphasisNonBold(artMeshIDs_AddingOrRemoving.Count) + "  " + matchingInfo + "\n\n" + layerIDList;
		SingletonMonoBehaviour<YesNo>.Instance().Ask(delegate(YesNoResult yesNoResult)
		{
			decided_AddOrRemoveByID(yesNoResult, adding, artMeshIDs_AddingOrRemoving);
		}, infoString, "item_order_all_ok", "cancel");
	}

	/// <summary>
	/// Applies a confirmed bulk change from either the ID or the UserData buttons. It sets the list
	/// selection and the membership map for each ID. Setting an ID twice gives the same result.
	/// Counts and colours are refreshed even after a No answer.
	/// </summary>
	private void decided_AddOrRemoveByID(YesNoResult askResult, bool add, List<string> addOrRemoveTheseLayers)
	{
		if (askResult == YesNoResult.Yes && addOrRemoveTheseLayers != null)
		{
			int count = addOrRemoveTheseLayers.Count;
			Debug.Log($"{"[ArtMeshGroups]"} {(add ? "Adding" : "Removing")} {count} layer{StringHelper.Plural(count)} {(add ? "to" : "from")} group based on ID filter.");
			artMeshList.SetAllWithIDSelected(addOrRemoveTheseLayers, add);
			addOrRemoveTheseLayers.ForEach(delegate(string id)
			{
				includedArtMeshesInCurrentlyEditingGroup[id] = add;
			});
		}
		filterChangedUpdateUI();
	}

	/// <summary>
	/// Only a plain click changes the sort. The list is rebuilt from the stored text filter, so a
	/// filter that came from clicking on the model is replaced.
	/// </summary>
	private void sortListButtonClicked(ArtMeshSortType sortType, MultiSelectionItemGenericButtonInteractionType clickType)
	{
		if (clickType == MultiSelectionItemGenericButtonInteractionType.Clicked)
		{
			currentSortType = sortType;
			artMeshListFilterChanged(currentArtMeshListFilter);
		}
	}

	/// <summary>
	/// Cleans a loaded model's groups in place. A repeated group ID gets a fresh UUID. A repeated
	/// name gets " DUP_NAME_" plus four random upper-case characters. Entries naming an ArtMesh ID
	/// the model lacks are removed. Names are compared exactly, so "Eyes" and "eyes" are both kept.
	/// The caller is responsible for saving the changes.
	/// </summary>
	public static void SanityCheckGroups(VTubeStudioModel modelToCheckGroupsFor)
	{
		if (modelToCheckGroupsFor == null || modelToCheckGroupsFor.ModelJSON == null || modelToCheckGroupsFor.ModelJSON.ArtMeshDetails == null || modelToCheckGroupsFor.ModelJSON.ArtMeshDetails.ModelArtMeshGroups == null || modelToCheckGroupsFor.ModelJSON.ArtMeshDetails.ModelArtMeshGroups.Count <= 0)
		{
			Debug.Log("[ArtMeshGroups] The loaded model has no layer groups. Skipping layer group sanity checks.");
			return;
		}
		List<ArtMeshGroup> modelArtMeshGroups = modelToCheckGroupsFor.ModelJSON.ArtMeshDetails.ModelArtMeshGroups;
		Debug.Log($"{"[ArtMeshGroups]"} The loaded model has {modelArtMeshGroups.Count} layer group{StringHelper.Plural(modelArtMeshGroups.Count)}. " + "Running layer group sanity checks.");
		// Assumes the Live2D model is loaded, because only its drawables define which entry IDs
		// are valid.
		CubismDrawable[] drawables = modelToCheckGroupsFor.Live2DModel.Drawables;
		HashSet<string> drawableIDs = new HashSet<string>();
		foreach (CubismDrawable cubismDrawable in drawables)
		{
			drawableIDs.Add(cubismDrawable.Id);
		}
		List<string> seenIDs = new List<string>();
		List<string> seenNames = new List<string>();
		foreach (ArtMeshGroup artMeshGroup in modelArtMeshGroups)
		{
			if (artMeshGroup != null && artMeshGroup.ID != null)
			{
				if (seenIDs.Contains(artMeshGroup.ID))
				{
					string oldID = artMeshGroup.ID;
					// The new UUID is checked against every current group ID, including the
					// duplicate it replaces.
					artMeshGroup.ID = getNewArtMeshGroupIDForModel(modelToCheckGroupsFor);
					Debug.LogWarning("[ArtMeshGroups] Detected duplicate ID: \"" + oldID + "\". Assigning new ID: \"" + artMeshGroup.ID + "\".");
				}
				seenIDs.Add(artMeshGroup.ID);
			}
			if (artMeshGroup != null && artMeshGroup.Name != null)
			{
				if (seenNames.Contains(artMeshGroup.Name))
				{
					string oldName = artMeshGroup.Name;
					artMeshGroup.Name = artMeshGroup.Name + " DUP_NAME_" + StringHelper.GetRandomString(4).ToUpperInvariant();
					Debug.LogWarning("[ArtMeshGroups] Detected duplicate ID: \"" + oldName + "\". Assigning new ID: \"" + artMeshGroup.Name + "\".");
				}
				seenNames.Add(artMeshGroup.Name);
			}
			if (artMeshGroup == null || artMeshGroup.Entries == null || artMeshGroup.Entries.Count <= 0)
			{
				continue;
			}
			// For example, entries A, X, B on a model with drawables A and B removes X, and
			// RemoveAll removes every repeat of X.
			List<string> groupEntriesToRemove = new List<string>();
			foreach (string entry in artMeshGroup.Entries)
			{
				if (!drawableIDs.Contains(entry))
				{
					groupEntriesToRemove.Add(entry);
				}
			}
			int count = groupEntriesToRemove.Count;
			if (count > 0)
			{
				artMeshGroup.Entries.RemoveAll((string entryToRemove) => groupEntriesToRemove.Contains(entryToRemove));
				string removedEntryList = StringHelper.CommaListPlusAfter(groupEntriesToRemove, 40);
				Debug.LogWarning(string.Format("{0} Removed {1} layer{2} from group \"{3}\" ({4}) because of missing ArtMesh IDs. ", "[ArtMeshGroups]", count, StringHelper.Plural(count), artMeshGroup.Name, artMeshGroup.ID) + "Removed layers: " + removedEntryList);
			}
		}
		Debug.Log("[ArtMeshGroups] Done running layer group sanity checks.");
	}

	/// <summary>
	/// Editor-only inspector button that runs the plain group picker on the main model in play mode
	/// and logs the answer.
	/// </summary>
	[EditorCools.Button(null, null, 0f)]
	protected void TEST_selectArtMeshGroup()
	{
		if (Application.isEditor && Application.isPlaying && !(VTubeStudioModelLoader.GetMainModel() == null))
		{
			SelectArtMeshGroup(VTubeStudioModelLoader.GetMainModel(), TEST_selectGroupDone);
		}
	}

	private void TEST_selectGroupDone(VTubeStudioModel TEST_model, bool TEST_success, ArtMeshGroup TEST_selectedGroup)
	{
		Debug.Log($"{"[ArtMeshGroups]"} TEST: success = {TEST_success}, model = {TEST_model.ModelJSON.Name}, group = {(TEST_success ? TEST_selectedGroup.Name : "null")}");
	}

	/// <summary>
	/// Number of groups in the model, or 0 when the model, its JSON, its ArtMesh details or its
	/// group list is missing.
	/// </summary>
	public int GetArtMeshGroupCount(VTubeStudioModel vtsModelToGetGroupCountFor)
	{
		int? groupCount;
		if (vtsModelToGetGroupCountFor == null)
		{
			groupCount = null;
		}
		else
		{
			ModelDefinitionJSON modelJSON = vtsModelToGetGroupCountFor.ModelJSON;
			if (modelJSON == null)
			{
				groupCount = null;
			}
			else
			{
				ArtMeshDetails artMeshDetails = modelJSON.ArtMeshDetails;
				if (artMeshDetails == null)
				{
					groupCount = null;
				}
				else
				{
					List<ArtMeshGroup> modelArtMeshGroups = artMeshDetails.ModelArtMeshGroups;
					groupCount = ((modelArtMeshGroups != null) ? new int?(modelArtMeshGroups.Count) : null);
				}
			}
		}
		return groupCount.GetValueOrDefault();
	}

	/// <summary>
	/// Starts a one-off group picker for another caller and returns false without showing anything
	/// if a picker is already pending, the model or callback is null, or the selection proxy is
	/// missing or not ready. A model with no groups still gets a picker, with an empty list. Each
	/// override flag, when set, uses its value even if that value is null.
	/// </summary>
	public bool SelectArtMeshGroup(VTubeStudioModel vtsModelToQueryGroupsFor, Action<VTubeStudioModel, bool, ArtMeshGroup> groupSelectionDoneCallback, bool overrideGroupPrefix = false, string groupNamePrefixOverride = null, bool overrideMessage = false, string messageOverride = null, bool overrideHelp = false, string helpOverride = null, bool overrideHelpURL = false, string helpURLOverride = null)
	{
		ItemSelectionProxy itemSelectionProxy = SingletonMonoBehaviour<ItemSelectionProxy>.Instance();
		if (genericSelection_active || vtsModelToQueryGroupsFor == null || groupSelectionDoneCallback == null || itemSelectionProxy == null || !itemSelectionProxy.IsReadyToShow())
		{
			return false;
		}
		bool hasGroups = GetArtMeshGroupCount(vtsModelToQueryGroupsFor) > 0;
		List<GenericSelectionItemMetadata<ArtMeshGroup>> selectionItems = new List<GenericSelectionItemMetadata<ArtMeshGroup>>();
		if (hasGroups)
		{
			string groupNamePrefix = (overrideGroupPrefix ? groupNamePrefixOverride : (L.GetString("artm_grp_layer_group") + " "));
			addGroupsFromModel(selectionItems, vtsModelToQueryGroupsFor, groupNamePrefix);
		}
		string itemSelectionString = (overrideMessage ? messageOverride : L.GetString("artm_grp_select_one"));
		string helpString = (overrideHelp ? helpOverride : L.GetString("artm_grp_main_help_info"));
		string helpURL = (overrideHelpURL ? helpURLOverride : "https://github.com/CalleLin/VTubeStudio/wiki/ArtMesh-Groups");
		// The state is stored before the picker starts, so artMeshGroupSelected can hand the
		// answer back to the right caller.
		genericSelection_active = true;
		genericSelection_vtsModel = vtsModelToQueryGroupsFor;
		genericSelection_callback = groupSelectionDoneCallback;
		bool allowSearch = true;
		itemSelectionProxy.StartGenericListSelection(artMeshGroupSelected, selectionItems, itemSelectionString, helpString, helpURL, allowSearch);
		return true;
	}

	/// <summary>
	/// Clears the pending state before invoking the callback, so the callback can start a new
	/// picker. The callback gets the model, the success flag, and the chosen group, or null when
	/// nothing usable was chosen.
	/// </summary>
	private void artMeshGroupSelected(bool success, int selectedOffset, GenericSelectionItemMetadata<ArtMeshGroup> selectedItem)
	{
		VTubeStudioModel model = genericSelection_vtsModel;
		Action<VTubeStudioModel, bool, ArtMeshGroup> callback = genericSelection_callback;
		genericSelection_active = false;
		genericSelection_vtsModel = null;
		genericSelection_callback = null;
		bool hasSelection = success && selectedItem != null && selectedItem.ItemGenericObject != null;
		if (callback != null)
		{
			callback(model, success, hasSelection ? selectedItem.ItemGenericObject : null);
		}
	}

	/// <summary>
	/// Appends one picker entry per group of the model and returns how many it added, or 0 when any
	/// part of the chain is missing. Each entry shows the dimmed prefix and the bold name,
	/// shortened to 29 characters on desktop or 16 elsewhere, then a small gap and a size line at
	/// 78 %. A null name shows as "?".
	/// </summary>
	private static int addGroupsFromModel(List<GenericSelectionItemMetadata<ArtMeshGroup>> selectionItemListToFillWithArtMeshGroupsFromModel, VTubeStudioModel modelToGetGroupsFrom, string groupNamePrefix)
	{
		if (selectionItemListToFillWithArtMeshGroupsFromModel == null || modelToGetGroupsFrom == null || modelToGetGroupsFrom.ModelJSON == null || modelToGetGroupsFrom.ModelJSON.ArtMeshDetails == null || modelToGetGroupsFrom.ModelJSON.ArtMeshDetails.ModelArtMeshGroups == null)
		{
			return 0;
		}
		if (groupNamePrefix == null)
		{
			groupNamePrefix = string.Empty;
		}
		List<ArtMeshGroup> modelArtMeshGroups = modelToGetGroupsFrom.ModelJSON.ArtMeshDetails.ModelArtMeshGroups;
		int addedCount = 0;
		foreach (ArtMeshGroup artMeshGroup in modelArtMeshGroups)
		{
			float alpha = 0.73f;
			int charLimit = (PlatformHelper.IsDesktop ? MAX_CHARS_SHOW_GROUP_NAME_DESKTOP : MAX_CHARS_SHOW_GROUP_NAME_MOBILE);
			// The layer count shown is clamped to the range 0 to 10,000,000, and a group with null
			// Entries shows 0.
			int layerCount = ((artMeshGroup.Entries == null) ? 0 : MathExtensions.ClampBetween(artMeshGroup.Entries.Count, 0, 10000000));
			string sizeLine = StringHelper.GetWithAlphaModified(L.GetString("artm_grp_group_size"), alpha) + " " + StringHelper.EmphasisNonBold(layerCount);
			string itemText = ((artMeshGroup.Name == null) ? "?" : artMeshGroup.Name.Trim());
			itemText = StringHelper.EllipsisIfLongerThan(itemText, charLimit);
			itemText = StringHelper.GetWithAlphaModified(groupNamePrefix, alpha) + " " + StringHelper.EmphasisNonBold(itemText);
			itemText = itemText + StringHelper.SizePercent("\n", 42) + StringHelper.SizePercent("\n", 26) + StringHelper.SizePercent(sizeLine, 78);
			GenericSelectionItemMetadata<ArtMeshGroup> selectionItem = new GenericSelectionItemMetadata<ArtMeshGroup>
			{
				ItemID = artMeshGroup.ID,
				ItemText = itemText,
				ItemSubText = string.Empty,
				ItemGenericObject = artMeshGroup
			};
			selectionItemListToFillWithArtMeshGroupsFromModel.Add(selectionItem);
			addedCount++;
		}
		return addedCount;
	}

	/// <summary>
	/// Closes the editor when the scene item being edited is removed. It reacts only to a Removed
	/// action for the very item whose model is open, and not to a VNet item.
	/// </summary>
	public void ItemLoadedUnloaded(SceneItem deletedItem, ItemController.ItemAction action)
	{
		if (action != ItemController.ItemAction.Removed || deletedItem == null || deletedItem.ItemInfo == null || deletedItem.IsAnyVNet() || !(vtsModel != null) || !vtsModel.IsItem())
		{
			return;
		}
		ItemMetadata itemInfo = vtsModel.GetItemInfo();
		SceneItem sceneItem = ((itemInfo == null) ? null : itemInfo.SceneItemComponent);
		if (itemInfo == null || !(sceneItem == deletedItem))
		{
			return;
		}
		try
		{
			string itemName = itemInfo.ItemName ?? "NO-NAME";
			Debug.Log("[ArtMeshGroups] Closing layer group editor for Live2D item \"" + itemName + "\" because the item was deleted.");
			// The flag is true only for the duration of CancelFast, so closeArtMeshList sees it
			// only if the window's close callback runs inside that call. The finally block resets
			// it even if the call throws.
			itemWasJustDeleted = true;
			selectionWindow.CancelFast(0f);
		}
		finally
		{
			itemWasJustDeleted = false;
		}
	}

	/// <summary>
	/// Chooses whether bulk matching tests ArtMesh IDs or UserData tags.
	/// </summary>
	private enum AddOrRemoveBy
	{
		ArtMeshID = 0,
		ArtMeshUserData = 1
	}

	/// <summary>
	/// Direction of a bulk change; it decides which matched drawables count as changing.
	/// </summary>
	private enum AddOrRemoveLayer
	{
		Add = 0,
		Remove = 1
	}

	/// <summary>
	/// Order of the visible ArtMesh list: reversed cached draw order, or sorted by ID.
	/// </summary>
	private enum ArtMeshSortType
	{
		ByArtMeshOrder = 0,
		ByArtMeshID = 1
	}
}
