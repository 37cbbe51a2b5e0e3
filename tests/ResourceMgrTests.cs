/*
 * Covers ResourceMgr's loaders against asset bundles written by TestSupport and against the
 * Resources folder. Text, Lua, CSV, INI and proto data come from a named bundle when one exists,
 * and from Resources or nothing otherwise. Objects are looked up in the asset cache, then in a
 * bundle named after the lower-cased path, then in Resources. Scene bundles stay loaded until
 * OnSceneLoaded, and shared "deps" bundles until DoDispose. The animation helpers play, reverse or
 * restart every Animation under an object.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ResourceMgrTests
{
    private static string Text(byte[] data)
    {
        // Null stays null, so a missing asset can be told apart from empty text.
        return data == null ? null : Encoding.UTF8.GetString(data);
    }

    [Fact]
    public void LoadsTextDataFromBundlesOrElseResources()
    {
        TestSupport.NewInstall();
        Assert.Equal("1.0.0", ResourceMgr.LoadText("V"));
        // A missing text logs an error and returns an empty string, not null.
        Assert.Contains("[Error] LoadText failed: NoSuchText", TestSupport.Log(() => Assert.Equal(string.Empty, ResourceMgr.LoadText("NoSuchText"))));
        File.WriteAllText(Path.Combine(Application.temporaryCachePath, "V.txt"), "2.0.0");
        // LoadTextEx reads "<folder>/V.txt" directly, so the cached file's "2.0.0" wins over the
        // built-in 1.0.0.
        Assert.Equal("2.0.0", ResourceMgr.LoadTextEx(Application.temporaryCachePath, "V"));
        Assert.Equal("V", ResourceMgr.LoadTextAsset("V").name);

        Assert.StartsWith("ui_start,", Text(ResourceMgr.LoadCsv("Language")));
        Assert.Contains("Load Lua script file failed! (main)", TestSupport.Log(() => Assert.Null(ResourceMgr.LoadLua("main"))));
        // No game INI exists in Resources, so null is returned.
        Assert.Null(ResourceMgr.LoadIni("game"));

        // Each data type has its own bundle. The asset paths inside keep the Resources folder
        // layout (Lua/, CSV/, INI/, Pb/).
        TestSupport.Bundle("lua.uab", ("Assets/Resources/Lua/main.bytes", "print(1)"));
        TestSupport.Bundle("csv.uab", ("Assets/Resources/CSV/Language.bytes", "k,v"));
        TestSupport.Bundle("ini.uab", ("Assets/Resources/INI/audio.txt", "[audio]"), ("Assets/Resources/INI/game.txt", "[game]"));
        TestSupport.Bundle("pb.uab", ("Assets/Resources/Pb/MG_Sanguo.bytes", "proto"));
        Assert.Equal("print(1)", Text(ResourceMgr.LoadLua("main")));
        // A name missing from an existing bundle gives null.
        Assert.Null(ResourceMgr.LoadLua("other"));
        Assert.Equal("k,v", Text(ResourceMgr.LoadCsv("Language")));
        Assert.Equal("[game]", Text(ResourceMgr.LoadIni("game")));
        Assert.Equal("proto", Text(ResourceMgr.LoadProto()));
        // A fresh install removes these bundles so they don't leak into later tests.
        TestSupport.NewInstall();
    }

    [Fact]
    public void LoadsObjectsThroughTheCache()
    {
        TestSupport.NewInstall();
        const string LINE = "Scene/Material/default_line_mtl";
        Material asset = ResourceMgr.SyncLoadResource<Material>(LINE, false);
        // With the default arguments LoadResource returns a copy. Passing false returns the loaded
        // asset itself.
        Material copy = ResourceMgr.LoadResource<Material>(LINE);
        Assert.NotSame(asset, copy);
        Assert.Same(asset, ResourceMgr.LoadResource<Material>(LINE, false));

        // A bundle named after the lower-cased path wins over Resources; the cache keeps an asset
        // only when asked, and wins over both.
        string bundle = TestSupport.Bundle("scene/material/default_line_mtl.uab", ("Assets/Art/bundled.mat", ""));
        // The path "Scene/Material/default_line_mtl" is lower-cased into the bundle name, and the
        // bundled material wins over Resources.
        Assert.Equal("bundled", ResourceMgr.SyncLoadResource<Material>(LINE, false).name);
        Assert.Equal("bundled", ResourceMgr.SyncLoadResource<Material>(LINE, false, true).name);
        File.Delete(bundle);
        // The bundle is gone, but the default call still returns the material cached by the call
        // with true.
        Assert.Equal("bundled", ResourceMgr.SyncLoadResource<Material>(LINE).name);
        ResourceMgr.NeedCache = false;
        Assert.Equal("default_line_mtl", ResourceMgr.SyncLoadResource<Material>(LINE, false, true).name);
        TestSupport.Bundle("scene/material/default_line_mtl.uab", ("Assets/Art/bundled.mat", ""));
        Assert.Equal("default_line_mtl", ResourceMgr.SyncLoadResource<Material>(LINE).name);
        // Only after the cache is cleared does the reinstalled bundle's material load again.
        ResourceMgr.ClearCachedAsset();
        Assert.Equal("bundled", ResourceMgr.SyncLoadResource<Material>(LINE).name);
        // A missing object logs an error and returns null.
        Assert.Contains("LoadResource<T> failed: UI/Panel", TestSupport.Log(() => Assert.Null(ResourceMgr.LoadResource<GameObject>("UI/Panel"))));

        TestSupport.Bundle("ui/panel.uab", ("Assets/UI/Panel.prefab", "UIRoot\nUILabel"));
        GameObject panel = ResourceMgr.LoadUIResources("UI/Panel", true);
        // The UI loader returns the panel with maximumHeight 4000. A plain load of the same
        // prefab, below, has 1536.
        Assert.Equal(4000, panel.GetComponent<UIRoot>().maximumHeight);
        Assert.NotNull(panel.GetComponent<UILabel>());
        Assert.Equal(1536, ResourceMgr.SyncLoadResource("UI/Panel", false).GetComponent<UIRoot>().maximumHeight);

        TestSupport.Bundle("tex/arrow.uab", ("Assets/Tex/Arrow.png", ""));
        TestSupport.Bundle("sound/hit.uab", ("Assets/Sound/Hit.wav", ""));
        // The texture takes its bundled name in lower case, "arrow".
        Assert.Equal("arrow", ResourceMgr.SyncLoadTexture("Tex/Arrow").name);
        // A path with no bundle falls back to the texture in Resources.
        Assert.Equal("spline_arrow_diff", ResourceMgr.SyncLoadTexture("Geometries/spline_arrow_diff").name);
        Assert.Null(ResourceMgr.SyncLoadTexture("Tex/None"));
        Assert.Equal(AudioDataLoadState.Loaded, ResourceMgr.LoadAudioClip("Sound/Hit").loadState);
        Assert.Null(ResourceMgr.LoadAudioClip("Sound/None"));
        // No bundle is left loaded after these object, texture and audio loads.
        Assert.Empty(AssetBundle.GetAllLoadedAssetBundles());
        TestSupport.NewInstall();
    }

    [Fact]
    public void LoadsScenesAndSharedBundles()
    {
        TestSupport.NewInstall();
        // Scene bundles are found under "0gamelevel/", named after the lower-cased scene name.
        TestSupport.Bundle("0gamelevel/battle.uab", ("Assets/Scenes/Battle.unity", ""));
        ResourceMgr.LoadScene("Battle");
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        // The scene's bundle stays loaded until OnSceneLoaded unloads it.
        Assert.Equal(new[] { "battle.uab" }, AssetBundle.GetAllLoadedAssetBundles().Select(b => b.name));
        ResourceMgr.OnSceneLoaded(1);
        Assert.Empty(AssetBundle.GetAllLoadedAssetBundles());

        // The async load is already done when it returns, and it keeps its bundle loaded in the
        // same way.
        Assert.True(ResourceMgr.LoadSceneAsync("Battle").isDone);
        Assert.Single(AssetBundle.GetAllLoadedAssetBundles());
        ResourceMgr.OnSceneLoaded(1);
        // Hud has no bundle, yet it still loads as a second scene beside Battle.
        ResourceMgr.LoadAdditiveScene("Hud");
        Assert.Equal(("Battle", "Hud"), (SceneManager.GetSceneAt(0).name, SceneManager.GetSceneAt(1).name));

        TestSupport.Bundle("deps/ui_common.uab", ("Assets/UI/a.prefab", ""));
        TestSupport.Bundle("deps/fx_common.uab", ("Assets/Fx/b.prefab", ""));
        TestSupport.Bundle("deps/other.uab", ("Assets/c.prefab", ""));
        string log = TestSupport.Log(() =>
        {
            // A second call must not load the shared bundles twice, which the error check below
            // confirms.
            ResourceMgr.LoadDependedBundle();
            ResourceMgr.LoadDependedBundle();
        });
        Assert.DoesNotContain("[Error]", log);
        // Of the deps bundles, only ui_common and fx_common are loaded, and "other" is not.
        Assert.Equal(new[] { "fx_common.uab", "ui_common.uab" }, AssetBundle.GetAllLoadedAssetBundles().Select(b => b.name).OrderBy(n => n));
        // DoDispose unloads the shared bundles.
        ResourceMgr.DoDispose();
        Assert.Empty(AssetBundle.GetAllLoadedAssetBundles());
        TestSupport.NewInstall();
    }

    /// <summary>
    /// Each clip sits on its own child, so every helper has to search the children of the object it
    /// is given.
    /// </summary>
    private static Animation AddAnimation(GameObject parent, string clipName, float length)
    {
        GameObject child = new GameObject(clipName);
        child.transform.parent = parent.transform;
        Animation animation = child.AddComponent<Animation>();
        animation.clip = new AnimationClip { name = clipName, length = length };
        animation.AddClip(animation.clip, clipName);
        return animation;
    }

    [Fact]
    public void PlaysAnimationsAndEmitters()
    {
        GameObject fx = new GameObject("Fx");
        Animation walk = AddAnimation(fx, "walk", 1.5f);
        Animation idle = AddAnimation(fx, "idle", 2f);
        ParticleEmitter emitter = idle.gameObject.AddComponent<ParticleEmitter>();

        // Crossfade plays only the Animation holding the named clip.
        ResourceMgr.CrossfadeAnimation(fx, "walk");
        Assert.Equal((true, false), (walk.isPlaying, idle.isPlaying));

        // Playing backwards sets the speed to minus the given value, puts each clip at its end
        // (its length), and plays it.
        ResourceMgr.ReplayAnimatioinBackwards(fx, 2f);
        Assert.Equal((-2f, 1.5f), (walk["walk"].speed, walk["walk"].time));
        Assert.Equal((-2f, 2f, true), (idle["idle"].speed, idle["idle"].time, idle.isPlaying));

        // Playing forwards puts the clip back at time 0 with the given speed.
        ResourceMgr.ReplayAnimatioinForwards(fx, 0.5f);
        Assert.Equal((0.5f, 0f, true), (walk["walk"].speed, walk["walk"].time, walk.isPlaying));

        // The emitter on a child is both enabled and emitting.
        ResourceMgr.StartParticleEmitters(fx);
        Assert.Equal((true, true), (emitter.enabled, emitter.emit));
        Object.Destroy(fx);
    }
}
