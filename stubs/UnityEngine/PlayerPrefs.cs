// Stand-in for UnityEngine.PlayerPrefs: keys and values kept in a JSON file in the player's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file;

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(PlayerLoop.dataRoot, "playerprefs.json");
                if (values == null || file != path)
                {
                    file = path;
                    values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = (long)value; Save(); }
        public static void SetFloat(string key, float value) { Values[key] = (double)value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is double d ? (float)d : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            var all = Values;
            Directory.CreateDirectory(PlayerLoop.dataRoot);
            File.WriteAllText(file, JsonConvert.SerializeObject(all));
        }
    }
}
