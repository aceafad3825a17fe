// Stand-in for UnityEngine.SceneManagement: one scene, the one EngineLoop.LoadScene built; loading another only logs.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { name = "Scene", buildIndex = 0 };

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored here, whereas Unity adds the scene alongside for Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Debug.Log("SceneManager.LoadScene: " + sceneName);
        public static void LoadScene(int sceneBuildIndex) => Debug.Log("SceneManager.LoadScene: " + sceneBuildIndex);
    }
}
