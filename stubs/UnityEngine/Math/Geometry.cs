// Stand-in for the engine's Ray, Plane and Rect: a ray with a normalised direction, a plane with
// its ray cast, and a 2D rectangle by position and size.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 mOrigin;
        private Vector3 mDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            mOrigin = origin;
            mDirection = direction.normalized;
        }

        public Vector3 origin
        {
            get { return mOrigin; }
        }

        public Vector3 direction
        {
            get { return mDirection; }
        }

        public Vector3 GetPoint(float distance) => mOrigin + mDirection * distance;
    }

    public struct Plane
    {
        private Vector3 mNormal;
        private float mDistance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            mNormal = inNormal.normalized;
            mDistance = -Vector3.Dot(mNormal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, mNormal);
            float toPlane = -Vector3.Dot(ray.origin, mNormal) - mDistance;
            if (Math.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float yMin => y;
    }
}
