/*
 * Receives a model sent as numbered packets over the local network and writes it to the model
 * folder once the user agrees. ReceivedModelMessage accepts packets from one session at a time,
 * stores each PacketID once through processModelDataMessage and runs checkDataComplete after every
 * packet. Meanwhile a repeating timer aborts the session if a whole timeout window passes with no
 * packets. Packet 0 supplies the metadata, including the expected packet total. After completion,
 * new sessions stay blocked until the yes/no answer reaches OnItemSelectionEventOver, which saves
 * or discards, resets and reopens reception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One transfer packet. The packet with PacketID 0 is the session's metadata, carrying the model
/// name, base folder, directory list and TotalPacketCount. Later packets carry a chunk of a file's
/// Base64 text in Data and that file's relative path in DataName.
/// </summary>
[Serializable]
public class ModelPayload
{
    public int PacketID;
    public string SessionUUID = string.Empty;
    public string ModelName = string.Empty;
    public bool Final;

    public string ModelBasePath = string.Empty;

    public int TotalFolders;
    public int TotalFiles;

    public long TotalFileSize;
    public long TotalFileSizeMegabyte;
    public int TotalPacketCount;

    public List<string> OrderedDirsToCreate = new List<string>();

    public List<string> OrderedRelativeFiles = new List<string>();
    public List<string> OrderedAbsoluteFiles = new List<string>();
    public List<long> OrderedAbsoluteFileSizes = new List<long>();

    public List<int> OrderedNumberOfPayloadsPerFile = new List<int>();

    public int Sequence;
    public int DataLength;

    public string DataName = string.Empty;
    public string Data = string.Empty;

    public ModelPayload()
    {
    }

    public ModelPayload(int packetID, int sequenceID, string uuid, string file, string payload)
    {
        PacketID = packetID;
        Sequence = sequenceID;
        SessionUUID = uuid;
        DataName = file;
        Data = payload;
        DataLength = payload.Length;
    }
}

public class ModelReceiver : MonoBehaviour
{
    private const string DEBUG_TAG = "[ModelTransfer]";
    /// <summary>
    /// Used as both the delay and the repeat period of the timeout check, so each check covers the
    /// packets of the last 1.75 seconds.
    /// </summary>
    private const float SESSION_TIMEOUT_SEC = 1.75f;

    private string localNetworkDataReceivedEventID = ItemSelectionWindow.EventID("ReceivedLocalNetworkData");

    /// <summary>
    /// False from the moment a transfer completes until the user answers the save prompt; while
    /// false every message is ignored.
    /// </summary>
    private bool newSessionAllowed = true;
    private bool sessionActive = false;
    private string currentSessionID = string.Empty;

    private int dataCounter = 0;

    private bool gotFirst = false;
    private bool gotLast = false;

    /// <summary>
    /// Every reset session lands here, whether it timed out, was saved or was discarded, so late or
    /// repeated packets of that session cannot start a new one.
    /// </summary>
    private List<string> bannedSessionIDs = new List<string>();

    private List<int> receivedIDs = new List<int>();
    private ModelPayload metaData;

    private List<ModelPayload> receivedPayloads = new List<ModelPayload>();

    public ItemSelectionWindow SelectionWindow;
    public VTubeStudioModelLoader ModelLoader;
    public TransformController ModelTransformController;
    public VTubeStudioModelSelection ModelSelectionBar;

    public GameObject ReceiveIndicator;

    private VTubeStudioModel vtsModel;

    public void ReceivedModelMessage(VTubeStudioNetworkMessage message)
    {
        var shouldAccept = message != null &&
                           message.ModelData != null &&
                           !string.IsNullOrEmpty(message.ModelData.SessionUUID) &&
                           !bannedSessionIDs.Contains(message.ModelData.SessionUUID);

        if (!newSessionAllowed)
        {
            return;
        }

        // While a session is active, valid packets carrying any other session ID are dropped
        // instead of starting a second transfer.
        if (sessionActive && shouldAccept && message.ModelData.SessionUUID.Equals(currentSessionID) == false)
        {
            return;
        }

        if (shouldAccept &&
            message.Type == VTubeStudioNetworkMessage.MessageType.Command &&
            message.Command == VTubeStudioNetworkMessage.VTSNetworkCommand.ModelData)
        {
            // Init new session
            if (sessionActive == false)
            {
                Debug.Log(string.Format("{0} Started receiving from PC/Mac. Session ID: {1}",
                    DEBUG_TAG, message.ModelData.SessionUUID));

                currentSessionID = message.ModelData.SessionUUID;
                dataCounter = 0;
                sessionActive = true;
                

                ReceiveIndicator.SetActive(true);

                // The first check runs 1.75 s after the session starts and then every 1.75 s until
                // the transfer completes or times out.
                InvokeRepeating(nameof(abortSessionIfNoDataReceivedWithinTimeframe), SESSION_TIMEOUT_SEC, SESSION_TIMEOUT_SEC);
            }

            processModelDataMessage(message.ModelData);
            checkDataComplete();

            dataCounter++;
        }
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    /// <summary>
    /// Aborts only when the whole last window had no packets. Example: packets at 0.3 s and 1.2 s
    /// leave dataCounter at 2 for the 1.75 s check, which resets it to 0. If nothing arrives before
    /// the 3.5 s check, the session is reset and banned and the timer is cancelled.
    /// </summary>
    private void abortSessionIfNoDataReceivedWithinTimeframe()
    {
        if (dataCounter <= 0)
        {
            Debug.LogError(string.Format("{0} Failed to receive model from PC/Mac: Timeout after receiving {1} data packets.", DEBUG_TAG, receivedIDs.Count) + " Aborting session " + currentSessionID + ".");

            resetSessionData();

            CancelInvoke(nameof(abortSessionIfNoDataReceivedWithinTimeframe));
        }

        dataCounter = 0;
    }

    private void resetSessionData()
    {
        bannedSessionIDs.Add(currentSessionID);

        currentSessionID = string.Empty;
        sessionActive = false;
        gotFirst = false;
        gotLast = false;
        receivedPayloads.Clear();
        receivedIDs.Clear();

        dataCounter = 0;

        ReceiveIndicator.SetActive(false);
    }

    private void checkDataComplete()
    {
        var allDone = false;

        // Completion needs packet 0, a packet flagged Final and as many distinct packets as
        // TotalPacketCount. Example: with TotalPacketCount 12, the packet that raises the stored
        // count to 12 finishes the session, provided packet 0 and the Final packet are among them.
        if (gotFirst && gotLast && metaData != null && (metaData.TotalPacketCount == receivedPayloads.Count))
        {
            allDone = true;
        }

        if (allDone)
        {
            Debug.Log(string.Format("{0} Done receiving model \"{1}\" from PC/Mac. Got {2} data packets ",
                DEBUG_TAG, metaData.ModelName, receivedIDs.Count) +
                      string.Format("({0} MB). Session {1} finished successfully.", metaData.TotalFileSizeMegabyte, currentSessionID));

            blockNewSessions();

            CancelInvoke(nameof(abortSessionIfNoDataReceivedWithinTimeframe));

            if (vtsModel != null)
            {
                var currModelDir = new DirectoryInfo(Path.GetDirectoryName(vtsModel.ModelJSON.FilePath));
                var currModelFolderName = currModelDir.Name;
                var newModelFolderName = metaData.ModelBasePath;

                // True when the incoming model targets the folder of the loaded model; only then
                // is that model unloaded, because saving deletes and rewrites that folder.
                var differenceToLoadedModel = newModelFolderName.Equals(currModelFolderName);

                Debug.Log("[ModelTransfer] Current model folder: \"" + currModelFolderName + "\". Target model folder: \"" + newModelFolderName +
                          "\". Will" + (differenceToLoadedModel ? " " : " not ") + "unload currently loaded model.");

                if (differenceToLoadedModel)
                {
                    ModelLoader.UnoadModelFast();
                }
            }

            if (ModelSelectionBar.IsModelSelectionBarVisible())
            {
                ModelSelectionBar.HideModelBarImmediately();
            }

            Debug.Log("[ModelTransfer] Now asking user if received model should be saved.");

            var msg = string.Format(L.GetString("loc_received_model_files_save"), metaData.ModelName, metaData.TotalFileSizeMegabyte);

            SelectionWindow.ShowForResult(localNetworkDataReceivedEventID, msg, null,
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO, true);
        }
    }

    private void allowNewSession()
    {
        ReceiveIndicator.SetActive(false);
        newSessionAllowed = true;
    }

    private void blockNewSessions()
    {
        ReceiveIndicator.SetActive(true);
        newSessionAllowed = false;
    }

    private void processModelDataMessage(ModelPayload modelData)
    {
        var isFirst = modelData.PacketID == 0;
        var isLast = modelData.Final;

        gotFirst = gotFirst || isFirst;
        gotLast = gotLast || isLast;

        if (isFirst)
        {
            metaData = modelData;
        }

        // A repeated PacketID keeps its first copy, although a repeated packet 0 still replaces
        // metaData above.
        if (receivedIDs.Contains(modelData.PacketID) == false)
        {
            receivedIDs.Add(modelData.PacketID);
            receivedPayloads.Add(modelData);
        }
    }

    private void saveModel()
    {
        // Sorting by PacketID places each file's chunks next to each other in order, which the
        // writing loop relies on to detect where one file ends.
        receivedPayloads.Sort(delegate (ModelPayload x, ModelPayload y) {
            return x.PacketID.CompareTo(y.PacketID);
        });

        var modelFolderPath = IOHelper.GetModelFolderPath();
        var modelOverwriteFolderPath = Path.Combine(modelFolderPath, metaData.ModelBasePath);

        // The old folder is deleted only when it exists, the base path is not blank and it
        // resolves strictly inside the model folder, so a blank base path never wipes the model
        // folder itself.
        if (IOHelper.CheckIfDirExists(modelOverwriteFolderPath) && !string.IsNullOrWhiteSpace(metaData.ModelBasePath) &&
            isInsideFolder(modelFolderPath, modelOverwriteFolderPath))
        {
            Debug.Log("[ModelTransfer] Deleting old model directory.");

            Directory.Delete(modelOverwriteFolderPath, true);
        }

        Debug.Log(string.Format("{0} Creating {1} folders for model.", DEBUG_TAG, metaData.OrderedDirsToCreate.Count));

        foreach (var createDir in metaData.OrderedDirsToCreate)
        {
            // Backslashes become forward slashes so backslash-separated relative paths combine
            // correctly where backslash is not a separator.
            var folderPath = new DirectoryInfo(Path.Combine(modelFolderPath, createDir.Replace("\\", "/"))).FullName;

            if (!isInsideFolder(modelFolderPath, folderPath))
            {
                Debug.LogError(string.Format("{0} Skipping folder \"{1}\" outside of model folder.", DEBUG_TAG, createDir));
                continue;
            }

            Directory.CreateDirectory(folderPath);
        }

        var currFile = string.Empty;
        var currFileContent = new StringBuilder();
        foreach (var payload in receivedPayloads)
        {
            // First and last are empty dummy messages
            if (payload.PacketID == 0)
            {
                continue;
            }

            var filePath = new DirectoryInfo(Path.Combine(modelFolderPath, payload.DataName.Replace("\\", "/"))).FullName;

            if (!isInsideFolder(modelFolderPath, filePath))
            {
                Debug.LogError(string.Format("{0} Skipping file \"{1}\" outside of model folder.", DEBUG_TAG, payload.DataName));
                continue;
            }

            // A file is written when the next payload names a different path. Example: packets 1
            // and 2 carry b.png and packet 3 carries c.json. Packet 1 sets currFile, packet 2
            // appends, and packet 3 writes b.png from the decoded text of 1 and 2, then starts
            // c.json, which the write after the loop saves. Only the joined chunks are decoded, so
            // a single chunk need not be valid Base64.
            if (currFile.Equals(filePath) == false && !StringHelper.IsNullOrEmpty(currFile))
            {
                Debug.Log("[ModelTransfer] Creating file \"" + currFile + "\".");

                IOHelper.WriteFile(currFile, currFileContent.Length == 0 ? new byte[] {} : Convert.FromBase64String(currFileContent.ToString()));

                currFile = filePath;

                currFileContent.Clear();
            }
            else if (StringHelper.IsNullOrEmpty(currFile))
            {
                currFile = filePath;
            }

            currFileContent.Append(payload.Data);
        }

        if (!StringHelper.IsNullOrEmpty(currFile))
        {
            Debug.Log("[ModelTransfer] Creating file \"" + currFile + "\".");
            IOHelper.WriteFile(currFile, currFileContent.Length == 0 ? new byte[] {} : Convert.FromBase64String(currFileContent.ToString()));
        }

        Debug.Log("[ModelTransfer] Finished saving all model files for model \"" + metaData.ModelName + "\". Done processing model, it can now be loaded.");
    }

    /// <summary>
    /// Resolves both paths and requires the path to start with the base plus one separator and to
    /// be longer than that. Example with base /m: /m/x passes, while /m and /mx/y fail, and
    /// /m/../etc resolves to /etc and fails. The comparison is ordinal, so case matters.
    /// </summary>
    private static bool isInsideFolder(string baseFolder, string path)
    {
        var baseFull = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.Length > baseFull.Length && fullPath.StartsWith(baseFull, StringComparison.Ordinal);
    }

    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (localNetworkDataReceivedEventID.Equals(eventID))
        {
            if (success)
            {
                saveModel();
            }
            else
            {
                Debug.Log("[ModelTransfer] Discarding received model files for model \"" + metaData.ModelName + "\".");
            }

            // Runs after either answer, so the finished session ID is banned and reception reopens
            // both ways.
            resetSessionData();
            allowNewSession();
        }
    }
}
