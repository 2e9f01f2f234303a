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

        static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> sPrefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> sPrefabAssets = new Dictionary<string, GameObject>();
        static readonly List<GameObject> sObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> sPendingAwake = new List<MonoBehaviour>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, int>> sDelayed = new List<KeyValuePair<Object, int>>();
        static readonly List<AsyncOperation> sLoads = new List<AsyncOperation>();
        static readonly Stack<bool> sBuilds = new Stack<bool>();
        static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
        static bool sBuildingAsset;

        internal static event Action Frame;
        internal static event Action Resetting;

        public static void RegisterScene(string name, Action build)
        {
            sScenes[name] = build;
        }

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            sPrefabs[path] = build;
            sPrefabAssets.Remove(path);
        }

        public static IEnumerable<GameObject> SceneObjects
        {
            get { return sObjects.FindAll(go => !go.mDestroyed); }
        }

        public static void LoadScene(string name)
        {
            CheckScene(name);
            foreach (GameObject go in sObjects.ToArray())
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
            foreach (MonoBehaviour b in sBehaviours.ToArray())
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
            Input.sMouseHeld = pressed;
            Input.sMousePosition = position;
        }

        public static void Reset()
        {
            foreach (GameObject go in sObjects.ToArray())
            {
                go.DestroyNow();
            }
            foreach (GameObject go in sPrefabAssets.Values)
            {
                go.DestroyNow();
            }
            sPrefabAssets.Clear();
            sObjects.Clear();
            sBehaviours.Clear();
            sPendingAwake.Clear();
            sCoroutines.Clear();
            sDelayed.Clear();
            sLoads.Clear();
            sBuilds.Clear();
            sBuildingAsset = false;
            Time.sFrame = 0;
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
            Time.sFrame++;
            Input.BeginFrame();
            foreach (AsyncOperation op in sLoads.ToArray())
            {
                if (op.allowSceneActivation)
                {
                    sLoads.Remove(op);
                    if (op.mMode == SceneManagement.LoadSceneMode.Single)
                    {
                        LoadScene(op.mScene);
                    }
                    else
                    {
                        BuildScene(op.mScene);
                    }
                    op.mDone = true;
                }
            }
            WakeAll();
            for (int i = 0; i < sBehaviours.Count; i++)
            {
                MonoBehaviour b = sBehaviours[i];
                if (b.mAwoken && !b.mStarted && Runs(b))
                {
                    b.mStarted = true;
                    Call(b, "Start", null, false);
                }
            }
            foreach (MonoBehaviour b in sBehaviours.ToArray())
            {
                if (b.mStarted && Runs(b))
                {
                    Call(b, "Update", null, false);
                }
            }
            foreach (Coroutine c in sCoroutines.ToArray())
            {
                if (c.mOwner == null || !c.mOwner.gameObject.activeInHierarchy)
                {
                    c.mDone = true;
                }
                else if (!c.mDone && c.Ready())
                {
                    c.Step();
                }
            }
            sCoroutines.RemoveAll(c => c.mDone);
            if (Frame != null)
            {
                Frame();
            }
            List<Object> due = new List<Object>();
            sDelayed.RemoveAll(d => d.Value <= Time.sFrame && Due(due, d.Key));
            foreach (Object o in due)
            {
                Object.Destroy(o);
            }
            Prune();
        }

        static bool Due(List<Object> due, Object o)
        {
            due.Add(o);
            return true;
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.mDestroyed && b.enabled && b.mGameObject.activeInHierarchy;
        }

        static void Prune()
        {
            sObjects.RemoveAll(go => go.mDestroyed);
            sBehaviours.RemoveAll(b => b.mDestroyed);
            sPendingAwake.RemoveAll(b => b.mDestroyed);
        }

        static void CheckScene(string name)
        {
            if (!sScenes.ContainsKey(name))
            {
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered.");
            }
        }

        static void BuildScene(string name)
        {
            BeginBuild(false);
            try
            {
                sScenes[name]();
            }
            finally
            {
                EndBuild();
            }
        }

        internal static void QueueLoad(AsyncOperation op)
        {
            CheckScene(op.mScene);
            sLoads.Add(op);
        }

        internal static GameObject GetPrefab(string path)
        {
            GameObject asset;
            Func<GameObject> build;
            if (sPrefabAssets.TryGetValue(path, out asset))
            {
                return asset;
            }
            if (!sPrefabs.TryGetValue(path, out build))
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
            sPrefabAssets[path] = asset;
            return asset;
        }

        // While a build runs, Awake waits: a scene or an Instantiate completes first. Objects
        // made inside a prefab build are assets, outside the scene.
        internal static void BeginBuild(bool asset)
        {
            sBuilds.Push(sBuildingAsset);
            sBuildingAsset = sBuildingAsset || asset;
        }

        internal static void EndBuild()
        {
            sBuildingAsset = sBuilds.Pop();
            WakeAll();
        }

        internal static bool AddObject(GameObject go)
        {
            if (!sBuildingAsset)
            {
                sObjects.Add(go);
            }
            return !sBuildingAsset;
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour && c.mGameObject.mLive)
            {
                sBehaviours.Add((MonoBehaviour)c);
                sPendingAwake.Add((MonoBehaviour)c);
            }
        }

        // Awake for each waiting behaviour whose object is active, in creation order.
        internal static void WakeAll()
        {
            if (sBuilds.Count > 0)
            {
                return;
            }
            for (int i = 0; i < sPendingAwake.Count; i++)
            {
                MonoBehaviour b = sPendingAwake[i];
                if (b.mDestroyed)
                {
                    sPendingAwake.RemoveAt(i);
                    i--;
                }
                else if (b.mGameObject.activeInHierarchy)
                {
                    sPendingAwake.RemoveAt(i);
                    b.mAwoken = true;
                    Call(b, "Awake", null, false);
                    i = -1;
                }
            }
        }

        internal static void AddCoroutine(Coroutine c)
        {
            sCoroutines.Add(c);
        }

        internal static void DestroyLater(Object obj, float seconds)
        {
            sDelayed.Add(new KeyValuePair<Object, int>(obj, Time.sFrame + (int)Math.Ceiling(seconds * 60.0 - 0.001)));
        }

        // Calls a method by name on the behaviour, private ones too; with an argument, a
        // one-parameter method is preferred over a parameterless one.
        static void Call(MonoBehaviour b, string method, object arg, bool withArg)
        {
            MethodInfo m = withArg ? (FindMethod(b.GetType(), method, 1) ?? FindMethod(b.GetType(), method, 0)) : FindMethod(b.GetType(), method, 0);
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
            if (sMethods.TryGetValue(key, out found))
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
            sMethods[key] = found;
            return found;
        }
    }
}
