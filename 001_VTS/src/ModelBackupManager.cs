/*
 * Keeps numbered backups of the loaded model's .vtube.json settings on desktop platforms.
 * ModelLoaded stores the model, derives its base file name and restarts a repeating 300-second
 * timer; ModelConfigModified stores the newest saved JSON and marks it changed. On each tick
 * RunBackup writes that JSON only if a save happened since the last write or load, then clears the
 * mark. BackupModelToFile finds existing <name>.vtube.json.<n> files, prunes old versions and
 * writes the next number.
 */
using UnityEngine;

using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;

public class ModelBackupManager : MonoBehaviour
{

    private const string LOG_TAG = "[Backup]";
    private const int MINS_BETWEEN_BACKUP = 5; // only backup if model was modified during last 5 minutes
    private const int SECS_BETWEEN_BACKUP = 300;
    /// <summary>
    /// Pruning keeps the 99 newest existing versions and then writes one more, so 100 remain per
    /// model.
    /// </summary>
    private const int MAX_BACKUPS = 100; // max 100 different backups = 500 mins = +8h of active model fiddling

    private VTubeStudioModel vtsModel;

    private string currentVtsModelJSON = null;
    private bool currentModelWasModified = false;

    private string modelFileNameNoExtension = null;

    private bool modelLoaded = false;

    void Start()
    {
    }

    public void ModelConfigModified(long timestamp, ModelDefinitionJSON savedModel, string savedModelJSON)
    {
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        currentModelWasModified = true;
        currentVtsModelJSON = savedModelJSON;
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        // Clearing the mark keeps JSON saved for a previous model from being written under the new
        // model's name.
        currentModelWasModified = false;
        modelLoaded = loadedModel != null;
        vtsModel = loadedModel;

        if (modelLoaded)
        {
            // Strips two extensions, so "mymodel.vtube.json" becomes "mymodel".
            modelFileNameNoExtension = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(vtsModel.ModelJSON.FilePath));
        }
        else
        {
            modelFileNameNoExtension = string.Empty;
        }


        // Cancelling first keeps reloads from stacking timers; the first tick comes 300 seconds
        // after each load.
        CancelInvoke("RunBackup");
        InvokeRepeating("RunBackup", SECS_BETWEEN_BACKUP, SECS_BETWEEN_BACKUP);
    }

    private void RunBackup()
    {
        if (modelLoaded)
        {
            if (currentModelWasModified)
            {
                string extension = ".vtube.json";
                string modelFilename = modelFileNameNoExtension + extension;
                Debug.Log(String.Format("{0} Model \"{1}\" was modified within the last {2} minutes. Backing up VTS model file. ",
                        LOG_TAG, modelFilename, MINS_BETWEEN_BACKUP) +
                        String.Format("Newest {0} backups will be kept for each model.", MAX_BACKUPS));
                BackupModelToFile(modelFileNameNoExtension, extension, currentVtsModelJSON);
                currentModelWasModified = false;
            }
        }
    }

    private void BackupModelToFile(string filenameNoExtension, string extension, string vtsModelJSON)
    {
        string backupFolder = IOHelper.GetBackupFolderPath();
        IOHelper.CreateFolderIfItDoesntExist(backupFolder);

        // Find current latest backup version
        int currentLatestBackup = 0;
        List<int> allVersionNumbers = new List<int>();
        string[] backupFiles = Directory.GetFiles(backupFolder);

        foreach (string backupFile in backupFiles)
        {
            string backupFileName = Path.GetFileName(backupFile);
            if (backupFileName.StartsWith(filenameNoExtension))
            {
                string filenameEntryNoExtension = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(backupFileName)));
                string backupFileExtension = Path.GetExtension(backupFileName)
                        .Substring(1); // remove dot
                // StartsWith only prefilters, and this exact match rejects "mymodel2.vtube.json.3"
                // when the name is "mymodel". Three stripped extensions turn
                // "mymodel.vtube.json.7" into "mymodel", with "7" taken as the version.
                if (filenameNoExtension.Equals(filenameEntryNoExtension))
                {
                    // potential candidate!
                    int versionNr;
                    if (int.TryParse(backupFileExtension, out versionNr))
                    {
                        if (versionNr > currentLatestBackup)
                        {
                            currentLatestBackup = versionNr;
                        }
                        allVersionNumbers.Add(versionNr);
                    }
                }
            }
        }

        allVersionNumbers = allVersionNumbers.Distinct().ToList();
        allVersionNumbers.Sort(); // low to high
        allVersionNumbers.Reverse(); // high to low

        int deletedVersions = 0;
        // deletedVersions is the position in the high-to-low list and grows for every version,
        // whether or not it is deleted; positions 0 to 98 are kept. For example, with versions 1
        // to 120, versions 120 down to 22 stay, 21 down to 1 are deleted, and 121 is written next.
        foreach (int versionNr in allVersionNumbers)
        {
            if (deletedVersions >= (MAX_BACKUPS - 1))
            {
                string backupFilenameToDelete = filenameNoExtension + extension + "." + versionNr;
                IOHelper.DeleteIfExists(Path.Combine(backupFolder, backupFilenameToDelete));
            }
            deletedVersions++;

        }

        // Numbering continues from the highest version found, or from 0 when there are none, so
        // the first backup is 1 and pruned numbers are not reused.
        currentLatestBackup = currentLatestBackup + 1;
        string backupFilename = filenameNoExtension + extension + "." + currentLatestBackup;
        IOHelper.WriteTextFile(Path.Combine(backupFolder, backupFilename), vtsModelJSON);

    }
}
