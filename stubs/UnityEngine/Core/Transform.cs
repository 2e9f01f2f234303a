// Stand-in for the engine's Transform and RectTransform: a parent-child tree of local position,
// rotation and scale, with world values computed through the parents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 mLocalPosition = Vector3.zero;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;
        internal Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, mParent))
            {
                return;
            }
            for (Transform t = p; t != null; t = t.mParent)
            {
                if (ReferenceEquals(t, this))
                {
                    throw new InvalidOperationException("A transform can't be parented under itself or its children.");
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            Detach();
            mParent = p;
            if (p != null)
            {
                p.mChildren.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                mLocalScale = p == null ? worldScale : Divide(worldScale, p.lossyScale);
            }
        }

        internal void Detach()
        {
            if (mParent != null)
            {
                mParent.mChildren.RemoveAll(x => ReferenceEquals(x, this));
                mParent = null;
            }
        }

        internal Transform GetRoot()
        {
            Transform t = this;
            while (t.mParent != null)
            {
                t = t.mParent;
            }
            return t;
        }

        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return mLocalScale; }
            set { mLocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return mLocalRotation.eulerAngles; }
            set { mLocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        internal Vector3 lossyScale
        {
            get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, point);
            return mParent == null ? p : mParent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = mParent == null ? point : mParent.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(mLocalRotation) * (p - mLocalPosition), mLocalScale);
        }

        // Moves along the transform's own axes, as the engine's default Space.Self does.
        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        /// <summary>
        /// Checks only direct children for an exact name match. The engine's Find also follows a
        /// slash-separated path such as "a/b" down the hierarchy, but here such a path finds
        /// nothing and returns null.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (Transform child in mChildren)
            {
                if (child.mGameObject.mName == n)
                {
                    return child;
                }
            }
            return null;
        }

        // By index, so children added while enumerating are visited too, as in the engine.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < mChildren.Count; i++)
            {
                yield return mChildren[i];
            }
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Pivot and size are fixed here at the centre and 100 by 100, with no setters. The engine
        /// lets both be set and lets layout change them. So here rect is always the same 100 by 100
        /// box centred on the local origin.
        /// </summary>
        public Vector2 pivot { get; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; } = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        // The anchors sit at the parent's pivot, so the anchored position is the local x and y.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(mLocalPosition.x, mLocalPosition.y); }
            set { mLocalPosition = new Vector3(value.x, value.y, mLocalPosition.z); }
        }

        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }
    }
}
