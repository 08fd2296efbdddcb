using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Helper class dedicated to handling model customization.
/// </summary>
public class UserCustomizationHelper : MonoBehaviour
{
	/// <summary>
	/// Tag prefixed to every log line from this helper.
	/// </summary>
	private const string LOG_TAG = "[UserCustomizationHelper]";
	public const int MAX_LANGUAGES_SUPPORTED = 10;

	private VTubeStudioModel vtsModel = null;
	private UserCustomizationLocalizationInfo userCustomization = null;

	/// <summary>
	/// Does not save the model, only does in-memory sanity checks to avoid
	/// accidental out-of-bounds stuff if a model is hand-modified.
	/// </summary>
	/// <param name="userCustomization"></param>
	public void SanityCheckLocalizationInfo(VTubeStudioModel vtsModel, UserCustomizationLocalizationInfo userCustomization)
	{
		// Null input leaves the previously stored model and customization in place.
		if (vtsModel == null || userCustomization == null)
			return;

		this.vtsModel = vtsModel;
		this.userCustomization = userCustomization;

		userCustomization.AvailableLanguages ??= new List<string>();
		// Unknown or null language names are dropped before the limit is applied, so the surviving
		// count is what every localization list is sized to.
		userCustomization.AvailableLanguages.RemoveAll(lang => lang == null || !L.IsRealLanguage(lang));
		ListHelper.TrimListToMax(ref userCustomization.AvailableLanguages, MAX_LANGUAGES_SUPPORTED);
		int availableLanguageCount = userCustomization.AvailableLanguages.Count;

		userCustomization.UserParamFolderInfo ??= new List<UserParamFolderInfo>();
		userCustomization.UserParamInfo ??= new List<UserParamInfo>();

		// sanity check folders
		HashSet<string> seenFolderIDs = new HashSet<string>();
		// Walks backwards so RemoveAt does not skip entries; the first occurrence from the end
		// wins when IDs repeat.
		for (int i = userCustomization.UserParamFolderInfo.Count - 1; i >= 0; i--)
		{
			var folder = userCustomization.UserParamFolderInfo[i];
			if (string.IsNullOrWhiteSpace(folder.ID) || !seenFolderIDs.Add(folder.ID))
			{
				userCustomization.UserParamFolderInfo.RemoveAt(i);
			}
		}
		foreach (UserParamFolderInfo folder in userCustomization.UserParamFolderInfo)
		{
			folder.Localizations ??= new List<string>();
			// Trim then fill makes every list exactly one entry per available language. For
			// example, with 3 languages, ["a"] becomes ["a","",""] and ["a","b","c","d"] becomes
			// ["a","b","c"].
			ListHelper.TrimListToMax(ref folder.Localizations, availableLanguageCount);
			ListHelper.FillStringListAndOverwriteNullOrEmptyWithEmptyStrings(ref folder.Localizations, availableLanguageCount);

			// segment is empty, clear all
			if (folder.Localizations.TrueForAll(string.IsNullOrWhiteSpace))
				folder.Localizations.Clear();
		}

		// sanity check params
		HashSet<string> seenParamIDs = new HashSet<string>();
		// Same backwards de-duplication as for folders; blank IDs are removed too.
		for (int i = userCustomization.UserParamInfo.Count - 1; i >= 0; i--)
		{
			var param = userCustomization.UserParamInfo[i];
			if (string.IsNullOrWhiteSpace(param.ID) || !seenParamIDs.Add(param.ID))
			{
				userCustomization.UserParamInfo.RemoveAt(i);
			}
		}
		foreach (UserParamInfo param in userCustomization.UserParamInfo)
		{
			param.Localizations ??= new List<string>();
			ListHelper.TrimListToMax(ref param.Localizations, availableLanguageCount);
			ListHelper.FillStringListAndOverwriteNullOrEmptyWithEmptyStrings(ref param.Localizations, availableLanguageCount);

			// parameter is empty, clear all
			if (param.Localizations.TrueForAll(string.IsNullOrWhiteSpace))
				param.Localizations.Clear();
		}

		// after cleanup, update lookup dictionaries
		rebuildLookupDictionaries();

		int numberOfLocalizations = userCustomization.AvailableLanguages.Count;
		if (numberOfLocalizations == 0)
		{
			Debug.Log($"{LOG_TAG} Model has no custom localizations set up.");
		}
		else
		{
			Debug.Log($"{LOG_TAG} Model has {numberOfLocalizations} custom localization{StringHelper.Plural(numberOfLocalizations)} set up:" + StringHelper.CommaList(userCustomization.AvailableLanguages));
		}
	}

