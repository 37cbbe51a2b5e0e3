using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class CdnStrategyTests
{
    private static readonly string[] URLS = { "http://a/", "http://b/", "http://c/" };

    [Fact]
    public void PicksKeepsAndSwitchesCdnsAcrossStarts()
    {
        TestSupport.NewInstall();
        CdnStrategy.SetCdn(new[] { URLS[0], URLS[1] });
        Assert.Equal(URLS[0], CdnStrategy.GetCdn());
        Assert.Equal(URLS[0], CdnStrategy.GetCdn());
        Assert.Equal(URLS[1], CdnStrategy.SwitchCdn());
        Dictionary<string, CdnState> stored = JsonMapper.ToObject<Dictionary<string, CdnState>>(PlayerPrefs.GetString("CdnInfo"));
        Assert.Equal(CdnState.OutOfService, stored[URLS[0]]);
        Assert.Equal(CdnState.InUse, stored[URLS[1]]);

        // The next start keeps those states and goes on with the CDN in use.
        TestSupport.NewStart();
        CdnStrategy.SetCdn(URLS);
        Assert.Equal(URLS[1], CdnStrategy.GetCdn());
    }

    [Fact]
    public void StoredStatesDecideTheChoice()
    {
        TestSupport.NewInstall();
        Assert.Equal(string.Empty, CdnStrategy.SwitchCdn());

        // A table where every URL is out of service is dropped: all are available again.
        PlayerPrefs.SetString("CdnInfo", "{\"http://a/\":2,\"http://b/\":2}");
        CdnStrategy.SetCdn(new[] { URLS[0], URLS[1] });
        Assert.Equal(URLS[0], CdnStrategy.GetCdn());

        // A URL stored in use is taken as the current one.
        TestSupport.NewStart();
        PlayerPrefs.SetString("CdnInfo", "{\"http://c/\":3}");
        CdnStrategy.SetCdn(URLS);
        Assert.Equal(URLS[2], CdnStrategy.GetCdn());

        TestSupport.NewStart();
        CdnStrategy.SetCdn(URLS);
        Assert.Contains(CdnStrategy.GetCdn(true), URLS);
    }
}
