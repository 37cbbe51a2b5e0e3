// Stand-in for the Unity engine's assets (UnityEngine): Resources reads the Resources folder beside
// the program, an AssetBundle is a zip file of assets under their asset paths. A file's extension
// gives the asset's type: .txt/.bytes/.csv a TextAsset, .png/.jpg a Texture2D, .wav/.ogg an
// AudioClip, .mat a Material, .obj a model (a GameObject with the mesh), .prefab a GameObject with
// the components named in the file, one type name a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
    }

    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed,
    }

    public class AudioClip : Object
    {
        public AudioDataLoadState loadState { get; private set; }

        public bool LoadAudioData()
        {
            // No audio is decoded here, and the state turns Loaded at once; Unity loads the clip's
            // sample data.
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get { return clip.length; } }
    }

    public class Animation : Component, IEnumerable
    {
        private readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        public bool isPlaying { get; private set; }

        public AnimationState this[string name] { get { return m_states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_states.Add(new AnimationState { name = newName, clip = clip });
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = this[name];
            return state == null ? null : state.clip;
        }

        public void CrossFade(string animation)
        {
            // There is no fade here, and other states are not stopped: isPlaying is only raised
            // when the state exists. Unity fades over a default time.
            isPlaying |= this[animation] != null;
        }

        /// <summary>
        /// Plays the default clip from the time its state holds.
        /// </summary>
        public bool Play()
        {
            // Nothing plays or advances here: isPlaying only records whether a default clip is
            // set, and each state's time stays as it was.
            isPlaying = clip != null;
            return isPlaying;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public IEnumerator GetEnumerator()
        {
            return m_states.GetEnumerator();
        }
    }

    public class ParticleEmitter : Component
    {
        public bool enabled { get; set; }
        public bool emit { get; set; }
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Always done here, whereas Unity's operations complete over later frames.
        /// </summary>
        public bool isDone { get { return true; } }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object asset;
            if (s_loaded.TryGetValue(path, out asset))
            {
                return asset;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(file);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string candidate in Directory.GetFiles(folder))
            {
                if (Path.GetFileNameWithoutExtension(candidate) == Path.GetFileName(file))
                {
                    asset = AssetFile.Read(candidate, File.ReadAllBytes(candidate));
                    if (asset != null)
                    {
                        s_loaded[path] = asset;
                        return asset;
                    }
                }
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // This drops every cached asset, used or not, and is done at once. Unity frees only
            // the assets that nothing references.
            s_loaded.Clear();
            return new AsyncOperation();
        }
    }

    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        private readonly Dictionary<string, byte[]> m_entries = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();
        private string m_path;

        /// <summary>
        /// Null for a missing file, a file that is not a zip, or a bundle already loaded.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath))
            {
                return null;
            }
            if (s_loaded.Exists(b => b.m_path == fullPath))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle bundle = new AssetBundle { name = Path.GetFileName(path), m_path = fullPath };
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(fullPath))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        using (Stream input = entry.Open())
                        using (MemoryStream data = new MemoryStream())
                        {
                            input.CopyTo(data);
                            bundle.m_entries[entry.FullName.ToLowerInvariant()] = data.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
            s_loaded.Add(bundle);
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return s_loaded.ToArray();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            string key = name.ToLowerInvariant();
            // Only the full asset path inside the zip finds an asset here, in any letter case.
            // Unity also accepts the asset's bare name.
            return m_entries.ContainsKey(key) ? _Asset(key) as T : null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return m_entries.Keys.Select(_Asset).OfType<T>().ToArray();
        }

        public string[] GetAllAssetNames()
        {
            return m_entries.Keys.ToArray();
        }

        /// <summary>
        /// With unloadAllLoadedObjects the assets loaded from the bundle are destroyed too.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_assets.Values)
                {
                    Destroy(asset);
                }
            }
            s_loaded.Remove(this);
            Destroy(this);
        }

        private Object _Asset(string key)
        {
            Object asset;
            if (!m_assets.TryGetValue(key, out asset))
            {
                asset = AssetFile.Read(key, m_entries[key]);
                m_assets[key] = asset;
            }
            return asset;
        }
    }

    internal static class AssetFile
    {
        public static Object Read(string path, byte[] data)
        {
            Object asset;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".txt":
                case ".bytes":
                case ".csv":
                    asset = new TextAsset(data);
                    break;
                case ".png":
                case ".jpg":
                    // The image's bytes are never read, so the texture is empty, and the same goes
                    // for audio clips; Unity imports the file's contents.
                    asset = new Texture2D();
                    break;
                case ".wav":
                case ".ogg":
                    asset = new AudioClip();
                    break;
                case ".mat":
                    asset = new Material(null);
                    break;
                case ".obj":
                    asset = _ReadModel(Encoding.UTF8.GetString(data));
                    break;
                case ".prefab":
                    asset = _ReadPrefab(Encoding.UTF8.GetString(data));
                    break;
                default:
                    return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        /// <summary>
        /// Every corner of a face ("f v/vt ...") becomes a vertex of its own; polygons are split
        /// into a fan of triangles.
        /// </summary>
        private static GameObject _ReadModel(string text)
        {
            List<Vector3> positions = new List<Vector3>();
            List<Vector2> texCoords = new List<Vector2>();
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            // Only v, vt and f lines are read, so normals, groups and materials in the file are
            // dropped, unlike Unity's model import.
            foreach (string line in text.Split('\n'))
            {
                string[] parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                float[] n = parts.Skip(1).Select(p => float.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f).ToArray();
                if (parts[0] == "v")
                {
                    positions.Add(new Vector3(n[0], n[1], n[2]));
                }
                else if (parts[0] == "vt")
                {
                    texCoords.Add(new Vector2(n[0], n[1]));
                }
                else if (parts[0] == "f")
                {
                    int first = vertices.Count;
                    for (int i = 1; i < parts.Length; i++)
                    {
                        string[] index = parts[i].Split('/');
                        vertices.Add(positions[int.Parse(index[0]) - 1]);
                        uv.Add(index.Length > 1 && index[1].Length > 0 ? texCoords[int.Parse(index[1]) - 1] : Vector2.zero);
                        if (i >= 3)
                        {
                            triangles.AddRange(new[] { first, vertices.Count - 2, vertices.Count - 1 });
                        }
                    }
                }
            }
            Mesh mesh = new Mesh { vertices = vertices.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateBounds();
            GameObject model = new GameObject("model", false);
            model.AddComponent<MeshFilter>().sharedMesh = mesh;
            model.AddComponent<MeshRenderer>();
            return model;
        }

        private static GameObject _ReadPrefab(string text)
        {
            GameObject prefab = new GameObject("prefab", false);
            foreach (string line in text.Split('\n'))
            {
                string typeName = line.Trim();
                Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(_Types)
                    .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
                if (type != null)
                {
                    prefab.AddComponent(type);
                }
                else if (typeName.Length > 0)
                {
                    Debug.LogWarning("The referenced script (" + typeName + ") on this prefab is missing!");
                }
            }
            return prefab;
        }

        private static IEnumerable<Type> _Types(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