	[SerializeField]
	private SerializableDictionary<string, UserParamFolderInfo> folderInfoByID = new();
	[SerializeField]
	private SerializableDictionary<string, UserParamInfo> paramInfoByID = new();

	// internal quick-lookup structures for folder / parameter info for very fast deserialization (we care about framerate after all)
	private Dictionary<string, int> languageIndexByName = new();

	/// <summary>
	/// Index lookups depend on AvailableLanguages order: language i maps to Localizations[i] on
	/// every entry.
	/// </summary>
	private void rebuildLookupDictionaries()
	{
		folderInfoByID.Clear();
		foreach (var folder in userCustomization.UserParamFolderInfo)
			folderInfoByID[folder.ID] = folder;

		paramInfoByID.Clear();
		foreach (var param in userCustomization.UserParamInfo)
			paramInfoByID[param.ID] = param;

		languageIndexByName.Clear();
		for (int i = 0; i < userCustomization.AvailableLanguages.Count; i++)
			languageIndexByName[userCustomization.AvailableLanguages[i]] = i;
	}

	/// <summary>
	/// When setting up localizations, some departure from the default parameter list will leave
	/// certain entries empty. Handily clear them and make the user customization file marginally
	/// smaller.
	/// </summary>
	public void ClearAllDefaultEntries()
	{
		// Only the model's customization is checked here, but userCustomization is what gets
		// edited.
		if (vtsModel == null || vtsModel.ModelJSON == null || vtsModel.ModelJSON.UserCustomization == null)
			return;

		if (userCustomization == null)
			return;

		List<string> listOfIDsToRemove = new();
		foreach (UserParamFolderInfo folder in userCustomization.UserParamFolderInfo)
		{
			// A folder is kept only if it is hidden, has an icon, or has at least one non-empty
			// localization.
			if (!folder.HideInList && string.IsNullOrWhiteSpace(folder.FolderIconFileName) && (
				folder.Localizations == null || folder.Localizations.TrueForAll(x => string.IsNullOrEmpty(x))
			))
			{
				listOfIDsToRemove.Add(folder.ID);
			}

			// after cleanup, also ensure all undefined localized entries are cleared just in case
			if (folder.Localizations != null)
			{
				if (folder.Localizations.TrueForAll(x => string.IsNullOrEmpty(x)))
					folder.Localizations.Clear();
			}
		}
		userCustomization.UserParamFolderInfo.RemoveAll(x => listOfIDsToRemove.Contains(x.ID));

		List<string> listOfIDsToRemove2 = new();
		foreach (UserParamInfo param in userCustomization.UserParamInfo)
		{
			// A parameter is kept only if it is hidden, adds a space after, or has at least one
			// non-empty localization.
			if (!param.HideInList && !param.AddSpaceAfter && (
				param.Localizations == null || param.Localizations.TrueForAll(x => string.IsNullOrEmpty(x))
			))
			{
				listOfIDsToRemove2.Add(param.ID);
			}

			// after cleanup, also ensure all undefined localized entries are cleared just in case
			if (param.Localizations != null)
			{
				if (param.Localizations.TrueForAll(x => string.IsNullOrEmpty(x)))
					param.Localizations.Clear();
			}
		}
		userCustomization.UserParamInfo.RemoveAll(x => listOfIDsToRemove2.Contains(x.ID));

		rebuildLookupDictionaries();
	}

	/// <summary>
	/// Save model and reload the UI.
	/// </summary>
	public void SaveModel()
	{
		// Saves the model's JSON through the loader's SaveModelNoLog with true as its second
		// argument.
		VTubeStudioModelLoader.Instance().SaveModelNoLog(vtsModel.ModelJSON, true);
	}

	public List<string> GetAllSetUpLanguages()
	{
		// Returns a copy, so callers cannot change the language list through it.
		return new List<string>(userCustomization.AvailableLanguages);
	}

	public int GetSetUpLanguageCount()
	{
		return userCustomization.AvailableLanguages.Count();
	}

