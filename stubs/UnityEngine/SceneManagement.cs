// Stand-in for the Unity engine's scene manager (UnityEngine.SceneManagement): scenes are not
// loaded, only recorded; the first scene of the list is the active one.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly List<Scene> s_scenes = new List<Scene>();

        public static Scene GetActiveScene()
        {
            return s_scenes.Count > 0 ? s_scenes[0] : new Scene();
        }

        public static Scene GetSceneAt(int index)
        {
            return s_scenes[index];
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                s_scenes.Clear();
            }
            s_scenes.Add(new Scene { name = sceneName });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation();
        }
    }
}
