// Stand-in for the Xamarin.Essentials members the app calls, on the stand-in device: preferences kept
// in a file, connectivity from a device setting, version tracking, and the browser printed as "opens: URL".
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Preferences
    {
        static readonly object _lock = new object();

        /// <summary>
        /// The device's preferences file; DORVOTIA_PREFERENCES names another.
        /// </summary>
        public static string FilePath { get; set; } = Environment.GetEnvironmentVariable("DORVOTIA_PREFERENCES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorvoTiaWallet", "preferences.json");

        public static bool ContainsKey(string key) => Read().ContainsKey(key);

        public static string Get(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static void Set(string key, string value) => Change(values => values[key] = value);

        public static void Remove(string key) => Change(values => values.Remove(key));

        public static void Clear() => Change(values => values.Clear());

        static Dictionary<string, string> Read()
        {
            lock (_lock)
            {
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }

        static void Change(Action<Dictionary<string, string>> change)
        {
            lock (_lock)
            {
                var values = Read();
                change(values);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }

    public static class Connectivity
    {
        /// <summary>
        /// The device's network setting; the device's "network off" and "network on" set it.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Records the running version as launched, as the real one keeps its version history.
        /// </summary>
        public static void Track() => Preferences.Set("VersionTracking.Versions", "1.0");
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("opens: " + uri);
            return Task.CompletedTask;
        }
    }
}
