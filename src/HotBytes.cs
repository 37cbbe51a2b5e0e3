/*
 * Keeps game resources up to date from a remote server in three stages that need to run in this
 * order. DownloadHotBytesList fetches res.list and picks which listed packages apply.
 * DownloadHotBytes fetches those packages, at most two at a time. ProcessHotBytes unpacks them
 * into persistent data in list order. The res.list text file, read and written by HotBytesInfo as
 * one HotBytesItem per pipe-separated line, is the shared record of what exists and what has been
 * downloaded, and each finished download rewrites it. Progress and failure are reported through
 * public properties, with Error also set from the unpack worker thread and checked by the
 * coroutines.
 */
using System;
using ABU;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Threading;

/// <summary>
/// One res.list entry; ToString writes the seven fields in the order _ParseLine reads them, with
/// both flags as 0 or 1.
/// </summary>
public class HotBytesItem
{
    public int VersionCode;
    public string Name;
    public string Checksum;
    public bool IsFullUpdate;
    /// <summary>
    /// Number of part files that make up one package; 1 means the entry is a complete package on
    /// its own.
    /// </summary>
    public int Parts;
    public long Size;
    /// <summary>
    /// Set when the file is found in the temporary cache or a download succeeds, and written back
    /// to res.list.
    /// </summary>
    public bool IsDownloaded;

    public override string ToString()
    {
        return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}",
            VersionCode,
            Name,
            Checksum,
            Convert.ToInt32(IsFullUpdate),
            Parts,
            Size,
            Convert.ToInt32(IsDownloaded));
    }
}

/// <summary>
/// Holds the entries of one res.list file in file order, which HotBytesUpdater relies on for
/// version comparison and for grouping parts.
/// </summary>
public class HotBytesInfo
{
    public HotBytesInfo()
    {
        HotBytesList = new List<HotBytesItem>();
    }

    public List<HotBytesItem> HotBytesList { get; private set; }

    public string FilePath { get; private set; }

    /// <summary>
    /// Taken from the last entry in the file; left unchanged when the file has no entries.
    /// </summary>
    public GameVersion NewestVersion { get; private set; }

    public void Load(string filePath)
    {
        // A missing file leaves the list, FilePath and NewestVersion as they were.
        if(!File.Exists(filePath))
        {
            return;
        }

        FilePath = filePath;

        HotBytesList.Clear();
        using (StreamReader sr = new StreamReader(filePath))
        {
            string line;
            // Reading stops at end of file or at the first empty line, so entries after an empty
            // line are ignored.
            while (!string.IsNullOrEmpty((line = sr.ReadLine())))
            {
                // A line with fewer than seven fields parses to null and is still added; a
                // non-numeric field throws out of Load.
                HotBytesItem hotBytes = _ParseLine(line);
                HotBytesList.Add(hotBytes);
            }
        }

        if (HotBytesList.Count > 0)
        {
            NewestVersion = new GameVersion(true);
            NewestVersion.SetVersionCode(HotBytesList[HotBytesList.Count - 1].VersionCode);
        }
    }

    /// <summary>
    /// Writes to the path of the last successful Load; FilePath is null before any Load.
    /// </summary>
    public void Save()
    {
        Save(FilePath);
    }

    public void Save(string filePath)
    {
        _Save(filePath, HotBytesList);
    }

    /// <summary>
    /// Replaces the entry matching both Name and VersionCode, then rewrites the whole file; with no
    /// match the file is rewritten unchanged.
    /// </summary>
    public void Save(HotBytesItem hotBytes)
    {
        for (int i = 0; i < HotBytesList.Count; i++)
        {
            if (HotBytesList[i].Name == hotBytes.Name &&
                HotBytesList[i].VersionCode == hotBytes.VersionCode)
            {
                HotBytesList[i] = hotBytes;
                break;
            }
        }

        Save(FilePath);
    }

    private void _Save(string filePath, List<HotBytesItem> list, bool append = false)
    {
        if (!File.Exists(FilePath))
        {
            File.Create(FilePath);
        }

        // Overwrites the file, since append is false for every caller here.
        using (StreamWriter sw = new StreamWriter(filePath, append))
        {
            foreach (HotBytesItem hotBytes in list)
            {
                sw.WriteLine(hotBytes.ToString());
            }
        }
    }

