using System.Collections.Generic;

/// <summary>
/// Stored as JSON through JsonUtility, so only public fields are saved.
/// </summary>
[System.Serializable]
public class ModelHistoryData
{
    /// <summary>Timestamp of the last detected change.</summary>
    public long LastChange;
    
    /// <summary>Previously used models, sorted newest to oldest.</summary>
    public List<ModelHistoryEntry> HistoryMainModels = new List<ModelHistoryEntry>();
    
    /// <summary>Previously used item models, sorted newest to oldest.</summary>
    public List<ModelHistoryEntry> HistoryItemModels = new List<ModelHistoryEntry>();
}

/// <summary>
/// Paths are stored with forward slashes, and duplicates are matched on ModelFilePath ignoring
/// case.
/// </summary>
[System.Serializable]
public class ModelHistoryEntry
{
    /// <summary>Timestamp of the time it was last loaded.</summary>
    public long LastLoaded;
    
    /// <summary>Whether this is an item model.</summary>
    public bool IsItem;
    
    /// <summary>File name without extensions (/File.vtube.json -> File).</summary>
    public string ModelFileName = string.Empty;
    
    /// <summary>File name with full extensions (/File.vtube.json -> File.vtube.json).</summary>
    public string ModelFileNameWithExtention = string.Empty;
    
    /// <summary>Full path of the model (/Models/MyCat/File.vtube.json).</summary>
    public string ModelFilePath = string.Empty;
    
    /// <summary>Base path of the model (/Models/MyCat).</summary>
    public string ModelBasePath = string.Empty;
}
