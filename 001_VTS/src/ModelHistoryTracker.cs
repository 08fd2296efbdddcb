/*
 * Keeps a saved list of recently loaded main models and item models, newest first, with at most
 * ten entries each. Awake builds the file path in the config folder and loads the file; duplicate
 * paths are dropped, and a file that cannot be parsed is deleted. Each load reported through
 * ModelLoadedTrackNow is filtered first. It is then moved to the front of its list under a
 * forward-slash path and the list is trimmed to the limit. The result is written back as JSON
 * after a delay that restarts on every load, so several loads in a row cause a single write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ModelHistoryTracker : SingletonMonoBehaviour<ModelHistoryTracker>
{
    private const string LOG_TAG = "[ModelHistory]";
    
    /// <summary>The maximal number of models saved in history.</summary>
    private const int MAX_MODEL_HISTORY = 10;

    /// <summary>Where the model history should be saved under.</summary>
    public const string HISTORY_FILENAME = "model_history.json";
    
    /// <summary>The VTS config folder, containing the history file.</summary>
    private string historyFilePath;
    
    
    /// <summary>
    /// Serialized so the lists show in the Unity inspector. loadHistory and clearHistoryFile
    /// replace the whole object, so a reference to it held elsewhere goes stale after those calls.
    /// </summary>
    [SerializeField] private ModelHistoryData historyData = new ModelHistoryData();
    
    private void Awake()
    {
        Debug.Log(LOG_TAG + " Initializing model history tracker.");
        
        InitializeSingleton(this);
        
        // The path must be set before loadHistory, which reads it; every later save writes to the
        // same file.
        historyFilePath = Path.Combine(IOHelper.GetConfigFolderPath(), HISTORY_FILENAME);
        
        loadHistory();
        
        int loadedHistoryCount = historyData.HistoryMainModels.Count + historyData.HistoryItemModels.Count;
        Debug.Log($"{LOG_TAG} Initialized model history tracker. Loaded history for {loadedHistoryCount} model{loadedHistoryCount.Plural()}.");
    }

    /// <summary>Tracks a model being successfully loaded to the model history. This is being saved.</summary>
    public static void ModelLoadedTrackNow(VTubeStudioModel vtsModel, bool isItem)
    {
        //just in case something went super wrong
        if (Instance() == null) { return; }
        
        Instance().trackModelNow(vtsModel, isItem);
    }
    
    private void trackModelNow(VTubeStudioModel vtsModel, bool isItem)
    {
        // Nothing is recorded without a file path, because the path is what identifies an entry.
        if (vtsModel == null || vtsModel.ModelJSON == null || vtsModel.ModelJSON.FilePath == null)
        {
            return;
        }
        
        // Items whose ItemInfo reports IsAnyVNet are left out of the history.
        if (vtsModel.ModelJSON.ItemSettings != null 
            && vtsModel.ModelJSON.ItemSettings.ItemInfo != null 
            && vtsModel.ModelJSON.ItemSettings.ItemInfo.IsAnyVNet())
        {
            return;
        }

        
        
        string modelFullPath = vtsModel.ModelJSON.FilePath;
        // Path.GetDirectoryName returns null for a root path. Together with the check below, only
        // files in a folder whose path contains the model or item folder name (case-insensitive)
        // are tracked, so a file lying directly at a root is skipped.
        string basePath = Path.GetDirectoryName(vtsModel.ModelJSON.FilePath);
        

        //error checking
        if (basePath == null 
            || basePath.Length <= 1
            || (!basePath.Contains(IOHelper.ModelFolderName, StringComparison.InvariantCultureIgnoreCase) 
                && !basePath.Contains(IOHelper.ItemFolderName, StringComparison.InvariantCultureIgnoreCase)))
        {
            return;
        }
        
        string modelBasePath = basePath;
        
        
        // The in-memory entry is updated at once, while the write to disk waits for
        // saveHistoryDelayed.
        addOrUpdateModel(modelFullPath, modelBasePath, isItem);
        
        saveHistoryDelayed();
    }
    
    
    /// <summary>
    /// Replaces historyData with the file's content. A missing file leaves both lists empty. A read
    /// or parse exception, a null result or a missing list deletes the file and starts from fresh
    /// data.
    /// </summary>
    private void loadHistory()
    {
        //clean deserialization start
        historyData.HistoryMainModels.Clear();
        historyData.HistoryItemModels.Clear();
        
        //no history yet
        if (!File.Exists(historyFilePath))
        {
            return;
        }
        
        try
        {
            string historyFileContent = IOHelper.ReadTextFile(historyFilePath);

            ModelHistoryData parsedData = historyFileContent == null 
                ? null 
                : JsonUtility.FromJson<ModelHistoryData>(historyFileContent);
            
            if (parsedData == null 
                || parsedData.HistoryMainModels == null 
                || parsedData.HistoryItemModels == null)
            {
                clearHistoryFile();
                return;
            }

            historyData = parsedData;
            // Duplicates are removed before the limit is applied, so a repeated path does not use
            // up two of the ten slots.
            removeDuplicatesFromInitiallyLoadedLists();
            enforceHistoryLimit();
        }
        catch
        {
            clearHistoryFile();
        }
    }
    
    /// <summary>
    /// The delete is best-effort and a failure is ignored, but historyData is reset either way.
    /// </summary>
    private void clearHistoryFile()
    {
        try
        {
            if (File.Exists(historyFilePath))
            {
                File.Delete(historyFilePath);
            }
        }
        catch { }

        historyData = new ModelHistoryData(); 
    }
    
    
    
    
    /// <summary>
    /// Each call cancels any pending save and schedules a new one 9.43 seconds later, so a burst of
    /// loads ends in one write after the last load.
    /// </summary>
    private void saveHistoryDelayed()
    {
        CancelInvoke(nameof(saveHistory));
        
        //pseudo randomized delay to avoid overlaps
        Invoke(nameof(saveHistory), 9.43f);
    }
    
    private void saveHistory()
    {
        try
        {

            // LastChange is stamped when the file is written, not when the model was loaded.
            historyData.LastChange = TimeHelper.UnixTimestamp();

            string json = JsonUtility.ToJson(historyData, prettyPrint: true);
            // Overwrites the whole file. Any exception is caught and logged, so the scheduled call
            // does not throw.
            File.WriteAllText(historyFilePath, json);
            
            if (Application.isEditor)
            {
                Debug.Log($"{LOG_TAG} [EditorOnly] Saved model history.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"{LOG_TAG} Failed to save model history: {ex}");
        }
    }
    
    
    private void addOrUpdateModel(string modelFilePath, string modelBasePath, bool isItem)
    {
        long time = TimeHelper.UnixTimestamp();
        
        var list = isItem ? historyData.HistoryItemModels : historyData.HistoryMainModels;

        // Entries are matched by forward-slash path compared case-insensitively. Loading
        // Models\Cat\File.vtube.json after models/cat/File.vtube.json therefore replaces the old
        // entry instead of adding a second one.
        string modelFilePathNormalized = normalizePath(modelFilePath);
        
        
        //remove if already there
        list.RemoveAll(p => string.Equals(p.ModelFilePath, modelFilePathNormalized, StringComparison.InvariantCultureIgnoreCase));

        string modelFileName = Path.GetFileName(modelFilePath);
        // Removing the extension twice turns File.vtube.json into File.vtube and then into File.
        string modelFileNameWithoutExtensions = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(modelFileName));
        
        //add into desired list
        list.Add(new ModelHistoryEntry {
            ModelFileName = modelFileNameWithoutExtensions,
            ModelFileNameWithExtention = modelFileName,
            ModelFilePath = normalizePath(modelFilePath),
            ModelBasePath = normalizePath(modelBasePath),
            
            LastLoaded = time,
            IsItem = isItem
        });
        
        // The new entry carries the current timestamp, so the sort in the limit check puts it
        // first; a list that reaches eleven entries loses its oldest one.
        enforceHistoryLimit();
    }

    private void enforceHistoryLimit()
    {
        enforceLimitForList(historyData.HistoryMainModels, MAX_MODEL_HISTORY);
        enforceLimitForList(historyData.HistoryItemModels, MAX_MODEL_HISTORY);
    }

    private void enforceLimitForList(List<ModelHistoryEntry> list, int limit)
    {
        // A limit below one is raised to one, so a non-empty list always keeps its newest entry.
        if (limit <= 1) { limit = 1; }
        if (list == null) { return; }
        
        // Sorting runs even when the list is under the limit, which keeps the newest-to-oldest
        // order for data loaded from the file.
        sortListNewestFirst(list);

        if (list.Count <= limit) { return; }

        List<ModelHistoryEntry> limitedList = list.Take(limit).ToList();
        list.Clear();
        list.AddRange(limitedList);
    }
    
    private void sortListNewestFirst(List<ModelHistoryEntry> list)
    {
        if (list == null) { return; }
        
        list.Sort((a, b) => b.LastLoaded.CompareTo(a.LastLoaded));
    }
    
    
    /// <summary>Converts all paths to use linux path characters instead of windows, so that it's consistent</summary>
    public static string normalizePath(string path)
    {
        // Null and empty paths come back unchanged; otherwise every backslash becomes a forward
        // slash, so Models\Cat becomes Models/Cat.
        if (string.IsNullOrEmpty(path)) { return path; }
        return path.Replace('\\', '/');
    }


    private void removeDuplicatesFromInitiallyLoadedLists()
    {
        historyData.HistoryMainModels = removeDuplicatesFromList(historyData.HistoryMainModels);
        historyData.HistoryItemModels = removeDuplicatesFromList(historyData.HistoryItemModels);
    }

    
    private List<ModelHistoryEntry> removeDuplicatesFromList(List<ModelHistoryEntry> list)
    {
        if (list == null || list.Count <= 1) { return list; }

        // Groups entries by path, ignoring case, and keeps the newest entry of each group. For
        // example, Cat/File.vtube.json loaded at 100 and cat/file.vtube.json loaded at 200 leave
        // only the 200 entry. The survivors are then ordered newest first.
        return list.GroupBy(e => e.ModelFilePath, StringComparer.InvariantCultureIgnoreCase)
            .Select(g => g.OrderByDescending(e => e.LastLoaded).First())
            .OrderByDescending(e => e.LastLoaded)
            .ToList();
    }

    
    public ModelHistoryData GetModelHistory()
    {
        // Returns the live object, not a copy, so any change a caller makes goes into the next
        // save.
        return historyData;
    }

}
