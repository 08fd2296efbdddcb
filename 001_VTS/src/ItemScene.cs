/*
 * Serializable record of a saved item scene: its name, group, model, ID, save metadata and the
 * ItemMetadata of each item in it. UpdateMetadata is meant to be called before writing, to stamp
 * the save info. The constants give the file names and extension used for these scene files.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemScene
{
    [NonSerialized]
    public const string LAST_ITEM_SCENE_FILENAME = "items_in_scene.json";
    [NonSerialized]
    public const string LAST_ITEM_PINNED_PER_MODEL_FILENAME = "items_pinned_to_model.json";
    [NonSerialized]
    public const string ITEM_SCENE_EXTENSION = ".itemscene.json";

    [SerializeField]
    public String SceneName;

    [SerializeField]
    public String SceneGroupName;

    [SerializeField]
    public String SceneModel;

    [SerializeField]
    public String SceneID;

    /// <summary>
    /// Initialized here, so UpdateMetadata can fill it on a newly created scene without a null
    /// check.
    /// </summary>
    [SerializeField]
    public ModelSaveMetadata FileMetadata = new ModelSaveMetadata();

    /// <summary>
    /// Stamps the app version, the platform (Steam on desktop, otherwise Smartphone) and a Unix
    /// millisecond timestamp. It also writes UTC and local dates as long date plus long time in the
    /// current culture, and increments the save count.
    /// </summary>
    public void UpdateMetadata()
    {
        var dt = TimeHelper.CurrentUTC();
        var localT = dt.ToLocalTime();

        FileMetadata.LastSavedVTubeStudioVersion = Application.version;
        FileMetadata.LastSavedPlatform = PlatformHelper.IsDesktop ? "Steam" : "Smartphone";
        FileMetadata.LastSavedDateUnixMillisecondTimestamp = TimeHelper.UnixTimestampMilliseconds().ToString();
        FileMetadata.LastSavedDateUTC = dt.ToLongDateString() + ", " + dt.ToLongTimeString();
        FileMetadata.LastSavedDateLocalTime = localT.ToLongDateString() + ", " + localT.ToLongTimeString();
        FileMetadata.IncrementSaveCount();
    }

    [SerializeField]
    public List<ItemMetadata> Items = new List<ItemMetadata>();
}
