// Stand-in for Xamarin.Essentials.Preferences: the app's saved settings, kept in a JSON file in the device's data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only string and int values can be stored in this stub, while the library also stores bool,
    /// long, double, float and DateTime values.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(DeviceState.DataFolder, "preferences.json");

        // Reads the file once per data folder (a new folder means another device).
        static Dictionary<string, object> Values()
        {
            if (values != null && loadedFrom == FilePath) return values;
            values = new Dictionary<string, object>();
            loadedFrom = FilePath;
            if (File.Exists(FilePath))
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                    values[kv.Key] = kv.Value.ValueKind == JsonValueKind.Number ? kv.Value.GetInt32() : kv.Value.GetString();
            return values;
        }

        static void Save()
        {
            Directory.CreateDirectory(DeviceState.DataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static bool ContainsKey(string key) { lock (gate) return Values().ContainsKey(key); }

        public static string Get(string key, string defaultValue)
        {
            lock (gate) return Values().TryGetValue(key, out var v) ? v?.ToString() : defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            lock (gate)
            {
                if (!Values().TryGetValue(key, out var v)) return defaultValue;
                return v is int i ? i : int.TryParse(v?.ToString(), out var parsed) ? parsed : defaultValue;
            }
        }

        public static void Set(string key, string value) { lock (gate) { if (value == null) Values().Remove(key); else Values()[key] = value; Save(); } }

        public static void Set(string key, int value) { lock (gate) { Values()[key] = value; Save(); } }

        public static void Remove(string key) { lock (gate) { Values().Remove(key); Save(); } }

        public static void Clear() { lock (gate) { Values().Clear(); Save(); } }
    }
}
