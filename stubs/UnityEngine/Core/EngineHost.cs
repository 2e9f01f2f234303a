// Stand-in for the engine player: scene and prefab builders, the frame loop (fixed 1/60 s frames
// with Awake, Start, Update, coroutines and delayed destroys), messages, input and a reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string DataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        static readonly Dictionary<string, Action> mScenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> mPrefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> mPrefabAssets = new Dictionary<string, GameObject>();
        static readonly List<GameObject> mObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> mBehaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> mPendingAwake = new List<MonoBehaviour>();
        static readonly List<Coroutine> mCoroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, int>> mDelayed = new List<KeyValuePair<Object, int>>();
        static readonly List<AsyncOperation> mLoads = new List<AsyncOperation>();
        static readonly Stack<bool> mBuilds = new Stack<bool>();
        static readonly Dictionary<string, MethodInfo> mMethods = new Dictionary<string, MethodInfo>();
        static bool mBuildingAsset;

        internal static event Action Frame;
        internal static event Action Resetting;

        public static void RegisterScene(string name, Action build)
        {
            mScenes[name] = build;
        }

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            mPrefabs[path] = build;
            mPrefabAssets.Remove(path);
        }

        public static IEnumerable<GameObject> SceneObjects
        {
            get { return mObjects.FindAll(go => !go.mDestroyed); }
        }

        /// <summary>
        /// Unlike the engine's LoadScene, which finishes on the next frame, this tears down and
        /// rebuilds at once: unkept root objects are destroyed, the builder runs, and Awake follows
        /// when the build ends.
        /// </summary>
        public static void LoadScene(string name)
        {
            CheckScene(name);
            foreach (GameObject go in mObjects.ToArray())
            {
                if (go.mTransform.mParent == null && !go.mKeep)
                {
                    go.DestroyNow();
                }
            }
            Prune();
            BuildScene(name);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Step();
            }
        }

        public static void RunSeconds(float seconds)
        {
            // Frames are a fixed 1/60 s, so RunSeconds(0.5f) runs 30 frames and anything under
            // 1/120 s rounds to none.
            RunFrames((int)Math.Round(seconds * 60.0));
        }

        public static void SendMessage(GameObject target, string method, object arg)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in target.mComponents.ToArray())
            {
                if (c is MonoBehaviour && !c.mDestroyed)
                {
                    Call((MonoBehaviour)c, method, arg, true);
                }
            }
        }

        public static void Broadcast(string method, object arg)
        {
            foreach (MonoBehaviour b in mBehaviours.ToArray())
            {
                if (!b.mDestroyed && b.mGameObject.activeInHierarchy)
                {
                    Call(b, method, arg, true);
                }
            }
        }

        public static void SetKey(KeyCode key, bool held)
        {
            Input.SetKey(key, held);
        }

        public static void SetMouse(bool pressed, Vector3 position)
        {
            Input.mMouseHeld = pressed;
            Input.mMousePosition = position;
        }

        public static void Reset()
        {
            foreach (GameObject go in mObjects.ToArray())
            {
                go.DestroyNow();
            }
            foreach (GameObject go in mPrefabAssets.Values)
            {
                go.DestroyNow();
            }
            mPrefabAssets.Clear();
            mObjects.Clear();
            mBehaviours.Clear();
            mPendingAwake.Clear();
            mCoroutines.Clear();
            mDelayed.Clear();
            mLoads.Clear();
            mBuilds.Clear();
            mBuildingAsset = false;
            Time.mFrame = 0;
            Input.Reset();
            Application.targetFrameRate = -1;
            Resources.Clear();
            if (Resetting != null)
            {
                Resetting();
            }
        }

        static void Step()
        {
            Time.mFrame++;
            Input.BeginFrame();
            foreach (AsyncOperation op in mLoads.ToArray())
            {
                if (op.allowSceneActivation)
                {
                    mLoads.Remove(op);
                    LoadScene(op.mScene);
                    op.mDone = true;
                }
            }
            WakeAll();
            for (int i = 0; i < mBehaviours.Count; i++)
            {
                MonoBehaviour b = mBehaviours[i];
                if (b.mAwoken && !b.mStarted && Runs(b))
                {
                    b.mStarted = true;
                    // The return value is dropped, so a Start written as an IEnumerator doesn't
                    // run as a coroutine as it would in the engine; this loop calls no FixedUpdate
                    // or LateUpdate.
                    Call(b, "Start", null, false);
                }
            }
            foreach (MonoBehaviour b in mBehaviours.ToArray())
            {
                if (b.mStarted && Runs(b))
                {
                    Call(b, "Update", null, false);
                }
            }
            foreach (Coroutine c in mCoroutines.ToArray())
            {
                if (c.mOwner == null || !c.mOwner.gameObject.activeInHierarchy)
                {
                    c.mDone = true;
                }
                else if (!c.mDone && c.Ready())
                {
                    // Coroutine.Step ignores what the routine yielded, so WaitForSeconds or a
                    // nested routine waits a single frame like null, not as the engine would.
                    c.Step();
                }
            }
            mCoroutines.RemoveAll(c => c.mDone);
            if (Frame != null)
            {
                Frame();
            }
            List<KeyValuePair<Object, int>> due = mDelayed.FindAll(d => d.Value <= Time.mFrame);
            mDelayed.RemoveAll(d => d.Value <= Time.mFrame);
            foreach (KeyValuePair<Object, int> d in due)
            {
                Object.Destroy(d.Key);
            }
            Prune();
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.mDestroyed && b.enabled && b.mGameObject.activeInHierarchy;
        }

        static void Prune()
        {
            mObjects.RemoveAll(go => go.mDestroyed);
            mBehaviours.RemoveAll(b => b.mDestroyed);
            mPendingAwake.RemoveAll(b => b.mDestroyed);
        }

        static void CheckScene(string name)
        {
            if (!mScenes.ContainsKey(name))
            {
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered.");
            }
        }

        static void BuildScene(string name)
        {
            BeginBuild(false);
            try
            {
                mScenes[name]();
            }
            finally
            {
                EndBuild();
            }
        }

        internal static void QueueLoad(AsyncOperation op)
        {
            CheckScene(op.mScene);
            mLoads.Add(op);
        }

        internal static GameObject GetPrefab(string path)
        {
            GameObject asset;
            Func<GameObject> build;
            if (mPrefabAssets.TryGetValue(path, out asset))
            {
                return asset;
            }
            if (!mPrefabs.TryGetValue(path, out build))
            {
                return null;
            }
            BeginBuild(true);
            try
            {
                asset = build();
            }
            finally
            {
                EndBuild();
            }
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            mPrefabAssets[path] = asset;
            return asset;
        }

        // While a build runs, Awake waits: a scene or an Instantiate completes first. Objects
        // made inside a prefab build are assets, outside the scene.
        internal static void BeginBuild(bool asset)
        {
            mBuilds.Push(mBuildingAsset);
            mBuildingAsset = mBuildingAsset || asset;
        }

        internal static void EndBuild()
        {
            mBuildingAsset = mBuilds.Pop();
            WakeAll();
        }

        internal static bool AddObject(GameObject go)
        {
            if (!mBuildingAsset)
            {
                mObjects.Add(go);
            }
            return !mBuildingAsset;
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour && c.mGameObject.mLive)
            {
                mBehaviours.Add((MonoBehaviour)c);
                mPendingAwake.Add((MonoBehaviour)c);
            }
        }

        // Awake for each waiting behaviour whose object is active, in creation order.
        internal static void WakeAll()
        {
            if (mBuilds.Count > 0)
            {
                return;
            }
            for (int i = 0; i < mPendingAwake.Count; i++)
            {
                MonoBehaviour b = mPendingAwake[i];
                if (b.mDestroyed)
                {
                    mPendingAwake.RemoveAt(i);
                    i--;
                }
                else if (b.mGameObject.activeInHierarchy)
                {
                    mPendingAwake.RemoveAt(i);
                    b.mAwoken = true;
                    Call(b, "Awake", null, false);
                    i = -1;
                }
            }
        }

        internal static void AddCoroutine(Coroutine c)
        {
            mCoroutines.Add(c);
        }

        internal static void DestroyLater(Object obj, float seconds)
        {
            // Delays become whole frames: Destroy(obj, 0.5f) gives ceil(30 - 0.001) = 30 frames,
            // the 0.001 keeping a product just over a whole number from adding a frame; the object
            // goes after that frame's Frame event.
            mDelayed.Add(new KeyValuePair<Object, int>(obj, Time.mFrame + (int)Math.Ceiling(seconds * 60.0 - 0.001)));
        }

        // Calls a method by name on the behaviour, private ones too; with an argument, a
        // one-parameter method is preferred over a parameterless one.
        static void Call(MonoBehaviour b, string method, object arg, bool withArg)
        {
            MethodInfo m = withArg ? (FindMethod(b.GetType(), method, 1) ?? FindMethod(b.GetType(), method, 0)) : FindMethod(b.GetType(), method, 0);
            // A method that isn't found is skipped silently, where the engine's SendMessage by
            // default logs an error for a missing receiver.
            if (m != null)
            {
                object[] args = m.GetParameters().Length == 1 ? new object[] { arg } : null;
                m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + parameters;
            MethodInfo found;
            if (mMethods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameters)
                    {
                        found = m;
                        break;
                    }
                }
            }
            mMethods[key] = found;
            return found;
        }
    }
}
