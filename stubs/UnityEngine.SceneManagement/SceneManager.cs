// Stand-in for UnityEngine.SceneManagement's Scene and SceneManager: scenes are the ones registered with StandIn.Engine (headless).
using StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.ActiveScene };
        }

        /// <summary>Replaces the scene at the end of the current frame; the operation is done then. Null for an unknown scene.</summary>
        public static AsyncOperation LoadSceneAsync(string _sceneName)
        {
            return Engine.LoadSceneAsync(_sceneName);
        }
    }
}
