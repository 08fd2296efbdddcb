/*
 * Collects source-to-target file pairs for one Live2D model, checks them and copies them.
 * GetFilesForModel fills the pairs by probing a source folder for the model's fixed-name files and
 * numbered textures, recording each found file's relative path for GetFormattedFileList. IsValid
 * is meant to pass before RunCopy, which creates missing target folders and copies the pairs in
 * order; Reset clears the request for reuse while keeping the logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VTS.Unity;

[Serializable]
public class Live2DFileCopyRequest
{
  public bool IsActive;

  public List<Tuple<string, string>> FileCopyPairs = new List<Tuple<string, string>>();
  public List<string> RelativeFileNames = new List<string>();

  private UnityLive2EditorAPILoggerImpl logger;
  public string ModelID = string.Empty;

  public bool HasMoc3 = false;

  /// <summary>
  /// Texture folder suffixes probed by GetFilesForModel, each checked for up to 64 texture files.
  /// </summary>
  private readonly int[] live2DTextureMapResolutions = new int[] { 512, 1024, 2048, 4096, 8192, 16384 };

  public Live2DFileCopyRequest(UnityLive2EditorAPILoggerImpl _logger)
  {
    logger = _logger;
  }

  public void Reset()
  {
    HasMoc3 = false;
    IsActive = false;
    ModelID = string.Empty;
    FileCopyPairs.Clear();
    RelativeFileNames.Clear();
  }

  /// <summary>
  /// Fails on an inactive request, a blank model ID or the first incomplete pair; each source must
  /// exist, and each target must also exist only when copyTargetFilesMustExist is true.
  /// </summary>
  public bool IsValid(bool copyTargetFilesMustExist)
  {
    if (!IsActive || FileCopyPairs == null || FileCopyPairs.Count == 0)
      return false;

    if (ModelID == null || ModelID.IsNullOrEmptyOrWhitespace())
      return false;

    foreach (var pair in FileCopyPairs)
    {
      if (pair == null || pair.Item1 == null || pair.Item2 == null)
        return false;

      string sourcePath = pair.Item1;
      string targetPath = pair.Item2;

      bool isValid = !sourcePath.IsNullOrEmptyOrWhitespace() && !targetPath.IsNullOrEmptyOrWhitespace() 
              && sourcePath.CheckIfFileExists() 
              && (!copyTargetFilesMustExist || (copyTargetFilesMustExist && targetPath.CheckIfFileExists()));

      if (!isValid)
        return false;
    }

    return true;
  }

  public bool IsForModel(string forModel)
  {
    // Null or blank on either side never matches, so two empty IDs do not count as the same model.
    if (forModel == null || ModelID == null || forModel.IsNullOrEmptyOrWhitespace() || ModelID.IsNullOrEmptyOrWhitespace())
      return false;

    return ModelID.EQ(forModel);
  }

  public bool RunCopy()
  {
    try
    {
      int numToCopy = FileCopyPairs == null ? 0 : FileCopyPairs.Count;
      logger.Log($"Will copy {numToCopy} file{numToCopy.Plural()}.");

      // Any exception stops the loop; files already copied stay in place and the method returns
      // false.
      for (int i = 0; i < FileCopyPairs.Count; i++)
      {
        var pair = FileCopyPairs[i];
        string src = pair.Item1;
        string target = pair.Item2;

        logger.Log($"Copying file from \"{src}\" to \"{target}\".");
        string targetFolder = Path.GetDirectoryName(target);

        // Checked before creation so the log line appears only when this call made the folder.
        bool targetFolderAlreadyExists = targetFolder.CheckIfDirExists();
        targetFolder.CreateFolderIfItDoesntExist();
        if (!targetFolderAlreadyExists)
          logger.Log($"Created directory: {targetFolder}");

        src.CopyFile(target);
        logger.Log($"Done copying file.");
      }

      logger.Log($"Success. Done copying all files.");
      return true;
    }
    catch (Exception e)
    {
      logger.Log($"Failed to copy file. Reason: {e}");
      return false;
    }
  }

  public void AddFilePair(string from, string to)
  {
    // Null or blank paths are dropped rather than stored.
    if (from == null || to == null || from.IsNullOrEmptyOrWhitespace() || to.IsNullOrEmptyOrWhitespace())
      return;

    FileCopyPairs.Add(new Tuple<string, string>(from, to));
  }

  public void GetFilesForModel(
    string sourceFolder,
    string targetFolder,
    string moc3FileNameWithExtension,
    string moc3FileNameWithoutExtension)
  {
    // Clears earlier results so a second call does not mix files from two models.
    HasMoc3 = false;
    FileCopyPairs.Clear();
    RelativeFileNames.Clear();


    string id = moc3FileNameWithoutExtension;
    // Only the .moc3 result sets HasMoc3; the JSON files are added when present but not required.
    HasMoc3 = addIfExists(sourceFolder, targetFolder, $"{id}.moc3");
    addIfExists(sourceFolder, targetFolder, $"{id}.userdata3.json");
    addIfExists(sourceFolder, targetFolder, $"{id}.cdi3.json");
    addIfExists(sourceFolder, targetFolder, $"{id}.model3.json");
    addIfExists(sourceFolder, targetFolder, $"{id}.physics3.json");

    for (int i = 0; i < live2DTextureMapResolutions.Length; i++)
    {
      int textureResolution = live2DTextureMapResolutions[i];
      string folderForTexturesOfThisResolution = $"{id}.{textureResolution}";
      // Probes 6 resolutions times 64 indices, 384 paths; {0:00} pads the index, so index 5
      // becomes texture_05.png under a folder such as id.2048.
      for (int textureIndex = 0; textureIndex < 64; textureIndex++)
      {
        string textureFileName = string.Format("texture_{0:00}.png", textureIndex);
        string textureGetNamingRelative = Path.Combine(folderForTexturesOfThisResolution, textureFileName);
        addIfExists(sourceFolder, targetFolder, textureGetNamingRelative);
      }
    }
  }

  private bool addIfExists(
    string sourceFolder,
    string targetFolder,
    string fileNameRelative)
  {
    if (sourceFolder == null || targetFolder == null || fileNameRelative == null)
      return false;

    // The same relative path is used under both folders, so the target mirrors the source layout.
    string sourceFile = Path.Combine(sourceFolder, fileNameRelative);
    string targetFile = Path.Combine(targetFolder, fileNameRelative);
    if (sourceFile.CheckIfFileExists())
    {
      AddFilePair(sourceFile, targetFile);
      RelativeFileNames.Add(fileNameRelative);
      return true;
    }

    return false;
  }

  internal string GetFormattedFileList(int maxItemsToShow)
  {
    // Clamped so at least one and at most 1000 names are listed.
    maxItemsToShow = maxItemsToShow.ClampBetween(1, 1000);

    int itemsAdded = 0;
    string result = string.Empty;
    foreach (string relativePath in RelativeFileNames)
    {
      // Backslash separators are shown as forward slashes.
      result += relativePath.Replace("\\", "/") + "\n";

      itemsAdded++;
      if (itemsAdded >= maxItemsToShow)
      {
        // Example: 5 names with maxItemsToShow 3 lists three, then appends a formatted (+2)
        // marker; with exactly 3 names the marker is skipped.
        int remaining = RelativeFileNames.Count - itemsAdded;
        if (remaining <= 0)
          break;

        result += "\n".SizePercent(55) + $"   {$"(+{remaining})".GetWithAlphaModified(0.62f)}";
        break;
      }
    }

    return result;
  }
}
