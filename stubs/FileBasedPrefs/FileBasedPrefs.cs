// Stand-in for the FileBasedPrefs package: a small working replacement. Key/values of five types are
// kept in one JSON file in the data folder's config folder (Config/vts_config.json; on smartphones
// under the persistent data path) and written on ManualySave. A new data folder or a new start (the engine
// stand-in's reset) reads the file again.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

public static partial class FileBasedPrefs
{
    private const string CONFIG_FOLDER_NAME = "Config";
    private const string SAVE_FILE_NAME = "vts_config.json";

    private class SaveData
    {
        public Dictionary<string, string> StringData = new Dictionary<string, string>();
        public Dictionary<string, int> IntData = new Dictionary<string, int>();
        public Dictionary<string, float> FloatData = new Dictionary<string, float>();
        public Dictionary<string, bool> BoolData = new Dictionary<string, bool>();
        public Dictionary<string, double> DoubleData = new Dictionary<string, double>();
    }

    private static readonly object sync = new object();
    private static SaveData data;
    private static string loadedPath;

    static FileBasedPrefs() => UnityEngine.EngineHost.Resetting += () => { lock (sync) { data = null; } };

    public static string GetSaveFilePath()
    {
        string dataFolder = PlatformHelper.IsSmartphone ? UnityEngine.Application.persistentDataPath : UnityEngine.Application.streamingAssetsPath;
        return Path.Combine(dataFolder, CONFIG_FOLDER_NAME, SAVE_FILE_NAME);
    }

    private static SaveData current()
    {
        string path = GetSaveFilePath();
        if (data == null || loadedPath != path)
        {
            loadedPath = path;
            data = null;
            if (File.Exists(path))
            {
                try
                {
                    data = JsonConvert.DeserializeObject<SaveData>(File.ReadAllText(path));
                }
                catch (Exception e) when (e is JsonException || e is IOException)
                {
                    UnityEngine.Debug.LogError("[FileBasedPrefs] Could not read " + path + ": " + e.Message);
                }
            }
            data ??= new SaveData();
        }
        return data;
    }

    public static void ManualySave()
    {
        lock (sync)
        {
            string path = GetSaveFilePath();
            SaveData toSave = current();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(toSave, Formatting.Indented));
        }
    }

    public static void DeleteAll()
    {
        lock (sync)
        {
            current();
            data = new SaveData();
            ManualySave();
        }
    }

    public static bool HasKey(string key)
    {
        lock (sync)
        {
            SaveData d = current();
            return d.StringData.ContainsKey(key) || d.IntData.ContainsKey(key) || d.FloatData.ContainsKey(key)
                || d.BoolData.ContainsKey(key) || d.DoubleData.ContainsKey(key);
        }
    }

    private static T get<T>(Func<SaveData, Dictionary<string, T>> select, string key, T defaultValue)
    {
        lock (sync)
        {
            return select(current()).TryGetValue(key, out T value) ? value : defaultValue;
        }
    }

    private static void set<T>(Func<SaveData, Dictionary<string, T>> select, string key, T value)
    {
        lock (sync)
        {
            select(current())[key] = value;
        }
    }

    public static string GetString(string key, string defaultValue = "") => get(d => d.StringData, key, defaultValue);
    public static void SetString(string key, string value) => set(d => d.StringData, key, value);
    public static int GetInt(string key, int defaultValue = 0) => get(d => d.IntData, key, defaultValue);
    public static void SetInt(string key, int value) => set(d => d.IntData, key, value);
    public static float GetFloat(string key, float defaultValue = 0f) => get(d => d.FloatData, key, defaultValue);
    public static void SetFloat(string key, float value) => set(d => d.FloatData, key, value);
    public static bool GetBool(string key, bool defaultValue = false) => get(d => d.BoolData, key, defaultValue);
    public static void SetBool(string key, bool value) => set(d => d.BoolData, key, value);
    public static double GetDouble(string key, double defaultValue = 0d) => get(d => d.DoubleData, key, defaultValue);
    public static void SetDouble(string key, double value) => set(d => d.DoubleData, key, value);
}
