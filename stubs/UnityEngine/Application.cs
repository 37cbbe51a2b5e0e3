// Stand-in for the Unity engine's Application, PlayerPrefs and Debug (UnityEngine). The data
// folders lie in the folder that the GAME_DATA_PATH environment variable names (default: GameData
// under the current directory); PlayerPrefs are kept in a file in persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        private static readonly string s_dataPath = Path.GetFullPath(
            Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "GameData"));

        public static string persistentDataPath { get { return _Folder("persistent"); } }

        public static string temporaryCachePath { get { return _Folder("cache"); } }

        /// <summary>
        /// Here this can be set and starts true; in Unity it is read-only.
        /// </summary>
        public static bool isPlaying { get; set; } = true;

        public static bool isEditor { get; set; }

        private static string _Folder(string name)
        {
            string path = Path.Combine(s_dataPath, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class PlayerPrefs
    {
        private static readonly object s_lock = new object();

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        public static bool HasKey(string key)
        {
            return _Load().ContainsKey(key);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return _Load().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return int.TryParse(GetString(key), out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            _Change(prefs => prefs[key] = value);
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void DeleteKey(string key)
        {
            _Change(prefs => prefs.Remove(key));
        }

        private static Dictionary<string, string> _Load()
        {
            lock (s_lock)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Each change is written to the file at once; Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        private static void _Change(Action<Dictionary<string, string>> change)
        {
            lock (s_lock)
            {
                Dictionary<string, string> prefs = _Load();
                change(prefs);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[Log] " + message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }
    }
}
