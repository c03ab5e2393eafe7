// Part of the plain Unity engine stand-in for this project's host: scene loading over the
// scenes the host registers with EngineHost.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get { return name != null; } }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        // The load happens at the start of the next frame, as Unity's does.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineHost.RequestScene(sceneName, op);
            return op;
        }
        public static void LoadScene(string sceneName) { EngineHost.RequestScene(sceneName, null); }
        public static Scene GetActiveScene() { return new Scene { name = EngineHost.ActiveScene }; }
    }
}
