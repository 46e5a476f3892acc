// Stands in for Xamarin.Essentials Preferences, SecureStorage and the app data folder: values kept in files there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// AppDataDirectory has a setter in this stub, unlike Xamarin.Essentials, where it is read-only
    /// and fixed by the platform.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>The app data folder; the host sets it before the app starts.</summary>
        public static string AppDataDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Syrovex");
    }

    /// <summary>String values by key in one file of the app data folder, one escaped "key=value" a line.</summary>
    class KeyValueFile
    {
        readonly string name;
        string path;
        Dictionary<string, string> values;

        public KeyValueFile(string name) => this.name = name;

        Dictionary<string, string> Load()
        {
            var p = Path.Combine(FileSystem.AppDataDirectory, name);
            if (p != path)
            {
                path = p;
                values = File.Exists(p)
                    ? File.ReadAllLines(p).Select(l => l.Split('=')).ToDictionary(a => Uri.UnescapeDataString(a[0]), a => Uri.UnescapeDataString(a[1]))
                    : new Dictionary<string, string>();
            }
            return values;
        }

        public string Get(string key)
        {
            lock (this) return Load().TryGetValue(key, out var v) ? v : null;
        }

        public void Set(string key, string value)
        {
            lock (this)
            {
                var d = Load();
                if (value == null) d.Remove(key); else d[key] = value;
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllLines(path, d.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            }
        }

        public void Clear()
        {
            lock (this)
            {
                Load().Clear();
                File.Delete(path);
            }
        }
    }

    public static class Preferences
    {
        static readonly KeyValueFile store = new KeyValueFile("preferences.txt");
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static string Get(string key, string defaultValue) => store.Get(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => bool.TryParse(store.Get(key), out var v) ? v : defaultValue;
        public static int Get(string key, int defaultValue) => int.TryParse(store.Get(key), NumberStyles.Integer, inv, out var v) ? v : defaultValue;
        public static double Get(string key, double defaultValue) => double.TryParse(store.Get(key), NumberStyles.Float, inv, out var v) ? v : defaultValue;

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value) => store.Set(key, value);
        public static void Set(string key, bool value) => store.Set(key, value.ToString());
        public static void Set(string key, int value) => store.Set(key, value.ToString(inv));
        public static void Set(string key, double value) => store.Set(key, value.ToString("R", inv));

        public static void Clear() => store.Clear();
    }

    /// <summary>The device keystore: a file of its own, which Preferences.Clear leaves alone.</summary>
    public static class SecureStorage
    {
        /// <summary>
        /// This stub writes values to this file as escaped plain text, unlike Xamarin.Essentials,
        /// which encrypts them with the platform keychain or keystore.
        /// </summary>
        static readonly KeyValueFile store = new KeyValueFile("securestorage.txt");

        /// <summary>Null when the key is absent.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