    private HotBytesItem _ParseLine(string line)
    {
        string[] parts = line.Split(new char[] { '|' });
        if (parts.Length >= 7)
        {
            return new HotBytesItem
            {
                VersionCode = int.Parse(parts[0]),
                Name = parts[1],
                Checksum = parts[2],
                IsFullUpdate = Convert.ToBoolean(int.Parse(parts[3])),
                Parts = int.Parse(parts[4]),
                Size = long.Parse(parts[5]),
                IsDownloaded = Convert.ToBoolean(int.Parse(parts[6]))
            };
        }

        return null;
    }
}

/// <summary>
/// Instance fields carry state from one stage to the next, so one instance runs all three stages in
/// sequence.
/// </summary>
public class HotBytesUpdater
{
    public static readonly string RES_LIST_FILENAME = "res.list";
    public static readonly string UAB_FILE_EXT = ".uab";
    public static readonly string UAB_LIST_NAME = "uab.list";
    /// <summary>
    /// Bundle folder under persistent data; its parent, persistentDataPath itself, is where
    /// packages are unpacked and where uab.list is read.
    /// </summary>
    public static readonly string UAB_ROOT_PATH = Path.Combine(Application.persistentDataPath, "uabs");

    private string _baseUrl;
    private HotBytesInfo _hotBytesInfo = new HotBytesInfo();
    private List<HotBytesItem> _downloadableList = new List<HotBytesItem>();
    private int _currentDownloading;
    private bool _unpacked;
    /// <summary>
    /// Static, so Stop reaches active downloads started by any instance.
    /// </summary>
    private static List<HttpDownloader2> DownloadingObjects = new List<HttpDownloader2>();
    private const int BUFFER_SIZE = 2048;
    /// <summary>
    /// Upper bound on concurrent package downloads in _DownloadHotBytes.
    /// </summary>
    private const int MAX_DOWNLOAD_COUNT = 2;
    /// <summary>
    /// Copy buffer reused for every part merge in _ProcessHotBytes.
    /// </summary>
    private byte[] _hotBytesReadBuffer = new byte[BUFFER_SIZE];

    /// <summary>
    /// A trailing slash is added when missing, so relative parts such as "files/" can be appended
    /// directly.
    /// </summary>
    public HotBytesUpdater(string resourceUrl)
    {
        if (resourceUrl.EndsWith("/"))
        {
            _baseUrl = resourceUrl;
        }
        else
        {
            _baseUrl = resourceUrl + "/";
        }
    }

    public long TotalDownloadableSize { get; private set; }

    public int TotalDownloadableCount { get; private set; }

    public long DownloadedSize { get; private set; }

    public int DownloadedCount { get; private set; }

    /// <summary>
    /// Byte progress including partial data of active downloads, whereas DownloadedSize counts only
    /// finished items.
    /// </summary>
    public long CurrentDownloadSize { get; private set; }


    public bool IsDone { get; private set; }

    public bool IsResListFileDownloaded { get; private set; }

    public bool IsResFilesDownloaded { get; private set; }

    /// <summary>
    /// Written from the unpack worker thread through the progress callback.
    /// </summary>
    public int UnpackPercent { get; private set; }

    public string Error { get; private set; }

    /// <summary>
    /// Resets counters and flags but not the chosen download list, UnpackPercent or _unpacked.
    /// </summary>
    public void Clear()
    {
        TotalDownloadableSize = 0;
        TotalDownloadableCount = 0;
        DownloadedSize = 0;
        DownloadedCount = 0;
        CurrentDownloadSize = 0;
        IsDone = false;
        IsResListFileDownloaded = false;
        IsResFilesDownloaded = false;
        Error = string.Empty;
    }

