// Stand-in for the engine's scene loading: LoadSceneAsync queues the load; while activation is
// held back the operation waits at progress 0.9, and once allowed the next frame loads the scene.

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal string mScene;
        internal bool mDone;

        internal AsyncOperation(string scene)
        {
            mScene = scene;
        }

        public bool allowSceneActivation { get; set; } = true;

        public float progress
        {
            get { return mDone ? 1f : 0.9f; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation(sceneName);
            EngineHost.QueueLoad(op);
            return op;
        }
    }
}
