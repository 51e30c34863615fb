// Stand-in for Xamarin.Essentials' Preferences: the app's own settings, kept in a file in the app's data
// on the phone (StandIn.Phone.DataDirectory), so they last from one run of the app to the next.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(global::StandIn.Phone.DataDirectory, "shared_prefs", "preferences.txt");

        public static string Get(string key, string defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;
        }

        /// <summary>Keeps the value; null removes the key.</summary>
        public static void Set(string key, string value)
        {
            Write(key, value);
        }

        public static void Set(string key, int value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, bool value)
        {
            Write(key, value.ToString());
        }

        // One "key=value" line a preference, the value escaped.
        private static Dictionary<string, string> Read()
        {
            lock (Gate)
            {
                if (!File.Exists(FilePath))
                {
                    return new Dictionary<string, string>();
                }
                return File.ReadAllLines(FilePath)
                    .Select(line => line.Split(new[] { '=' }, 2))
                    .ToDictionary(parts => parts[0], parts => Uri.UnescapeDataString(parts[1]));
            }
        }

        private static void Write(string key, string value)
        {
            lock (Gate)
            {
                var all = Read();
                if (value == null)
                {
                    all.Remove(key);
                }
                else
                {
                    all[key] = value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, all.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value)));
            }
        }
    }
}