    /// <summary>
    /// Must succeed before the other stages, since it fills _downloadableList and the totals.
    /// </summary>
    public IEnumerator DownloadHotBytesList()
    {
        IsResListFileDownloaded = false;
        // Base URL, SvnVersion and the file name are joined as they are, with no separator added.
        string url = _baseUrl + Singleton<GameInit>.Instance().SvnVersion + RES_LIST_FILENAME;
        Debug.Log(url);
        string resListFilePath = Path.Combine(Application.persistentDataPath, RES_LIST_FILENAME);
        using (HttpRequest request = new HttpRequest(url
        , HttpRequest.RequestMethod.GET, null, 10))
        {
            yield return request.Send();
            if (request.Success)
            {
                // Compares with the previous local copy, which the next line overwrites.
                _CheckLocalResList(request.Data, resListFilePath);
                _SaveDownloadedFile(request.Data, resListFilePath);
                _hotBytesInfo.Load(resListFilePath);
                // Flags are set before choosing, because _ChooseDownloadableList counts
                // already-downloaded items into the progress totals.
                _ModifyDownloadedFlags();
                _ChooseDownloadableList();
                IsResListFileDownloaded = true;
            }
            else
            {
                // On failure nothing local changes and IsResListFileDownloaded stays false.
                Error = "Failed to download file: " + RES_LIST_FILENAME;
                Debug.LogError(Error);
                yield break;
            }
        }
    }

    public void DownloadHotBytes()
    {
        Game.Instance().StartCoroutine(_DownloadHotBytes());
    }

    public void ProcessHotBytes()
    {
        Game.Instance().StartCoroutine(_ProcessHotBytes());
    }

    /// <summary>
    /// Calls Stop on each active downloader from every instance; counters and flags are not touched
    /// here.
    /// </summary>
    public void Stop()
    {
        for (int i = 0; i < DownloadingObjects.Count; i++)
        {
            DownloadingObjects[i].Stop();
        }
    }

    /// <summary>
    /// Starts one _Download coroutine per chosen item, waiting a frame at a time while two are
    /// active, then waits for the active count to reach zero. Every chosen item is fetched,
    /// including ones already marked downloaded, and the counters restart at zero so each item
    /// counts only once it finishes.
    /// </summary>
    private IEnumerator _DownloadHotBytes()
    {
        CurrentDownloadSize = 0;
        DownloadedCount = 0;
        DownloadedSize = 0;
        _currentDownloading = 0;
        foreach (HotBytesItem hotBytes in _downloadableList)
        {
            while (_currentDownloading >= MAX_DOWNLOAD_COUNT)
            {
                yield return 0;
            }
            Game.Instance().StartCoroutine(_Download(hotBytes));
            // Decremented by _Download when it ends, whether it succeeded or failed.
            _currentDownloading++;
        }

        // IsResFilesDownloaded becomes true even when some downloads failed; Error tells the cases
        // apart.
        while(true)
        {
            if (_currentDownloading == 0)
            {
                CurrentDownloadSize = DownloadedSize;
                IsResFilesDownloaded = true;
                yield break;
            }
            yield return 0;
        }
    }

    private IEnumerator _Download(HotBytesItem hotBytes)
    {
        long lastDownloadLength = 0;
        // Packages come from the files folder under the base URL, not under the SvnVersion path
        // used for res.list.
        string url = _baseUrl + "files/" + hotBytes.Name;
        Debug.Log(string.Format("start download {0}, size {1}.", url, hotBytes.Size));
        using (HttpDownloader2 downloader = new HttpDownloader2(url, hotBytes.Checksum, hotBytes.Size))
        {
            DownloadingObjects.Add(downloader);
            downloader.DownloadAsync();
            while (!downloader.IsDone)
            {
                // Adds only the bytes gained since the last frame, so several active downloads can
                // share one counter. Example: readings of 40 then 100 add 40, then 60.
                CurrentDownloadSize += (downloader.DownloadedLength - lastDownloadLength);
                lastDownloadLength = downloader.DownloadedLength;
                yield return 0;
            }
            if (downloader.Success && downloader.error == null)
            {
                DownloadedCount++;
                DownloadedSize += hotBytes.Size;
                // The bytes of the final frame may not have been added by the loop, so the counter
                // is raised to at least the finished total.
                CurrentDownloadSize = (CurrentDownloadSize > DownloadedSize ? CurrentDownloadSize : DownloadedSize);
                hotBytes.IsDownloaded = true;
                // Rewrites res.list with this item's flag set.
                _hotBytesInfo.Save(hotBytes);
                Debug.Log(string.Format("download {0} success.", url));
            }
            else
            {
                Error = "download failed: " + hotBytes.Name;
                Debug.LogError(Error);
            }
            // The slot is freed whether the item succeeded or failed.
            _currentDownloading--;
            DownloadingObjects.Remove(downloader);
        }
    }

