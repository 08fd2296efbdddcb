using System;
using UnityEngine;

/// <summary>
/// One known sound file with its metadata, loaded clip and usage counters.
/// </summary>
[System.Serializable]
public class SoundDatabaseEntry
{
    public string FullFilePath;        // full path including folder and extension
    public string FileNameWithExtension;  // just the file name with extension
    public string FileNameWithoutExtension; // just the file name with no extension
    public string FileExtension;       // extension only
    public byte[] SoundID;         // file identifier
    public float LengthSeconds;        // length of audio in seconds
    public long SizeBytes;             // file size in bytes
    public float SizeMegabytes;        // file size in megabytes (for convenience)

    // audio
    public AudioClip Clip; // the loaded clip (null if not yet loaded)
    /// <summary>
    /// A clip may be present while false, meaning it must be loaded fully before use.
    /// </summary>
    public bool FullyLoaded; // track if it's only partially loaded to know to load it fully anyway if it's needed

    public long LoadedTimestamp; // UTC ticks
    public long LastAccessedTimestamp; // UTC ticks

    // analytics or overview
    public bool WasFromCache;
    public bool WasFromVNet;
    public int TotalAccessCount;
    public bool IsBuiltInSound;

    // just for code quality / clarity
    public string GetID()
    {
        return this.FullFilePath;
    }
}