	public string GetLanguageNameByIndex(int index)
	{
		return userCustomization.AvailableLanguages[index];
	}

	public void AddLanguage(AvailableLanguage language)
	{
		if (language == null || string.IsNullOrWhiteSpace(language.languageNameEnglish))
			return;

		Debug.Log($"{LOG_TAG} User added language for localization: {language.languageNameEnglish}");
		// A duplicate name passes the null check here; the lookup then maps that name to its last
		// index.
		userCustomization.AvailableLanguages.Add(language.languageNameEnglish);
		// propagate addition of language to all parameters
		SanityCheckLocalizationInfo(vtsModel, vtsModel.ModelJSON.UserCustomization);

		rebuildLookupDictionaries();
	}

	public void RemoveLastLanguage()
	{
		if (userCustomization.AvailableLanguages.Count == 0)
			return;

		string removedLanguage = userCustomization.AvailableLanguages[userCustomization.AvailableLanguages.Count - 1];
		Debug.Log($"{LOG_TAG} User removed language for localization: {removedLanguage}");
		userCustomization.AvailableLanguages.RemoveAt(userCustomization.AvailableLanguages.Count - 1);
		// propagate removal of language to all parameters
		SanityCheckLocalizationInfo(vtsModel, vtsModel.ModelJSON.UserCustomization);

		rebuildLookupDictionaries();
	}

	/// <summary>
	/// Return the localization at a specific index in the series of available custom languages for a data type.
	/// </summary>
	/// <param name="editingDataType"></param>
	/// <param name="editingID"></param>
	public string GetLocalizationByIndex(ExpEditorDataType editingDataType, string editingID, int index)
	{
		switch (editingDataType)
		{
			case ExpEditorDataType.ExpressionParameter:
				// Returns empty, never null, for an unknown ID, an out-of-range index or a cleared
				// list.
				if (paramInfoByID.TryGetValue(editingID, out var paramInfo) && paramInfo.Localizations != null && index >= 0 && index < paramInfo.Localizations.Count)
				{
					return paramInfo.Localizations[index];
				}

				return string.Empty;

			case ExpEditorDataType.Header:
				if (folderInfoByID.TryGetValue(editingID, out var folderInfo) && folderInfo.Localizations != null && index >= 0 && index < folderInfo.Localizations.Count)
				{
					return folderInfo.Localizations[index];
				}

				return string.Empty;
		}

		return string.Empty;
	}

	/// <summary>
	/// Assign a localization value to an index associated with a parameter's available languages.
	/// </summary>
	/// <param name="editingDataType"></param>
	/// <param name="editingID"></param>
	/// <param name="index"></param>
	/// <param name="editedText"></param>
	public void SetLocalizationByIndex(ExpEditorDataType editingDataType, string editingID, int index, string editedText)
	{
		if (editedText == null)
			editedText = string.Empty;

		editedText = editedText.Trim();

		switch (editingDataType)
		{
			case ExpEditorDataType.ExpressionParameter:
				if (!paramInfoByID.TryGetValue(editingID, out var paramInfo))
					return;

				// Lists cleared because they were all blank are re-created at full language length
				// before writing.
				if (paramInfo.Localizations == null || paramInfo.Localizations.Count == 0)
				{
					paramInfo.Localizations = Enumerable
						.Repeat<string>(string.Empty, userCustomization.AvailableLanguages.Count).ToList();
				}

				// An index past the list length is silently ignored.
				if (index < paramInfo.Localizations.Count) // check length in case unknown array operation hit
				{
					paramInfo.Localizations[index] = editedText;
				}
				return;

			case ExpEditorDataType.Header:
				if (!folderInfoByID.TryGetValue(editingID, out var folderInfo))
					return;

				if (folderInfo.Localizations == null || folderInfo.Localizations.Count == 0)
				{
					folderInfo.Localizations = Enumerable
						.Repeat<string>(string.Empty, userCustomization.AvailableLanguages.Count).ToList();
				}

				if (index < folderInfo.Localizations.Count) // check length in case unknown array operation hit
				{
					folderInfo.Localizations[index] = editedText;
				}
				return;
		}
	}

