// Stand-in for UnityEngine.PlayerPrefs (Unity is not available here): typed key/values kept in PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Loaded lazily from the file; Set* change memory, Save writes the file (as Unity buffers until Save or quit).
    /// </summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static readonly object Gate = new object();
        private static Store store;

        public static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Store Values
        {
            get
            {
                if (store == null)
                {
                    store = Load();
                }
                return store;
            }
        }

        public static bool HasKey(string key)
        {
            lock (Gate)
            {
                return Values.ints.ContainsKey(key) || Values.floats.ContainsKey(key) || Values.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (Gate)
            {
                Values.ints.Remove(key);
                Values.floats.Remove(key);
                Values.strings.Remove(key);
            }
        }

        public static void SetInt(string key, int value) { lock (Gate) { DeleteKey(key); Values.ints[key] = value; } }
        public static void SetFloat(string key, float value) { lock (Gate) { DeleteKey(key); Values.floats[key] = value; } }
        public static void SetString(string key, string value) { lock (Gate) { DeleteKey(key); Values.strings[key] = value ?? ""; } }

        public static int GetInt(string key, int defaultValue = 0) { return Get(Values.ints, key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(Values.floats, key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(Values.strings, key, defaultValue); }

        private static T Get<T>(Dictionary<string, T> values, string key, T defaultValue)
        {
            lock (Gate)
            {
                return values.TryGetValue(key, out T v) ? v : defaultValue;
            }
        }

        /// <summary>Writes all values to the file.</summary>
        public static void Save()
        {
            lock (Gate)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }

        /// <summary>Forgets the values in memory; the next access reads the file again.</summary>
        public static void Reload()
        {
            lock (Gate)
            {
                store = null;
            }
        }

        /// <summary>
        /// A PlayerPrefs.json that Json.NET cannot parse gives an empty store and a warning, so
        /// every Get* then returns its default until Set* and Save overwrite the file; Unity keeps
        /// its prefs in platform storage rather than in this file.
        /// </summary>
        private static Store Load()
        {
            string path = FilePath;
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
            }
            catch (JsonException e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                return new Store();
            }
        }
    }
}
