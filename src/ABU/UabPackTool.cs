using System;
using System.IO;
using System.IO.Compression;

namespace ABU
{
    /// <summary>
    /// A hot-update package is a zip file: bundle files under uabs/ and a uab.list.
    /// </summary>
    public static class UabPackTool
    {
        /// <summary>
        /// Extracts every entry into destFolder, replacing files already there, and reports the
        /// percent done after each.
        /// </summary>
        public static void Unpack(string packPath, string destFolder, Action<int> progress)
        {
            using (ZipArchive zip = ZipFile.OpenRead(packPath))
            {
                for (int i = 0; i < zip.Entries.Count; i++)
                {
                    ZipArchiveEntry entry = zip.Entries[i];
                    // A folder's entry has an empty name.
                    if (entry.Name.Length > 0)
                    {
                        string path = Path.Combine(destFolder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                    progress((i + 1) * 100 / zip.Entries.Count);
                }
            }
        }
    }
}
