// Stand-in for Unity (UnityEngine): PlayerPrefs, kept in memory and persisted as JSON to playerprefs.json under Application.persistentDataPath. Unity is not on these machines; see README.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps ints, floats and strings in three dictionaries loaded lazily from the JSON file, and
    /// each setter first drops the key from all three, so a key holds one type. When
    /// Application.persistentDataPath changes, the file at the new path is loaded and unsaved
    /// values are dropped. Save writes nothing until a Set or a removing DeleteKey has happened; it
    /// writes a temporary file and moves it over the old one, and it runs again at process exit.
    /// </summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
        }

        private static Store store;
        private static string storePath;
        private static bool dirty;

        private static Store Data
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (store == null || path != storePath)
                {
                    storePath = path;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                    AppDomain.CurrentDomain.ProcessExit -= SaveOnExit;
                    AppDomain.CurrentDomain.ProcessExit += SaveOnExit;
                }
                return store;
            }
        }

        private static void SaveOnExit(object sender, EventArgs e) => Save();

        public static bool HasKey(string key) => Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            dirty |= Data.Ints.Remove(key) | Data.Floats.Remove(key) | Data.Strings.Remove(key);
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.Floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Data.Floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.Strings[key] = value;
        }

        private static void Remove(string key)
        {
            Data.Ints.Remove(key);
            Data.Floats.Remove(key);
            Data.Strings.Remove(key);
            dirty = true;
        }

        public static void Save()
        {
            if (store == null || !dirty)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
            string tmp = storePath + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(store, Formatting.Indented));
            File.Move(tmp, storePath, true);
            dirty = false;
        }
    }
}
