/*
 * Turns the bundle list into UabsMap, from bundle name to Keep or Delete. LoadFromFile empties the
 * map first, so calling it again rereads the file, and a missing file leaves the map empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ABU
{
    public enum UabIOState
    {
        Keep,
        Delete,
    }

    public class UabItem
    {
        public UabIOState IOState;
    }

    /// <summary>
    /// Reads uab.list: one "name|state" line a bundle, the name under the uabs folder, the state a
    /// UabIOState name.
    /// </summary>
    public class UabInfo
    {
        private readonly string _path;

        public UabInfo(string path)
        {
            _path = path;
            UabsMap = new Dictionary<string, UabItem>();
        }

        public Dictionary<string, UabItem> UabsMap { get; private set; }

        public void LoadFromFile()
        {
            UabsMap.Clear();
            if (!File.Exists(_path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(_path))
            {
                string[] parts = line.Split('|');
                if (parts.Length >= 2)
                {
                    // Lines with fewer than two fields are skipped, and fields past the second are
                    // ignored. The state's case does not matter, a name listed twice keeps its
                    // last line, and an unknown state makes Enum.Parse throw.
                    UabsMap[parts[0]] = new UabItem { IOState = (UabIOState)Enum.Parse(typeof(UabIOState), parts[1].Trim(), true) };
                }
            }
        }
    }
}
