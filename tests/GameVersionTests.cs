/*
 * Checks how GameVersion turns "major.minor.build" text into a numeric code and back. In the code,
 * major counts 100000, minor 1000 and build 1, so "1.2.3" becomes 102003. The test also checks
 * that a saved file is what GameVersion(false) reads back.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class GameVersionTests
{
    [Fact]
    public void ReadsConvertsAndSavesTheVersion()
    {
        TestSupport.NewInstall();
        Assert.Equal("1.0.0", new GameVersion(true).VersionString);
        // 1.0.0 gives 1 × 100000 + 0 × 1000 + 0 = 100000.
        Assert.Equal(100000, new GameVersion(false).VersionCode);

        new GameVersion("1.2.3").Save(Path.Combine(Application.persistentDataPath, "V.txt"));
        // The version was just written to V.txt under persistentDataPath, and GameVersion(false)
        // reads it back as 102003.
        GameVersion saved = new GameVersion(false);
        Assert.Equal(102003, saved.VersionCode);
        Assert.Equal("1.2.3", new GameVersion(102003).VersionString);

        // Build 7 replaces only the last field, so the text becomes "1.2.7" and the code becomes
        // 102000 + 7 = 102007.
        saved.SetBuildVersion(7);
        Assert.Equal(("1.2.7", 102007), (saved.VersionString, saved.VersionCode));
        string newFolderFile = Path.Combine(Application.temporaryCachePath, "a", "b", "V.txt");
        // Folders "a" and "b" do not exist yet, so Save has to create them before writing the
        // file.
        saved.Save(newFolderFile);
        Assert.Equal("1.2.7", File.ReadAllText(newFolderFile));
    }

    [Fact]
    public void EmptyTextIsVersionZero()
    {
        GameVersion version = new GameVersion(string.Empty);
        Assert.Equal(("0.0.0", 0, 0), (version.VersionString, version.VersionCode, version.MajorVersion));
    }
}
