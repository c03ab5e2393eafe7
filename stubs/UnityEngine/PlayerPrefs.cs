// Part of the plain Unity engine stand-in for this project's host: PlayerPrefs, kept in
// prefs.json in the player's folder and written at every change.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static JObject values;

        static string FilePath { get { return Path.Combine(EngineHost.PlayerFolder, "prefs.json"); } }

        internal static void Reload() { values = null; }

        static JObject Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                return values;
            }
        }

        /// <summary>
        /// Each change writes the whole file at once, unlike Unity, which keeps changes in memory
        /// until Save or quit.
        /// </summary>
        static void Set(string key, JToken value) { Values[key] = value; Save(); }
        static JToken Get(string key, JTokenType type)
        {
            JToken v = Values[key];
            return v != null && v.Type == type ? v : null;
        }

        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
        public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { JToken v = Get(key, JTokenType.Integer); return v != null ? (int)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { JToken v = Get(key, JTokenType.String); return v != null ? (string)v : defaultValue; }
        public static bool HasKey(string key) { return Values[key] != null; }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(EngineHost.PlayerFolder);
            File.WriteAllText(FilePath, Values.ToString(Formatting.Indented));
        }
    }
}
