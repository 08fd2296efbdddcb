/*
 * Prepares a local build folder for a Steam upload from inside Unity, then starts the upload
 * script. Upload is the entry point. It needs a SceneCheck in the scene that allows uploading and
 * a tracker executable without webcam or keyboard code. It then strips user data, logs and
 * unwanted folders from the build tree, refuses to continue if restricted Live2D model files
 * remain, and checks that the Windows tracker folder is populated before it runs the batch file.
 * Every scan and deletion works recursively under the same relative root, ./Build/, so all of it
 * depends on the process working directory. SetComment and OpenBuildFile separately edit or open
 * the build script whose "desc" value holds the build comment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using ByteSheep.Debugging;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// The component keeps no state between calls apart from BuildComment, so its public methods can be
/// triggered in any order, for example from inspector buttons.
/// </summary>
public class SteamUpload : MonoBehaviour
{
    /// <summary>
    /// Text written into the "desc" value of the build script by the parameterless SetComment; it
    /// must not contain quote or apostrophe characters or it is rejected.
    /// </summary>
    public string BuildComment;
    
    /// <summary>
    /// Both folder paths are relative, so they resolve against the current working directory; in
    /// the Unity editor that is the project root, which puts ./Build/ beside the Assets folder.
    /// </summary>
    const string steamAppBuildFilePath = "./Build/_Build_steamworks_sdk_150/tools/ContentBuilder/scripts/";
    const string steamAppUploadScriptFolder = "./Build/";
    const string steamAppBuildFileName = "app_build_1325860.vdf";
    const string steamAppUploadScriptFileName = "run_open_steam_cmd.bat";
    const string notepadPath = "C:/Program Files/Notepad++/notepad++.exe";

    /// <summary>
    /// Model names, without the .moc3 extension, that may ship in the upload;
    /// uploadFolderHasNonAllowedModels accepts a .moc3 file when its whole path ends with one of
    /// these plus ".moc3", ignoring case.
    /// </summary>
    static readonly List<string> allowedModelFileNames = new List<string>()
    {
        "Black Cat Ear",
        "Black Sunglasses",
        "Blue Heart Glasses",
        "Brown Bunny Ear",
        "Green Boba",
        "Green Heart Glasses",
        "vts_live2d_pudding",
        "Orange Boba",
        "Pink Boba",
        "Pink Bunny Ear",
        "Pink Cat Ear",
        "Pink Heart Glasses",
        "Pink Sunglasses",
        "White Bunny Ear",
        "White Cat Ear",
        "White Sunglasses",
        "Red Wine",
        "akari",
        "hijiki",
        "hiyori",
        "tororo",
        "wanko",
        "Akari Doll (@ItemArtistOne)",
        "Flowery Hat (@ItemArtistOne)",
        "Flower Hat",
        "Halo",
        "Horn_1_single",
        "Horn_2_single",
        "BaseBall_Cap",
        "Swimming_tube",
        "Charmy Keys (@ItemArtistTwo)",
        "Dream Fizz Drink (@ItemArtistTwo)",
        "Ribbon Bell (@ItemArtistTwo)",
        "VTS_Controller",

    };

    /// <summary>
    /// Inspector-facing wrapper that pushes the serialized BuildComment through the validating
    /// private overload.
    /// </summary>
    public void SetComment()
    {
        SetComment(BuildComment);
    }

    /// <summary>
    /// Opens the build script in Notepad++ at its fixed install path; if the editor is not
    /// installed there, Process.Start throws.
    /// </summary>
    public void OpenBuildFile()
    {
        Process.Start(notepadPath, getBuildFileName());
        
        Debug.Log("Opened build file in text editor.");
    }


    /// <summary>
    /// The checks run in a fixed order: scene permission and the tracker executable scan, then
    /// cleanup, then the model scan, then the tracker folder count. Cleanup comes before the model
    /// scan, so models inside deleted workshop and DoNotShip folders are not counted against the
    /// upload.
    /// </summary>
    public void Upload()
    {
        SceneCheck sceneCheck = FindFirstObjectByType<SceneCheck>();

        // The null test comes first so allowUploading is never read from a missing SceneCheck; the
        // executable scan runs before allowUploading is read, so its log output appears even when
        // the scene forbids uploading.
        if (sceneCheck != null && !MXTrackerHasWebcamViewTurnedOn() && sceneCheck.allowUploading)
        {
            // Deletion happens even if a later check then blocks the upload, so a blocked attempt
            // still leaves the build folder cleaned.
            DeleteUnnecessaryFiles();

            List<string> forbiddenModelsFound = new List<string>();
            
            // A true result blocks the upload. This includes the case of zero model files, which
            // reaches the else branch with an empty list, so the error message then names no
            // models.
            if (!uploadFolderHasNonAllowedModels(forbiddenModelsFound) && forbiddenModelsFound.Count == 0)
            {
                // Runs only after cleanup, so the tracker files counted here are the ones that
                // will actually be uploaded.
                if (!WindowsFolderHasTracker())
                {
                    Debug.LogError("Upload stopped. Check tracker folder.");
                    return;
                }
                
                // The script name is resolved inside the same ./Build/ folder that was cleaned and
                // checked above.
                RunBatchFile.Run(steamAppUploadScriptFileName, steamAppUploadScriptFolder, false);

                Debug.Log("Started steam upload script.");
            }
            else
            {
                // Builds a space-separated list of quoted file names, for example ["a.moc3",
                // "b.cmo3"] gives  "a.moc3" "b.cmo3" after the colon.
                string forbiddenString = "";

                foreach (var model in forbiddenModelsFound)
                {
                    forbiddenString += $" \"{model}\"";
                }

                Debug.LogError("[ModelUploadCheck] Cannot upload because restricted Live2D models were found in the upload folder:" + forbiddenString);
            }
        }
        else
        {
            Debug.LogError("Uploading currently not allowed.");
        }
    }


    /// <summary>
    /// Counts every file anywhere under ./Build/ whose full path contains the tracker subfolder
    /// path and returns true only when that count reaches the minimum; for example, 69 matching
    /// files returns false and blocks the upload.
    /// </summary>
    bool WindowsFolderHasTracker()
    {
        Debug.Log("Checking if Windows tracker folder is present.");
        
        // Lists every file in the whole build tree, so the cost grows with the size of the build.
        var filePaths = Directory.GetFiles(steamAppUploadScriptFolder, "*.*", SearchOption.AllDirectories).ToList();

        // The match is a plain substring test on the path, so it relies on backslash separators as
        // Directory.GetFiles returns them on Windows, and it pins the tracker folder name
        // including its version suffix.
        const string targetFolderName = @"Windows\VTube Studio_Data\StreamingAssets\OpenSeeFaceTracker_v_1_20_2\";

        int numOfTrackerFilesFound = 0;
        int numOfTrackerFilesExpected = 70; // at least this amount
        
        foreach (var path in filePaths)
        {
            if (path != null && path.Contains(targetFolderName, StringComparison.OrdinalIgnoreCase))
            {
                numOfTrackerFilesFound++;
            }
        }

        // Files in deeper subfolders of the tracker folder also contain the target path, so they
        // add to the count too.
        if (numOfTrackerFilesFound >= numOfTrackerFilesExpected)
        {
            Debug.Log($"Found {numOfTrackerFilesFound} files in tracker folder. Looks good.");
            return true;
        }
        else
        {
            Debug.LogError($"Found {numOfTrackerFilesFound} file{StringHelper.Plural(numOfTrackerFilesFound)} in tracker folder. Please check before uploading.");
        }
        
        return false;
    }


    /// <summary>
    /// Returns true to mean "block the upload" and fills the caller's list with the file names that
    /// caused it. Every .cmo3 file is forbidden. A .moc3 file passes if it matches the allow list
    /// or sits under a path containing _BuildFolders.
    /// </summary>
    bool uploadFolderHasNonAllowedModels(List<string> nonAllowedModels)
    {
        const string msgPrefix = "[ModelUploadCheck] ";
        
        Debug.Log(msgPrefix + "Looking for non-allowed model files (moc3/cmo3).");
        
        // A null list is treated as a reason to block, since there would be nowhere to report the
        // offending names.
        if(nonAllowedModels == null)
        {
            Debug.Log(msgPrefix + "Invalid list.");
            return true;
        }
        
        // Clearing first makes the list reflect only this scan, even if the caller reuses a list.
        nonAllowedModels.Clear();

        bool foundNonAllowed = false;
        int numAllowed = 0;
        
        List<string> moc3Files = Directory.GetFiles(steamAppUploadScriptFolder, "*.moc3", SearchOption.AllDirectories).ToList();
        List<string> cmo3Files = Directory.GetFiles(steamAppUploadScriptFolder, "*.cmo3", SearchOption.AllDirectories).ToList();

        int numOfFilesFound = moc3Files.Count + cmo3Files.Count;

        // No model files at all also returns true, so the upload stops until someone confirms the
        // build really contains no models.
        if (numOfFilesFound == 0)
        {
            Debug.Log(msgPrefix + "No model files found in upload folder. Check if this is intended.");
            
            return true;
        }

        Debug.Log(msgPrefix + $"Found {numOfFilesFound} model file{StringHelper.Plural(numOfFilesFound)}. Checking...");


        // Project files in .cmo3 format are blocked unconditionally, with no allow list or
        // _BuildFolders exemption.
        foreach (var filePath in cmo3Files)
        {
            Debug.Log(msgPrefix + $"Restricted .cmo3 model file found at this path: " + filePath);
            foundNonAllowed = true;
            
            string fileName = Path.GetFileName(filePath);
            nonAllowedModels.Add(fileName);
        }
        
        foreach (var filePath in moc3Files)
        {
            bool isAllowed = false;

            // Only the comparison string is normalized; the original filePath is kept for logging
            // and for the reported file name.
            var normalizedPath = StringHelper.TrimAndLower(filePath);
            
            foreach (var allowedModelFileName in allowedModelFileNames)
            {
                string normalizedModelFileName = StringHelper.TrimAndLower(allowedModelFileName + ".moc3");

                // The match is a suffix of the full path, not an exact file-name comparison:
                // ".../Models/Halo.moc3" ends with "halo.moc3" and passes. The loop keeps going
                // after a match, which does not change the result.
                if (normalizedPath.EndsWith(normalizedModelFileName, StringComparison.OrdinalIgnoreCase))
                {
                    isAllowed = true;
                }
            }
            
            // The _BuildFolders exemption applies only to .moc3 files not already allowed, and it
            // matches anywhere in the path, ignoring case.
            if (!isAllowed && normalizedPath.Contains("_BuildFolders", StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log("Found forbidden model file in _BuildFolders folder. This is OK. Found at this path: " + filePath);
                isAllowed = true;
            }

            string fileName = Path.GetFileName(filePath);

            if (isAllowed)
            {
                numAllowed++;
            }
            else
            {
                foundNonAllowed = true;
            
                Debug.Log(msgPrefix + $"Found FORBIDDEN model file (\"{fileName}\") at this path: " + filePath);
                nonAllowedModels.Add(fileName);

            }
        }
        
        // Either condition alone is enough to block, because each forbidden file both sets the
        // flag and adds its name.
        if(foundNonAllowed || nonAllowedModels.Count > 0)
        {
            int numModels = nonAllowedModels.Count;
            Debug.Log(msgPrefix + $"Found {numModels} FORBIDDEN model{StringHelper.Plural(numModels)}. Blocking upload.");
            return true;
        }
        
        Debug.Log(msgPrefix + $"Found {numAllowed} allowed model{StringHelper.Plural(numAllowed)} and 0 forbidden models. Allow upload.");
        return false;
    }

    
    /// <summary>
    /// Returns true to mean "block the upload". It scans every executable under ./Build/ whose path
    /// contains ExpressionApp.exe, ignoring case, for two ASCII marker phrases, and it stops at the
    /// first file that is unreadably small or contains either marker.
    /// </summary>
    public static bool MXTrackerHasWebcamViewTurnedOn()
    {
        Debug.Log("Looking for tracker executable files and checking for webcam access.");

        // Every .exe in the tree is listed and counted, but only the matching tracker executables
        // are read.
        var files = Directory.GetFiles(steamAppUploadScriptFolder, "*.exe", SearchOption.AllDirectories);
        
        Debug.Log($"Found {files.Length} executable files.");
        
        // warning: lowered text
        string success = "build contains code to show the webcam";
        string keyboardAccess = "build contains code to accept keyboard";

        // The phrases are searched as raw ASCII bytes, so they only match text stored single-byte
        // in the binary, in exactly this lower case.
        byte[] successBytes = Encoding.ASCII.GetBytes(success);
        byte[] keyboardAccessBytes = Encoding.ASCII.GetBytes(keyboardAccess);
        
        foreach (var file in files)
        {
            // Contains rather than EndsWith means any path with this name in it is checked,
            // including copies in other subfolders.
            bool shouldCheckFile = file.ToLowerInvariant().Contains("ExpressionApp.exe".ToLowerInvariant());

            if (shouldCheckFile)
            {
                Debug.Log($"Checking file: \"{file}\"...");

                // The whole executable is loaded into memory before searching.
                var fileData = File.ReadAllBytes(file);

                // A file under 512 bytes is treated as broken and blocks the upload rather than
                // being skipped.
                if (fileData == null || fileData.Length < 512)
                {
                    Debug.LogError($"Executable \"{file}\" is invalid or cound not be read.");
                    return true;
                }
                
                // A result of -1 means the pattern was not found; any other index means the marker
                // is present.
                if (ByteHelper.SearchForPatternInByteArray(fileData, successBytes) != -1)
                {
                    Debug.LogError($"Executable \"{file}\" contains webcam access code. Re-compile the tracker without the {nameof(CodeHelper.SHOW_WEBCAM)} flag. Do not upload to Steam!");
                    return true;
                }
                
                if (ByteHelper.SearchForPatternInByteArray(fileData, keyboardAccessBytes) != -1)
                {
                    Debug.LogError($"Executable \"{file}\" contains keyboard access code. Re-compile the tracker without the {nameof(CodeHelper.ALLOW_KEYBOARD_INPUT)} flag. Do not upload to Steam!");
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Removes user data, logs, caches and development-only content from the build tree before
    /// upload. Each file pattern is searched recursively under ./Build/ and may use the * and ?
    /// wildcards of Directory.GetFiles.
    /// </summary>
    public void DeleteUnnecessaryFiles()
    {
        Debug.Log("Deleting log files.");
        
        const string logFileName = "application_log_*.txt";
        // The asterisk matches any timestamp or suffix, so every rotated log file is removed, not
        // just one.
        DeleteFileWithName(logFileName);
        
        const string logFileWithTimestampNormalizedName = "application_log_*.txt2";
        DeleteFileWithName(logFileWithTimestampNormalizedName);

        const string missingTranslationsFileName = "missing_translations_*.txt";
        DeleteFileWithName(missingTranslationsFileName);
        
        Debug.Log("Deleting webcam calibration file.");
        
        const string webcamFileName = "webcam_calibration.json";
        DeleteFileWithName(webcamFileName);
        
        Debug.Log("Deleting Tobii calibration file.");
        
        const string tobiiFileName = "tobii_calibration.json";
        DeleteFileWithName(tobiiFileName);
        
        Debug.Log("Deleting MX webcam calibration file.");
        
        const string mxWebcamFileName = "webcam_calibration_mx.json";
        DeleteFileWithName(mxWebcamFileName);
        
        Debug.Log("Deleting Mediapipe webcam calibration file.");
        
        const string mpWebcamFileName = "webcam_calibration_mediapipe.json";
        DeleteFileWithName(mpWebcamFileName);

        
        Debug.Log("Deleting \"items in scene\" config file.");
        
        const string itemsInSceneConfigFileName = "items_in_scene.json";
        DeleteFileWithName(itemsInSceneConfigFileName);
        
        Debug.Log("Deleting \"items pinned to models\" config files.");
        
        const string itemsPinnedToModelConfigFileName = "items_pinned_to_model.json";
        DeleteFileWithName(itemsPinnedToModelConfigFileName);
        
        Debug.Log("Deleting \"item scene\" files.");
        
        // Deletes scene files at any depth as well as the config files listed above.
        const string itemSceneFileName = "*.itemscene.json";
        DeleteFileWithName(itemSceneFileName);
        

        Debug.Log("Deleting main config file.");
        
        const string mainConfigFileName = "vts_config.json";
        DeleteFileWithName(mainConfigFileName);

        Debug.Log("Deleting main config file.");
        
        const string customParameterDatabaseFileName = "custom_parameters.json";
        DeleteFileWithName(customParameterDatabaseFileName);
        
        Debug.Log("Deleting item defaults file.");
        
        const string itemDefaultsFileName = "item_defaults.json";
        DeleteFileWithName(itemDefaultsFileName);
        
        Debug.Log("Deleting seen messages config file.");
        
        const string seenMessagesFileName = "do_not_show_again_messages.json";
        DeleteFileWithName(seenMessagesFileName);

        
        Debug.Log("Deleting VTube Studio plugin authentication files.");
        
        // Removes authentication tokens for every plugin, whatever its file name.
        const string vtsAuthFileName = "*.vtsAuth";
        DeleteFileWithName(vtsAuthFileName);
        
        Debug.Log("Deleting VTube Studio API custom item data whitelist file.");
        
        const string customWhitelistFileName = "vts_custom_data_item_whitelist.json";
        DeleteFileWithName(customWhitelistFileName);


        Debug.Log("Deleting any leftover Unity .meta files.");
        
        // Removes .meta files anywhere in the build, not only next to the assets they belong to.
        const string metaFileName = "*.meta";
        DeleteFileWithName(metaFileName);

        
        
        Debug.Log("Deleting backup folder contents.");
        
        const string folderThatShouldBeDeletedCompletely = "Backup";
        // The Backup folder itself is kept; the Effects folder and the other folders below are
        // removed after they are emptied.
        DeleteAllFilesInFolderWithName(folderThatShouldBeDeletedCompletely, deleteFolderAsWell: false);
       
        Debug.Log("Deleting post-processing (Effects) folder contents.");

        const string postEffectsFolderName = "Effects";
        // Only files directly inside the folder are deleted before the folder itself, so this step
        // throws if the folder still holds a subfolder.
        DeleteAllFilesInFolderWithName(postEffectsFolderName, deleteFolderAsWell: true);
        
        Debug.Log("Deleting DragAndDropItems folder contents.");
        
        const string itemsFromShareWithOthersFolderName = "DragAndDropItems";
        DeleteAllFilesInFolderWithName(itemsFromShareWithOthersFolderName, deleteFolderAsWell: true);

        Debug.Log("Deleting ItemScenes folder contents.");
        
        const string itemScenesFolderName = "ItemScenes";
        DeleteAllFilesInFolderWithName(itemScenesFolderName, deleteFolderAsWell: true);
        
        Debug.Log("Deleting ItemThumbnails folder contents.");
        
        const string itemThumbnailFolderName = "ItemThumbnails";
        DeleteAllFilesInFolderWithName(itemThumbnailFolderName, deleteFolderAsWell: true);
        
        Debug.Log("Deleting WorkshopCredits folder contents.");
        
        const string itemCreditsFolderName = "WorkshopCredits";
        DeleteAllFilesInFolderWithName(itemCreditsFolderName, deleteFolderAsWell: true);
        
        Debug.Log("Deleting TempVTSFiles folder contents.");
        
        const string tempVTSFilesFolderName = "TempVTSFiles";
        DeleteAllFilesInFolderWithName(tempVTSFilesFolderName, deleteFolderAsWell: true);

        Debug.Log("Deleting WorkshopPreviews folder contents.");

        const string previewsFolderName = "WorkshopPreviews";
        DeleteAllFilesInFolderWithName(previewsFolderName, deleteFolderAsWell: true);

        
        Debug.Log("Deleting all files downloaded from the workshop.");
        const string workshopItemsFolderName = "*workshop_*";
        // The wildcards make this match any file or folder whose name contains workshop_, and
        // whole folders are removed recursively; files named workshop_log.txt are kept.
        DeleteAllFilesAndFoldersInUploadFolderThatContain(workshopItemsFolderName);

        Debug.Log("Deleting UnityServicesProjectConfiguration.json file.");

        const string unityServicesFileName = "UnityServicesProjectConfiguration.json";
        DeleteFileWithName(unityServicesFileName);


        Debug.Log("Deleting NVIDIA Tracker folder contents.");

        const string mxTrackerFolderName = "MXTracker";
        const string nvidiaTrackerDLCFolderName = "Windows_NVIDIA_Tracker_DLC";
        // Any path that contains the NVIDIA DLC folder name, ignoring case, is skipped, so
        // MXTracker entries inside that DLC survive while all others are deleted.
        DeleteAllFilesAndFoldersInUploadFolderThatContain(mxTrackerFolderName, except: nvidiaTrackerDLCFolderName);

        Debug.Log("Deleting NVIDIA web_out.mp4 file.");
        
        const string vt2d_v3video = "web_out.mp4";
        DeleteFileWithName(vt2d_v3video);

        
        Debug.Log("Deleting Rewired controller config file.");
        
        const string controllerSettingsFileName = "vts_controller_settings.json";
        DeleteFileWithName(controllerSettingsFileName);
        

        Debug.Log("Deleting mode history file.");
        
        const string modelHistoryFileName = "model_history.json";
        DeleteFileWithName(modelHistoryFileName);

        Debug.Log("Deleting uLipSync config file.");
        
        const string ulipSyncConfigFileName = "*_ulipsync.json";
        DeleteFileWithName(ulipSyncConfigFileName);

        
        
        Debug.Log("Deleting DoNotShip folders.");
        
        const string doNotShipFoldersName = "*DoNotShip*";
        // Matches folders and files with DoNotShip anywhere in their name, at any depth.
        DeleteAllFilesAndFoldersInUploadFolderThatContain(doNotShipFoldersName);

        
        Debug.Log("Deleting Mediapipe Mobile Models folder.");
        
        const string mediaPipeMobileModelsFolder = "MediaPipeMobileModels";
        DeleteAllFilesAndFoldersInUploadFolderThatContain(mediaPipeMobileModelsFolder);
        
        
        // this debug log workaround is to avoid console errors that appear in the editor.

        DeleteAllFilesAndFoldersInUploadFolderThatContain("debug.log");
        // Without wildcards, these names match only entries whose name is exactly this string.
        DeleteAllFilesAndFoldersInUploadFolderThatContain("log-chromium.txt");

        // These two log files live in the project's Assets folder, outside ./Build/, so they are
        // deleted by absolute path together with their .meta files.
        string thisAppDataPath = Application.dataPath;
        string debugLogFile1 = Path.Combine(thisAppDataPath, "Vuplex/WebView/Standalone/Windows/Plugins/VuplexWebViewChromium/debug.log");
        string debugLogFile2 = Path.Combine(thisAppDataPath, "Vuplex/WebView/Standalone/Windows/Plugins/VuplexWebViewChromium/log-chromium.txt~");

        // A non-null return is treated as the path of a file that was deleted, and only those
        // deletions are logged below.
        string debugLogFile1Path = IOHelper.DeleteIfExists(debugLogFile1);
        string debugLogFile2Path = IOHelper.DeleteIfExists(debugLogFile2);

        IOHelper.DeleteIfExists(debugLogFile1 + ".meta");
        IOHelper.DeleteIfExists(debugLogFile2 + ".meta");

        if (debugLogFile1Path != null)
        {
            Debug.Log("Deleted CEF log [1] in Asset folder: \"" + debugLogFile1Path + "\"");
        }
        
        if (debugLogFile2Path != null)
        {
            Debug.Log("Deleted CEF log [2] in Asset folder: \"" + debugLogFile2Path + "\"");
        }

        
        
        Debug.Log("Deleting unnecessary NVIDIA model files file.");
        
        DeleteAllFilesAndFoldersInUploadFolderThatContain("bodypose_3d_*.trtpkg");
        DeleteAllFilesAndFoldersInUploadFolderThatContain("gazeredir_decoder_*.trtpkg");
        DeleteAllFilesAndFoldersInUploadFolderThatContain("gazeredir_encoder_*.trtpkg");
        DeleteAllFilesAndFoldersInUploadFolderThatContain("peoplenet_f*.trtpkg");


        Debug.Log("Deleting extra files in StreamingAssets folder related to ARFoundation.");
        
        // paths relative to root of the base folder
        string s1_path = Path.Combine(steamAppUploadScriptFolder, "Windows/VTube Studio_Data/StreamingAssets/ardebugmenu");
        // These paths are joined onto the relative ./Build/ root, so they also depend on the
        // working directory; the first four are for the Windows build and the last four for the
        // macOS app bundle.
        string s2_path = Path.Combine(steamAppUploadScriptFolder, "Windows/VTube Studio_Data/StreamingAssets/ardebugmenu.manifest");
        string s3_path = Path.Combine(steamAppUploadScriptFolder, "Windows/VTube Studio_Data/StreamingAssets/StreamingAssets");
        string s4_path = Path.Combine(steamAppUploadScriptFolder, "Windows/VTube Studio_Data/StreamingAssets/StreamingAssets.manifest");

        string s5_path = Path.Combine(steamAppUploadScriptFolder, "macOS/VTubeStudio.app/Contents/Resources/Data/StreamingAssets/ardebugmenu");
        string s6_path = Path.Combine(steamAppUploadScriptFolder, "macOS/VTubeStudio.app/Contents/Resources/Data/StreamingAssets/ardebugmenu.manifest");
        string s7_path = Path.Combine(steamAppUploadScriptFolder, "macOS/VTubeStudio.app/Contents/Resources/Data/StreamingAssets/StreamingAssets");
        string s8_path = Path.Combine(steamAppUploadScriptFolder, "macOS/VTubeStudio.app/Contents/Resources/Data/StreamingAssets/StreamingAssets.manifest");
        
        // Each flag records whether its path was actually deleted, so the count below reports only
        // real deletions.
        bool a1 = IOHelper.DeleteIfExists(s1_path) != null;
        bool a2 = IOHelper.DeleteIfExists(s2_path) != null;
        bool a3 = IOHelper.DeleteIfExists(s3_path) != null;
        bool a4 = IOHelper.DeleteIfExists(s4_path) != null;
        bool a5 = IOHelper.DeleteIfExists(s5_path) != null;
        bool a6 = IOHelper.DeleteIfExists(s6_path) != null;
        bool a7 = IOHelper.DeleteIfExists(s7_path) != null;
        bool a8 = IOHelper.DeleteIfExists(s8_path) != null;

        // For example, if only the two Windows manifest files existed, numOfDeleted is 2 and the
        // plural message is logged.
        int numOfDeleted = new [] {a1, a2, a3, a4, a5, a6, a7, a8}.Count(b => b);

        if (numOfDeleted == 0)
        {
            Debug.Log("Found no extra unnecessary files in StreamingAssets folder.");
        }
        else if (numOfDeleted == 1)
        {
            Debug.Log($"Deleted 1 unnecessary file in StreamingAssets folder.");
        }
        else
        {
            Debug.Log($"Deleted {numOfDeleted} unnecessary files in StreamingAssets folder.");
        }
    }

    /// <summary>
    /// Deletes every folder and file under ./Build/ whose name matches the search pattern, except
    /// paths containing the except text and files containing workshop_log.txt. Both checks
    /// lowercase the path, so they ignore case.
    /// </summary>
    void DeleteAllFilesAndFoldersInUploadFolderThatContain(string containsString, string except = null, bool mustBeInStreamingAssets = false)
    {
        Debug.Log($"Looking for files and folders to delete that contain the string \"{containsString}\"");

        // An exception that is empty or whitespace counts as none, so it cannot exclude every
        // path.
        bool hasExceptions = except != null && !StringHelper.IsNullOrEmptyOrWhitespace(except);

        // The exception is lowercased once so it can be compared with lowercased paths in both
        // loops below.
        except = except == null ? "" : except.ToLowerInvariant();

        // This name is protected only in the file loop, so a workshop_log.txt inside a matching
        // folder is still removed with that folder.
        string exceptionFileName = "workshop_log.txt";

        // Both listings are taken before anything is deleted, so the file list can name files
        // inside folders removed by the first loop.
        var folders = Directory.GetDirectories(steamAppUploadScriptFolder, containsString, SearchOption.AllDirectories)
            .ToArray();

        var files = Directory.GetFiles(steamAppUploadScriptFolder, containsString, SearchOption.AllDirectories)
            .ToArray();
        
        foreach (var folder in folders)
        {
            if (!mustBeInStreamingAssets || folder != null && folder.Contains("StreamingAssets", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Folders are deleted recursively, including everything inside them.
                    if (!hasExceptions || (hasExceptions && !folder.ToLowerInvariant().Contains(except)))
                    {
                        Debug.Log($"Deleting folder: \"{folder}\"");
                        Directory.Delete(folder, true);
                    }
                }
                catch
                {
                    // A failure on one folder is logged and the loop continues with the next one.
                    Debug.LogError($"Failed trying to delete: \"{folder}\". If this is because of long file paths, you may have to delete it manually.");
                }
            }
        }

        foreach (var file in files)
        {
            if (!mustBeInStreamingAssets || file != null && file.Contains("StreamingAssets", StringComparison.OrdinalIgnoreCase))
            {
                if (!file.ToLowerInvariant().Contains(exceptionFileName))
                {
                    if (!hasExceptions || (hasExceptions && !file.ToLowerInvariant().Contains(except)))
                    {
                        Debug.Log($"Deleting file: \"{file}\"");

                        // DeleteIfExists is used because a listed file may already be gone with a
                        // folder deleted above.
                        IOHelper.DeleteIfExists(file);
                    }
                }   
            }   
        }
    }

    /// <summary>
    /// Deletes every file under ./Build/ at any depth whose name matches the pattern; folders are
    /// never touched, and zero matches just logs a count of 0.
    /// </summary>
    void DeleteFileWithName(string fileNamePattern)
    {
        Debug.Log($"Looking for files to delete based on pattern \"{fileNamePattern}\"");

        var filePaths = Directory.GetFiles(steamAppUploadScriptFolder, fileNamePattern, SearchOption.AllDirectories);
        
        Debug.Log($"Found {filePaths.Length} files to delete.");
        
        foreach (var file in filePaths)
        {
            Debug.Log($"Deleting file: \"{file}\"");
            // Any I/O exception is not caught here and would stop the remaining cleanup steps.
            IOHelper.DeleteIfExists(file);
        }
    }

    /// <summary>
    /// Empties every folder at any depth whose name matches folderName, deleting only the files
    /// directly inside it, and optionally removes the emptied folder too.
    /// </summary>
    void DeleteAllFilesInFolderWithName(string folderName, bool deleteFolderAsWell)
    {
        Debug.Log($"Looking for files to delete in folder \"{folderName}\"");
        
        // The listing is taken up front; the name may contain wildcards, and every matching folder
        // is processed.
        var folders = Directory.GetDirectories(steamAppUploadScriptFolder, folderName, SearchOption.AllDirectories);
        
        foreach (var folder in folders)
        {
            FileAttributes attr = File.GetAttributes(folder);

            if (attr.HasFlag(FileAttributes.Directory))
            {
                Debug.Log("Found folder: " + folderName + " (" + folder + "). Deleting contents.");
                
                DirectoryInfo dir = new DirectoryInfo(folder);

                int numDeleted = 0;
                
                // Subfolders and their contents are left in place.
                foreach (var file in dir.GetFiles())
                {
                    file.Delete();
                    numDeleted++;
                }
                
                Debug.Log($"Deleted {numDeleted} files in folder \"{folderName}\"");
                
                if (deleteFolderAsWell)
                {
                    // This deletion is non-recursive, so it throws an IOException if a subfolder
                    // remains, and that stops the rest of DeleteUnnecessaryFiles.
                    dir.Delete();
                    Debug.Log($"Deleted folder \"{folderName}\" as well.");   
                }
            }
        }
    }

    /// <summary>
    /// Opens the Build folder beside the Assets folder, found through Application.dataPath rather
    /// than the working directory, so it can differ from ./Build/ if the working directory is not
    /// the project root.
    /// </summary>
    public void OpenBuildBaseFolder()
    {
        OpenFolder.OpenInFileBrowser(Path.Combine(Directory.GetParent(Application.dataPath).ToString(), "Build"));
    }


    /// <summary>
    /// Rewrites the build script so that each "desc" "..." value holds the given comment;
    /// quote-like characters are rejected because they would end or corrupt the quoted value.
    /// </summary>
    void SetComment(string comment)
    {
        // A rejected comment leaves the file untouched. A null comment would throw here, before
        // any file access.
        if (comment.Contains("\"") || comment.Contains("`") || comment.Contains("'") || comment.Contains("´"))
        {
            Debug.LogError("Invalid character in comment: " + comment);
            return;
        }
        
        // Group 1 captures "desc" " and group 3 the closing quote; the lazy middle group stops at
        // the first following quote and cannot span lines. Example: "desc" "old text" with comment
        // beta 3 becomes "desc" "beta 3".
        var pattern = new System.Text.RegularExpressions.Regex("(\\\"desc\\\" \\\")(.*?)(\\\")");

        // The comment is inserted literally, so digits or "$" in it are not read as substitution tokens.
        writeBuildFileText(pattern.Replace(getBuildFileText(), m => m.Groups[1].Value + comment + m.Groups[3].Value));
        
        // The file is written back even if no "desc" entry matched; in that case its text is
        // unchanged and this message is still logged.
        Debug.Log($"Set build comment: \"{comment}\"");
    }

    /// <summary>
    /// Reads the build script in full; the regex replacement in SetComment works on this whole
    /// text.
    /// </summary>
    string getBuildFileText()
    {
        return File.ReadAllText(getBuildFileName());
    }

    /// <summary>
    /// Overwrites the whole build script with the given text.
    /// </summary>
    void writeBuildFileText(string text)
    {
        File.WriteAllText(getBuildFileName(), text);
    }

    /// <summary>
    /// Plain concatenation works because the folder constant ends with a slash.
    /// </summary>
    string getBuildFileName()
    {
        return steamAppBuildFilePath+steamAppBuildFileName;
    }

}
