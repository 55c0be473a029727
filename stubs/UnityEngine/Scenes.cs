// Stand-in for Unity's UnityEngine.SceneManagement: scenes are builders registered by the host (EngineHost.RegisterScene); switches happen at end of frame.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene(EngineHost.activeScene ?? "");
        }

        public static void LoadScene(string sceneName)
        {
            if (!EngineHost.HasScene(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            EngineHost.pendingScene = sceneName;
        }

        internal static void RaiseLoaded(string name)
        {
            if (sceneLoaded == null)
            {
                return;
            }
            Scene scene = GetActiveScene();
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    // Always reports Single, since LoadScene here takes no mode and never loads a
                    // scene additively.
                    handler(scene, LoadSceneMode.Single);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Clear()
        {
            sceneLoaded = null;
        }
    }
}
