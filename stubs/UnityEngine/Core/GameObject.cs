// Stand-in for the engine's GameObject: a named holder of components with a transform, active
// state, component lookup, AddComponent and Find among the active live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true;
        internal bool mLive;
        internal bool mKeep;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
        }

        // A bare object without a transform, as Instantiate fills it.
        internal GameObject(string name, bool bare)
        {
            mName = name;
            mLive = EngineHost.AddObject(this);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = mTransform; t != null; t = t.mParent)
                {
                    if (!t.mGameObject.mActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            mActiveSelf = value;
            if (value)
            {
                EngineHost.WakeAll();
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in mComponents)
            {
                if (c is T && !c.mDestroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return mTransform;
            }
            bool ui = type.Namespace == "UnityEngine.UI" || type.Name == "Canvas";
            if ((type == typeof(RectTransform) || ui) && !(mTransform is RectTransform))
            {
                ReplaceTransform(new RectTransform());
            }
            if (type == typeof(RectTransform))
            {
                return mTransform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.mGameObject = this;
            mComponents.Add(c);
            EngineHost.Register(c);
            EngineHost.WakeAll();
            return c;
        }

        void ReplaceTransform(Transform r)
        {
            Transform old = mTransform;
            r.mGameObject = this;
            r.mLocalPosition = old.mLocalPosition;
            r.mLocalRotation = old.mLocalRotation;
            r.mLocalScale = old.mLocalScale;
            r.mParent = old.mParent;
            r.mChildren = old.mChildren;
            if (old.mParent != null)
            {
                List<Transform> siblings = old.mParent.mChildren;
                siblings[siblings.FindIndex(x => ReferenceEquals(x, old))] = r;
            }
            foreach (Transform child in r.mChildren)
            {
                child.mParent = r;
            }
            mComponents[mComponents.FindIndex(x => ReferenceEquals(x, old))] = r;
            mTransform = r;
            old.mDestroyed = true;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.SceneObjects)
            {
                // The name is compared whole in this stub, while Unity treats a name that contains
                // '/' as a path through the hierarchy.
                if (go.mName == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (mDestroyed)
            {
                return;
            }
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                child.mGameObject.DestroyNow();
            }
            mTransform.Detach();
            foreach (Component c in mComponents)
            {
                c.mDestroyed = true;
            }
            mDestroyed = true;
        }
    }
}
