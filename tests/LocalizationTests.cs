/*
 * Checks the localization components against the CSV and configured language. LabelLocalizeMgr
 * fills a UILabel's text from its key and extension, and logs an error when the key is empty.
 * TransformLocalizeMgr applies the position, rotation and scale of the entry for the current
 * language. It falls back to the Simple Chinese entry when that language has no enabled entry, and
 * does nothing without a supported component. In the editor it fills in the list of supported
 * languages, one entry each.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LocalizationTests
{
    private static UILabel Label(string key, string extension)
    {
        // As a scene holds it: the fields are set before the object wakes.
        GameObject labelObject = new GameObject("Label");
        // The object is inactive so that Awake waits until the key and extension are set, then
        // runs on SetActive(true).
        labelObject.SetActive(false);
        UILabel label = labelObject.AddComponent<UILabel>();
        LabelLocalizeMgr localize = labelObject.AddComponent<LabelLocalizeMgr>();
        localize.nameInCSV = key;
        localize.extension = extension;
        labelObject.SetActive(true);
        return label;
    }

    [Fact]
    public void LabelShowsTheTextOfItsKey()
    {
        TestSupport.NewInstall();
        Assert.Equal("等级 (最高)", Label("ui_level", "ui_level_suffix").text);
        // An unknown key shows the key itself as text.
        Assert.Equal("no_such_key", Label("no_such_key", null).text);
        // An empty key shows "missing" and logs an error.
        string log = TestSupport.Log(() => Assert.Equal("missing", Label(string.Empty, "ui_level_suffix").text));
        Assert.Contains("[Error] [Label Localization] Forgot to set the name in csv for Label", log);
    }

    /// <summary>
    /// Each call sets the global language, then builds a texture with three entries. The Japanese
    /// entry is disabled, and there is no Korean entry.
    /// </summary>
    private static Transform Texture(RegionLanguage language, bool withTexture = true)
    {
        Singleton<GameCfgManager>.Instance().Language = language;
        GameObject textureObject = new GameObject("Texture");
        if (withTexture)
        {
            textureObject.AddComponent<UITexture>();
        }
        textureObject.AddComponent<TransformLocalizeMgr>().mTransformDataList = new List<TransformData>
        {
            new TransformData { isEnabled = true, language = "Simple Chinese", position = new Vector3(1f, 0f, 0f), scale = Vector3.one },
            new TransformData { isEnabled = true, language = "English", position = new Vector3(5f, 0f, 0f), rotation = new Vector3(0f, 0f, 30f), scale = new Vector3(2f, 2f, 1f) },
            new TransformData { isEnabled = false, language = "Japanese", position = new Vector3(9f, 0f, 0f) },
        };
        // A zero-length frame runs Start, where the entry for the language is applied.
        Engine.RunFrame(0f);
        Object.Destroy(textureObject);
        return textureObject.transform;
    }

    [Fact]
    public void TextureTakesTheTransformOfTheConfiguredLanguage()
    {
        Transform english = Texture(RegionLanguage.English);
        Assert.Equal((5f, 30f, 2f), (english.localPosition.x, english.localEulerAngles.z, english.localScale.x));
        // The Japanese entry is disabled, so the Simple Chinese entry (x 1) is used.
        Assert.Equal(1f, Texture(RegionLanguage.Japanese).localPosition.x);
        // Korean has no entry and falls back to Simple Chinese in the same way.
        Assert.Equal(1f, Texture(RegionLanguage.Korean).localPosition.x);
        // An unsupported language value logs an error, and the Simple Chinese entry still applies.
        string log = TestSupport.Log(() => Assert.Equal(1f, Texture((RegionLanguage)9).localPosition.x));
        Assert.Contains("[Error] [Transform Localization] SDK language is not support", log);
        // Without a UITexture nothing is applied, so x stays 0 and an error is logged.
        log = TestSupport.Log(() => Assert.Equal(0f, Texture(RegionLanguage.English, false).localPosition.x));
        Assert.Contains("has no supported component", log);
    }

    [Fact]
    public void EditorStartFillsOneEntryPerLanguage()
    {
        // The editor path is used only while isEditor is true. The finally block restores it so
        // later tests run the player path.
        Application.isEditor = true;
        try
        {
            GameObject textureObject = new GameObject("Texture");
            textureObject.AddComponent<UITexture>();
            TransformLocalizeMgr localize = textureObject.AddComponent<TransformLocalizeMgr>();
            Engine.RunFrame(0f);
            Object.Destroy(textureObject);

            // A later start, on the list saved by the first, adds no entry again.
            textureObject = new GameObject("Texture");
            textureObject.AddComponent<UITexture>();
            textureObject.AddComponent<TransformLocalizeMgr>().mTransformDataList = localize.mTransformDataList;
            Engine.RunFrame(0f);
            Object.Destroy(textureObject);
            // The second start keeps the same list, with one entry per supported language and in
            // the same order.
            Assert.Equal(TransformLocalizeMgr.SUPPORT_LANGUAGES, localize.mTransformDataList.ConvertAll(t => t.language));
            // The first language's entry starts enabled and the second's disabled.
            Assert.Equal(new[] { true, false }, localize.mTransformDataList.ConvertAll(t => t.isEnabled).GetRange(0, 2));
        }
        finally
        {
            Application.isEditor = false;
        }
    }
}
