// Part of the plain Unity engine stand-in for this project's host: scene loading over the
// scenes the host registers with EngineHost.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The load happens at the start of the next frame, as Unity's does.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineHost.RequestScene(sceneName, op);
            return op;
        }
    }
}
