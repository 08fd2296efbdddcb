/*
 * Holds per-item pinning settings that are saved as one JSON file, along with metadata about the
 * last save. Each ItemDefault is matched to an item by file name and stores the within-model pin
 * settings last confirmed for that item, plus when it was last configured and loaded.
 * UpdateDefault copies those settings from a scene item's info. UpdateMetadata stamps the save
 * details before the whole object is serialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class ItemDefaults : JSONSerializable<ItemDefaults>
{
    public const string FILE_NAME = "item_defaults.json";

    [SerializeField]
    public ModelSaveMetadata FileMetadata = new ModelSaveMetadata();
    [SerializeField]
    public List<ItemDefault> ItemDefaultsList = new();

    /// <summary>
    /// Both the UTC and local date texts come from one clock reading, so they describe the same
    /// instant. The millisecond timestamp is read separately. This is called before every write, so
    /// the save count goes up by one per save.
    /// </summary>
    public void UpdateMetadata()
    {
        var currentTimeUTC = TimeHelper.CurrentUTC();
        var currentTimeLocal = currentTimeUTC.ToLocalTime();
        FileMetadata.LastSavedVTubeStudioVersion = Application.version;
        FileMetadata.LastSavedPlatform = PlatformHelper.IsDesktop ? "Steam" : "Smartphone";
        FileMetadata.LastSavedDateUnixMillisecondTimestamp = TimeHelper.UnixTimestampMilliseconds().ToString();
        FileMetadata.LastSavedDateUTC = currentTimeUTC.ToLongDateString() + ", " + currentTimeUTC.ToLongTimeString();
        FileMetadata.LastSavedDateLocalTime = currentTimeLocal.ToLongDateString() + ", " + currentTimeLocal.ToLongTimeString();
        FileMetadata.IncrementSaveCount();
    }

    [Serializable]
    public class ItemDefault
    {
        /// <summary>
        /// -1 means never set. After UpdateDefault runs, both hold Unix milliseconds, and the
        /// controller sorts on LastConfigured to decide which entries to keep.
        /// </summary>
        public long LastConfigured = -1;
        public long LastLoaded = -1;
        public string ItemFileName = string.Empty;
        public bool Default_WithinModelPin_On;
        /// <summary>
        /// These initial values match the fallbacks the controller applies when an item has no
        /// stored entry.
        /// </summary>
        public string Default_WithinModelPin_ArtMeshID = "<<<LAYER_SPECIAL_TOP>>>";
        public bool Default_WithinModelPin_BackOn;
        public string Default_WithinModelPin_ArtMeshIDBackLayers = "<<<LAYER_SPECIAL_BOTTOM>>>";
        public bool Default_WithinModelPin_DoNotPinToLayersAboveItem = true;
        public bool Default_WithinModelPin_SpecificPinLayer_On;
        public string Default_WithinModelPin_SpecificPinLayer = string.Empty;
        public string Default_WithinModelPin_SplitLive2DItemAt = string.Empty;
        public void UpdateDefault(SceneItem sceneItem)
        {
            // A missing item or item info leaves the whole entry unchanged, timestamps included.
            if (sceneItem == null || sceneItem.ItemInfo == null)
            {
                return;
            }
            var itemInfo = sceneItem.ItemInfo;
            // Finishing a configuration also counts as a load, so both timestamps are refreshed to
            // the current time.
            LastConfigured = TimeHelper.UnixTimestampMilliseconds();
            LastLoaded = TimeHelper.UnixTimestampMilliseconds();

            Default_WithinModelPin_On = itemInfo.WithinModelPin_On;
            Default_WithinModelPin_BackOn = itemInfo.WithinModelPin_BackOn;
            Default_WithinModelPin_ArtMeshID = itemInfo.WithinModelPin_ArtMeshID;
            Default_WithinModelPin_ArtMeshIDBackLayers = itemInfo.WithinModelPin_ArtMeshIDBackLayers;
            Default_WithinModelPin_DoNotPinToLayersAboveItem = itemInfo.WithinModelPin_DoNotPinToLayersAboveItem;
            Default_WithinModelPin_SpecificPinLayer_On = itemInfo.WithinModelPin_SpecificPinLayer_On;
            Default_WithinModelPin_SpecificPinLayer = itemInfo.WithinModelPin_SpecificPinLayer;
            Default_WithinModelPin_SplitLive2DItemAt = itemInfo.WithinModelPin_SplitLive2DItemAt;
        }
    }
}