	/// <summary>
	/// Return a localization for a specific parameter or folder by searching for its language name
	/// in the list of available languages.
	/// </summary>
	/// <param name="type"></param>
	/// <param name="folderID"></param>
	/// <param name="currentLang"></param>
	/// <returns></returns>
	public string GetLocalizationByLanguage(ExpEditorDataType type, string folderID, string currentLang)
	{
		if (currentLang == null || folderID == null)
			return null;

		// Returns null, not empty, when the language is not set up, so callers can tell "no such
		// language" from "no text".
		if (!languageIndexByName.TryGetValue(currentLang, out var index))
			return null;

		return GetLocalizationByIndex(type, folderID, index);
	}

	public int GetNumberOfValidLocalizations(ExpEditorDataType dataType, string ID)
	{
		switch (dataType)
		{
			case ExpEditorDataType.ExpressionParameter:
				if (paramInfoByID.TryGetValue(ID, out var paramInfo) && paramInfo.Localizations != null)
				{
					return paramInfo.Localizations.Count(x => !string.IsNullOrWhiteSpace(x));
				}

				return 0;

			case ExpEditorDataType.Header:
				if (folderInfoByID.TryGetValue(ID, out var folderInfo) && folderInfo.Localizations != null)
				{
					return folderInfo.Localizations.Count(x => !string.IsNullOrWhiteSpace(x));
				}

				return 0;
		}

		return 0;
	}

	/// <summary>
	/// Add newly generated item with unique ID.
	/// </summary>
	/// <param name="itemToAdd"></param>
	public void AddCustomizationItemWithID(UserParamFolderInfo itemToAdd)
	{
		if (itemToAdd == null || itemToAdd.ID == null)
			return;

		vtsModel.ModelJSON.UserCustomization.UserParamFolderInfo.Add(itemToAdd);
		folderInfoByID[itemToAdd.ID] = itemToAdd;

		rebuildLookupDictionaries();
	}

	/// <summary>
	/// Add newly generated item with unique ID.
	/// </summary>
	/// <param name="itemToAdd"></param>
	public void AddCustomizationItemWithID(UserParamInfo itemToAdd)
	{
		if (itemToAdd == null || itemToAdd.ID == null)
			return;

		vtsModel.ModelJSON.UserCustomization.UserParamInfo.Add(itemToAdd);
		paramInfoByID[itemToAdd.ID] = itemToAdd;

		rebuildLookupDictionaries();
	}

	public UserParamInfo GetCustomizationWithID_Param(string ID)
	{
		if (!paramInfoByID.TryGetValue(ID, out var info))
			return null;

		return info;
	}

	public UserParamFolderInfo GetCustomizationWithID_Folder(string ID)
	{
		if (!folderInfoByID.TryGetValue(ID, out var info))
			return null;

		return info;
	}

	public bool ModelHasLanguage(string language)
	{
		return language != null && !string.IsNullOrEmpty(language)
			&& languageIndexByName.ContainsKey(language);
	}

	public string GetUserPreferredLanguageForModel()
	{
		string currentDeviceKeyHash = getDeviceKeyHash();
		// A preference saved on another device, or under another app language, is discarded and
		// re-owned by this device with an empty language.
		if (string.IsNullOrEmpty(currentDeviceKeyHash) || string.IsNullOrEmpty(userCustomization.PreferredLanguageSetBy)
			|| !StringHelper.EQ(currentDeviceKeyHash, userCustomization.PreferredLanguageSetBy))
		{
			userCustomization.PreferredLanguageSetBy = currentDeviceKeyHash;
			userCustomization.PreferredLanguage = string.Empty;
		}

		return userCustomization.PreferredLanguage;
	}

	public void SetUserPreferredLanguageForModel(string userLanguage)
	{
		userCustomization.PreferredLanguageSetBy = getDeviceKeyHash();
		userCustomization.PreferredLanguage = userLanguage;
	}

	private string getDeviceKeyHash()
	{
		// The app language is part of the hash, so changing it resets the model's preferred
		// language.
		string currentVTSLanguage = L.CurrentLanguage(); // unique enough for us
		string devID = SystemInfo.deviceUniqueIdentifier ?? "no_device_id";
		devID = "vts_device_" + devID + "_" + currentVTSLanguage;
		// Only the hash is stored in the model file, not the raw device identifier.
		return HashHelper.ComputeSha256Hash(devID);
	}
}
