using System;

/// <summary>
/// A plugin is requesting item(s) to unload [based on ID & filename].
/// </summary>
[Serializable]
public class ItemUnloadRequest : IAPIMessage
{
	/// <summary>
	/// The flags are applied in this order of priority: unloadAllInScene, then
	/// unloadAllLoadedByThisPlugin, then allowUnloadingItemsLoadedByUserOrOtherPlugins.
	/// </summary>
	[NonSerialized]
	public const string NAME = "ItemUnloadRequest";

	/// <summary>
	/// Unload all items in scene regardless of if loaded by the model maker themselves, plugins or any other app.
	/// </summary>
	public bool unloadAllInScene = false; // Default is no

	/// <summary>
	/// Unload all items loaded by this plugin.
	/// Overrides all properties except for <see cref="ItemUnloadRequest.unloadAllInScene"/>, <see cref="ItemUnloadRequest.fileNames"/> and <see cref="ItemUnloadRequest.instanceIDs"/>.
	/// fileNames and instanceIDs can be used here to filter even more.
	/// </summary>
	public bool unloadAllLoadedByThisPlugin = false; // Default is no

	/// <summary>
	/// Unload items loaded by user manually, or other plugins than this one.
	/// Is overridden by unloadAllInScene and by unloadAllLoadedByThisPlugin.
	/// </summary>
	public bool allowUnloadingItemsLoadedByUserOrOtherPlugins = false;

	/// <summary>
	/// List of instance IDs to unload.
	/// </summary>
	public string[] instanceIDs;

	/// <summary>
	/// List of file names to unload.
	/// </summary>
	public string[] fileNames;
}

/// <summary>
/// Returns a list of the items actually unloaded.
/// </summary>
[Serializable]
public class ItemUnloadResponse : IAPIMessage
{
	[NonSerialized]
	public const string NAME = "ItemUnloadResponse";

	[Serializable]
	public class UnloadedItems
	{
		/// <summary>
		/// Null values are stored as empty strings, so this entry never serializes a null.
		/// </summary>
		public string instanceID;
		public string fileName;

		/// <summary>
		/// Get names if in doubt something is null.
		/// </summary>
		/// <param name="itemUniqueID"></param>
		/// <param name="itemFileName"></param>
		public UnloadedItems(string itemUniqueID, string itemFileName)
		{
			instanceID = itemUniqueID == null ? string.Empty : itemUniqueID;
			fileName = itemFileName == null ? string.Empty : itemFileName;
		}
	}

	/// <summary>
	/// Only items that were actually unloaded are listed, so this can be shorter than what was
	/// requested.
	/// </summary>
	public UnloadedItems[] unloadedItems;
}
