using System;

/// <summary>
/// A plugin has requested list of items.
/// Either along with available spots & instances in scene, or available item files.
/// </summary>
[Serializable]
public class ItemListRequest : IAPIMessage
{
	/// <summary>
	/// Each include flag turns on one optional array. The matching response array is never null,
	/// even when its flag is false.
	/// </summary>
	[NonSerialized]
	public const string NAME = "ItemListRequest";

	/// <summary>
	/// True if items slots/orders that are free should be returned.
	/// </summary>
	public bool includeAvailableSpots;

	/// <summary>
	/// True if the <see cref="ItemListResponse.itemInstancesInScene"/> array shall be supplied (it will never be null inside the message).
	/// </summary>
	public bool includeItemInstancesInScene;

	/// <summary>
	/// True if the <see cref="ItemListResponse.availableItemFiles"/> array shall be supplied (it will never be null inside the message).
	/// </summary>
	public bool includeAvailableItemFiles;

	/// <summary>
	/// Overwrites the includeItemInstancesInScene bool, 
	/// instead only getting item instances in scene that has this specific filename.
	/// </summary>
	public string onlyItemsWithFileName;

	/// <summary>
	/// Overwrites the includeItemInstancesInScene bool, 
	/// instead only getting item instance in scene that has this specific instance ID.
	/// Best way to get a single item instance. If item does not exist, the response will say so.
	/// </summary>
	public string onlyItemsWithInstanceID;
}

/// <summary>
/// Reurns a response with how many items that are loaded, and if requested,
/// what spots/orders are free, what item instances there are in scene,
/// or what item files are available.
/// </summary>
[Serializable]
public class ItemListResponse : IAPIMessage
{
	/// <summary>
	/// itemsInSceneCount is always filled in. The three arrays depend on the request's flags.
	/// </summary>
	[NonSerialized]
	public const string NAME = "ItemListResponse";

	[Serializable]
	public class ItemInSceneInstance
	{
		/// <summary>
		/// This is the file name with its extension. It matches ItemLoadRequest.fileName and
		/// AvailableItems.fileName.
		/// </summary>
		public string fileName;

		public string instanceID;

		/// <summary>
		/// This is the order slot, where 1 is furthest back. The values come from the same pool as
		/// availableSpots.
		/// </summary>
		public int order;

		public string type;

		public bool censored;

		public bool flipped;

		public bool locked;

		public float smoothing;
		
		public bool pinnedToModel;

		public bool fromWorkshop;

		/// <summary>
		/// Leave as -1 if item is not an animation.
		/// </summary>
		public float framerate = -1;

		/// <summary>
		/// Leave as -1 if item is not an animation.
		/// </summary>
		public int frameCount = -1;

		/// <summary>
		/// Leave as -1 if item is not an animation.
		/// </summary>
		public int currentFrame = -1;

		/// <summary>
		/// The pin fields default to empty strings rather than null, so an unpinned item serializes
		/// empty values.
		/// </summary>
		public string pinnedModelID = string.Empty;

		public string pinnedArtMeshID = string.Empty;

		public string groupName = string.Empty;
		
		public string sceneName = string.Empty;
	}

	[Serializable]
	public class AvailableItems
	{
		/// <summary>
		/// The file name is the key a plugin passes to ItemLoadRequest.fileName.
		/// </summary>
		public string fileName;
		public string type;
		/// <summary>
		/// This counts how many instances of this file are currently in the scene.
		/// </summary>
		public int loadedCount;
	}

	/// <summary>
	/// Currently loaded item count.
	/// </summary>
	public int itemsInSceneCount = 0;

	/// <summary>
	/// Maximum number of items allowed.
	/// </summary>
	public int totalItemsAllowedCount;

	/// <summary>
	/// True if items are allowed, false of model settings are open or user moves items.
	/// </summary>
	public bool canLoadItemsRightNow;
	
	/// <summary>
	/// Available item slots/orders.
	/// </summary>
	public int[] availableSpots;
	
	/// <summary>
	/// Instances of item in scene.
	/// </summary>
	public ItemInSceneInstance[] itemInstancesInScene;
	
	/// <summary>
	/// Available item files.
	/// </summary>
	public AvailableItems[] availableItemFiles;
}
