// Stand-in for the engine's scene loading: LoadSceneAsync queues the load; while activation is
// held back the operation waits at progress 0.9, and once allowed the next frame loads the scene.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal string mScene;
        internal SceneManagement.LoadSceneMode mMode;
        internal bool mDone;

        internal AsyncOperation(string scene, SceneManagement.LoadSceneMode mode)
        {
            mScene = scene;
            mMode = mode;
        }

        public bool allowSceneActivation { get; set; } = true;

        public bool isDone
        {
            get { return mDone; }
        }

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
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation(sceneName, mode);
            EngineHost.QueueLoad(op);
            return op;
        }
    }
}
