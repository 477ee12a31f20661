// Stand-in for Unity's UnityEngine.SceneManagement: one scene that is always active and never changes.
using System;

#pragma warning disable CS0067 // events the stand-in never raises

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public int buildIndex { get { return 0; } }
        public string name { get { return "Main"; } }
        public string path { get { return "Assets/Main.unity"; } }

        public bool IsValid()
        {
            return true;
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static int sceneCount { get { return 1; } }

        public static Scene GetActiveScene()
        {
            return new Scene();
        }

        /// <summary>
        /// Any index gives the one scene here; Unity throws for an index outside the loaded scenes.
        /// </summary>
        public static Scene GetSceneAt(int index)
        {
            return new Scene();
        }
    }
}
