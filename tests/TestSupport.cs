using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tests share static state (ResourceMgr, CdnStrategy, the data folder): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    /// <summary>
    /// Empties the data folders, as on a new install, and starts anew.
    /// </summary>
    public static void NewInstall()
    {
        ResourceMgr.DoDispose();
        ResourceMgr.ClearCachedAsset();
        Directory.Delete(Application.persistentDataPath, true);
        Directory.Delete(Application.temporaryCachePath, true);
        NewStart();
    }

    /// <summary>
    /// Forgets the CDN table that the last start held, as a new process would.
    /// </summary>
    public static void NewStart()
    {
        typeof(CdnStrategy).GetField("_currentCdn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((Dictionary<string, CdnState>)typeof(CdnStrategy).GetField("_cdnTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    public static byte[] Zip(params (string name, string text)[] entries)
    {
        using (MemoryStream data = new MemoryStream())
        {
            using (ZipArchive zip = new ZipArchive(data, ZipArchiveMode.Create))
            {
                foreach ((string name, string text) in entries)
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write(text);
                    }
                }
            }
            return data.ToArray();
        }
    }

    /// <summary>
    /// Writes a bundle (a zip file of assets) under the uabs folder.
    /// </summary>
    public static string Bundle(string name, params (string name, string text)[] assets)
    {
        string path = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, Zip(assets));
        return path;
    }

    /// <summary>
    /// What the action logged.
    /// </summary>
    public static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
