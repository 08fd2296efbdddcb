using System;
using UnityEngine;

/// <summary>
/// Client wants to load a model from a URL. Can be remote or local.
/// </summary>
[Serializable]
public class LoadModelFromURLRequest : IAPIMessage
{
    /// <summary>
    /// modelURL can point to a remote file or a local one.
    /// </summary>
    [NonSerialized]
    public const string NAME = "LoadModelFromURLRequest";

    /// <summary>
    /// URL to the model file. Can be remote or local.
    /// </summary>
    public string modelURL;
    /// <summary>
    /// If true, will check if the model is cached and use that version instead of downloading it again.
    /// </summary>
    public bool useCachedIfAvailable;
    /// <summary>
    /// If set, will unload the model after this many seconds. If -1, will not unload the model.
    /// </summary>
    public int unloadAfterSeconds = -1;
}

/// <summary>
/// Server answers if the request was successful.
/// </summary>
[Serializable]
public class LoadModelFromURLResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "LoadModelFromURLResponse";

    /// <summary>
    /// True if request was successful, false otherwise. Not sure it can fail.
    /// </summary>
    public bool requestStarted;
    /// <summary>
    /// True if the model was loaded from cache, false otherwise.
    /// </summary>
    public bool loadedFromCache;
}
