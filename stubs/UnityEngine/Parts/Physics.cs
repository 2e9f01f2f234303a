// Stand-in for the engine's physics components: bodies and colliders kept as plain state. There is
// no simulation or collision detection; the host sends OnTriggerEnter itself.

namespace UnityEngine
{
    public enum ForceMode
    {
        Acceleration = 5
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7f;
        public float angularDrag { get; set; } = 0.05f;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        // With no simulation a body never falls asleep.
        public bool IsSleeping()
        {
            return false;
        }

        public void WakeUp()
        {
        }

        // The torque is given in the body's own axes and acts over the frame time.
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            Vector3 change = transform.rotation * torque * Time.deltaTime;
            Vector3 spin = angularVelocity + change;
            if (spin.magnitude > maxAngularVelocity)
            {
                spin = spin.normalized * maxAngularVelocity;
            }
            angularVelocity = spin;
        }
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial(string name)
        {
            this.name = name;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; } = 0.5f;
    }

    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
    }
}
