/*
 * Collects the model's parameter folders and the parameters listed in its display-info JSON, so
 * that other code can look up a parameter's display name and the folder it belongs to. Folders
 * must be added through AddFolder before AddParameters runs, because each parameter is linked only
 * to folders already stored. AddParameters also matches each listed ID to a live CubismParameter
 * and appends that ID to its folder's list. The two lookup methods read only the dictionaries
 * these steps fill.
 */
using System.Collections.Generic;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Core;

/// <summary>
/// Support for parameter folders per Live2D requirement
/// </summary>
public class ParameterFolderInfo : UnityEngine.MonoBehaviour
{
  private const string LOG_TAG = "[ParameterFolderInfo]";
  private const bool DEBUG_LogParamsInEditor = false;

  /// <summary>
  /// True if there are any parameter folders
  /// </summary>
  private bool hasFolders = false;

  public bool HasFolders() => hasFolders;

  /// <summary>
  /// List of folders per specification
  /// </summary>
  private Dictionary<string, ParamFolderData> folders = new Dictionary<string, ParamFolderData>();

  /// <summary>
  /// Keyed by parameter ID; an entry with a missing ID is stored under "".
  /// </summary>
  private Dictionary<string, ParamInFolderData> paramsInFolders = new Dictionary<string, ParamInFolderData>();

  public void AddFolder(CubismDisplayInfo3Json.SerializableParameterGroups paramFolder)
  {
    // A folder with a null ID is dropped; an ID that is only whitespace is stored under the key
    // "".
    if (paramFolder.Id == null) return;

    string id = paramFolder.Id;
    if (id == null || id.Length == 0 || id.IsNullOrEmptyOrWhitespace()) id = "";

    string name = paramFolder.Name;
    if (name == null || name.Length == 0 || name.IsNullOrEmptyOrWhitespace()) name = "";
    else name = name.Trim();

    // Duplicate folder IDs are ignored silently, so the first name seen for an ID is kept.
    if (folders.ContainsKey(id))
    {
      return;
    }

    ParamFolderData folderToAdd = new ParamFolderData
    {
      FolderID = id,
      FolderName = name,
      ParameterIds = new List<string>(),
    };
    folders.Add(id, folderToAdd);
    hasFolders = true;
  }

  /// <summary>
  /// Call after AddFolder; otherwise no parameter can be linked to a folder.
  /// </summary>
  public void AddParameters(CubismDisplayInfo3Json.SerializableParameters[] paramInfoJSON, CubismParameter[] parameters)
  {
    if (paramInfoJSON == null || parameters == null) return;

    // Create dict for quick search for paramID with parameter
    Dictionary<string, CubismParameter> paramDict = new Dictionary<string, CubismParameter>();
    foreach (var param in parameters)
    {
		// When several live parameters share an ID, only the first is used for matching.
		if (param == null || param.Id == null || paramDict.ContainsKey(param.Id)) continue;
		paramDict.Add(param.Id, param);
    }

    int noGroups = 0;
    int index = 0;
    // index counts every JSON entry, skipped or not, so the error message names the entry's
    // position in the file.
    foreach (CubismDisplayInfo3Json.SerializableParameters paramDataJSON in paramInfoJSON)
    {
      string folderID = paramDataJSON.GroupId == null || paramDataJSON.GroupId.IsNullOrEmptyOrWhitespace() ? "" : paramDataJSON.GroupId;
      string paramName = paramDataJSON.Name == null ? "" : paramDataJSON.Name.Trim();
      string paramID = paramDataJSON.Id == null ? "" : paramDataJSON.Id;

      // Count how many don't have a parameter group
      if (!folderID.IsNotNullOrEmpty()) noGroups++;

      // Get the Live2D parameter with the given ID
      CubismParameter param = paramDict.TryGetValue(paramID, out var foundParam) ? foundParam : null;

      // Load the folder this is in (if any)
      bool isInFolder = false;
      ParamFolderData folderData;
      // A parameter whose group ID names no added folder is stored with IsInFolder false, but it
      // is still counted as grouped.
      if (folderID.IsNotNullOrEmpty() && folders.TryGetValue(folderID, out folderData))
      {
        isInFolder = true;
      }

      ParamInFolderData paramInFolderData = new ParamInFolderData
      {
        ParameterID = paramID,
        ParameterName = paramName,
        FolderID = folderID,
        IsInFolder = isInFolder,
        FolderInfo = isInFolder ? folders[folderID] : (ParamFolderData?)null,
        Parameter = param,
      };

      // Add parameter
      if (paramsInFolders.ContainsKey(paramID))
      {
        UnityEngine.Debug.LogError($"{LOG_TAG} Duplicate parameter ID \"{paramID}\" (param {index}) detected" +
          " in .cdi3.json. Skipping duplicate. This usually means something in the model is broken." +
          " To fix this, remove the duplicate parameter in your Live2D model and re-export.");
        index++;
      }
      else
      {
        paramsInFolders.Add(paramID, paramInFolderData);
        // Adding to the list through the indexer works because the struct copy it returns holds a
        // reference to the stored list.
        if (folders.ContainsKey(folderID)) folders[folderID].ParameterIds.Add(paramID);
        index++;
      }
    }

    UnityEngine.Debug.Log($"{LOG_TAG} Found {paramsInFolders.Count} parameter{paramsInFolders.Count.Plural()} " +
      $"in {folders.Count} folder{folders.Count.Plural()}. Parameters without group: {noGroups}.");
  }

  public string TryGetParamName(string parameterID, bool justReturnParamIDIfNoNameFound = false)
  {
    if (parameterID != null && paramsInFolders.TryGetValue(parameterID, out var foundParam))
    {
      var paramName = foundParam.ParameterName;
      // A blank name counts as missing, so the caller falls back to the ID or to null.
      if (paramName != null && !paramName.IsNullOrEmptyOrWhitespace()) return paramName;
    }
    return justReturnParamIDIfNoNameFound ? parameterID : null;
  }

  public ParamInFolderData? GetFolderInfoForParameter(string parameterID)
  {
    // Only parameters linked to an existing folder produce a result; all others give null.
    if (hasFolders
    && parameterID != null
    && paramsInFolders.TryGetValue(parameterID, out var foundParam)
    && foundParam.IsInFolder)
      return foundParam;
    else
      return null;
  }

  // Folder data per specification
  public struct ParamFolderData
  {
    public string FolderID;
    public string FolderName;
    public List<string> ParameterIds;
  }

  // List of parameters in folders per specification
  public struct ParamInFolderData
  {
    public string ParameterID;
    public string ParameterName;
    public string FolderID;
    public bool IsInFolder;
    public ParamFolderData? FolderInfo;
    public CubismParameter Parameter;
  }
}