    /// <summary>
    /// Unpacks items in list order. Split items arrive as consecutive entries, one per part, and
    /// are appended into a single file without the part extension. It is unpacked only after the
    /// last part has been added. Processing stops at the first Error, of a download or an unpack.
    /// </summary>
    private IEnumerator _ProcessHotBytes()
    {
        int index = 0;
        int partIndex = 0;
        long offset = 0;
        if (_downloadableList.Count == 0)
        {
            Debug.LogWarning("There's nothing to download.");
            IsDone = true;
            yield break;
        }
        // Loops on the same index, one frame at a time, until that item is marked downloaded, so
        // this can run while _DownloadHotBytes is still fetching.
        while (index < TotalDownloadableCount)
        {
            if (!string.IsNullOrEmpty(Error))
            {
                yield break;
            }
            HotBytesItem hotBytes = _downloadableList[index];
            if (hotBytes.IsDownloaded)
            {
                if (hotBytes.Parts == 1)
                {
                    _UnpackAsync(Path.Combine(Application.temporaryCachePath, hotBytes.Name));
                    while(!_unpacked && string.IsNullOrEmpty(Error))
                    {
                        yield return 0;
                    }
                }
                else
                {
                    string hotBytesPath = Path.Combine(Application.temporaryCachePath, hotBytes.Name);
                    FileStream readStream = new FileStream(hotBytesPath, FileMode.Open);
                    // Parts are written into one file named after the part with its last extension
                    // removed, e.g. "pack.zip.part02" goes into "pack.zip"; offset carries over so
                    // each part lands after the previous one.
                    FileStream writeStream = new FileStream(Path.ChangeExtension(hotBytesPath, null), FileMode.OpenOrCreate);
                    int length = 0;
                    while (true)
                    {
                        length = readStream.Read(_hotBytesReadBuffer, 0, _hotBytesReadBuffer.Length);
                        writeStream.Seek(offset, SeekOrigin.Begin);
                        writeStream.Write(_hotBytesReadBuffer, 0, length);
                        offset += length;

                        if (length == 0)
                        {
                            break;
                        }
                    }
                    readStream.Flush();
                    readStream.Close();
                    writeStream.Flush();
                    writeStream.Close();
                    partIndex++;
                    // Only the last part starts the unpack and resets offset and partIndex for the
                    // next split package.
                    if (hotBytes.Parts == partIndex)
                    {
                        partIndex = 0;
                        offset = 0;
                        _UnpackAsync(Path.ChangeExtension(Path.Combine(Application.temporaryCachePath, hotBytes.Name), null));
                        while(!_unpacked && string.IsNullOrEmpty(Error))
                        {
                            yield return 0;
                        }
                    }
                }

                // False for a non-final part, or when the unpack ended with Error, in which case
                // the next iteration stops.
                if (_unpacked)
                {
                    _UpdateVersionNumber(hotBytes.VersionCode);
                    _RemoveHotBytesPackage(hotBytes);
                    // Reset so the next wait does not pass at once.
                    _unpacked = false;
                }

                index++;
            }
            
            yield return 0;
        }

        // Marks the first full resource download as done, which makes _ChooseDownloadableList skip
        // full updates afterwards.
        if (!Game.Instance().IsResFirstDownloaded)
        {
            Game.Instance().IsResFirstDownloaded = true;
        }
        IsDone = true;

    }

    /// <summary>
    /// False for a null item; otherwise compares the stored checksum exactly.
    /// </summary>
    private bool _IsFileValid(HotBytesItem hotBytes, string checksum)
    {
        if (hotBytes == null)
        {
            return false;
        }

        return  hotBytes.Checksum == checksum;
    }

    private void _UnpackAsync(string hotBytesPath)
    {
        // Unpacking runs on a worker thread that sets _unpacked when done, or Error if it throws.
        Thread unpackThread = new Thread(() =>
        {
            try
            {
                _Unpack(hotBytesPath);
            }
            catch (Exception e)
            {
                Error = "unpack assets failed: " + Path.GetFileName(hotBytesPath);
                Debug.LogError(Error);
                Debug.LogError(e);
            }
        });
        // Returns at once; callers poll _unpacked and Error.
        unpackThread.Start();
    }

