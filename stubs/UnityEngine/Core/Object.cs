// Stand-in for the engine's Object: name, hideFlags, null-on-destroy comparison, Instantiate
// (deep copy of a hierarchy with references into the copy remapped), Destroy and DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Only DontSave is defined in this stub, while Unity's HideFlags also has None,
        /// HideInHierarchy, HideInInspector and further single flags.
        /// </summary>
        DontSave = 52
    }

    public class Object
    {
        internal string mName = string.Empty;
        internal bool mDestroyed;

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get { return mName; }
            set { mName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.mDestroyed;
            bool bNull = (object)b == null || b.mDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return (object)o != null && !o.mDestroyed;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        // Marks this object destroyed; GameObject and Component extend it.
        internal virtual void DestroyNow()
        {
            mDestroyed = true;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            // Destruction happens at once in this stub, so the object compares equal to null right
            // after the call, while Unity waits until after the current Update loop.
            obj.DestroyNow();
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            if (t <= 0f)
            {
                // A zero or negative delay also destroys at once here, where Unity still waits for
                // the end of the frame.
                obj.DestroyNow();
                return;
            }
            EngineHost.DestroyLater(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go == null)
            {
                return;
            }
            go.transform.GetRoot().gameObject.mKeep = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            // Only a GameObject or a Component can be copied here, because any other Object leaves
            // source null, while Unity also instantiates other Objects such as materials.
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            EngineHost.BeginBuild(false);
            try
            {
                Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                GameObject root = CloneTree(source, null, map);
                root.mTransform.mLocalPosition = source.transform.position;
                root.mTransform.mLocalRotation = source.transform.rotation;
                root.mName = source.name + "(Clone)";
                foreach (object copy in map.Values)
                {
                    if (copy is Component)
                    {
                        RemapFields((Component)copy, map);
                    }
                }
                return (Object)map[original];
            }
            finally
            {
                EngineHost.EndBuild();
            }
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.mName, true);
            go.mActiveSelf = source.mActiveSelf;
            map[source] = go;
            foreach (Component c in source.mComponents)
            {
                Component k = (Component)c.MemberwiseClone();
                k.mGameObject = go;
                k.mDestroyed = false;
                if (k is Transform)
                {
                    Transform t = (Transform)k;
                    t.mChildren = new List<Transform>();
                    t.mParent = parent;
                    if (parent != null)
                    {
                        parent.mChildren.Add(t);
                    }
                    go.mTransform = t;
                }
                if (k is MonoBehaviour)
                {
                    ((MonoBehaviour)k).mAwoken = false;
                    ((MonoBehaviour)k).mStarted = false;
                }
                go.mComponents.Add(k);
                map[c] = k;
                EngineHost.Register(k);
                k.OnCloned();
            }
            foreach (Transform child in source.mTransform.mChildren)
            {
                CloneTree(child.gameObject, go.mTransform, map);
            }
            return go;
        }

        // Points fields of a copied component (also inside Lists and arrays, which get fresh
        // containers) at the copies of the objects they referenced inside the copied hierarchy.
        static void RemapFields(Component c, Dictionary<object, object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(Component) && t != typeof(Transform) && t != typeof(RectTransform); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value == null || f.FieldType.IsValueType)
                    {
                        continue;
                    }
                    object mapped = RemapValue(value, map);
                    if (value is Array)
                    {
                        Array copy = (Array)((Array)value).Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            copy.SetValue(RemapValue(copy.GetValue(i), map), i);
                        }
                        mapped = copy;
                    }
                    else if (value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in (IList)value)
                        {
                            copy.Add(RemapValue(item, map));
                        }
                        mapped = copy;
                    }
                    if (!ReferenceEquals(mapped, value))
                    {
                        f.SetValue(c, mapped);
                    }
                }
            }
        }

        static object RemapValue(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (value is Object && map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            return value;
        }
    }
}
