/*
 * Loads Live2D models from .model3.json files and, when loading fails, works out why.
 * LoadCubismModelFromModel3Json picks a disk or collaboration-session asset handler, then parses
 * the JSON. It fills in physics and userdata references found beside the file, reads texture sizes
 * from folder names and builds the model. On any exception it passes the partly loaded JSON to
 * FindFailureReason, which checks texture folders, texture files and the moc file on disk. Results
 * travel in Live2DModelLoadResult, which always carries initialized missing-file and
 * missing-folder lists.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public static class Live2DModelLoader
{
    private const string LOG_TAG = "[ModelLoader]";

    public static Live2DModelLoadResult LoadCubismModelFromModel3Json(string modelPath, VNetAssetShareResult vNetAsset)
    {
        // A non-null vNetAsset marks a collaborative load: assets come from the session, and the
        // on-disk physics and userdata probing is skipped.
        bool isCollaborativeDesign = vNetAsset != null;

        CubismModel3Json.LoadAssetAtPathHandler cubismAssetLoadingHandler = IOHelper.GetCubismAssetLoadingHandler();
        if (isCollaborativeDesign)
        {
            // The asset is set on VNetAssetLoader before the handler is swapped and before
            // LoadAtPath runs.
            VNetAssetLoader.SetAssetToLoadFrom(vNetAsset);
            cubismAssetLoadingHandler = new CubismModel3Json.LoadAssetAtPathHandler(VNetAssetLoader.CubismLoadAssetFromCollabSession);
        }

        // modelJson is declared outside the try so FindFailureReason receives whatever was parsed.
        // It stays null when LoadAtPath itself throws, and FindFailureReason reports that as a
        // JSON error.
        CubismModel3Json modelJson = null;
        try
        {
            modelJson = CubismModel3Json.LoadAtPath(modelPath, cubismAssetLoadingHandler);

            // Collaborative loads count physics as valid without looking. Otherwise the flag comes
            // from the folder probe, which may also fill in a missing physics reference.
            bool validPhysicsFile = isCollaborativeDesign || AddPhysicsFileInNoneIncluded(modelJson, modelPath);

            if (!isCollaborativeDesign)
            {
                AddUserdataFileInNoneIncluded(modelJson, modelPath);
            }

            // Only the biggest texture length from this check goes into the result.
            var sizeCheck = CheckIfTexturesTooBig(modelJson);
            var texturesTooBig = sizeCheck.Item1;
            var biggestTextureSize = sizeCheck.Item2;

            // Array.Clear sets every group entry to null while keeping the array length.
            if (modelJson != null && modelJson.Groups != null && modelJson.Groups.Length >=1) {
                Array.Clear(modelJson.Groups, 0, modelJson.Groups.Length);   
            }

            // ToModel runs last, after the reference fix-ups above, and an exception from it also
            // leads to FindFailureReason.
            return new Live2DModelLoadResult(Live2DModelLoadResult.Live2DModelLoadResultState.Success, biggestTextureSize, validPhysicsFile, modelJson, modelJson.ToModel());
        }
        catch (Exception e)
        {
            // Errors are logged here, and the caller gets a failure result rather than the
            // exception.
            Debug.LogError(LOG_TAG + " Error loading model: " + modelPath);
            Debug.LogError(LOG_TAG + " Model load error details: " + e.Message + "\n\n" + e.StackTrace + "\n\n" + e.Source);
        }

        return FindFailureReason(modelJson);
    }

    private static Live2DModelLoadResult FindFailureReason(CubismModel3Json modelJson)
    {
        Debug.LogError(LOG_TAG + " Identifying cause of model load failure.");

        // Without a parsed JSON or its asset path there is no folder to check, so this case is
        // reported as a JSON error.
        if (modelJson == null || StringHelper.IsNullOrEmpty(modelJson.AssetPath))
        {
            Debug.LogError(LOG_TAG + " Model load failed because .model3.json file could not be loaded.");
            return new Live2DModelLoadResult(Live2DModelLoadResult.Live2DModelLoadResultState.Failed_ModelJsonError);
        }

        Live2DModelLoadResult result = new Live2DModelLoadResult(Live2DModelLoadResult.Live2DModelLoadResultState.Failed_ReasonUnknown);

        // Texture and moc references are relative to the folder that holds the .model3.json file.
        string basePath = Path.GetDirectoryName(modelJson.AssetPath);

        CubismModel3Json.SerializableFileReferences filesAndFolders = modelJson.FileReferences;

        // Textures are checked only when the list is non-empty; a model with no texture entries
        // goes straight to the moc check.
        if (filesAndFolders.Textures != null && filesAndFolders.Textures.Length > 0)
        {
            foreach (string relativeTexturePath in filesAndFolders.Textures)
            {
                string fullTexturePath = Path.Combine(basePath, relativeTexturePath);
                string fileName = Path.GetFileName(fullTexturePath);
                // A relative path longer than its file name has a folder part. For example,
                // "model.4096/texture_00.png" has 25 characters against 14 for "texture_00.png".
                bool hasSubfolderInPath = relativeTexturePath.Length > fileName.Length;
                bool exists = IOHelper.CheckIfFileExists(fullTexturePath);

                if (hasSubfolderInPath)
                {
                    string parentFolderPath = Path.GetDirectoryName(fullTexturePath);
                    // This strips the file name and the separator: 25 - (14 + 1) = 10 characters,
                    // which gives "model.4096".
                    string relativeFolderName = relativeTexturePath.Substring(0, relativeTexturePath.Length - (fileName.Length + 1));

                    // The Contains checks keep each missing folder and file listed once, even when
                    // several textures share it.
                    if (!IOHelper.CheckIfDirExists(parentFolderPath) && !result.missingFolders.Contains(relativeFolderName))
                    {
                        result.missingFolders.Add(relativeFolderName);
                        Debug.LogError(LOG_TAG + " Folder not found: " + relativeFolderName);
                    }
                }

                if (!exists && !result.missingFiles.Contains(relativeTexturePath))
                {
                    result.missingFiles.Add(relativeTexturePath);
                    Debug.LogError(LOG_TAG + " File not found: " + relativeTexturePath);
                }
            }
        }

        // The moc file is checked the same way; a blank moc reference is skipped rather than
        // reported.
        if (!StringHelper.IsNullOrEmptyOrWhitespace(filesAndFolders.Moc))
        {
            string fullMocPath = Path.Combine(basePath, filesAndFolders.Moc);
            string fileName = Path.GetFileName(fullMocPath);
            bool exists = IOHelper.CheckIfFileExists(fullMocPath);

            if (!exists && !result.missingFiles.Contains(filesAndFolders.Moc))
            {
                result.missingFiles.Add(filesAndFolders.Moc);
                Debug.LogError(LOG_TAG + " File not found: " + filesAndFolders.Moc);
            }
        }

        int missingFilesCount = result.missingFiles.Count;
        int missingFoldersCount = result.missingFolders.Count;

        // Any missing file or folder makes the result RequiredFileNotFound. Only when everything
        // referenced exists is the reason left unknown.
        if (missingFilesCount > 0 || missingFoldersCount > 0)
        {
            Debug.LogError(string.Format("{0} Model load failed because of {1} missing files and {2} missing folders.", LOG_TAG, missingFilesCount, missingFoldersCount));
            result.result = Live2DModelLoadResult.Live2DModelLoadResultState.Failed_RequiredFileNotFound;
            return result;
        }

        Debug.LogError(LOG_TAG + " Model load failed, reason unknown. Most likely one of the required files is broken. Please re-export from Live2D Cubism and try again.");
        result.result = Live2DModelLoadResult.Live2DModelLoadResultState.Failed_ReasonUnknown;
        return result;
    }

    /// <summary>
    /// Parses only the JSON, after resolving the path inside the model folder. It returns null on
    /// failure without building a model.
    /// </summary>
    public static CubismModel3Json LoadCubismJson(string modelPath)
    {
        string path = IOHelper.GetPathOfFileInModelFolder(modelPath);
        CubismModel3Json.LoadAssetAtPathHandler cubismAssetLoadingHandler = IOHelper.GetCubismAssetLoadingHandler();

        try
        {
            return CubismModel3Json.LoadAtPath(path, cubismAssetLoadingHandler);
        }
        catch(Exception)
        {
            Debug.LogError(LOG_TAG + " Error loading JSON file: " + path);
        }

        return null;
    }

    /// <summary>
    /// Returns true when a physics reference exists or one was just filled in. The flag does not
    /// mean the physics file itself parsed.
    /// </summary>
    private static bool AddPhysicsFileInNoneIncluded(CubismModel3Json modelJson, string modelPath)
    {
        bool validPhysicsFile = false;

        if (modelJson == null || StringHelper.IsNullOrEmpty(modelPath))
        {
            Debug.LogWarning(LOG_TAG + " Tried to add physics file but failed because model is null.");
            return validPhysicsFile;
        }

        string physicsFilePathInJSON = modelJson.FileReferences.Physics;
        
        if (StringHelper.IsNullOrEmpty(physicsFilePathInJSON))
        {
            Debug.LogWarning(LOG_TAG + " Model has no registered physics file. You should always export your physics file from the Live2D Cubism Editor together with your model. Never export it by itself.");

            // When several files match, the first one returned is used. Only its file name is
            // stored, so the reference is relative to the model folder.
            string[] possiblePhysicsFiles = IOHelper.GetFilesWithExtensionInFolder(Path.GetDirectoryName(modelPath), IOHelper.Live2DPhysicsFileExtension, false);

            // With no match, the reference stays empty and the method returns false, so the model
            // loads without physics.
            if (possiblePhysicsFiles != null && possiblePhysicsFiles.Length >= 1)
            {
                string physicsFileName = Path.GetFileName(possiblePhysicsFiles[0]);
                modelJson.FileReferences.Physics = physicsFileName;

                Debug.LogWarning(LOG_TAG + " Found unregistered physics file in the model folder. Trying to load \"" + physicsFileName + "\".");
                validPhysicsFile = true;
            }
            else
            {
                Debug.LogWarning(LOG_TAG + " Model has no registered physics file and none was found in the same folder. Skipping physics file loading, model will have no physics.");
                validPhysicsFile = false;
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " Model has a registered physics file. Trying to load \"" + physicsFilePathInJSON + "\".");
            validPhysicsFile = true;
        }

        return validPhysicsFile;
    }

    /// <summary>
    /// Works like AddPhysicsFileInNoneIncluded for the userdata3 reference but reports nothing
    /// back. When no file is found, the reference is simply left empty.
    /// </summary>
    private static void AddUserdataFileInNoneIncluded(CubismModel3Json modelJson, string modelPath)
    {
        if (modelJson == null || StringHelper.IsNullOrEmpty(modelPath))
        {
            Debug.LogWarning(LOG_TAG + " Tried to add userdata3 file but failed because model is null.");
            return;
        }

        string userDataFilePathInJSON = modelJson.FileReferences.UserData;

        if (StringHelper.IsNullOrEmpty(userDataFilePathInJSON))
        {
            Debug.Log(LOG_TAG + " Model has no registered userdata3 file.");

            string[] potentialUserDataFiles = IOHelper.GetFilesWithExtensionInFolder(Path.GetDirectoryName(modelPath), IOHelper.Live2DUserDataFileExtension, false);

            if (potentialUserDataFiles != null && potentialUserDataFiles.Length >= 1)
            {
                string userDataFileName = Path.GetFileName(potentialUserDataFiles[0]);
                modelJson.FileReferences.UserData = userDataFileName;

                Debug.Log(LOG_TAG + " Found unregistered userdata3 file in the model folder. Trying to load \"" + userDataFileName + "\".");
            }
            else
            {
                Debug.Log(LOG_TAG + " Model has no registered userdata3 file and none was found in the same folder. Skipping user-defined data.");
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " Model has a registered userdata3 file. Trying to load \"" + userDataFilePathInJSON + "\".");
        }
    }

    /// <summary>
    /// Check if texture size in .moc3 file is too large for the current platform.
    /// </summary>
    /// <param name="modelJson"></param>
    /// <returns>Item1: True if textures are too big.<br/>Item2: Biggest texture size.</returns>
    private static Tuple<bool, int> CheckIfTexturesTooBig(CubismModel3Json modelJson)
    {
        // The total budget is one maximum-size texture's worth of pixels. With maxTextureSize 8192
        // that is 67,108,864 pixels, so two textures in an "m.8192" folder (134,217,728 pixels)
        // are flagged even though neither exceeds 8192 on its own.
        int biggestSingleTextureSupported = SystemInfo.maxTextureSize;
        int maxTotalPixelsForAllTextures = biggestSingleTextureSupported * biggestSingleTextureSupported;

        string basePath = Path.GetDirectoryName(modelJson.AssetPath);
        CubismModel3Json.SerializableFileReferences fileStructure = modelJson.FileReferences;

        int totalPixels = 0;
        int biggestTextureLength = 0;
        bool needToBeResized = false;
        if (fileStructure.Textures != null && fileStructure.Textures.Length > 0)
        {
            foreach (string relativeTexturePath in fileStructure.Textures)
            {
                string fullTexturePath = Path.Combine(basePath, relativeTexturePath);
                string fileName = Path.GetFileName(fullTexturePath);

                // Textures without a folder part have no size hint in their path, so they are left
                // out of both the total and the biggest length.
                bool hasSubfolderInPath = relativeTexturePath.Length > fileName.Length;

                if (!hasSubfolderInPath)
                {
                    Debug.Log(LOG_TAG + " Found Live2D model texture \"" + fileName + "\" (no folder, skipping size check).");
                    continue;
                }

                // Example: "model_name.8192/texture_00.png"
                string relativeFolderName = relativeTexturePath.Substring(0, relativeTexturePath.Length - (fileName.Length + 1));
                // The size is read from the folder name: "model_name.8192" splits into two parts
                // and yields 8192. A name with more dots, such as "my.model.8192", splits into
                // three parts and is skipped. A non-numeric suffix is skipped too, without a log
                // line.
                string[] relativeFolderSplit = relativeFolderName.Split('.');

                if (relativeFolderSplit.Length == 2)
                {
                    int textureLength = -1;

                    if (int.TryParse(relativeFolderSplit[1], out textureLength))
                    {
                        int pixelsForThisTexture = textureLength * textureLength;
                        totalPixels += pixelsForThisTexture;

                        Debug.Log(LOG_TAG + " Found Live2D model texture \"" + fileName + "\" in folder \"" + relativeFolderName + "\" " +
                            string.Format("with resolution {0}x{1} ({2} pixels)", textureLength, textureLength, pixelsForThisTexture));

                        if (textureLength > biggestTextureLength)
                        {
                            biggestTextureLength = textureLength;
                        }

                        // The per-texture limit is compared with the side length taken from the
                        // folder name, not with the file's real size.
                        if (textureLength > biggestSingleTextureSupported)
                        {
                            Debug.LogWarning(LOG_TAG + " This texture (" + fileName + ") may be too big for the current platform!");
                            needToBeResized = true;
                        }
                    }
                }
                else
                {
                    Debug.Log(LOG_TAG + " Found Live2D model texture \"" + fileName + "\" in folder \"" + relativeFolderName + "\" but couldn't parse resolution from folder name." +
                        "Skipping size check for this texture.");
                }
            }
        }

        if (totalPixels > maxTotalPixelsForAllTextures)
        {
            needToBeResized = true;
        }

        if(needToBeResized)
        {
            Debug.LogWarning(LOG_TAG + " Texture size(s) may be too big. This can cause lag and crashes. Consider exporting your Live2D model at half scale.");
        }

        // biggestTextureLength stays 0 when no texture size was parsed.
        return new Tuple<bool, int>(needToBeResized, biggestTextureLength);
    }

}

/// <summary>
/// Holds a load outcome. Failure results built with only a state keep biggestTextureLength at -1,
/// while the success path passes the value from CheckIfTexturesTooBig, which can be 0. The
/// constructor always creates empty missing lists, so FindFailureReason can add to them directly.
/// </summary>
public class Live2DModelLoadResult
{
    /// <summary>
    /// List of files that could not be found.
    /// </summary>
    public List<string> missingFiles;

    /// <summary>
    /// List of folders that could not be found.
    /// </summary>
    public List<string> missingFolders;

    /// <summary>
    /// Result result type.
    /// </summary>
    public Live2DModelLoadResultState result;

    /// <summary>
    /// Biggest texture length (width or height). -1 If failed to load or no textures found.
    /// </summary>
    public int biggestTextureLength;

    /// <summary>
    /// Related .physics3.json file was found and loaded.
    /// </summary>
    public bool validPhysicsFile;

    /// <summary>
    /// The Live2D model's .model3.json file.
    /// </summary>
    public CubismModel3Json json;

    /// <summary>
    /// The actual Live2D model with meshes, textures, materials, etc.
    /// </summary>
    public CubismModel model;

    /// <summary>
    /// Live2D model load result outcomes.
    /// </summary>
    public enum Live2DModelLoadResultState
    {
        Success,
        Success_ButTextureTooBig,

        Failed_ReasonUnknown,
        Failed_ModelJsonError,
        Failed_RequiredFileNotFound,
        Failed_NoArtMeshes,
    }

    /// <summary>
    /// Live2D Model Loader Result.
    /// </summary>
    /// <param name="result">Result type.</param>
    /// <param name="biggestTextureLength">Texture width/height. -1 If failed, missing or not found.</param>
    /// <param name="validPhysicsFile">Related .physics3.json file was found and loaded.</param>
    /// <param name="json">Parsed .model3.json file.</param>
    /// <param name="model">Made up of meshes, parameters, keyframes, etc.</param>
    public Live2DModelLoadResult(Live2DModelLoadResultState result, int biggestTextureLength = -1, bool validPhysicsFile = false, CubismModel3Json json = null, CubismModel model = null)
    {
        this.result = result;
        this.json = json;
        this.biggestTextureLength = biggestTextureLength;
        this.validPhysicsFile = validPhysicsFile;
        this.model = model;
        missingFolders = new List<string>();
        missingFiles = new List<string>();
    }
}