    private void _Unpack(string hotBytesPath)
    {
        // Unpacks into persistentDataPath, the parent of the bundle folder, reporting percent
        // through _UpdateUnpackProgress.
        UabPackTool.Unpack(hotBytesPath, Path.GetFullPath(UAB_ROOT_PATH + "/.."), _UpdateUnpackProgress);
        // Runs after unpacking, so it reads whatever uab.list is on disk at that point.
        _RemoveUnusedUabs();
        // Set last, so the waiting coroutine proceeds only after unpack and cleanup; an exception
        // skips it and the thread sets Error instead.
        _unpacked = true;
    }

    private void _RemoveUnusedUabs()
    {
        UabInfo uabInfo = new UabInfo(Path.GetFullPath(UAB_ROOT_PATH + "/../" + UAB_LIST_NAME));
        uabInfo.LoadFromFile();
        foreach (KeyValuePair<string, UabItem> pair in uabInfo.UabsMap)
        {
            // A bundle that is not there, in a folder that is not there either, is skipped.
            string uabPath = Path.Combine(UAB_ROOT_PATH, pair.Key);
            if (pair.Value.IOState == UabIOState.Delete && File.Exists(uabPath))
            {
                File.Delete(uabPath);
            }
        }
    }

    /// <summary>
    /// Sets the in-memory version and saves it to V.txt in persistent data; used both after an
    /// unpack and for rollback.
    /// </summary>
    private void _UpdateVersionNumber(int versionCode)
    {
        Singleton<GameInit>.Instance().CurrentVersion = new GameVersion(versionCode);
        Singleton<GameInit>.Instance().CurrentVersion.Save(Path.Combine(Application.persistentDataPath, "V.txt"));
    }

    /// <summary>
    /// Example with Parts 3 and Name "pack.zip.part03": deletes "pack.zip", then "pack.zip.part01"
    /// to "pack.zip.part03".
    /// </summary>
    private void _RemoveHotBytesPackage(HotBytesItem hotBytes)
    {
        if (hotBytes.Parts == 1)
        {
            string hotBytesPath = Path.Combine(Application.temporaryCachePath, hotBytes.Name);
            if (File.Exists(hotBytesPath))
            {
                File.Delete(hotBytesPath);
            }
        }
        else
        {
            string hotBytesPath = Path.ChangeExtension(Path.Combine(Application.temporaryCachePath, hotBytes.Name), null);
            if (File.Exists(hotBytesPath))
            {
                File.Delete(hotBytesPath);
            }
            for (int i = 0; i < hotBytes.Parts; i++)
            {
                string partPath = hotBytesPath + ".part" + (i + 1).ToString("d2");
                if (File.Exists(partPath))
                {
                    File.Delete(partPath);
                }
            }
        }
    }

    /// <summary>
    /// Walks entries in file order. A full update records its version even when skipped, and later
    /// incremental entries at or below that version are dropped. Full updates are taken only before
    /// the first full download and when their major and minor versions are not above the current
    /// ones. Incremental entries must also be above the current version code. Adds to the list and
    /// totals without clearing them first.
    /// </summary>
    private void _ChooseDownloadableList()
    {
        int lastFullUpdateVersion = 0;
        for (int i = 0; i < _hotBytesInfo.HotBytesList.Count; i++)
        {
            HotBytesItem hotBytes = _hotBytesInfo.HotBytesList[i];
            // Names are used as file paths under the temporary cache, so names resolving outside
            // it are never chosen.
            if (!_IsInCacheFolder(hotBytes.Name))
            {
                Debug.LogError("invalid hot bytes name: " + hotBytes.Name);
                continue;
            }
            if (hotBytes.IsFullUpdate)
            {
                lastFullUpdateVersion = hotBytes.VersionCode;

                if (Game.Instance().IsResFirstDownloaded)
                {
                    continue;
                }

                GameVersion ver = new GameVersion(_hotBytesInfo.HotBytesList[i].VersionCode);
                if (ver.MajorVersion > Singleton<GameInit>.Instance().CurrentVersion.MajorVersion
                    || ver.MinorVersion > Singleton<GameInit>.Instance().CurrentVersion.MinorVersion)
                {
                    continue;
                }
            }
            else
            {
                // Example with IsResFirstDownloaded true and current code 105: full 100,
                // incremental 103 and incremental 107 give lastFullUpdateVersion 100, skip 103 as
                // not above 105, and choose 107.
                if (hotBytes.VersionCode <= lastFullUpdateVersion)
                {
                    continue;
                }
                if (_hotBytesInfo.HotBytesList[i].VersionCode <= Singleton<GameInit>.Instance().CurrentVersion.VersionCode)
                {
                    continue;
                }
            }

            _downloadableList.Add(hotBytes);
            TotalDownloadableCount++;
            TotalDownloadableSize += hotBytes.Size;

            // Items already on disk count toward progress at once.
            if (hotBytes.IsDownloaded)
            {
                DownloadedCount++;
                DownloadedSize += hotBytes.Size;
                CurrentDownloadSize = DownloadedSize;
            }
        }
    }

