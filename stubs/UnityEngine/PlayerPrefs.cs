// Plain stand-in for the Unity engine (UnityEngine.PlayerPrefs): kept in memory, written by Save
// to "PlayerPrefs.txt" (one "key<TAB>value" a line) in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, int> Values
        {
            get
            {
                // Unsaved values are dropped whenever Application.persistentDataPath changes,
                // because the store is then rebuilt from that folder's file; Unity keeps its
                // PlayerPrefs apart from that folder.
                if (ints == null || loadedFrom != Application.persistentDataPath)
                {
                    ints = new Dictionary<string, int>();
                    loadedFrom = Application.persistentDataPath;
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.LastIndexOf('\t');
                            int v;
                            if (tab > 0 && int.TryParse(line.Substring(tab + 1), out v)) ints[line.Substring(0, tab)] = v;
                        }
                }
                return ints;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
        }

        internal static void Forget() { ints = null; loadedFrom = null; }
    }
}
