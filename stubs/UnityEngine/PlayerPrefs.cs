// Stand-in for the Unity engine: PlayerPrefs kept in a file in the working directory, as a device keeps them.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>The file the values live in; the host or a test may point it elsewhere.</summary>
        public static string FilePath = "PlayerPrefs.txt";

        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    values = new Dictionary<string, string>();
                    loadedFrom = FilePath;
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n").Replace("\\\\", "\\");
                        }
                }
                return values;
            }
        }

        static string Get(string key) { return Values.TryGetValue(key, out string v) ? v : null; }

        public static int GetInt(string key, int defaultValue = 0) { string v = Get(key); return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue; }

        public static string GetString(string key, string defaultValue = "") { return Get(key) ?? defaultValue; }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static void DeleteAll() { Values.Clear(); Save(); }

        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.OrderBy(p => p.Key).Select(p => p.Key + "\t" + p.Value.Replace("\\", "\\\\").Replace("\n", "\\n")));
        }
    }
}
