// Stand-in for the engine's Component, Behaviour and MonoBehaviour: the owner object, enabled,
// coroutines and print. The lifecycle itself runs in EngineHost.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject.mTransform; }
        }

        public override string name
        {
            get { return mGameObject.name; }
            set { mGameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        // Called on each copy Instantiate makes, before references are remapped; components that
        // must not share their mutable containers with the original make fresh ones here.
        internal virtual void OnCloned()
        {
        }

        internal override void DestroyNow()
        {
            if (mDestroyed || this is Transform)
            {
                return;
            }
            mDestroyed = true;
            mGameObject.mComponents.RemoveAll(x => ReferenceEquals(x, this));
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            EngineHost.AddCoroutine(c);
            c.Step();
            return c;
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal int mWaitFrame;
        internal bool mDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mRoutine = routine;
        }

        // The routine runs on to its next yield one frame after the last.
        internal bool Ready()
        {
            return Time.frameCount > mWaitFrame;
        }

        internal void Step()
        {
            if (mOwner == null || !mOwner.gameObject.activeInHierarchy || !mRoutine.MoveNext())
            {
                mDone = true;
                return;
            }
            mWaitFrame = Time.frameCount;
        }
    }
}
