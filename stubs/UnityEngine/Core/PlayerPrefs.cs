// Stand-in for the engine's PlayerPrefs (UnityEngine): key/values kept in PlayerPrefs.json in the data folder
// EngineHost.Init was given; loaded on first use, written by Save (and at quit).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public partial class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error)
        {
        }
    }

    public partial class PlayerPrefs
    {
        static readonly object sync = new object();
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(EngineHost.DataFolder ?? Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Unload()
        {
            lock (sync)
            {
                values = null;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
                            foreach (var pair in stored ?? new Dictionary<string, object>())
                            {
                                values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
                        }
                    }
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            lock (sync)
            {
                Values[key] = value;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static int GetInt(string key) => Get(key, 0);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                Values.Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (sync)
            {
                Values.Clear();
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                if (values == null || EngineHost.DataFolder == null)
                {
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }
}
