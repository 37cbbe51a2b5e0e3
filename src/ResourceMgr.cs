/*
 * Loads game assets, preferring asset bundle files under HotBytesUpdater.UAB_ROOT_PATH and falling
 * back to Resources. Bundles opened for a single asset are unloaded with Unload(false) straight
 * after, which keeps the loaded object alive. The Lua, CSV, shared and scene bundles are instead
 * kept in static fields until OnSceneLoaded or DoDispose releases them. Lua and CSV bytes go
 * through Encryption.hrgdecrypt before they are returned. An optional static cache keyed by
 * resource path serves repeat loads. Scene loading is expected to pair LoadScene or LoadSceneAsync
 * with a later OnSceneLoaded call, which frees the scene bundle. Helper methods at the end drive
 * Animation and ParticleEmitter components.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// 资源加载类
/// </summary>
public class ResourceMgr
{
    //缓存字典
    private static Dictionary<string, Object> cacheAsset = new Dictionary<string, Object>();
    private static bool _needCache = false;
    /// <summary>
    /// _LoadResource receives this by ref and overwrites it on every cache miss with the bundle
    /// from _LoadFromBundle. By then that bundle has already been unloaded.
    /// </summary>
    static AssetBundle ab = null;
    
    static AssetBundle _luaScriptsAssetBundle;
    static AssetBundle _logicDataAssetBundle;
	
	static AssetBundle _lastSceneAssetBundle;
    static AssetBundle[] _uiDependedAssetBundles;
    static AssetBundle[] _fxDependedAssetBundles;

    public static bool NeedCache
    {
        get { return _needCache; }
        // Setting false also empties cacheAsset. Setting true leaves the cache as it is.
        set
        {
            _needCache = value;
            if (!_needCache)
                cacheAsset.Clear();
        }
    }
	
	public static void LoadDependedBundle()
    {
        // A null array means "not loaded yet". If the deps directory is missing, the array stays
        // null and a later call checks again.
        if(_uiDependedAssetBundles == null)
        {
			string p = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "deps");
            if(Directory.Exists(p))
            {
                string[] uabFiles = Directory.GetFiles(p, "ui_*.uab", SearchOption.TopDirectoryOnly);
                _uiDependedAssetBundles = new AssetBundle[uabFiles.Length];
                for(int i=0; i<uabFiles.Length; ++i)
                {
                    _uiDependedAssetBundles[i] = AssetBundle.LoadFromFile(uabFiles[i]);
                    // A bundle that fails to load is logged but stays in the array as null;
                    // DoDispose skips such entries.
                    if(_uiDependedAssetBundles[i] == null)
                    {
                        Debug.LogError("load depended uab failed: " + uabFiles[i]);
                    }
                }
            }
        }
        if(_fxDependedAssetBundles == null)
        {
			string p = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "deps");
            if(Directory.Exists(p))
            {
                string[] uabFiles = Directory.GetFiles(p, "fx_*.uab", SearchOption.TopDirectoryOnly);
                _fxDependedAssetBundles = new AssetBundle[uabFiles.Length];
                for(int i=0; i<uabFiles.Length; ++i)
                {
                    _fxDependedAssetBundles[i] = AssetBundle.LoadFromFile(uabFiles[i]);
                    if(_fxDependedAssetBundles[i] == null)
                    {
                        Debug.LogError("load depended uab failed: " + uabFiles[i]);
                    }
                }
            }
        }
    }
	
	public static void LoadScene(string sceneName)
    {
		// For example, sceneName "Battle" gives UAB_ROOT_PATH combined with "0gamelevel/battle"
		// plus UAB_FILE_EXT. The bundle is opened before SceneManager loads the scene by name.
		// Without the file, the scene is loaded by name alone.
		string p = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "0gamelevel/" + sceneName.ToLower()) + HotBytesUpdater.UAB_FILE_EXT;
		Debug.Log("Load scene: " + p);
		if(File.Exists(p))
		{
			_lastSceneAssetBundle = AssetBundle.LoadFromFile(p);
			if(_lastSceneAssetBundle == null)
			{
				Debug.LogError("Load scene ab failed: " + p);
			}
		}
		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
	}
	
	public static AsyncOperation LoadSceneAsync(string sceneName)
    {
		string p = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "0gamelevel/" + sceneName.ToLower()) + HotBytesUpdater.UAB_FILE_EXT;
		Debug.Log("Load scene: " + p);
		if(File.Exists(p))
		{
			_lastSceneAssetBundle = AssetBundle.LoadFromFile(p);
			if(_lastSceneAssetBundle == null)
			{
				Debug.LogError("Load scene ab failed: " + p);
			}
		}
		else
		{
			Debug.Log("Scene ab not exist." + p);
		}
		return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
	}
	
	public static void LoadAdditiveScene(string sceneName)
    {
		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }
	
	public static void OnSceneLoaded(int level)
    {
		if(_lastSceneAssetBundle != null)
		{
			// Unload(false) drops the bundle but keeps the objects the loaded scene already uses.
			// Unused assets are then released and a collection is forced.
			_lastSceneAssetBundle.Unload(false);
            _lastSceneAssetBundle = null;
		}
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
	}
    #region 优化

    public static string LoadTextEx(string specificRootPath , string textPath)
    {
        // A loose file at specificRootPath/textPath.txt takes priority. Otherwise the text comes
        // through LoadTextAsset, and the method returns null if neither source exists.
        string outerPath = Path.Combine(specificRootPath, textPath + ".txt");
        if(File.Exists(outerPath))
        {
            using (StreamReader sr = new StreamReader(outerPath))
            {
                return sr.ReadToEnd();
            }
        }

        TextAsset textAsset = LoadTextAsset(textPath);
        return textAsset != null ? textAsset.text : null;
    }

    public static byte[] LoadLua(string luaName)
    {
        byte[] data = null;
        // The lua bundle is opened once and kept. If the file does not exist, the field stays null
        // and every call checks the disk again.
        if(_luaScriptsAssetBundle == null)
        {
            string bundlePath = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "lua" + HotBytesUpdater.UAB_FILE_EXT);
            if(File.Exists(bundlePath))
            {
                _luaScriptsAssetBundle = AssetBundle.LoadFromFile(bundlePath);
            }
        }
        
        if(_luaScriptsAssetBundle != null)
        {
            // For example, luaName "main" gives "Assets/Resources/Lua/main.bytes". If the bundle
            // is open but lacks this asset, the method returns null without trying Resources.
            string assetPath = "Assets/Resources/Lua/" + luaName + ".bytes";

            TextAsset luaScriptFileAsset = _luaScriptsAssetBundle.LoadAsset<TextAsset>(assetPath);
            if(luaScriptFileAsset != null)
            {
                data = luaScriptFileAsset.bytes;
                Encryption.hrgdecrypt(data, data.Length);
            }
            else
            {
                Debug.LogError("Load Lua script file failed! (" + assetPath + ")");
            }  
        }
        else
        {
            TextAsset luaScriptFileAsset = null;
            try
            {
                // Resources is used only when no lua bundle could be opened; it loads "Lua/" plus
                // the name.
                luaScriptFileAsset = Resources.Load("Lua/" + luaName) as TextAsset;
            }
            catch
            {
                Debug.LogWarning("Lua script file does NOT exist! (" + luaName + ")");
            }
            
            if(luaScriptFileAsset != null)
            {
                data = luaScriptFileAsset.bytes;
                Encryption.hrgdecrypt(data, data.Length);
            }
            else
            {
                Debug.LogError("Load Lua script file failed! (" + luaName + ")");
            }
        }
        
        return data;
    }

    public static byte[] LoadCsv(string csvName)
    {
        byte[] data = null;
        // Follows the same pattern as LoadLua, using the csv bundle and the CSV folder: lazy open,
        // no Resources fallback once the bundle is open, and null on failure.
        if(_logicDataAssetBundle == null)
        {
			string bundlePath = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "csv" + HotBytesUpdater.UAB_FILE_EXT);
            if(File.Exists(bundlePath))
            {
                _logicDataAssetBundle = AssetBundle.LoadFromFile(bundlePath);
            }
        }
        
        if(_logicDataAssetBundle != null)
        {
            string assetPath = "Assets/Resources/CSV/" + csvName + ".bytes";

            TextAsset csvFileAsset = _logicDataAssetBundle.LoadAsset<TextAsset>(assetPath);
            if(csvFileAsset != null)
            {
                data = csvFileAsset.bytes;
                Encryption.hrgdecrypt(data, data.Length);
            }
            else
            {
                Debug.LogError("Load csv file failed! (" + csvName + ")");
            }  
        }
        else
        {
            TextAsset csvFileAsset = null;
            try
            {
                csvFileAsset = Resources.Load("CSV/" + csvName) as TextAsset;
            }
            catch
            {
                Debug.LogWarning("Logic data file does NOT exist! (" + csvName + ")");
            }
            
            if(csvFileAsset != null)
            {
                data = csvFileAsset.bytes;
                Encryption.hrgdecrypt(data, data.Length);
            }
            else
            {
                Debug.LogError("Load logic data file failed! (" + csvName + ")");
            }
        }
        
        return data;
    }

    /// <summary>
    /// The "ini" bundle yields the asset at the INI's asset path; an INI that the bundle lacks is
    /// taken from Resources.
    /// </summary>
    public static byte[] LoadIni(string name)
    {
        // file stays null and only appears in the failure log. On failure the method returns null.
        string file = null;
        string res = "INI/" + name;
        string assetName = "Assets/Resources/INI/" + name + ".txt";
        bool inBundle;
        return _LoadResourceOutsideAssets(res, "ini", assetName, file, out inBundle);
    }

    public static byte[] LoadProto()
    {
        string file = null;
        // The name is fixed, so the "pb" bundle and the Pb resource folder are the only places
        // searched.
        string res = "Pb/" + "MG_Sanguo";
        string assetName = "Assets/Resources/Pb/" + "MG_Sanguo" + ".bytes";
        bool inBundle;
        return _LoadResourceOutsideAssets(res, "pb", assetName, file, out inBundle);
    }

    #endregion
	
	public static void DoDispose()
    {
        if(_lastSceneAssetBundle != null)
        {
            // Unload(true) also destroys every asset loaded from these bundles. Only the two
            // arrays are reset to null.
            _lastSceneAssetBundle.Unload(true);
        }
        if(_luaScriptsAssetBundle != null)
        {
            _luaScriptsAssetBundle.Unload(true);
        }
        if(_logicDataAssetBundle != null)
        {
            _logicDataAssetBundle.Unload(true);
        }
        if(_uiDependedAssetBundles != null)
        {
            for(int i=0; i<_uiDependedAssetBundles.Length; ++i)
            {
                if(_uiDependedAssetBundles[i] != null)
                    _uiDependedAssetBundles[i].Unload(true);
            }
            _uiDependedAssetBundles = null;
        }
        if(_fxDependedAssetBundles != null)
        {
            for(int i=0; i<_fxDependedAssetBundles.Length; ++i)
            {
                if(_fxDependedAssetBundles[i] != null)
                    _fxDependedAssetBundles[i].Unload(true);
            }
            _fxDependedAssetBundles = null;
        }
    }
    private static AssetBundle _LoadFromBundle<T>(string bundle, string assetName, ref T o) where T : Object
    {
        AssetBundle ab = null;
		// The bundle file name is the lowercased bundle plus UAB_FILE_EXT. The method returns null
		// when the file is absent or fails to load.
		string uabPath = System.IO.Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, bundle.ToLower() + HotBytesUpdater.UAB_FILE_EXT);
		if(System.IO.File.Exists(uabPath))
		{
			ab = AssetBundle.LoadFromFile(uabPath);
			if(ab == null)
			{
				Debug.LogError(string.Format("load uab[ {0} ] fail!!", uabPath));
			}
		}
		
        if(ab != null)
        {
            if(assetName==null)
            {
                // With no assetName, the first asset of type T in the bundle is taken. Index 0
                // requires the bundle to hold at least one such asset.
                o = ab.LoadAllAssets<T>()[0];
            }
            else
            {
                o = ab.LoadAsset<T>(assetName);
            }
            // Unload(false) frees the bundle while keeping o usable. The returned reference is
            // therefore already unloaded.
            ab.Unload(false);
        }
        return ab;
    }
    private static T _LoadResource<T>(string resName, ref AssetBundle ab, bool cached = true, string bundle = null, string assetName=null) where T : UnityEngine.Object
    {
        T o = null;
        if (cacheAsset.ContainsKey(resName))
        {
            // A cache hit skips loading entirely. A cached object that is not a T comes back as
            // null.
            o = cacheAsset[resName] as T;
        }
        else
        {
            // The bundle name defaults to resName. For example, "UI/Login" looks for ui/login plus
            // UAB_FILE_EXT under the root, then falls back to Resources.Load with the original
            // path.
            ab = _LoadFromBundle<T>(bundle == null? resName : bundle, assetName, ref o);
            if (o == null)
            {
                o = Resources.Load<T>(resName);
            }
            if (o != null && cached)
            {
                cacheAsset[resName] = o;
            }
        }
        return o;
    }

    private static byte[] _LoadResourceOutsideAssets(string resName, string bundle, string assetName, string file, out bool inBundle)
    {
        Object o = null;
        // inBundle ends up true only when the bundle supplied the object; the callers here discard
        // it.
        inBundle = true;
        _LoadFromBundle<Object>(bundle, assetName, ref o);
        if(o==null)
        {
            inBundle = false;
            o = Resources.Load(resName);
        }

        if(o==null){
            Debug.LogError("loadResourceOutsideAssets fail, resName:" + resName + " bundle:" + bundle + " assetName:" + assetName + " file:" + file);
            return null;
        }else{
            // The object is read as a TextAsset to get its raw bytes.
            var textAsset = o as TextAsset;
            return textAsset.bytes;
        }
    }

    private static void _SetUIScale(GameObject goUI)
    {
        UIRoot kUIRoot = goUI.GetComponent<UIRoot>();
        if (kUIRoot != null)
        {
            // Applied only when the root object carries a UIRoot component.
            kUIRoot.maximumHeight = 4000;
        }
    }
    public static T LoadResource<T>(string resPath, bool instantiate = true, bool cached = false, string bundle = null, string assetName=null) where T : UnityEngine.Object
    {
        // Unlike SyncLoadResource, this method lets the caller name a different bundle and asset,
        // and it caches nothing unless cached is true.
        T asset = _LoadResource<T>(resPath, ref ab, cached, bundle, assetName);
        if(asset == null)
        {
            Debug.LogError("LoadResource<T> failed: " + resPath);
            return null;
        }
        T obj = null;
        if(instantiate)
        {
            // Instantiate returns a new copy. With instantiate false, the caller gets the shared
            // asset, which may also sit in the cache.
            obj = Object.Instantiate<T>(asset);
        }
        else
        {
            obj = asset;
        }
        return obj;

    }

    public static void ClearCachedAsset()
    {
        cacheAsset.Clear();
    }

    public static T SyncLoadResource<T>(string resPath, bool instantiate = true, bool addToCache = false) where T : UnityEngine.Object
    {
        // Passes no bundle or asset name, so the bundle is named after resPath and its first asset
        // of type T is used.
        T asset = _LoadResource<T>(resPath, ref ab, addToCache);
        if (asset == null)
        {
            Debug.LogError("SyncLoadResource failed: " + resPath);
            return null;
        }
        T obj = null;
        if (instantiate)
        {
            obj = Object.Instantiate<T>(asset);
        }
        else
        {
            obj = asset;
        }
        return obj;
    }

    public static GameObject SyncLoadResource(string resPath, bool instantiate = true, bool addToCache = false)
    {
        return SyncLoadResource<GameObject>(resPath, instantiate, addToCache);
    }

    //专门用于uiroot，增加scale处理
    public static GameObject LoadUIResources(string resPath, bool addToCache=false)
    {

        // The UI object is always instantiated, so the scale change below affects only this copy.
        GameObject asset = SyncLoadResource(resPath, true, addToCache);
        if(asset == null)
        {
            Debug.LogError("LoadUIResources failed: " + resPath);
            return null;
        }
        _SetUIScale(asset);
        return asset;
    }

    public static Texture2D SyncLoadTexture(string texturePath, bool addToCache=false)
    {

        Object asset = null;
        // The cache is checked whatever addToCache is, so an earlier cached load is always
        // returned.
        if (cacheAsset.TryGetValue(texturePath, out asset))
        {
           return asset as Texture2D;
        }

        Texture2D texture = null;

        AssetBundle bundle = null;
		string uabPath = System.IO.Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, texturePath.ToLower() + HotBytesUpdater.UAB_FILE_EXT);
		if(System.IO.File.Exists(uabPath))
		{
			bundle = AssetBundle.LoadFromFile(uabPath);
		}
               
        if (bundle != null)
        {
			// The first asset name in the bundle is taken as the texture.
			texture = bundle.LoadAsset<Texture2D>(bundle.GetAllAssetNames()[0]);
			bundle.Unload(false);
        }

        if (texture == null)
        {
            try
            {
                texture = Resources.Load(texturePath) as Texture2D;
            }
            catch
            {
                Debug.LogError("Texture does NOT exist! (" + texturePath + ")");
            }
        }
        if (texture != null && addToCache)
        {
            cacheAsset[texturePath] = texture;
        }

        return texture;
    }

    //加载成字符串
    public static string LoadText(string resPath)
    {
        // Loads as a plain Object without instantiating or caching. Failure returns string.Empty,
        // whereas LoadTextEx returns null.
        Object asset = SyncLoadResource<Object>(resPath, false);
        if (asset == null)
        {
            Debug.LogError("LoadText failed: " + resPath);
            return string.Empty;
        }
        TextAsset textAsset = asset as TextAsset;
        return textAsset.text;
    }

    //加载成TextAsset
    public static TextAsset LoadTextAsset(string resPath)
    {
        TextAsset asset = SyncLoadResource<TextAsset>(resPath, false);
        return asset;
    }

    public static AudioClip LoadAudioClip(string resPath)
    {
        AudioClip clip = null;
        AssetBundle bundle = null;
        string uabPath = System.IO.Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, resPath.ToLower() + HotBytesUpdater.UAB_FILE_EXT);
        if(System.IO.File.Exists(uabPath))
        {
        	bundle = AssetBundle.LoadFromFile(uabPath);
        }
               
        if (bundle != null)
        {
			// The bundle's first asset is taken as the clip. Its audio data is loaded before the
			// bundle is unloaded when the clip is Unloaded or Failed. Clips are never cached.
			clip = bundle.LoadAsset<AudioClip>(bundle.GetAllAssetNames()[0]);
			
  	        if(clip.loadState == AudioDataLoadState.Unloaded || clip.loadState == AudioDataLoadState.Failed)
	        {
		        clip.LoadAudioData();
	        }
			
			bundle.Unload(false);
        }
        if (clip == null)
        {
            try
            {
                Object tempClip = Resources.Load(resPath);
				// When the clip is not found in Resources either, the method logs an error and
				// returns null.
				if(tempClip == null)
                {
                    Debug.LogError("Failed to load audio: " + resPath);
                    return null;
                }
				clip = tempClip as AudioClip;
            }
            catch
            {
                Debug.LogError("Audio does NOT exist! (" + resPath + ")");
            }
        }
        return clip;
    }

    public static void CrossfadeAnimation(GameObject kGo, string strAnim, bool inactive = false)
    {
        // Only children whose Animation has a clip named strAnim crossfade. The inactive flag
        // includes inactive children in the search.
        Animation[] kAnims = kGo.GetComponentsInChildren<Animation>(inactive);
        foreach (Animation kAnim in kAnims)
        {
            if (kAnim.GetClip(strAnim) != null)
            {
                kAnim.CrossFade(strAnim);
            }
        }
    }

    public static void ReplayAnimatioinBackwards(GameObject kGo, float fSpeedScale, bool inactive = false)
    {
        Animation[] kAnims = kGo.GetComponentsInChildren<Animation>(inactive);
        foreach (Animation kAnim in kAnims)
        {
            string strName = string.Empty;
            // Finds the state name of the default clip. Animations whose default clip has no state
            // are skipped.
            foreach (AnimationState animState in kAnim)
            {
                if (kAnim.GetComponent<Animation>().clip == animState.clip)
                {
                    strName = animState.name;
                    break;
                }
            }
            if (strName == string.Empty)
            {
                continue;
            }

            kAnim.Stop();
            // A negative speed starting at the clip length plays it from end to start. For
            // example, fSpeedScale 1.5 gives speed -1.5.
            kAnim.GetComponent<Animation>()[strName].speed = -fSpeedScale;
            kAnim.GetComponent<Animation>()[strName].time = kAnim.GetComponent<Animation>()[strName].length;
            kAnim.Play();
        }
    }

    public static void ReplayAnimatioinForwards(GameObject kGo, float fSpeedScale)
    {
        // Only active children are searched here. Playback starts at time 0 with a positive speed.
        Animation[] kAnims = kGo.GetComponentsInChildren<Animation>();
        foreach (Animation kAnim in kAnims)
        {
            string strName = string.Empty;
            foreach (AnimationState animState in kAnim)
            {
                if (kAnim.GetComponent<Animation>().clip == animState.clip)
                {
                    strName = animState.name;
                    break;
                }
            }
            if (strName == string.Empty)
            {
                continue;
            }

            kAnim.Stop();
            kAnim.GetComponent<Animation>()[strName].speed = fSpeedScale;
            kAnim.GetComponent<Animation>()[strName].time = 0f;
            kAnim.Play();
        }
    }

    public static void StartParticleEmitters(GameObject kGo)
    {
        // Enables every ParticleEmitter found on active children and switches its emission on.
        ParticleEmitter[] kParticleEmitters = kGo.GetComponentsInChildren<ParticleEmitter>();
        foreach (ParticleEmitter kParticleEmitter in kParticleEmitters)
        {
            kParticleEmitter.enabled = true;
            kParticleEmitter.emit = true;
        }
    }
}
