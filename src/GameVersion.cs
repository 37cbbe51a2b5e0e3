/*
 * Holds a major.minor.build version and keeps three views of it in step: the parsed numbers, the
 * dotted text and a packed integer code. Each setter recomputes all three from its one input. The
 * code is major*100000 + minor*1000 + build, so "1.2.3" becomes 102003, and SetVersionCode(102003)
 * reads back 1, 2 and 3. Values stay distinct only while minor is at most 99 and build at most
 * 999. Versions come from ResourceMgr text, a string or a code, and Save writes the text form to
 * disk.
 */
using System.IO;
using System;

public class GameVersion
{
    public const string VERSION_FILE_PATH_NAME = "V";
    /// <summary>
    /// buildIn picks between ResourceMgr.LoadText and LoadTextEx under
    /// Application.persistentDataPath; both read the name "V".
    /// </summary>
    public GameVersion(bool buildIn = true)
    {
        if (buildIn)
        {
            this.SetVersionString(ResourceMgr.LoadText(VERSION_FILE_PATH_NAME));
        }
        else
        {
			this.SetVersionString(ResourceMgr.LoadTextEx(UnityEngine.Application.persistentDataPath, VERSION_FILE_PATH_NAME));
        }
    }
    public GameVersion(string versionString)
    {
        this.SetVersionString(versionString);
    }

    public GameVersion(int versionCode)
    {
        this.SetVersionCode(versionCode);
    }
    public int MajorVersion
    {
        get;
        private set;
    }
    public int MinorVersion
    {
        get;
        private set;
    }
    public int BuildVersion
    {
        get;
        private set;
    }
    public string VersionString
    {
        get;
        private set;
    }
    public int VersionCode
    {
        get;
        private set;
    }

    public void SetVersionString(string versionString)
    {
        // A null or empty input becomes "0.0.0", so every part below parses to zero.
        if (string.IsNullOrEmpty(versionString))
        {
            versionString = "0.0.0";
        }
        this.VersionString = versionString;
        // Missing parts default to 0, so "2" gives 2.0.0 and code 200000; parts after the third
        // are ignored, and Convert.ToInt32 throws FormatException on a non-numeric part such as
        // "1.x".
        string[] parts = this.VersionString.Split('.');
        this.MajorVersion = parts.Length > 0 ? Convert.ToInt32(parts[0]) : 0;
        this.MinorVersion = parts.Length > 1 ? Convert.ToInt32(parts[1]) : 0;
        this.BuildVersion = parts.Length > 2 ? Convert.ToInt32(parts[2]) : 0;
        this.VersionCode = this.MajorVersion * 100000 + this.MinorVersion * 1000 + 1 * this.BuildVersion;
    }

    public void SetVersionCode(int versionCode)
    {
        this.VersionCode = versionCode;
        this.MajorVersion = versionCode / 100000;
        // Example: 102003 % 100000 = 2003; 2003 / 1000 = 2 for minor and 2003 % 1000 = 3 for
        // build.
        this.MinorVersion = (versionCode % 100000) / 1000;
        this.BuildVersion = (versionCode % 100000) % 1000;
        this.VersionString = string.Format("{0}.{1}.{2}", this.MajorVersion, this.MinorVersion, this.BuildVersion);
    }

    public void SetBuildVersion(int buildVersion)
    {
        // Only the build part changes; major and minor are kept while the text and code are
        // rebuilt from all three.
        this.BuildVersion = buildVersion;
        this.VersionString = string.Format("{0}.{1}.{2}", this.MajorVersion, this.MinorVersion, this.BuildVersion);
        this.VersionCode = this.MajorVersion * 100000 + this.MinorVersion * 1000 + 1 * this.BuildVersion;
    }

    public void Save(string filePathName)
    {
        string path = Path.GetDirectoryName(filePathName);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);;
        }
        // StreamWriter replaces any existing file, which ends up holding just the version text
        // with no newline.
        using (StreamWriter writer = new StreamWriter(filePathName))
        {
            writer.Write(this.VersionString);
        }
    }
}
