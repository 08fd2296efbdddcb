/*
 * Prepares the app's writable storage from manifests shipped as text assets. Awake parses the copy
 * and delete manifests into FilesToCopy lists. On Android it then runs a one-time deletion, on
 * smartphones it creates folders and copies files out of streaming assets, and outside the editor
 * it removes the entries on the delete list. Every manifest path is relative and is resolved
 * against the storage base path (and, for copying, the streaming assets path), so one relative
 * path names both source and destination.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class InitialFileCopy : MonoBehaviour
{
    public TextAsset fileCopyManifest;

    public TextAsset fileDeleteManifest;

    public TextAsset deleteOnceOnAndroidFiles;

    /// <summary>
    /// This is the shape of each manifest's JSON as read by JsonUtility: a list of relative folder
    /// paths and a list of relative file paths.
    /// </summary>
    [System.Serializable]
    public class FilesToCopy
    {
        public List<string> folders;
        public List<string> files;
    }

    public FilesToCopy allFoldersAndFiles;
    public FilesToCopy deleteFoldersAndFiles;
    public FilesToCopy deleteOnceOnAndroidFoldersAndFiles;

    private string baseInputPath;
    private string baseOutputPath;
    private bool debugCopy = true;

    private const string copyFromFolder = "";

    private const string VTS_LOCALIZATION = "VTS Community Localization";
    private const string VTS_OWN_LANG_FILE = "adding_your_own_language";

    public void Awake()
    {
        allFoldersAndFiles = JsonUtility.FromJson<FilesToCopy>(fileCopyManifest.text);
        deleteFoldersAndFiles = JsonUtility.FromJson<FilesToCopy>(fileDeleteManifest.text);

        baseInputPath = Application.streamingAssetsPath;

        baseOutputPath = IOHelper.GetStorageBasePath();

        // The Android once-delete runs before the copy below, so files it removes are written
        // again from streaming assets in the same Awake when they are listed in the copy manifest
        // and the copy step runs.
        if (PlatformHelper.IsAndroid) {
            deleteOnceOnAndroidFoldersAndFiles = JsonUtility.FromJson<FilesToCopy>(deleteOnceOnAndroidFiles.text);
            removeFilesOnDeleteOnceOnAndroidList();
        }

        if (PlatformHelper.IsSmartphone)
        {
            createFolders();
            copyFiles();
        }

        // This runs after copying, so any path that is in both the copy and the delete manifests
        // ends up removed.
        if (!Application.isEditor)
        {
            removeFilesOnDeleteList();
        }
    }

    private void removeFilesOnDeleteOnceOnAndroidList()
    {
        if (!PlatformHelper.IsAndroid)
        {
            // Re-check to make sure should be on Android.
            return;
        }

        // The key is written and saved before any deletion, so if a delete throws, the pass is not
        // retried on the next launch.
        string hasRemovedAndroidFilesKey = "DeletedOldFilesOnAndroid";
        if (PlayerPrefs.HasKey(hasRemovedAndroidFilesKey))
        {
            Debug.Log("Old model files were already deleted on Android. Skipping.");
            return;
        }

        Debug.Log("Deleting old model files on Android. Will only happen once to make sure the new models are used.");

        PlayerPrefs.SetInt(hasRemovedAndroidFilesKey, 1);
        PlayerPrefs.Save();

        foreach (string relativePathFile in deleteOnceOnAndroidFoldersAndFiles.files)
        {
            string deleteFilePath = Path.Combine(baseOutputPath, relativePathFile);

            if (File.Exists(deleteFilePath))
            {
                if (debugCopy)
                {
                    Debug.Log("Deleted file \"" + deleteFilePath + "\". File will not be deleted next time.");
                }
                File.Delete(deleteFilePath);
            }
        }

        foreach (string relativeFolderName in deleteOnceOnAndroidFoldersAndFiles.folders)
        {
            string deleteFolderPath = Path.Combine(baseOutputPath, relativeFolderName);

            if (Directory.Exists(deleteFolderPath))
            {
                if (debugCopy)
                {
                    Debug.Log("Deleted folder \"" + deleteFolderPath + "\". Folder will not be deleted next time.");
                }
                // This delete is recursive: the folder goes with everything inside it.
                Directory.Delete(deleteFolderPath, true);
            }
        }
    }

    private void removeFilesOnDeleteList()
    {
        foreach (string relativeFile in deleteFoldersAndFiles.files)
        {
            string deleteFilePath = Path.Combine(baseOutputPath, relativeFile);

            if (File.Exists(deleteFilePath))
            {
                if (debugCopy)
                {
                    Debug.Log("Deleted file \"" + deleteFilePath + "\".");
                }
                File.Delete(deleteFilePath);
            }
        }

        // Files are deleted first so that the non-recursive Directory.Delete below can remove
        // folders they emptied. Directory.Delete throws on a folder that still has contents, and
        // nothing in Awake catches that.
        foreach (string relativeFolderName in deleteFoldersAndFiles.folders)
        {
            string deleteFolderPath = Path.Combine(baseOutputPath, relativeFolderName);

            if (Directory.Exists(deleteFolderPath))
            {
                if (debugCopy)
                {
                    Debug.Log("Deleted folder \"" + deleteFolderPath + "\".");
                }
                Directory.Delete(deleteFolderPath);
            }
        }
    }

    private void createFolders()
    {
        // The model folder is created first, then every manifest folder, all before copyFiles
        // writes into them.
        IOHelper.CreateFolderIfItDoesntExist(IOHelper.GetModelFolderPath());

        foreach (string relativeFolderName in allFoldersAndFiles.folders)
        {
            if (debugCopy)
            {
                Debug.Log("Creating folder \"" + relativeFolderName + "\".");
            }

            string path = Path.Combine(baseOutputPath, relativeFolderName);
            IOHelper.CreateFolderIfItDoesntExist(path);
        }
    }

    private void copyFiles()
    {
        foreach (string relativeFileName in allFoldersAndFiles.files)
        {
            string sourceFile = Path.Combine(baseInputPath, relativeFileName);
            string destinationFile = Path.Combine(baseOutputPath, relativeFileName);

            if (debugCopy)
            {
                Debug.Log("Initial Copy: \"" + sourceFile + "\" to \"" + destinationFile + "\"");
            }

            // Language files are optional. Copy them over if found but don't throw an error.
            if(relativeFileName.ToLowerInvariant().Contains(VTS_LOCALIZATION.ToLowerInvariant()) || relativeFileName.ToLowerInvariant().Contains(VTS_OWN_LANG_FILE.ToLowerInvariant()))
            {
                // A path counts as a language file when its lowercase form contains either
                // constant; for example, "Data/VTS Community Localization/fr.json" matches. Such
                // files are written with no existence check, so they replace earlier copies on
                // every run, and any read or write failure is logged and skipped.
                try
                {
                    byte[] fileBytesL = IOHelper.ReadFileFromStreamingAssets(sourceFile);
                    IOHelper.WriteFile(destinationFile, fileBytesL);
                    Debug.Log("Copied language file: " + relativeFileName);
                } catch
                {
                    Debug.Log("Skipped copying language file \"" + relativeFileName + "\", most likely because it was not included in the build.");
                }

                continue;
            }

            // Other files are required. Don't copy and throw an error if not found.
            if (!IOHelper.CheckIfFileExists(destinationFile))
            {
                if (debugCopy)
                {
                    Debug.Log("Copying...");
                }
                // Non-language files reach here only when the destination is missing, so existing
                // copies are kept. A failed read or write here is not caught and propagates out of
                // Awake.
                byte[] fileBytes = IOHelper.ReadFileFromStreamingAssets(sourceFile);
                IOHelper.WriteFile(destinationFile, fileBytes);
                if (debugCopy)
                {
                    Debug.Log("Done.");
                }
            }
            else
            {
                if (debugCopy)
                {
                    Debug.Log("Destination file already exists.");
                }
            }
        }
    }
}
