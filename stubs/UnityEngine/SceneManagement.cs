// Stand-in for Unity's scene management (UnityEngine.SceneManagement) under the stand-in host:
// SceneManager.LoadScene(name) makes a new active scene and raises activeSceneChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int m_handle;
        internal string m_name;
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        static int s_nextHandle = 1;
        static Scene s_active = new Scene { m_handle = s_nextHandle++, m_name = "start" };

        public static event UnityAction<Scene, Scene> activeSceneChanged;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Host-facing: switch the active scene to a new one named `sceneName` and raise the events.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var old = s_active;
            s_active = new Scene { m_handle = s_nextHandle++, m_name = sceneName };
            sceneLoaded?.Invoke(s_active, mode);
            activeSceneChanged?.Invoke(old, s_active);
        }
    }
}

