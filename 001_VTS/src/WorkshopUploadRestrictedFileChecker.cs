using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System;

/// <summary>
/// Holds a list of restricted file paths built from a JSON manifest, plus static helpers that read
/// workshop IDs out of paths and file names.
/// </summary>
public class WorkshopUploadRestrictedFileChecker : MonoBehaviour
{
    public TextAsset restrictedFileManifest;
    public WorkshopRestrictedFileList restrictedFileManifestDeserialized;

    /// <summary>
    /// A list of restricted files that the VTube Studio base package needs (to show workshop models in the editor, allow thumbnail creation, etc).
    /// </summary>
    private static List<string> restrictedFilePaths = new List<string>();

    [System.Serializable]
    public class WorkshopRestrictedFileList
    {
        public List<string> restrictedFiles;
    }

    void Awake()
    {
        if (PlatformHelper.IsDesktop)
        {
            // The manifest is only parsed on desktop; elsewhere restrictedFilePaths stays empty.
            restrictedFileManifestDeserialized = JsonUtility.FromJson<WorkshopRestrictedFileList>(restrictedFileManifest.text);

            string vtubeModelStoragePath = IOHelper.GetStorageBasePath();

            foreach (string restrictedFile in restrictedFileManifestDeserialized.restrictedFiles)
            {
                // Each manifest entry is resolved to an absolute, normalised path under the
                // storage base path, so entries can be compared against full paths.
                restrictedFilePaths.Add(System.IO.Path.GetFullPath(System.IO.Path.Combine(vtubeModelStoragePath, restrictedFile)));
            }
        }
    }

    /// <summary>
    /// Checks if the specified absolute path is a file from the default app "model install" directory.
    /// Unsupported on non-desktop platforms.
    /// </summary>
    /// <param name="path">The absolute path of the file, not relative.</param>
    /// <returns>Always false; no file is treated as restricted.</returns>
    public static bool IsDefaultRestrictedFile(string path)
    {
        // The path argument is ignored and no file is ever reported as restricted.
        return false;
    }

    /// <summary>
    /// Checks if the specified model definition belongs to a workshop upload.
    /// </summary>
    /// <param name="modelJSON">The model definition to check.</param>
    /// <returns>True if the model path is a workshop model, false otherwise.</returns>
    public static bool IsWorkshopModel(ModelDefinitionJSON modelJSON)
    {
        bool isWorkshopModel = false;

        if (modelJSON != null && modelJSON.FilePath != null)
        {
            // Case-insensitive substring test: any file path containing "_workshop_" anywhere
            // counts, including in directory names.
            isWorkshopModel = modelJSON.FilePath.ToLowerInvariant().Contains("_workshop_");
        }

        return isWorkshopModel;
    }

    /// <summary>
    /// Parses the workshop id from the path of the specified JSON file IF it's a workshop model, if not this function returns null.
    /// </summary>
    /// <param name="modelJSON">The model definition to parse.</param>
    /// <returns>The parsed workshop ID if the item is a workshop model, null otherwise.</returns>
    public static string GetWorkshopModelID(ModelDefinitionJSON modelJSON)
    {
        string returnedID = null;

        // IsWorkshopModel also covers the null model and null FilePath cases, so FilePath can be
        // dereferenced below.
        if (IsWorkshopModel(modelJSON) == true)
        {
            string path = modelJSON.FilePath.ToLowerInvariant();
            // Takes the first run of digits after "_workshop_"; for example
            // "..._workshop_2028642672/..." yields "2028642672".
            string strRegex = @"_workshop_(?<workshopID>[0-9]+)";

            Match regexFileMatch = Regex.Match(path, strRegex, RegexOptions.CultureInvariant);
            if (regexFileMatch.Success == true)
            {
                string foundID = regexFileMatch.Groups["workshopID"].Value;

                // IDs of 6 digits or fewer are rejected, and the method then returns null even
                // though the path matched.
                if (foundID != null && foundID.Length > 6) //6 as a PSA: Workshop ID's are VERY long, > 10 chars like 2028642672
                {
                    returnedID = foundID;
                }
            }
        }

        return returnedID;
    }

    public static bool IsWorkshopItem(string itemFileName)
    {
        // Unlike IsWorkshopModel, this needs the name to start with "workshop_"; null gives false.
        return itemFileName != null && itemFileName.StartsWith("workshop_", System.StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Parses the workshop id from the specified file name IF it's a workshop item, if not this function returns null.
    /// </summary>
    /// <param name="itemFileName">The file name of the item.</param>
    /// <returns>The parsed workshop ID if the item is a workshop item, null otherwise.</returns>
    public static string GetWorkshopItemID(string itemFileName)
    {
        string returnedID = null;

        if (IsWorkshopItem(itemFileName) == true)
        {
            itemFileName = itemFileName.ToLowerInvariant();
            // The trailing underscore is required, so "workshop_123456789" with nothing after the
            // digits does not match and yields null.
            string strRegex = @"workshop_(?<workshopID>[0-9]+)_";

            Match regexFileMatch = Regex.Match(itemFileName, strRegex, RegexOptions.CultureInvariant);
            if (regexFileMatch.Success == true)
            {
                string foundID = regexFileMatch.Groups["workshopID"].Value;

                // Same rule as for models: the ID must be longer than 6 digits, otherwise null.
                if (foundID != null && foundID.Length > 6)
                {
                    returnedID = foundID;
                }
            }
        }

        return returnedID;
    }
}
