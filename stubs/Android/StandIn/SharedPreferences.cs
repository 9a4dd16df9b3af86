// Stand-in machinery for Android's shared preferences: one file per name under ANDROID_DATA,
// read on first use and written on Commit, each value typed as it was put.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;

namespace StandIn
{
    public class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string name)
        {
            file = Path.Combine(Phone.DataDirectory, "shared_prefs", name + ".json");
            if (!File.Exists(file)) return;
            foreach (var (key, typed) in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
                values[key] = typed[0] switch
                {
                    "boolean" => bool.Parse(typed[1]),
                    "int" => int.Parse(typed[1], CultureInfo.InvariantCulture),
                    "float" => float.Parse(typed[1], CultureInfo.InvariantCulture),
                    _ => typed[1],
                };
        }

        public static SharedPreferences Get(string name)
        {
            lock (open)
            {
                if (!open.TryGetValue(name, out var prefs)) open[name] = prefs = new SharedPreferences(name);
                return prefs;
            }
        }

        /// <summary>A value put with another type cannot be read as this one (Android's ClassCastException).</summary>
        T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v)) return defValue;
                if (v is T t) return t;
                throw new InvalidCastException($"preference '{key}' is a {v.GetType().Name}, not a {typeof(T).Name}");
            }
        }

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Apply(Dictionary<string, object> changes)
        {
            lock (values)
            {
                foreach (var c in changes) values[c.Key] = c.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var typed = values.Where(v => v.Value != null).ToDictionary(v => v.Key, v => new[]
                {
                    v.Value switch { bool _ => "boolean", int _ => "int", float _ => "float", _ => "string" },
                    Convert.ToString(v.Value, CultureInfo.InvariantCulture),
                });
                File.WriteAllText(file, JsonSerializer.Serialize(typed, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            /// <summary>
            /// A null string is stored as is: it stays in memory until reload and is left out of
            /// the file, whereas Android's putString with null removes the key.
            /// </summary>
            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            /// <summary>
            /// Always reports true; if the file write fails, Apply throws instead, whereas
            /// Android's commit returns false.
            /// </summary>
            public bool Commit() { prefs.Apply(changes); return true; }
        }
    }
}
