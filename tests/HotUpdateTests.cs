/*
 * Drives the Game's hot update end to end against a local HTTP server. TestCdn writes the packages
 * and a res.list file into a temporary folder, serves them, and records every requested path. Each
 * test starts a Game with CDN URLs and runs engine frames until the update has finished and no
 * coroutine is left. It then checks the log, the unpacked bundles under UAB_ROOT_PATH, the version
 * saved in V.txt, and which files were fetched. The tests cover package choice by version, reuse
 * of cached packages, multi-part packages, checksum changes and failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class HotUpdateTests
{
    private static string Uabs(string name)
    {
        // Bundles unpack under UAB_ROOT_PATH, keeping the folders from the "uabs/" entries of each
        // zip.
        return Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, name);
    }

    private static string SavedVersion()
    {
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, "V.txt"));
    }

    private static int RunningCoroutines()
    {
        // Reads Engine's private static s_coroutines collection by reflection, because the test
        // needs the number of coroutines still running.
        return ((System.Collections.ICollection)typeof(Engine).GetField("s_coroutines", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;
    }

    /// <summary>
    /// Starts the game as a scene would, runs frames until its update has ended, and the updater's
    /// coroutines with it, and returns the log.
    /// </summary>
    private static string StartGame(params string[] urls)
    {
        TestSupport.NewStart();
        return TestSupport.Log(() =>
        {
            GameObject gameObject = new GameObject("Game");
            Game game = gameObject.AddComponent<Game>();
            game.cdnUrls = urls;
            game.svnVersion = string.Empty;
            // The loop runs at most 2000 frames of 0.02 s. It continues while the update is
            // unfinished or any coroutine still runs. The 2 ms sleep gives the CDN, which answers
            // on another thread, time to respond.
            for (int frame = 0; frame < 2000 && (!game.IsUpdateFinished || RunningCoroutines() > 0); frame++)
            {
                Engine.RunFrame(0.02f);
                Thread.Sleep(2);
            }
            UnityEngine.Object.Destroy(gameObject);
            Assert.True(game.IsUpdateFinished);
            Assert.Equal(0, RunningCoroutines());
        });
    }

    [Fact]
    public void GameBringsTheResourcesUpToDate()
    {
        TestSupport.NewInstall();
        using (TestCdn cdn = new TestCdn())
        {
            // Each uab.list line is "path|Keep" or "path|Delete". Version 100002 deletes the
            // bundle 100001 kept and names a file that never existed.
            cdn.Add(100001, true, TestSupport.Zip(("uabs/deps/ui_old.uab", "old"), ("uabs/lua.uab", "lua"), ("uab.list", "deps/ui_old.uab|Keep")));
            cdn.Add(100002, false, TestSupport.Zip(("uabs/ui/panel.uab", "panel"), ("uab.list", "deps/ui_old.uab|Delete\ngone/ui_older.uab|Delete\nui/panel.uab|Keep")));
            // The third package is 3000 bytes in 2 parts. The updater has to fetch and join
            // .part01 and .part02.
            cdn.Add(100003, false, TestSupport.Zip(("uabs/fx/big.uab", new string('x', 3000)), ("uab.list", "fx/big.uab|Keep")), 2);

            // Version code 100003 is shown as 1.0.3.
            Assert.Contains("hot update done, version 1.0.3", StartGame(cdn.Url));
            Assert.Equal("1.0.3", SavedVersion());
            Assert.Equal("lua", File.ReadAllText(Uabs("lua.uab")));
            Assert.Equal("panel", File.ReadAllText(Uabs("ui/panel.uab")));
            Assert.Equal(new string('x', 3000), File.ReadAllText(Uabs("fx/big.uab")));
            // The Delete row in 100002 removes ui_old.uab. The missing ui_older.uab must not stop
            // the update.
            Assert.False(File.Exists(Uabs("deps/ui_old.uab")));
            // Downloaded zips and their parts are gone from the cache once they are unpacked.
            Assert.Empty(Directory.GetFiles(Application.temporaryCachePath, "*.zip*"));

            // A second start fetches the list and nothing else.
            cdn.Requested.Clear();
            Assert.Contains("There's nothing to download.", StartGame(cdn.Url));
            // Once up to date, the updater asks only for res.list.
            Assert.Equal(new[] { "/res.list" }, cdn.Requested);
        }
    }

    [Fact]
    public void ChoosesPackagesByVersion()
    {
        TestSupport.NewInstall();
        using (TestCdn cdn = new TestCdn())
        {
            cdn.Add(100001, true, TestSupport.Zip(("uabs/a.uab", "full")));
            cdn.Add(100001, false, TestSupport.Zip(("uabs/a.uab", "incremental")));
            cdn.Add(100002, false, TestSupport.Zip(("uabs/b.uab", "b")));
            // 101000 is 1.1.0, a different minor version, and the assertions show it is not
            // installed.
            cdn.Add(101000, true, TestSupport.Zip(("uabs/c.uab", "newer minor")));
            // A package already in the cache, whole, is not downloaded again.
            File.Copy(cdn.File("incremental100002.zip"), Path.Combine(Application.temporaryCachePath, "incremental100002.zip"));

            StartGame(cdn.Url);
            // Only the full 100001 package is fetched. The incremental 100001 row beside it is
            // not, and 100002 comes from the cached copy.
            Assert.Equal(new[] { "/files/full100001.zip", "/res.list" }, cdn.Requested.OrderBy(r => r));
            Assert.Equal("full", File.ReadAllText(Uabs("a.uab")));
            Assert.Equal("b", File.ReadAllText(Uabs("b.uab")));
            Assert.False(File.Exists(Uabs("c.uab")));
            Assert.Equal("1.0.2", SavedVersion());
        }
    }

    [Fact]
    public void ChangedChecksumRollsBackAndFetchesAgain()
    {
        TestSupport.NewInstall();
        using (TestCdn cdn = new TestCdn())
        {
            cdn.Add(100001, true, TestSupport.Zip(("uabs/a.uab", "a")));
            cdn.Add(100002, false, TestSupport.Zip(("uabs/b.uab", "b")));
            cdn.Add(100003, false, TestSupport.Zip(("uabs/c.uab", "c")));
            StartGame(cdn.Url);

            // Re-adding 100002 replaces its row, so res.list now carries a new MD5 for it.
            cdn.Add(100002, false, TestSupport.Zip(("uabs/b.uab", "b, mended")));
            cdn.Requested.Clear();
            StartGame(cdn.Url);
            // The new checksum makes the updater fetch 100002 and the later 100003 again. The full
            // 100001 is not fetched again.
            Assert.Equal(new[] { "/files/incremental100002.zip", "/files/incremental100003.zip", "/res.list" }, cdn.Requested.OrderBy(r => r));
            Assert.Equal("b, mended", File.ReadAllText(Uabs("b.uab")));
            Assert.Equal("1.0.3", SavedVersion());
        }
    }

    [Fact]
    public void FailuresEndInTheUpdatersError()
    {
        TestSupport.NewInstall();
        using (TestCdn cdn = new TestCdn())
        {
            // The given checksum does not match the file's MD5, so the download must fail its
            // check.
            cdn.Add(100001, true, TestSupport.Zip(("uabs/a.uab", "a")), 1, "0123456789abcdef0123456789abcdef");

            // The first CDN does not answer; the second is tried, and its file fails the MD5 check.
            string log = StartGame(TestCdn.DeadUrl(), cdn.Url);
            Assert.Contains("switch cdn: " + cdn.Url, log);
            Assert.Contains("hot update failed: download failed: full100001.zip", log);
            // The failed download leaves no zip in the cache and no saved version.
            Assert.False(File.Exists(Path.Combine(Application.temporaryCachePath, "full100001.zip")));
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "V.txt")));
        }
        TestSupport.NewInstall();
        using (TestCdn cdn = new TestCdn())
        {
            // The bytes download and pass their MD5 check, so the failure is reported at unpacking
            // instead.
            cdn.Add(100001, true, Encoding.UTF8.GetBytes("not a zip file"));
            Assert.Contains("hot update failed: unpack assets failed: full100001.zip", StartGame(cdn.Url));
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "V.txt")));
        }
        // With no CDN answering, the update fails on res.list itself.
        Assert.Contains("hot update failed: Failed to download file: res.list", StartGame(TestCdn.DeadUrl()));
    }
}

/// <summary>
/// A CDN folder served on 127.0.0.1: res.list and files/, each request recorded.
/// </summary>
sealed class TestCdn : IDisposable
{
    /// <summary>
    /// Disposing closes the listener, which makes GetContextAsync throw and ends the serving loop.
    /// </summary>
    private readonly HttpListener m_listener = new HttpListener();
    private readonly string m_root = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Rows are grouped by version in a SortedDictionary, so res.list is always written in
    /// ascending version order.
    /// </summary>
    private readonly SortedDictionary<int, List<string>> m_rows = new SortedDictionary<int, List<string>>();

    public TestCdn()
    {
        // DeadUrl supplies a free port, and the listener then claims it, so Url does answer.
        Url = DeadUrl();
        m_listener.Prefixes.Add(Url);
        m_listener.Start();
        Directory.CreateDirectory(Path.Combine(m_root, "files"));
        // The serving loop runs on a pool thread. Requests are handled one at a time, as the
        // frames advance.
        Task.Run(_Serve);
    }

    public string Url { get; private set; }

    /// <summary>
    /// The serving thread adds to this list under a lock. Tests read it after StartGame has
    /// returned.
    /// </summary>
    public List<string> Requested { get; } = new List<string>();

    /// <summary>
    /// A URL on a free port where nothing answers.
    /// </summary>
    public static string DeadUrl()
    {
        // Port 0 lets the OS pick a free loopback port. Stopping the probe leaves nothing
        // listening there.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    public string File(string name)
    {
        return Path.Combine(m_root, "files", name);
    }

    /// <summary>
    /// Puts a package (in parts when parts > 1) on res.list, replacing the rows of its kind and
    /// version; the checksum is the file's MD5 unless given.
    /// </summary>
    public void Add(int version, bool full, byte[] package, int parts = 1, string checksum = null)
    {
        string kind = full ? "full" : "incremental";
        // The version's row list is fetched, or created and stored when the version is new.
        List<string> rows = m_rows.TryGetValue(version, out rows) ? rows : (m_rows[version] = new List<string>());
        // Rows are "version|name|…", so "|full" or "|incremental" matches the name column. This
        // drops an earlier package of the same kind and version, which is how Add replaces one.
        rows.RemoveAll(r => r.Contains("|" + kind));
        // Ceiling division: 10 bytes in 3 parts gives a part size of 4, and parts of 4, 4 and 2
        // bytes.
        int partSize = (package.Length + parts - 1) / parts;
        for (int i = 0; i < parts; i++)
        {
            // A multi-part name adds a two-digit suffix, for example incremental100003.zip.part02.
            string name = kind + version + ".zip" + (parts > 1 ? ".part" + (i + 1).ToString("d2") : string.Empty);
            byte[] data = package.Skip(i * partSize).Take(partSize).ToArray();
            System.IO.File.WriteAllBytes(File(name), data);
            string md5 = checksum ?? Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
            // Row columns: version, file name, MD5, full flag 1 or 0, part count, part size in
            // bytes, and 0.
            rows.Add(string.Join("|", version, name, md5, full ? 1 : 0, parts, data.Length, 0));
        }
        // The whole res.list is rewritten on every Add, from every stored version.
        System.IO.File.WriteAllLines(Path.Combine(m_root, "res.list"), m_rows.Values.SelectMany(r => r));
    }

    public void Dispose()
    {
        m_listener.Close();
    }

    private async Task _Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await m_listener.GetContextAsync();
            }
            catch (Exception)
            {
                // A closed listener makes GetContextAsync throw, so this catch is the loop's only
                // exit.
                return;
            }
            string path = context.Request.Url.AbsolutePath;
            lock (Requested)
            {
                Requested.Add(path);
            }
            // Request paths map onto the temporary folder, for example /files/full100001.zip.
            string file = Path.Combine(m_root, path.TrimStart('/'));
            if (System.IO.File.Exists(file))
            {
                byte[] body = System.IO.File.ReadAllBytes(file);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                // A missing file answers 404 with no body.
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }
}
