using UnityEngine;
using System;
using EditorCools;
using Newtonsoft.Json;

/// <summary>
/// Contains a list (SerializableDictionary) of custom image data "whitelist entries"
/// </summary>
[Serializable]
public class CustomDataItemWhitelist
{
    /// <summary>
    /// The keys are plugin IDs made by CustomDataItemWhitelistManager.getPluginID. They are hashes,
    /// not readable names.
    /// </summary>
    [SerializeField]                                                                               
    public SerializableDictionary<string, CustomDataItemWhitelistEntry> WhitelistPerPlugin = new SerializableDictionary<string, CustomDataItemWhitelistEntry>();
}

/// <summary>
/// Info about a single plugin's whitelisting permissions.
/// </summary>
[Serializable]
public class CustomDataItemWhitelistEntry
{
    /// <summary>
    /// The readable plugin name and developer are kept next to the hashed key, because the key
    /// alone cannot be read back.
    /// </summary>
    public string PluginName = String.Empty;
    public string PluginDeveloper = String.Empty;
    /// <summary>
    /// This is keyed by image hash. HashInfo.Hash repeats the key, and Name is the file name the
    /// image arrived with.
    /// </summary>
    public SerializableDictionary<string, HashInfo> HashList = new SerializableDictionary<string, HashInfo>();

    [Serializable]
    public class HashInfo
    {
        public string Name;
        public string Hash;

        public HashInfo(string _Name, string _Hash)
        {
            Name = _Name;
            Hash = _Hash;
        }
    }
}
