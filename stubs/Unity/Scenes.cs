// Stand-in for the Unity engine: scene loading, called by the host.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; }

        internal Scene(string name)
        {
            this.name = name;
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Single destroys the scene's root objects (not DontDestroyOnLoad ones); both modes then
        /// raise sceneLoaded. The host adds the new scene's objects after the call.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var obj in Object.Live.ToArray())
                    if (obj is GameObject go && go.InScene && !go.Persistent && go.transform.parent == null)
                        Object.Destroy(go);
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }
    }
}
