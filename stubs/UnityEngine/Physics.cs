// Stand-in for the engine's physics types: colliders, the character controller, rigidbodies, joints,
// collision and raycast results, and the static Physics queries. For now this only holds state;
// the queries report that nothing was hit and a step does nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// How AddForce applies its vector. Impulse has the number the game's listing gives it.
    /// </summary>
    public enum ForceMode
    {
        Impulse = 0,
        Force = 1,
        Acceleration = 2,
        VelocityChange = 3,
    }

    /// <summary>
    /// Base of every collider. Its state lives in serialized fields so clones keep it.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private bool m_IsTrigger;

        public bool enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
            }
        }

        public bool isTrigger
        {
            get
            {
                return m_IsTrigger;
            }
            set
            {
                m_IsTrigger = value;
            }
        }

        /// <summary>
        /// The Rigidbody on this object or the nearest one above it.
        /// </summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// The point on the collider nearest to position. No shapes yet: gives position back.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            return position;
        }

        /// <summary>
        /// The point on the collider's bounds nearest to position. No shapes yet: gives position back.
        /// </summary>
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return position;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center = Vector3.zero;

        [SerializeField]
        private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get
            {
                return m_Center;
            }
            set
            {
                m_Center = value;
            }
        }

        public Vector3 size
        {
            get
            {
                return m_Size;
            }
            set
            {
                m_Size = value;
            }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center = Vector3.zero;

        [SerializeField]
        private float m_Radius = 0.5f;

        public Vector3 center
        {
            get
            {
                return m_Center;
            }
            set
            {
                m_Center = value;
            }
        }

        public float radius
        {
            get
            {
                return m_Radius;
            }
            set
            {
                m_Radius = value;
            }
        }
    }

    /// <summary>
    /// A capsule along its local y axis.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center = Vector3.zero;

        [SerializeField]
        private float m_Radius = 0.5f;

        [SerializeField]
        private float m_Height = 2f;

        public Vector3 center
        {
            get
            {
                return m_Center;
            }
            set
            {
                m_Center = value;
            }
        }

        public float radius
        {
            get
            {
                return m_Radius;
            }
            set
            {
                m_Radius = value;
            }
        }

        public float height
        {
            get
            {
                return m_Height;
            }
            set
            {
                m_Height = value;
            }
        }
    }

    /// <summary>
    /// A capsule along its local y axis that the game moves with Move.
    /// </summary>
    public class CharacterController : Collider
    {
        [SerializeField]
        private Vector3 m_Center = Vector3.zero;

        [SerializeField]
        private float m_Radius = 0.5f;

        [SerializeField]
        private float m_Height = 2f;

        public Vector3 center
        {
            get
            {
                return m_Center;
            }
            set
            {
                m_Center = value;
            }
        }

        public float radius
        {
            get
            {
                return m_Radius;
            }
            set
            {
                m_Radius = value;
            }
        }

        public float height
        {
            get
            {
                return m_Height;
            }
            set
            {
                m_Height = value;
            }
        }

        /// <summary>
        /// Whether the last Move ended resting on something. Nothing is rested on yet.
        /// </summary>
        public bool isGrounded { get; internal set; }

        /// <summary>
        /// Moves the transform by motion while the controller is enabled.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled)
            {
                return;
            }
            transform.position = transform.position + motion;
        }
    }

    /// <summary>
    /// A body with velocities. Forces and torques are accumulated until a physics step takes them
    /// (mass 1, so Force and Acceleration add per second, Impulse and VelocityChange at once).
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField]
        private bool m_IsKinematic;

        [SerializeField]
        private bool m_UseGravity = true;

        /// <summary>Sum of Force and Acceleration pushes since the last step.</summary>
        internal Vector3 accumulatedForce;

        /// <summary>Sum of Impulse and VelocityChange pushes since the last step.</summary>
        internal Vector3 accumulatedImpulse;

        /// <summary>Sum of torques since the last step.</summary>
        internal Vector3 accumulatedTorque;

        public bool isKinematic
        {
            get
            {
                return m_IsKinematic;
            }
            set
            {
                m_IsKinematic = value;
            }
        }

        public bool useGravity
        {
            get
            {
                return m_UseGravity;
            }
            set
            {
                m_UseGravity = value;
            }
        }

        public Vector3 linearVelocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (mode == ForceMode.Impulse || mode == ForceMode.VelocityChange)
            {
                accumulatedImpulse = accumulatedImpulse + force;
            }
            else
            {
                accumulatedForce = accumulatedForce + force;
            }
        }

        public void AddTorque(Vector3 torque)
        {
            accumulatedTorque = accumulatedTorque + torque;
        }
    }

    /// <summary>
    /// A link to another body; held, not simulated.
    /// </summary>
    public class Joint : Component
    {
        [SerializeField]
        private Rigidbody m_ConnectedBody;

        public Rigidbody connectedBody
        {
            get
            {
                return m_ConnectedBody;
            }
            set
            {
                m_ConnectedBody = value;
            }
        }
    }

    public class SpringJoint : Joint
    {
        [SerializeField]
        private float m_Spring;

        [SerializeField]
        private float m_Damper;

        public float spring
        {
            get
            {
                return m_Spring;
            }
            set
            {
                m_Spring = value;
            }
        }

        public float damper
        {
            get
            {
                return m_Damper;
            }
            set
            {
                m_Damper = value;
            }
        }
    }

    /// <summary>
    /// What OnCollisionEnter receives: the other collider and its transform.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other, Transform otherTransform)
        {
            collider = other;
            transform = otherTransform;
        }

        public Collider collider { get; }

        public Transform transform { get; }
    }

    /// <summary>
    /// One query hit. transform is the hit collider's Rigidbody's transform when it has one, else
    /// the collider's own, unless set otherwise.
    /// </summary>
    public struct RaycastHit
    {
        private Transform m_Transform;

        public Collider collider { get; internal set; }

        public Vector3 point { get; internal set; }

        public Vector3 normal { get; internal set; }

        public float distance { get; internal set; }

        public Transform transform
        {
            get
            {
                if (m_Transform != null)
                {
                    return m_Transform;
                }
                if (collider == null)
                {
                    return null;
                }
                Rigidbody body = collider.attachedRigidbody;
                return body != null ? body.transform : collider.transform;
            }
            internal set
            {
                m_Transform = value;
            }
        }
    }

    /// <summary>
    /// The physics queries. Nothing is hit yet. Pairs put aside with IgnoreCollision are recorded.
    /// </summary>
    public static class Physics
    {
        /// <summary>The mask a query uses when the caller gives none: every layer.</summary>
        internal const int AllLayers = ~0;

        /// <summary>Ignored pairs, by the two colliders' instance ids, smaller first.</summary>
        private static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            return Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            hitInfo = default;
            return false;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            hitInfo = default;
            return false;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return false;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            return Array.Empty<Collider>();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            return 0;
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers)
        {
            return 0;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null))
            {
                return;
            }
            (int, int) key = PairKey(collider1, collider2);
            if (ignore)
            {
                s_Ignored.Add(key);
            }
            else
            {
                s_Ignored.Remove(key);
            }
        }

        /// <summary>
        /// Whether the pair was put aside with IgnoreCollision (in either order).
        /// </summary>
        internal static bool IsIgnored(Collider collider1, Collider collider2)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null))
            {
                return false;
            }
            return s_Ignored.Contains(PairKey(collider1, collider2));
        }

        /// <summary>
        /// Forgets every ignored pair. Called by the host's reset.
        /// </summary>
        internal static void ResetState()
        {
            s_Ignored.Clear();
        }

        /// <summary>
        /// One fixed physics step. Nothing is simulated yet.
        /// </summary>
        internal static void Step(float dt)
        {
        }

        private static (int, int) PairKey(Collider a, Collider b)
        {
            int idA = a.GetInstanceID();
            int idB = b.GetInstanceID();
            return idA <= idB ? (idA, idB) : (idB, idA);
        }
    }
}