    /// <summary>
    /// Example: "a/../../x" resolves above the cache folder and fails; the separator added to root
    /// keeps a sibling folder whose name merely starts with the cache folder's name from matching.
    /// </summary>
    private static bool _IsInCacheFolder(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        string root = Path.GetFullPath(Application.temporaryCachePath)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(Application.temporaryCachePath, name));
        return fullPath.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Runs only when a previous res.list exists; the remote data goes to a temporary copy so that
    /// both lists load the same way.
    /// </summary>
    private void _CheckLocalResList(byte[] data, string localPath)
    {
        if (!File.Exists(localPath))
        {
            return;
        }

        string tempResListFilePath = Path.Combine(Application.temporaryCachePath, RES_LIST_FILENAME);
        using (FileStream fs = new FileStream(tempResListFilePath, FileMode.Create, FileAccess.Write))
        {
            fs.Write(data, 0, data.Length);
        }

        HotBytesInfo hotBytesInfoOnRemote = new HotBytesInfo();
        hotBytesInfoOnRemote.Load(tempResListFilePath);

        HotBytesInfo hotBytesInfoOnLocal = new HotBytesInfo();
        hotBytesInfoOnLocal.Load(localPath);
        // A longer local list is deleted and no rollback happens.
        if (hotBytesInfoOnLocal.HotBytesList.Count > hotBytesInfoOnRemote.HotBytesList.Count)
        {
            File.Delete(localPath);
            Debug.Log("delete local res.list.");
            return;
        }

        int rollbackVersion = 0;
        // Entries are compared by position; the first checksum mismatch marks where the lists
        // diverge.
        for (int i = 0; i < hotBytesInfoOnLocal.HotBytesList.Count; i++)
        {
            if (hotBytesInfoOnLocal.HotBytesList[i].Checksum != hotBytesInfoOnRemote.HotBytesList[i].Checksum)
            {
                rollbackVersion = hotBytesInfoOnLocal.HotBytesList[i].VersionCode;
                break;
            }
        }

        // Example: local 101, 102, 103 with a different checksum at 102 sets the version to 101,
        // so 102 onward count as newer than the current version. A mismatch on version 0 rolls
        // nothing back.
        if (rollbackVersion > 0)
        {
            _UpdateVersionNumber(rollbackVersion - 1);
        }
    }

    /// <summary>
    /// Creates the folder if needed and overwrites any existing file.
    /// </summary>
    private void _SaveDownloadedFile(byte[] data, string savedPath)
    {
        string downloadDir = Path.GetDirectoryName(savedPath);
        if (!Directory.Exists(downloadDir))
        {
            Directory.CreateDirectory(downloadDir);
        }

        using (FileStream fs = new FileStream(savedPath, FileMode.Create, FileAccess.Write))
        {
            fs.Write(data, 0, data.Length);
        }
    }

    /// <summary>
    /// Marks entries whose file already sits in the temporary cache, then rewrites res.list; flags
    /// are set here, never cleared.
    /// </summary>
    private void _ModifyDownloadedFlags()
    {
        foreach (HotBytesItem hotBytes in _hotBytesInfo.HotBytesList)
        {
            string localHotBytesFile = Path.Combine(Application.temporaryCachePath, hotBytes.Name);
            if (File.Exists(localHotBytesFile))
            {
                hotBytes.IsDownloaded = true;
            }
        }

        _hotBytesInfo.Save();
    }

    /// <summary>
    /// Called from the unpack worker thread.
    /// </summary>
    private void _UpdateUnpackProgress(int percent)
    {
        this.UnpackPercent = percent;
    }
}
