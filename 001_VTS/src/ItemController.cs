/*
 * Tracks every item placed in the scene, split into regular items, networked model items and
 * networked items, and routes additions, removals, hovering, locking and saving through those
 * lists. Items arrive from three paths: the selection window (StartItemSelection, then
 * OnItemSelectionEventOver), quick-add by path, or a saved JSON scene read by
 * TryToReadItemFileAndLoad and LoadItemScene; all of them end in ItemConfig.ConfigureItem. AddItem
 * and RemoveItem are the only places the lists and the instance-ID map change. Pinned items are
 * saved next to the model file and unpinned items in the config folder. Model load events save and
 * clear the old model's pinned items and then reload the new model's.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Lean.Gui;
using InfoWindowNamespace;


public class ItemController : MonoBehaviour
{
	public const string ITEM_LOG_TAG = "[ItemSystem]";
	public const string LOG = ITEM_LOG_TAG;

	/// <summary>
	/// Regular, non-networked items. Only these count toward ItemCountInScene, IsSceneFull, locking
	/// and saving; all four collections here are created in Start, so AddItem or RemoveItem before
	/// Start would hit null.
	/// </summary>
	private List<SceneItem> itemsInScene;
	private List<SceneItem> vNetModelItemsInScene;
	private List<SceneItem> vNetItemsInScene;
	/// <summary>
	/// Lookup by ItemInstanceUUID for non-networked items only, kept in step with the lists by
	/// AddItem and RemoveItem.
	/// </summary>
	private Dictionary<string, SceneItem> itemsInSceneByInstanceID;

	/// <summary>
	/// Raised by AddItem and RemoveItem after the item has already been put into or taken out of
	/// its list.
	/// </summary>
	[Serializable]
	public class ItemChangedEvent : UnityEvent<SceneItem, ItemAction> {
	}
	public enum ItemAction
	{
		Added,
		Removed
	}
	[SerializeField]
	public ItemChangedEvent ItemChanged;

	public Live2DItemManager Live2DItems;
	public WebItemController WebItems;

	public ItemSelectionWindow ItemSelector;
	public ItemConfigWindow ItemConfig;

	public List<ItemMetadata> AvailableItems;
	public List<ItemMetadata> CurrentItemsInSceneMetadata;

	/// <summary>
	/// True means the next ToggleLockItems call unlocks. Start and
	/// SetItemLockButtonToUnlockNextTime both reset it to true.
	/// </summary>
	private bool allItemsLockState;

	public InfoWindow InfoShowWindow;
	public ItemThumbnailCreator ItemThumbnails;

	public Texture2D RemoveAllItemsFromSceneTexture;
	public Camera ItemCamera;

	/// <summary>
	/// PNG-then-Base64 copies of the icon textures, built once in Start because the selection
	/// window entries take icons as Base64 strings.
	/// </summary>
	private string RemoveAllItemsFromSceneTextureBase64;
	/// <summary>
	/// These IDs tell OnItemSelectionEventOver which of the two selection windows a result belongs
	/// to.
	/// </summary>
	private string itemSelectEventID = ItemSelectionWindow.EventID("ScenePropItemSelectionEvent");
	private string loadCurrentModelAsLive2DItemEventID = ItemSelectionWindow.EventID("LoadCurrentModelAsLive2DItemEvent");


	public Texture2D Texture_loadModelAsLive2DItem;
	private string textureBase64_loadModelAsLive2DItem;

	public Texture2D Texture_generalItemSettings;
	private string textureBase64_generalItemSettings;

	public Texture2D Texture_configLoadedItems;
	private string textureBase64_configLoadedItems;

	public Texture2D Texture_newWebItem;
	private string textureBase64_newWebItem;

	/// <summary>
	/// Set by ModelLoaded and may be null. It is used by LoadItemScene to drop items pinned to a
	/// different model.
	/// </summary>
	private VTubeStudioModel vtsModel;
	private bool modelCurrentlyLoaded;
	/// <summary>
	/// Directory of the loaded model file. It is only filled when scene remembering is on, so
	/// ModelLoadStarted skips saving pinned items when it is empty.
	/// </summary>
	private string currentModelBasePath = "";

	/// <summary>
	/// These are static, so GetLastUppermostHoveredItem and LastLoadedLive2DItem can be read
	/// without an instance. The values persist across instances of the component.
	/// </summary>
	private static SceneItem lastLoadedLive2DItem;
	private static SceneItem lastClickedOrLoadedLive2DItem;
	/// <summary>
	/// Set by the static LastClickedOrLoadedLive2DItemUpdated. It is consumed and cleared on the
	/// next Update, which then recomputes lastClickedOrLoadedLive2DItem.
	/// </summary>
	private static bool lastClickedLive2DItemUpdated;

	private static SceneItem lastUppermostHoveredItem;

	private bool doRepeatedOffScreenItemCheck;

	/// <summary>
	/// The last instance to run Awake wins; Instance() returns null before any Awake.
	/// </summary>
	private static ItemController _instance;
	private void Awake()
	{
		_instance = this;
	}
	public static ItemController Instance()
	{
		return _instance;
	}

	/// <summary>
	/// Lists are created before the saved scene is loaded because loading calls ConfigureItem,
	/// which can lead back into AddItem.
	/// </summary>
	void Start()
	{
		allItemsLockState = true;

		itemsInScene = new List<SceneItem>();
		vNetModelItemsInScene = new List<SceneItem>();
		vNetItemsInScene = new List<SceneItem>();
		itemsInSceneByInstanceID = new Dictionary<string, SceneItem>();

		AvailableItems = new List<ItemMetadata>();
		CurrentItemsInSceneMetadata = new List<ItemMetadata>();

		// Encoding PNG needs each texture to be readable; the web-item icon is only encoded when
		// the platform supports web items, so it may stay null.
		RemoveAllItemsFromSceneTextureBase64 = Convert.ToBase64String(RemoveAllItemsFromSceneTexture.EncodeToPNG());
		textureBase64_loadModelAsLive2DItem = Convert.ToBase64String(Texture_loadModelAsLive2DItem.EncodeToPNG());
		textureBase64_generalItemSettings = Convert.ToBase64String(Texture_generalItemSettings.EncodeToPNG());
		textureBase64_configLoadedItems = Convert.ToBase64String(Texture_configLoadedItems.EncodeToPNG());
		if( PlatformHelper.SupportsWebItems )
        {
			textureBase64_newWebItem = Convert.ToBase64String(Texture_newWebItem.EncodeToPNG());
		}

		if (ConfigManager.GetBool(ConfigManager.C_REMEMBER_SCENE_SETUP))
		{
			string itemFilePath = Path.Combine(IOHelper.GetConfigFolderPath(), "items_in_scene.json");
			// Loads the unpinned scene with deselected items included and logging on; an empty
			// file yields null and nothing is loaded.
			TryToReadItemFileAndLoad(itemFilePath, true, true, true, true);
		}

		if (doRepeatedOffScreenItemCheck)
		{
			// First check after 16.45 seconds, then every 5 seconds, invoked by method name.
			InvokeRepeating("deleteOffscreenItems", 16.45f, 5f);
		}
	}

	/// <summary>
	/// Returns the parsed scene, or null when the file is missing, empty, unparsable, has a null
	/// Items list, or (with setEmptyScenesToNull) has no items left after filtering. Any exception
	/// is swallowed and treated as a failed read. The warning is logged only when the read itself
	/// failed, so an empty but valid file returns null quietly. When loadFileIntoScene is set and a
	/// scene is returned, it is also passed to LoadItemScene before returning.
	/// </summary>
	public ItemScene TryToReadItemFileAndLoad(string itemFilePath, bool loadFileIntoScene, bool setEmptyScenesToNull, bool includeDeselectedItems, bool doLog)
	{
		bool itemFileRead = false;
		ItemScene itemSceneFromFile = null;

		try
		{
			string itemFileName_FOR_LOG = Path.GetFileName(itemFilePath);
			if (doLog)
			{
				Debug.Log(ITEM_LOG_TAG + " User requested item scene to be loaded. Looking for file \"" + itemFileName_FOR_LOG + "\".");
			}

			if (itemFilePath != null && IOHelper.CheckIfFileExists(itemFilePath))
			{
				string itemScene_FileContent = IOHelper.ReadTextFile(itemFilePath);
				if (!string.IsNullOrWhiteSpace(itemScene_FileContent))
				{
					ItemScene itemSceneFile = JsonUtility.FromJson<ItemScene>(itemScene_FileContent);
					if (itemSceneFile != null && itemSceneFile.Items != null)
					{
						itemFileRead = true;

						// Drops entries whose Selected flag is false before the empty check. A
						// file whose items are all deselected therefore counts as empty.
						if (!includeDeselectedItems)
						{
							itemSceneFile.Items = itemSceneFile.Items.Where((ItemMetadata itemInScene) => {
								return itemInScene.Selected;
							}).ToList();
						}

						if (itemSceneFile.Items.Count > 0)
						{
							itemSceneFromFile = itemSceneFile;
							if (doLog)
							{
								Debug.Log(ITEM_LOG_TAG + " Item file exists and is valid. Will attempt to load items from scene.");
							}
						}
						else
						{
							// Keeps an empty scene object so callers can tell "valid but empty"
							// apart from a failed read.
							if(!setEmptyScenesToNull)
                            {
								itemSceneFromFile = itemSceneFile;
							}
							if (doLog)
							{
								Debug.Log(ITEM_LOG_TAG + " Item file exists and is valid. File contains no items so loading will be skipped.");
							}
						}
					}
				}
			}
		}
		catch
		{
			itemFileRead = false;
		}

		if (itemFileRead)
		{
			if (itemSceneFromFile != null)
			{
				if (loadFileIntoScene)
				{
					LoadItemScene(itemSceneFromFile, true);
				}
				return itemSceneFromFile;
			}
		}
		else
		{
			if(doLog)
            {
				Debug.LogWarning(ITEM_LOG_TAG + " Failed to read item file. File not found or broken.");
			}
		}

		return null;
	}

	public bool HasItemSceneWithName(string itemSceneNameToSearchFor)
	{
		// The name is used as given plus the ".itemscene.json" suffix, e.g. "stream" becomes
		// "<item scenes folder>/stream.itemscene.json".
		string itemFilePath = Path.Combine(IOHelper.GetItemScenesFolderPath(), itemSceneNameToSearchFor) + ".itemscene.json";

		return itemFilePath != null && IOHelper.CheckIfFileExists(itemFilePath);
	}

	/// <summary>
	/// Resolves each item's file against the items folder, falls back to the drag-and-drop folder,
	/// and hands the item to ItemConfig.ConfigureItem. Items pinned to another model are removed
	/// from sceneToLoad.Items first, so the caller's scene object is changed in place.
	/// </summary>
	public void LoadItemScene(ItemScene sceneToLoad, bool detailedLog)
	{
		if (sceneToLoad != null && sceneToLoad.Items != null) {

			string itemFolderFullPath = IOHelper.GetItemFolderPath();
			string dragAndDropItemFolderFullPath = IOHelper.GetDragAndDropItemFolderPath();

			sceneToLoad.Items = FilterOutForeignAttachedModelsFromScene(sceneToLoad.Items, vtsModel);
			List<ItemMetadata> itemsToLoad = sceneToLoad.Items;

			int itemCountInScene = itemsToLoad.Count;
			Debug.Log( string.Format("{0} Loading item scene with {1} item{2}.", ITEM_LOG_TAG, itemCountInScene, StringHelper.Plural(itemCountInScene)));
			// Only a warning; every item is still passed to ConfigureItem, which decides what
			// actually loads.
			if (itemCountInScene > 60)
            {
				Debug.LogWarning(ITEM_LOG_TAG + " Too many items in saved scenes. Not all items will load successfully.");
			}

			foreach (ItemMetadata itemInScene in itemsToLoad) {

				// merge with "Live2D Items" folder
				itemInScene.ItemFileNameWithFullPath = Path.Combine(itemFolderFullPath, itemInScene.ItemFileName);

				bool isLive2D = itemInScene.AssetType == ItemAssetType.Live2D;
				bool isAnimation = itemInScene.AssetType == ItemAssetType.AnimationFolder;

				// check if file or folder exist
				bool itemAvailable;
				// Animation items are folders, so they are checked as directories, not files.
				if (isAnimation)
				{
					itemAvailable = IOHelper.CheckIfDirExists(itemInScene.ItemFileNameWithFullPath);
				}
				else
                {
					itemAvailable = IOHelper.CheckIfFileExists(itemInScene.ItemFileNameWithFullPath);
				}

				// if they do not exist, check "Drag and drop" folder
				if (!itemAvailable)
				{
					// merge with "drag and drop" folder
					string path = Path.Combine(dragAndDropItemFolderFullPath, itemInScene.ItemFileName);

					bool dragAndDropItemAvailable;
					if (isAnimation)
					{
						dragAndDropItemAvailable = IOHelper.CheckIfDirExists(path);
					}
					else
					{
						dragAndDropItemAvailable = IOHelper.CheckIfFileExists(path);
					}

					// If neither location exists, the path stays pointing into the items folder
					// and ConfigureItem receives a path that does not exist.
					if (dragAndDropItemAvailable)
					{
						itemInScene.ItemFileNameWithFullPath = path;
					}
				}

				// load vtubejson-file if neccessary.
				if (isLive2D)
				{
					// Takes the first match from the item's folder; null when none is found.
					itemInScene.VTubeJSONFullPath = ItemMetadata.GetVTubeJSONFilesInFolder(itemInScene.ItemFileNameWithFullPath).FirstOrDefault();
				}

				// apply settings
				itemInScene.QuickAdded = true;
				// Flags mark the item as loaded from a saved scene with its stored position, so
				// ConfigureItem applies saved settings instead of the interactive setup.
				itemInScene.ShouldSetPosition = true;
				itemInScene.LoadedFromScene = true;
				ItemConfig.ConfigureItem(itemInScene, true, detailedLog);
			}
		}
		else
        {
			Debug.LogError(ITEM_LOG_TAG + " Failed to load item scene: Scene null or invalid.");
		}
	}

	/// <summary>
	/// Removes, from the given list itself, every item that is pinned, tracks the model and has a
	/// PinnedTo value, unless its saved Live2D name or model name matches the loaded model
	/// case-insensitively. With no model loaded, or either saved name null, both matches are false
	/// and the item is removed. Example: saved Live2D name "hiyori" and loaded "Hiyori" keeps it
	/// even if the model display name changed. A null list gives a new empty list.
	/// </summary>
	public static List<ItemMetadata> FilterOutForeignAttachedModelsFromScene(List<ItemMetadata> itemsInScene, VTubeStudioModel currentlyLoadedModel)
	{
		if(itemsInScene == null)
        {
			return new List<ItemMetadata>();
		}

		// Iterates over a copy so Remove on the original list does not break the enumeration.
		ItemMetadata[] itemArr = itemsInScene.ToArray(); // safe removal
		foreach (ItemMetadata itemInScene in itemArr)
		{
			if (itemInScene.IsPinned && itemInScene.TrackingModel && itemInScene.PinnedTo != null)
			{
				bool modelNotLoaded = (currentlyLoadedModel == null || currentlyLoadedModel.Live2DModel == null || itemInScene.PinnedModel_Live2D == null || itemInScene.PinnedModel_VTS == null || currentlyLoadedModel.Live2DModel.name  == null);

				bool isCorrectModel = !modelNotLoaded && itemInScene.PinnedModel_Live2D.Equals(currentlyLoadedModel.Live2DModel.name, StringComparison.InvariantCultureIgnoreCase);
				bool isCorrectVTSModel = !modelNotLoaded && itemInScene.PinnedModel_VTS.Equals(currentlyLoadedModel.ModelJSON.Name, StringComparison.InvariantCultureIgnoreCase);

				if(!isCorrectModel && !isCorrectVTSModel)
                {
					itemsInScene.Remove(itemInScene);
				}
			}
		}
		return itemsInScene;
	}

	/// <summary>
	/// Items younger than 3 seconds are skipped, and the move executor must agree the item may be
	/// deleted before DeleteIfOffScreen is asked.
	/// </summary>
	private void deleteOffscreenItems()
    {
		if (itemsInScene != null && itemsInScene.HasItems())
		{
			foreach(SceneItem item in itemsInScene.ToArray())
            {
				if(item.GetItemAgeSeconds() > 3f && Executor_ItemMoveRequest.CanBeDeletedIfOffScreen(item.ItemInfo.ItemInstanceUUID))
                {
					item.DeleteIfOffScreen(true);
                }
            }
		}
	}

	public void DebugModeToggled(bool on)
	{
	}

	/// <summary>
	/// True only when all three lists are null or empty, so any one non-empty list counts as "items
	/// in scene".
	/// </summary>
	private bool noItemsInScene() {
		return (itemsInScene == null || itemsInScene.Count <= 0) && (vNetModelItemsInScene == null || vNetModelItemsInScene.Count <= 0) && (vNetItemsInScene == null || vNetItemsInScene.Count <= 0);
	}

	/// <summary>
	/// Refreshes hover state, then runs rotation and scale for regular and networked model items,
	/// returning true if any of them reported true. Select is evaluated fully by Aggregate, so
	/// every item's DoRotationAndScale runs even after one has returned true.
	/// </summary>
	public bool DoItemMovement()
	{
		if(noItemsInScene())
        {
			return false;
        }

		// clear OVER distances.
		IEnumerable<SceneItem> allItems = itemsInScene.Concat(vNetModelItemsInScene);
		setMouseOverStateForItems(allItems);

		// do movement
		return allItems.Select(x => x.DoRotationAndScale()).Aggregate(false, (acc, itemInFocus) => acc || itemInFocus);
	}

	/// <summary>
	/// Picks one topmost item under the mouse and tells every other item the mouse left it, so at
	/// most one item is hovered per call. The score is the sprite renderer order plus Order/10000.
	/// Example: renderer order 3 and Order 25 give 3.0025. Networked models add SortLayerID*1000,
	/// or 10,000,000 when their loaded model cannot be found. Ties go to the later item because of
	/// &gt;=, so networked model items beat regular items with equal scores.
	/// </summary>
	private void setMouseOverStateForItems(IEnumerable<SceneItem> allItems)
    {
		// Mouse position is converted with ItemCamera, so hit testing uses that camera's world
		// space.
		Vector2 inputPoint = ItemCamera.ScreenToWorldPoint(Input.mousePosition);

		lastUppermostHoveredItem = null;
		float lastUppermostOrder = float.MinValue;

		// find topmost item
		foreach (SceneItem item in allItems)
		{
			if (item == null || item.ItemInfo == null) { continue; }

			ItemMetadata itemMeta = item.ItemInfo;
			bool inRange = item.IsAtPoint(inputPoint);
			bool objEnabled = item.enabled;

			if (inRange && objEnabled)
			{
				float ownOrder = item.GetSpriteRendererOrder() + (itemMeta.Order / 10000f);

				VNetParticipantLoadedModel vNetLoadedModel = null;
				if (itemMeta.IsVNetModel)
				{
					vNetLoadedModel = VNetModelLoader.GetLoadedModelFor(itemMeta.VNetOwner);
					ownOrder += (vNetLoadedModel == null) ? 10000000 : vNetLoadedModel.SortLayerID * 1000;
				}

				if (lastUppermostHoveredItem == null || ownOrder >= lastUppermostOrder)
				{
					lastUppermostOrder = ownOrder;
					lastUppermostHoveredItem = item;
				}
			}
		}

		// second pass: signal to item
		foreach (SceneItem item in allItems)
		{
			if (item == lastUppermostHoveredItem)
			{
				item.OnMouseEnter_A();
			}
			else
			{
				item.OnMouseExit_A();
			}
		}
	}

	public static SceneItem GetLastUppermostHoveredItem()
	{
		return lastUppermostHoveredItem;
	}

	/// <summary>
	/// Applies to regular and networked model items; networked items are not touched.
	/// </summary>
	public void SetItemsInteractable(bool allow)
	{
		if(noItemsInScene())
        {
			return;
        }

		itemsInScene.ForEach(item => item.SetInteractable(allow));
		vNetModelItemsInScene.ForEach(item => item.SetInteractable(allow));
	}

	public void ShowItemLoadWindow()
	{
		Debug.Log(ITEM_LOG_TAG + " Preparing to load items...");
		StartItemSelection();
	}

	/// <summary>
	/// Scans only the top level of the items folder (or the drag-and-drop folder), creating it if
	/// missing. It keeps files and folders ending in .png, .jpg or .gif, or recognised by
	/// ItemMetadata as Live2D or animation. Entries ItemMetadata.FromPath rejects are skipped, and
	/// Live2D items are left out on smartphones. The result is sorted by ItemName.
	/// </summary>
	public List<ItemMetadata> FindAvailableItems(bool useDragAndDropItemFolder = false)
	{
		List<ItemMetadata> availableItems = new List<ItemMetadata>();

		string itemFolderFullPath = useDragAndDropItemFolder ? IOHelper.GetDragAndDropItemFolderPath() : IOHelper.GetItemFolderPath();
		IOHelper.CreateFolderIfItDoesntExist(itemFolderFullPath);

		foreach (string itemFileFullPath in Directory.GetFileSystemEntries(itemFolderFullPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase) || ItemMetadata.IsLive2DItem(s) || ItemMetadata.IsAnimation(s)).ToArray())
		{
			ItemMetadata itemMeta = ItemMetadata.FromPath(itemFileFullPath);
			if (itemMeta != null) {
				if (itemMeta.AssetType == ItemAssetType.Live2D && PlatformHelper.IsSmartphone) {
					Debug.Log(ITEM_LOG_TAG + " Live2D Item \"" + itemMeta.ItemFileName + "\" not supported on mobile.");
				} else {
					availableItems.Add(itemMeta);
				}
			}
		}

		availableItems = availableItems.OrderBy(x => x.ItemName).ToList();

		return availableItems;
	}

	public List<ItemMetadata> FindImageItemsInItemsFolder(bool findPNG, bool findJPG, bool includeDragAndDropItemFolder)
	{
		List<ItemMetadata> itemsFound = FindAvailableItems(includeDragAndDropItemFolder);

		if (itemsFound == null)
        {
			itemsFound = new List<ItemMetadata>();
		}

		// Keeps only image items whose file name ends in an enabled extension; with both flags
		// false the list ends up empty.
		itemsFound.RemoveAll(x => !isPNGJPG(findPNG, findJPG, x));
		return itemsFound;
	}

	private bool isPNGJPG(bool findPNG, bool findJPG, ItemMetadata itemMetadataToCheck)
    {
		if (itemMetadataToCheck == null || itemMetadataToCheck.AssetType != ItemAssetType.Image || itemMetadataToCheck.ItemFileName == null)
		{
			return false;
		}

		if (findPNG && itemMetadataToCheck.ItemFileName.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
		{
			return true;
		}

		if (findJPG && itemMetadataToCheck.ItemFileName.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase))
		{
			return true;
		}

		return false;
	}
	public List<ItemMetadata> FindAvailableItemsOfType(ItemAssetType assetType, bool useDragAndDropItemFolder)
	{
		// fetch all and filter
		return FindAvailableItems(useDragAndDropItemFolder).Where(item => item.AssetType == assetType).ToList();
	}

	/// <summary>
	/// Builds the item picker list. The special rows come first: remove all, load model as item,
	/// general settings, and a new web item only where supported. The available items follow in the
	/// order of AvailableItems. OnItemSelectionEventOver maps the selected index back using exactly
	/// this layout.
	/// </summary>
	public void StartItemSelection()
	{
		string headerText = L.GetString("please_select_item_from_list");
		string subheaderText = L.GetString("live2d_item_config_list_expl");

		List<ItemSelectionWindowEntry> entries = new List<ItemSelectionWindowEntry>();

		ItemSelectionWindowEntry removeAllItemsEntry = new ItemSelectionWindowEntry{
			title = L.GetString("remove_all_items_from_scene") + StringHelper.EmphasisNonBold( string.Format(" ({0})", ItemCountInScene())),
			selectable = true,
			base64IconRight = RemoveAllItemsFromSceneTextureBase64,
			colorOverride = Colors.Color.SpecialSelectionListItemColor
		};
		entries.Add(removeAllItemsEntry);

		entries = ItemSelectionWindow.AddToOptionList(entries, "load_current_model_as_l2d_item", textureBase64_loadModelAsLive2DItem, true, Colors.Color.SpecialSelectionListItemColor);
		entries = ItemSelectionWindow.AddToOptionList(entries, "gen_item_settings_e", textureBase64_generalItemSettings, true, Colors.Color.SpecialSelectionListItemColor);
		if (PlatformHelper.SupportsWebItems)
		{
			entries = ItemSelectionWindow.AddToOptionList(entries, "spawn_new_web_item_b", textureBase64_newWebItem, true, Colors.Color.SpecialSelectionListItemColor);
		}

		// AvailableItems is refreshed here and indexed later by the selection result, so it must
		// not change while the window is open.
		AvailableItems = FindAvailableItems(false);

		foreach (ItemMetadata availableItem in AvailableItems) {

			// check for row sound
			bool hasSound = false;
			string rowTag = null;
			ItemSelectionWindow.SceneItemItemFilterType filterType = ItemSelectionWindow.SceneItemItemFilterType.ALL;

			if (availableItem.IsModel) {
				hasSound = SoundDatabase.HasSoundFilesInDirectory(availableItem.ItemFileNameWithFullPath);
				rowTag = "Live2D";
				filterType = ItemSelectionWindow.SceneItemItemFilterType.LIVE2D;
			} else if (availableItem.IsAnimated) {
				// FPS is rounded up for the tag, e.g. 23.976 becomes "24 FPS".
				rowTag = string.Format("{0} FPS", (int)Math.Ceiling(availableItem.FPS));
				filterType = ItemSelectionWindow.SceneItemItemFilterType.ANIMATIONS;
			} else if (availableItem.AssetType == ItemAssetType.AnimationMOV) {
				rowTag = ".MOV";
			} else if (availableItem.AssetType == ItemAssetType.AnimationMP4) {
				rowTag = ".MP4";
			}

			// row image
			string thumbnailBase64 = null;
			Texture2D thumbnail = null;

			// Thumbnails are only fetched on desktop; elsewhere rows have no icon and no leading
			// spaces.
			if(PlatformHelper.IsDesktop){
				thumbnail = ItemThumbnails.GetItemThumbnailCached(availableItem.ItemFileName);
				thumbnailBase64 = ItemThumbnails.GetItemThumbnailBase64(availableItem.ItemFileName);
			}

			// add lo row
			string itemNameWithModifiers = (thumbnailBase64 == null) ? ((hasSound ? SoundConstants.SOUND_ITEM_INDICATOR : string.Empty) + availableItem.ItemName) : ("             " + (hasSound ? SoundConstants.SOUND_ITEM_INDICATOR : string.Empty) + availableItem.ItemName);
			// Rich-text size=0% makes these words part of the title string without visible width.
			itemNameWithModifiers += availableItem.FromWorkshop ? "<size=0%>WORKSHOP</size>" : "";
			itemNameWithModifiers += availableItem.IsModel ? "<size=0%>LIVE2D</size>" : "";


			ItemSelectionWindowEntry loItemRow = new ItemSelectionWindowEntry {
				title = itemNameWithModifiers,
				tag = rowTag,
				selectable = true,
				base64Icon = thumbnailBase64,
				cachedIcon = thumbnail,
				activeTag = availableItem.FromWorkshop ? "WORKSHOP" : null,
				sceneItemType = filterType
			};
			entries.Add(loItemRow);
		}

		ItemSelector.ShowForResult(itemSelectEventID, headerText, entries, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, true, true, subheaderText, "https://docs.example/wiki/Live2D-Items", true, null, null, null, ItemSelectionWindow.ItemSelectionListHeightPreset.High_2100);
	}

	/// <summary>
	/// Decodes the picker index from StartItemSelection. 0 removes all, 1 loads the current model
	/// as an item (not on smartphones), 2 opens general settings, and 3 spawns a web item when
	/// supported. Other values are offsets into AvailableItems. Example with web items: index 5
	/// becomes 5-3-1 = 1. Without web items, 5 becomes 2. For the yes/no model question, "no"
	/// reopens the item picker.
	/// </summary>
	public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
	{
		if (itemSelectEventID.Equals(eventID)) {
			if (success) {

				if (selectedID == 0) {
					RemoveAllItemsFromScene();
					return;
				}
				// select 1 is model as item

				if (selectedID == 1) {
					if (PlatformHelper.IsSmartphone) {
						InfoWindow.Instance().ShowInfo(StringHelper.Emphasis("iOS/Android:") + "\n\n" + L.GetString("live2d_items_g") + "  -  " + L.GetString("not_yet_implemented"), null, false, true);
						return;
					}
					askLoadCurrentModelAsLive2DItem();
					return;
				}
				if(selectedID == 2) {
					GeneralItemSettings.Instance().ShowSettings();
					return;
				}

				int indexOfSelectedItem = selectedID - 3;
				if (PlatformHelper.SupportsWebItems) indexOfSelectedItem -= 1;

				if (PlatformHelper.SupportsWebItems && selectedID == 3)
				{
					ItemMetadata metaItem = ItemMetadata.FromURL(WebItems.GetInitialURL());
					metaItem.QuickAdded = false;
					ItemConfig.ConfigureItem(metaItem, false, true);
				}
				else
                {
					ItemConfig.ConfigureItem(AvailableItems[indexOfSelectedItem], false, true);
				}
			}
		} else if (loadCurrentModelAsLive2DItemEventID.Equals(eventID)) {
			if (success) {
				if(Live2DItems.LoadCurrentModelAsItem()){
					Live2DItemConfiguration.Instance().InitializeItemConfigurationWindow();
				}
			}else{
				ShowItemLoadWindow();
			}
		}
	}

	/// <summary>
	/// With no regular items, shows a hint pushdown instead of an empty picker.
	/// </summary>
	public void ShowItemsInSceneForConfigSelection()
	{
		if (ItemCountInScene() <= 0)
        {
			string infoText = L.GetString("select_loaded_item_none_loaded") + "\n\n" + L.GetString("wip_item_how_to_open");
			InfoPushdown.Instance().Push(InfoPushdownType.CatQuestion, infoText, 780, 4.8f, false, "no_items_loaded_how_to_open_pushdown_id", true);
		}
		else
        {
			ItemSelectionProxy.Instance().StartSceneItemSelection(itemInSceneSelected_showConfig, null, false, L.GetString("select_loaded_item_in_scene_m") + "\n" + L.GetString("wip_item_how_to_open"), null);
		}
	}

	private void itemInSceneSelected_showConfig(bool success, int selectedListOffset, string selectedString, ItemMetadata selectedItemMetadata, object selectedGenericObject)
	{
		if (success && selectedItemMetadata != null && selectedString != null && selectedListOffset >= 0 && selectedItemMetadata.SceneItemComponent != null)
		{
			StartCoroutine(delayThenShowConfigForItem(selectedItemMetadata.SceneItemComponent));
		}
	}
	/// <summary>
	/// The two waits space out the config window and the follow-up info window after the picker
	/// closes.
	/// </summary>
	private System.Collections.IEnumerator delayThenShowConfigForItem(SceneItem itemToShowConfigFor)
    {
		yield return new WaitForSeconds(0.216f);

		ItemPinSettings.Instance().ShowConfigForItem(itemToShowConfigFor);

		yield return new WaitForSeconds(0.817f);
		InfoWindow.Instance().ShowInfo(L.GetString("wip_item_how_to_open"), "https://docs.example/wiki/Between-Layer-Item-Pinning", true, false);
	}

	/// <summary>
	/// Asks for confirmation only when a main model exists and the scene is not full. With no model
	/// it shows an error and reopens the picker.
	/// </summary>
	private void askLoadCurrentModelAsLive2DItem(){

		VTubeStudioModel currModel = VTubeStudioModelLoader.GetMainModel();

		if(currModel != null){

			if (!IsSceneFull())
			{
				string infoText = string.Format(L.GetString("load_model_as_live2d_item_ask"), currModel.ModelJSON.Name);
				ItemSelector.ShowForResult(loadCurrentModelAsLive2DItemEventID, infoText, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO, true, false);
			}
			else
			{
				InfoWindow.Instance().ShowInfo(L.GetString("failed_too_many_items"), null, false, true);
			}

		}else{
			InfoWindow.Instance().ShowInfo(L.GetString("cannot_perform_no_model_loaded"), null, false, true);
			ShowItemLoadWindow();
		}

	}

	/// <summary>
	/// Accepts either a file or a folder, since animation and Live2D items can be folders. The item
	/// is marked quick-added, so AddItem skips the delayed controls hint.
	/// </summary>
	public void TryToQuickAddItemAtPath(string itemPath)
    {
		if(!(IOHelper.CheckIfFileExists(itemPath) || IOHelper.CheckIfDirExists(itemPath)))
		{
			Debug.LogError(ITEM_LOG_TAG + " Failed to quick-load item at path: " + itemPath + ".");
			return;
		}

		// try to add
		ItemMetadata itemMeta = ItemMetadata.FromPath(itemPath);
		if (itemMeta != null)
		{
			itemMeta.QuickAdded = true;
			ItemConfig.ConfigureItem(itemMeta, true, true);
		}
		else
		{
			Debug.LogError(ITEM_LOG_TAG + " Failed to quick-load item because file access was denied. Path: " + itemPath + ".");
		}
	}

	public void SetItemLockButtonToUnlockNextTime()
    {
		// at startup, no items in scene = no locking/unlocking.
		// after first item load: set lock state to true.
		allItemsLockState = true;
	}

	/// <summary>
	/// The state flips and the notice shows even when the scene is empty. Only regular items are
	/// locked or unlocked.
	/// </summary>
	public void ToggleLockItems()
	{
		allItemsLockState = !allItemsLockState;

		bool showAsInfoPushdown = true;
		string headerText = allItemsLockState ? L.GetString("toggle_all_item_lock") : L.GetString("toggle_all_item_unlock");

		if (showAsInfoPushdown)
		{
			InfoPushdownType iptType = allItemsLockState ? InfoPushdownType.Lock : InfoPushdownType.Unlock;
			InfoPushdown.Instance().Push(iptType, headerText, 0, 1.7f, false, "lock_item_pushdown_id", true);
		}
		else
		{
			InfoShowWindow.ShowInfo(headerText, null, true, false);
		}

		Debug.Log(ITEM_LOG_TAG + " " + (allItemsLockState ? "Locking" : "Unlocking") + " all items in scene.");
		if (noItemsInScene())
		{
			Debug.Log(ITEM_LOG_TAG + " No items in scene, so cannot lock/unlock anything.");
			return;
		}

		itemsInScene.ForEach(x => x.SetLock(allItemsLockState));
	}

	/// <summary>
	/// Routes the item into one list by kind. Networked items take precedence over networked
	/// models, and everything else is regular. Only regular items get their metadata added to
	/// CurrentItemsInSceneMetadata, which is what GetCurrentItemScene saves. The listener event
	/// fires before the instance-ID map is updated.
	/// </summary>
	public void AddItem(SceneItem item)
	{
		// rather large if-else-if constructs to keep layering intact

		if (item.ItemInfo.IsVNetItem)
		{
			vNetItemsInScene.Add(item);
		}
		else if (item.ItemInfo.IsVNetModel)
		{
			vNetModelItemsInScene.Add(item);
		}
		else
		{
			itemsInScene.Add(item);
			CurrentItemsInSceneMetadata.Add(item.ItemInfo);
		}

		ItemChanged?.Invoke(item, ItemAction.Added);

		if (!item.IsAnyVNet())
		{
			string itemInstID = item.ItemInfo.ItemInstanceUUID;

			if (itemInstID != null)
			{
				// A duplicate instance ID replaces the earlier entry, so lookups return the most
				// recently added item.
				if (itemsInSceneByInstanceID.ContainsKey(itemInstID))
				{
					itemsInSceneByInstanceID[itemInstID] = item;
				}
				else
				{
					itemsInSceneByInstanceID.Add(itemInstID, item);
				}
			}

			if (!item.ItemInfo.QuickAdded)
			{
				// Invoked by method name after 5 seconds, for items added interactively.
				Invoke("ShowItemControlsDelayed", 5f);
			}
		}

		// latest live2d item
		if (!item.ItemInfo.IsVNetItem)
		{
			// Networked model items with a Live2D asset also update these, because only IsVNetItem
			// is excluded.
			if (item.ItemInfo.AssetType == ItemAssetType.Live2D)
			{
				lastClickedOrLoadedLive2DItem = item;
				lastLoadedLive2DItem = item;
			}
		}

		ItemPinSettings.ShowItemSettingsLongPressInfo();
	}

	public static SceneItem LastLoadedLive2DItem()
	{
		return lastLoadedLive2DItem;
	}

	private void ShowItemControlsDelayed()
	{
		InfoShowWindow.ShowInfo(L.GetString("item_added_controls"), null, true, false);
	}

	/// <summary>
	/// Only regular items are removed; networked lists are left as they are.
	/// </summary>
	public void RemoveAllItemsFromScene()
	{
		Debug.Log( string.Format("{0} Removing all items from scene. Will remove {1} item{2}.", ITEM_LOG_TAG, itemsInScene.Count, StringHelper.Plural(itemsInScene.Count)));
		foreach(SceneItem itemInScene in itemsInScene.ToArray()) // "itemsInScene" modified in SceneItem.RemoveItem
        {
			itemInScene.RemoveItem(false, true);
		}
	}

	/// <summary>
	/// Mirrors AddItem: the same kind checks decide which list the item leaves. The event fires
	/// after removal, and the instance-ID entry is dropped for non-networked items.
	/// </summary>
	public void RemoveItem(SceneItem item)
	{
		if (item == lastClickedOrLoadedLive2DItem)
		{
			lastClickedOrLoadedLive2DItem = null;
		}

		if (item.ItemInfo.IsVNetItem)
		{
			vNetItemsInScene.Remove(item);
		}
		else if (item.ItemInfo.IsVNetModel)
		{
			vNetModelItemsInScene.Remove(item);
		}
		else
		{
			CurrentItemsInSceneMetadata.Remove(item.ItemInfo);
			itemsInScene.Remove(item);
		}

		ItemChanged?.Invoke(item, ItemAction.Removed);

		if (!item.IsAnyVNet())
		{
			string itemInstID = item.ItemInfo.ItemInstanceUUID;
			if (itemInstID != null && itemsInSceneByInstanceID.ContainsKey(itemInstID))
			{
				itemsInSceneByInstanceID.Remove(itemInstID);
			}
		}
	}
	/// <summary>
	/// Writes the new model name into every pinned item, so later saves and
	/// FilterOutForeignAttachedModelsFromScene still match after a rename.
	/// </summary>
	public void ModelConfigWasUpdated(VTubeStudioModel updatedModel)
    {
		if(updatedModel == null || updatedModel.ModelJSON == null)
        {
			return;
        }

		foreach (ItemMetadata item in CurrentItemsInSceneMetadata)
		{
			if (item.IsPinned)
			{
				item.PinnedModel_VTS = updatedModel.ModelJSON.Name;
			}
		}
	}

	/// <summary>
	/// Returns the first dragging item, with regular items checked before networked model items;
	/// networked items are never considered.
	/// </summary>
	public SceneItem DraggedItem()
	{
		foreach (SceneItem item in itemsInScene.Concat(vNetModelItemsInScene))
		{
			if (item.IsDragging())
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Pinned items go to items_pinned_to_model.json beside the loaded model file, and only when a
	/// model is loaded. Unpinned items go to items_in_scene.json in the config folder. Each write
	/// also depends on the remember-scene setting checked in saveSceneToFile.
	/// </summary>
	public void TryToSaveAllItemsInScene(SceneItemPinType onlySaveThisType, bool includeDiscordReactiveItems)
	{
		if (onlySaveThisType == SceneItemPinType.Both || onlySaveThisType == SceneItemPinType.Pinned)
		{
			if (modelCurrentlyLoaded)
			{
                string pinnedItemConfigFilePath = Path.Combine(Path.GetDirectoryName(vtsModel.ModelJSON.FilePath), "items_pinned_to_model.json");
                saveSceneToFile(SceneItemPinType.Pinned, pinnedItemConfigFilePath, false, includeDiscordReactiveItems);
            }
        }

		if (onlySaveThisType == SceneItemPinType.Both || onlySaveThisType == SceneItemPinType.Unpinned)
		{
			string defaultItemConfigFilePath = Path.Combine(IOHelper.GetConfigFolderPath(), "items_in_scene.json");
			saveSceneToFile(SceneItemPinType.Unpinned, defaultItemConfigFilePath, false, includeDiscordReactiveItems);
		}
	}
	/// <summary>
	/// Must run before the old model goes away. It first saves the outgoing model's pinned items to
	/// its folder, then removes model-tracking items that are attached or waiting to pin; reversing
	/// the steps would save a file without them.
	/// </summary>
	public void ModelLoadStarted(ModelDefinitionJSON modelToBeLoaded)
    {
		if(modelCurrentlyLoaded && StringHelper.IsNotNullOrEmpty(currentModelBasePath)) // Only save if a model has been loaded
		{
			Debug.Log(ITEM_LOG_TAG + " Unloading model in \"" + currentModelBasePath + "\", will save any pinned items.");
			string pinnedItemConfigFilePath = Path.Combine(currentModelBasePath, "items_pinned_to_model.json");
			saveSceneToFile(SceneItemPinType.Pinned, pinnedItemConfigFilePath, false, false);
		}

		if (itemsInScene != null && !itemsInScene.IsEmpty())
		{
			// clear pinned items that were owned by the now unloaded model
			SceneItem[] items = itemsInScene.ToArray();
			for (int i = 0; i < items.Length; i++)
			{
				// Metadata is dropped here as well as inside RemoveItem; removing an
				// already-removed entry from a List is harmless.
				if (items[i].ItemInfo.TrackingModel) // Was anchored to model
				{
					if (items[i].ItemAttachedToModel() || items[i].HasPendingPin())
					{
						CurrentItemsInSceneMetadata.Remove(items[i].ItemInfo);
						items[i].RemoveItem(false, true);
					}
				}
			}
		}
	}

	public int ItemCountInScene()
	{
		if(itemsInScene != null){
			return itemsInScene.Count;
		}
		return 0;
	}

	public SceneItem GetFirstItemInList()
	{
		if(ItemCountInScene() > 0)
		{
			return itemsInScene[0];
		}

		return null;
	}

	/// <summary>
	/// Stores the model, loads its saved pinned items when remember-scene is on and the file
	/// exists, and schedules each pinned, model-tracking item with a non-zero Order to pin again.
	/// Items whose metadata has no scene object yet are skipped. The delay is 3 seconds for a model
	/// loaded on startup, otherwise 0.1 seconds. An end-of-frame recheck of all items follows in
	/// every case, even for a null model.
	/// </summary>
	public void ModelLoaded(VTubeStudioModel loadedModel)
	{
		vtsModel = loadedModel;
		currentModelBasePath = "";

		if (vtsModel != null) 
		{
			modelCurrentlyLoaded = true;
		} else {
			modelCurrentlyLoaded = false;
		}
		if (ConfigManager.GetBool (ConfigManager.C_REMEMBER_SCENE_SETUP) && vtsModel != null && vtsModel.ModelJSON != null && vtsModel.ModelJSON.FilePath != null) {
			string modelBase = Path.GetDirectoryName (vtsModel.ModelJSON.FilePath);

			string itemFilePath = Path.Combine (modelBase, "items_pinned_to_model.json");

			// store current model base path for later save
			currentModelBasePath = modelBase;

			if (IOHelper.CheckIfFileExists (itemFilePath)) 
			{
				ItemScene itemScene = TryToReadItemFileAndLoad (itemFilePath, true, true, true, true);
				if(itemScene != null){
					foreach (ItemMetadata itemMeta in itemScene.Items) {
						
						if (itemMeta != null && itemMeta.TrackingModel && itemMeta.IsPinned && itemMeta.Order != 0) {
							if (itemMeta.ItemObjectInScene != null) {

								SceneItem sceneItem = itemMeta.ItemObjectInScene.GetComponentInChildren<SceneItem> ();

								if (sceneItem != null) {
									// if newly loaded model, we wait for it to finish loading
									float delay = vtsModel.ModelJSON.LoadedOnStartup ? 3f : 0.1f;
									sceneItem.PinInSeconds(delay, true);
								}
							}
						}
					}
				}
			}
		}
		StartCoroutine(modelLoadedReCheckAllOrders());
	}

	/// <summary>
	/// Waits one frame so items created during ModelLoaded exist before their pin status is
	/// rechecked.
	/// </summary>
	private System.Collections.IEnumerator modelLoadedReCheckAllOrders(){

		yield return new WaitForEndOfFrame();

		foreach(SceneItem item in itemsInScene)
        {
			item.WithinModelPinStatusMayHaveChanged();
        }
	}

	/// <summary>
	/// Removes regular items whose Group equals the name case-insensitively and returns how many
	/// were removed; blank names remove nothing and return 0.
	/// </summary>
	public int DeactivateAllItemsWithGroup(string sceneGroupName)
    {
		if (StringHelper.IsNullOrEmptyOrWhitespace(sceneGroupName))
        {
			return 0;
        }

		int deletedItems = 0;
		var itemsInSceneToSearch = itemsInScene.ToList(); // clone, as the deletion causes list modification
		foreach (SceneItem itemFromList in itemsInSceneToSearch)
		{
			if (itemFromList.ItemInfo.Group.Equals(sceneGroupName, StringComparison.InvariantCultureIgnoreCase))
			{
				deletedItems += 1;
				itemFromList.RemoveItem(false, true);
			}
		}

		return deletedItems;
	}

	/// <summary>
	/// Same as the group version but matches the item's Scene name and passes detailedLog through
	/// to RemoveItem.
	/// </summary>
	public int DeactivateAllItemsWithScene(string loadingSceneName, bool detailedLog)
    {
		int deletedItems = 0;
		var itemsInSceneToSearch = itemsInScene.ToList(); // clone, as the deletion causes list modification
		foreach (SceneItem itemFromList in itemsInSceneToSearch)
		{
			if (itemFromList.ItemInfo.Scene.Equals(loadingSceneName, StringComparison.InvariantCultureIgnoreCase))
			{
				deletedItems += 1;
				itemFromList.RemoveItem(false, detailedLog);
			}
		}

		return deletedItems;
	}

	/// <summary>
	/// Counts regular items whose Scene matches according to StringHelper.EQ; blank names give 0.
	/// </summary>
	public int GetNumberOfLoadedItemsWithTheGivenItemSceneName(string itemSceneName)
    {
		if (itemSceneName == null || itemSceneName.IsNullOrEmptyOrWhitespace() || itemSceneName.Length <= 0)
        {
			return 0;
        }

		return itemsInScene.Count((SceneItem item) =>
        {
			return StringHelper.EQ(item.ItemInfo.Scene, itemSceneName);
		}).ClampBetween(0, int.MaxValue);
	}

	/// <summary>
	/// Writes the scene as indented JSON unless scene remembering is off. Auto-deactivating items
	/// and, unless requested, web items flagged IsDiscordReactiveWebItem are dropped first. API
	/// temporary items and borrowed networked items are always left out because of the flags passed
	/// to GetCurrentItemScene. Write failures are caught and logged as errors, not rethrown.
	/// </summary>
	private void saveSceneToFile(SceneItemPinType pinType, string fileNameToSave, bool includeItemsThatWillDisappear, bool includeDiscordReactiveItems)
	{
		if (!ConfigManager.GetBool(ConfigManager.C_REMEMBER_SCENE_SETUP))
		{
			Debug.Log(ITEM_LOG_TAG + " Item scene setup will not be saved.");
			return;
		}

		// get scene with OR without pin depending on selection
		ItemScene itemSceneToSave = GetCurrentItemScene(pinType, false, true, false);

		if (!includeItemsThatWillDisappear) {
			itemSceneToSave.Items = itemSceneToSave.Items.Where(item => !item.AutoDeactivate).ToList();
		}

		if (!includeDiscordReactiveItems)
		{
			itemSceneToSave.Items = itemSceneToSave.Items.Where(item => !item.IsDiscordReactiveWebItem).ToList();
		}

		// serialize
		String itemSceneAsJSON = JsonUtility.ToJson(itemSceneToSave, true);

		// write
		bool writeSuccess;
		try
		{
			IOHelper.WriteTextFile(fileNameToSave, itemSceneAsJSON);
			writeSuccess = true;
		}
		catch
		{
			writeSuccess = false;
		}


		// The label only affects the log text; pinType was already applied in GetCurrentItemScene.
		string fileNameForDebug = "(?)";
		if (pinType == SceneItemPinType.Unpinned)
		{
			fileNameForDebug = "(unpinned only)";
		} else if (pinType == SceneItemPinType.Pinned){
			fileNameForDebug = "(pinned only)";
		} else if (pinType == SceneItemPinType.Both) {
			fileNameForDebug = "(pinned and unpinned)";
		}

		if (writeSuccess)
		{
			int itemCountInScene = itemSceneToSave.Items.Count;
			Debug.Log(ITEM_LOG_TAG + " Saved current scene item setup " + fileNameForDebug + " to file: \"" + fileNameToSave + "\". " + string.Format("Saved {0} item{1}.", itemCountInScene, StringHelper.Plural(itemCountInScene)));

		}
		else
		{
			Debug.LogError(ITEM_LOG_TAG + " Failed to write current scene item setup " + fileNameForDebug + " to file: \"" + fileNameToSave + "\".");
		}
	}

	/// <summary>
	/// Builds a scene from the live metadata objects themselves, not copies. Current transforms are
	/// written back into each entry, and removeItemObject clears ItemObjectInScene on the live
	/// metadata. Filters apply in order: pin type; API temporary items (an item with a null file
	/// name is also dropped when that filter is on); borrowed networked items; items waiting for
	/// deletion after a cross pin. Size is taken from scale x only.
	/// </summary>
	public ItemScene GetCurrentItemScene(SceneItemPinType pinType, bool removeItemObject, bool removeCustomDataAPIItems, bool includeVNetBorrowedItems)
	{
		ItemScene itemSceneToSave = new ItemScene();

		foreach (ItemMetadata itemMetadataInScene in CurrentItemsInSceneMetadata)
		{
			// items in scene values can change during gameplay, transferring them in here to not have to deal with that
			if (itemMetadataInScene.ItemObjectInScene != null && itemMetadataInScene.ItemObjectInScene.transform != null)
			{
				Transform itemTransform = itemMetadataInScene.ItemObjectInScene.transform;
				itemMetadataInScene.Rotation = itemTransform.localEulerAngles.z;
				itemMetadataInScene.Position = itemTransform.localPosition;
				itemMetadataInScene.Size = itemTransform.localScale.x;
				//ADD/UPDATE PINNED VALUES
				if (PlatformHelper.IsDesktop && itemMetadataInScene.IsPinned && itemMetadataInScene.TrackingModel) {
					// keep pinned values independent of the model transform
					itemMetadataInScene.Rotation -= itemMetadataInScene.ModelRotationWhenPinned;
					itemMetadataInScene.Size *= itemMetadataInScene.ModelScaleMultiplier;
				}

			}
			if (removeItemObject)
			{
				itemMetadataInScene.ItemObjectInScene = null;
			}

			//Whether to save pinned, unpinned, or both
			if (pinType == SceneItemPinType.Both || (pinType == SceneItemPinType.Pinned && itemMetadataInScene.IsPinned) || (pinType == SceneItemPinType.Unpinned && !itemMetadataInScene.IsPinned))
			{
				if (!removeCustomDataAPIItems || (removeCustomDataAPIItems && itemMetadataInScene.ItemFileName != null && !itemMetadataInScene.ItemFileName.Contains("api_temp_item_", StringComparison.InvariantCultureIgnoreCase)))
				{
					if (includeVNetBorrowedItems || (!includeVNetBorrowedItems && !itemMetadataInScene.IsVNetBorrowed))
					{
						if (!itemMetadataInScene.WaitingForDeletionAfterCrossPin)
						{
							itemSceneToSave.Items.Add(itemMetadataInScene);
						}
					}
				}
			}
		}

		itemSceneToSave.UpdateMetadata();

		return itemSceneToSave;
	}

	/// <summary>
	/// A null path removes every regular Live2D item; otherwise only those whose full path matches
	/// by IOHelper.PathEquals.
	/// </summary>
	public void UnloadLive2DItems(string pathToUnload = null)
    {
		if(itemsInScene != null && itemsInScene.HasItems())
        {
            SceneItem[] item_live2Ds = itemsInScene.Where((SceneItem item) => {
				return item.ItemInfo.AssetType == ItemAssetType.Live2D;
			}).ToArray();

			foreach(SceneItem item_live2d in item_live2Ds)
            {
				if(pathToUnload == null || IOHelper.PathEquals(pathToUnload, item_live2d.ItemInfo.ItemFileNameWithFullPath))
                {
					item_live2d.RemoveItem(true, true);
				}
			}
		}

	}

	/// <summary>
	/// Matches regular Live2D items by file name, ignoring case; returns an empty list for a null
	/// name or an empty scene.
	/// </summary>
	public List<SceneItem> GetLive2DItemsWithNameInCurrentScene(string itemFileName)
    {
		List<SceneItem> matchedItems = new List<SceneItem>();
		if (itemFileName != null && itemsInScene != null && itemsInScene.Count > 0)
        {
            foreach (SceneItem item in itemsInScene)
            {
				if (item.ItemInfo.AssetType == ItemAssetType.Live2D && item.ItemInfo.ItemFileName.Equals(itemFileName, StringComparison.InvariantCultureIgnoreCase))
                {
					matchedItems.Add(item);
				}
            }

		}
		return matchedItems;
	}
	/// <summary>
	/// Uses the instance-ID map, but returns null whenever the regular list is empty. When a type
	/// is given, an item of another type gives null.
	/// </summary>
	public SceneItem GetItemWithInstanceIDInCurrentScene(string itemInstanceID, ItemAssetType? onlyItemType = null)
	{
		if (itemInstanceID != null && itemsInScene.Count > 0 && itemsInSceneByInstanceID.TryGetValue(itemInstanceID, out var item))
		{
			if (!onlyItemType.HasValue)
			{
				return item;
			}
			if (item.ItemInfo.AssetType != onlyItemType)
			{
				return null;
			}
			return item;
		}
		return null;
	}

	public SceneItem GetLastClickedLive2DItem()
    {
		return lastClickedOrLoadedLive2DItem;
    }

	/// <summary>
	/// Only regular items count toward the limit from ItemConfigWindow.
	/// </summary>
	public bool IsSceneFull()
    {
		return ItemCountInScene() >= ItemConfigWindow.GetMaxItemCount();
	}

	public static void LastClickedOrLoadedLive2DItemUpdated()
    {
		lastClickedLive2DItemUpdated = true;
    }
	/// <summary>
	/// Handles the deferred request from LastClickedOrLoadedLive2DItemUpdated. Among items whose
	/// Live2D model was clicked, it keeps the highest Order; ties keep the earlier item because of
	/// strict &gt;. If none was clicked, the previous value stays.
	/// </summary>
	private void Update()
	{
		if (lastClickedLive2DItemUpdated)
		{
			lastClickedLive2DItemUpdated = false;
			int lastClickedOrLoadedLive2DItemOrder = int.MinValue;

			foreach (SceneItem item in itemsInScene)
            {
				if(item.WasLive2DModelClicked() && item.ItemInfo.Order > lastClickedOrLoadedLive2DItemOrder)
                {
					lastClickedOrLoadedLive2DItemOrder = item.ItemInfo.Order;
					lastClickedOrLoadedLive2DItem = item;
                }
				
			}
		}
	}

	public bool CanLoadItemsRightNow()
    {
		return LeanWindow.NoWindowActive() && !IsSceneFull();
    }

	public List<int> GetTakenSpots()
    {
		return ItemConfigWindow.GetTakenSpots();
    }
	public List<int> GetAvailableSpots()
	{
		return ItemConfigWindow.GetAvailableSpots();
	}
	public static bool IsValidAndAvailableOrder(int order)
	{
		return ItemConfigWindow.IsValidAndAvailableOrder(order);
	}
	public static bool IsValidOrder(int order)
	{
		return ItemConfigWindow.IsValidOrder(order);
	}
	/// <summary>
	/// Returns the live list, so callers that change it change the controller's state.
	/// </summary>
	public List<SceneItem> GetAllItemsInScene()
    {
		return itemsInScene;
    }
	public List<SceneItem> GetAllImageItemsInScene()
	{
		return itemsInScene.Where((SceneItem item) => {
			return item.ItemInfo.AssetType == ItemAssetType.Image && !item.IsAnyVNet();
		}).ToList();
	}
	public List<SceneItem> GetAllLive2DItemsInScene()
	{
		return itemsInScene.Where((SceneItem item) => {
			return item.ItemInfo.AssetType == ItemAssetType.Live2D && !item.IsAnyVNet();
		}).ToList();
	}
	/// <summary>
	/// Also the live list, unlike GetAllVNetItemsInScene, which returns a copy.
	/// </summary>
	public List<SceneItem> GetAllVNetModelItemsInScene()
	{
		return vNetModelItemsInScene;
	}

	public List<SceneItem> GetAllVNetItemsInScene(ItemAssetType? assetTypeToFilterFor = null)
    {
		if (assetTypeToFilterFor.HasValue)
        {
			return vNetItemsInScene.Where(x => x.ItemInfo.AssetType == assetTypeToFilterFor.Value).ToList();
        }
		else
        {
			return vNetItemsInScene.ToList();
		}
    }

	/// <summary>
	/// Saves pinned and unpinned items on teardown, without the web items flagged
	/// IsDiscordReactiveWebItem.
	/// </summary>
	private void OnDestroy()
	{
		TryToSaveAllItemsInScene(SceneItemPinType.Both, false);
	}

	public bool MouseHoveringInteractableWebItem() {
		return WebItems.MouseHoveringInteractableWebItem();
	}

	/// <summary>
	/// Counts regular non-null items with metadata. The tuple order is locked, unlocked, total,
	/// then the current all-items lock state, which differs from the order the counters are
	/// declared.
	/// </summary>
	public Tuple<int, int, int, bool> GetLockedUnlockedCount()
	{
		int countTotal = 0;
		int countLocked = 0;
		int countUnlocked = 0;

		foreach (SceneItem item in itemsInScene)
		{
			if (item != null && item.ItemInfo != null)
			{
				if (item.IsLocked())
				{
					countLocked += 1;
					countTotal += 1;
				}
				else
				{
					countUnlocked += 1;
					countTotal += 1;
				}
			}
		}

		return new Tuple<int, int, int, bool>(countLocked, countUnlocked, countTotal, allItemsLockState);
	}

	public bool GetAllItemsLockState()
    {
		return allItemsLockState;
    }
}
