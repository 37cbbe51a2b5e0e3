using System.Collections;
using UnityEngine;

/// <summary>
/// The game's main component: on Start it brings the resources up to date from the CDN.
/// </summary>
public class Game : MonoBehaviour
{
    private const string RES_FIRST_DOWNLOADED_KEY = "ResFirstDownloaded";
    private static Game _instance;

    public string[] cdnUrls;
    public string svnVersion;

    public static Game Instance()
    {
        return _instance;
    }

    /// <summary>
    /// Whether the first full download has happened; kept across runs.
    /// </summary>
    public bool IsResFirstDownloaded
    {
        get { return PlayerPrefs.GetInt(RES_FIRST_DOWNLOADED_KEY) == 1; }
        set { PlayerPrefs.SetInt(RES_FIRST_DOWNLOADED_KEY, value ? 1 : 0); }
    }

    public bool IsUpdateFinished { get; private set; }

    void Awake()
    {
        _instance = this;
    }

    IEnumerator Start()
    {
        GameInit gameInit = Singleton<GameInit>.Instance();
        gameInit.SvnVersion = svnVersion;
        gameInit.CurrentVersion = new GameVersion(false);
        CdnStrategy.SetCdn(cdnUrls);
        HotBytesUpdater updater = new HotBytesUpdater(CdnStrategy.GetCdn());
        yield return updater.DownloadHotBytesList();
        // Each other CDN is tried once while the list cannot be had.
        for (int i = 1; i < cdnUrls.Length && !updater.IsResListFileDownloaded; i++)
        {
            updater = new HotBytesUpdater(CdnStrategy.SwitchCdn());
            yield return updater.DownloadHotBytesList();
        }
        if (updater.IsResListFileDownloaded)
        {
            updater.DownloadHotBytes();
            updater.ProcessHotBytes();
            while (!updater.IsDone && string.IsNullOrEmpty(updater.Error))
            {
                yield return null;
            }
        }
        if (updater.IsDone)
        {
            Debug.Log("hot update done, version " + gameInit.CurrentVersion.VersionString);
        }
        else
        {
            Debug.LogError("hot update failed: " + updater.Error);
        }
        IsUpdateFinished = true;
    }
}
