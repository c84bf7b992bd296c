// Stand-in for the engine's physics types: colliders, the character controller, rigidbodies, joints,
// collision and raycast results, and the static Physics queries. Plain: colliders have world shapes
// (box, or a segment with a radius for spheres and capsules) that the queries test analytically; a
// step integrates non-kinematic bodies and sends trigger and collision messages. No contact solver.
using System;
using System.Collections.Generic;
using System.Linq;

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
        /// The point on the collider nearest to position; position itself when inside.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            return WorldShape().ClosestPoint(position);
        }

        /// <summary>
        /// The point on the collider's world-axis-aligned bounds nearest to position.
        /// </summary>
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            WorldShape().Bounds(out Vector3 min, out Vector3 max);
            return Vector3.Max(min, Vector3.Min(max, position));
        }

        /// <summary>
        /// The collider's shape in world space. A bare collider is a point at its transform.
        /// </summary>
        internal virtual Shape WorldShape()
        {
            return Shape.Capsule(transform.position, transform.position, 0f);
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

        internal override Shape WorldShape()
        {
            Vector3 half = Vector3.Scale(m_Size, transform.lossyScale) * 0.5f;
            return Shape.Box(transform.TransformPoint(m_Center), transform.rotation, new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z)));
        }
    }

    public class SphereCollider : Collider
    {
        internal override Shape WorldShape()
        {
            Vector3 scale = transform.lossyScale;
            float largest = Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            Vector3 center = transform.TransformPoint(m_Center);
            return Shape.Capsule(center, center, m_Radius * largest);
        }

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
    /// A capsule along its local y axis: the shape of CapsuleCollider and CharacterController.
    /// </summary>
    public abstract class UprightCollider : Collider
    {
        internal override Shape WorldShape()
        {
            return Shape.Upright(transform, m_Center, m_Radius, m_Height);
        }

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

    public class CapsuleCollider : UprightCollider
    {
    }

    /// <summary>
    /// A capsule along its local y axis that the game moves with Move.
    /// </summary>
    public class CharacterController : UprightCollider
    {
        /// <summary>How far below its bottom the controller still finds ground to rest on.</summary>
        private const float Skin = 0.01f;

        /// <summary>
        /// Whether the last Move ended resting on something.
        /// </summary>
        public bool isGrounded { get; internal set; }

        /// <summary>
        /// Moves the transform by motion while the controller is enabled, then rests it on the first
        /// solid collider below (not one of its own hierarchy's): the bottom sphere is swept down
        /// from the top sphere, and the transform is put where it touches. Walls do not stop it.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled)
            {
                return;
            }
            transform.position = transform.position + motion;
            Shape shape = WorldShape();
            Vector3 top = shape.A.y > shape.B.y ? shape.A : shape.B;
            float span = Vector3.Distance(shape.A, shape.B);
            isGrounded = Physics.Cast(top, shape.Radius, Vector3.down, out RaycastHit hit, span + Skin, Physics.AllLayers,
                c => c.isTrigger || c.transform.IsChildOf(transform) || Physics.IsIgnored(this, c));
            if (isGrounded)
            {
                transform.position = transform.position + Vector3.up * (span - hit.distance);
            }
        }
    }

    /// <summary>
    /// A body with velocities. Forces and torques are accumulated until a physics step takes them
    /// (mass 1, so Force and Acceleration add per second, Impulse and VelocityChange at once). A
    /// kinematic body takes none and has no velocity.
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
                if (value)
                {
                    linearVelocity = Vector3.zero;
                    angularVelocity = Vector3.zero;
                }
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
    /// The physics queries and the step. Queries see enabled colliders on active objects whose layer
    /// is in the mask, triggers included. Pairs put aside with IgnoreCollision get no messages.
    /// </summary>
    public static class Physics
    {
        /// <summary>The mask a query uses when the caller gives none: every layer.</summary>
        internal const int AllLayers = ~0;

        private static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>Ignored pairs, by the two colliders' instance ids, smaller first.</summary>
        private static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();

        /// <summary>Pairs overlapping after the last step, with whether the pair is a trigger pair.</summary>
        private static Dictionary<(int, int), (Collider a, Collider b, bool trigger)> s_Touching = new Dictionary<(int, int), (Collider, Collider, bool)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            return Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);
        }

        /// <summary>The nearest hit along the ray; a collider that holds the origin is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            return Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, null);
        }

        /// <summary>The ray against every shape grown by radius; point and normal are on the hit collider.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            return Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, null);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Overlapping(Shape.Capsule(position, position, radius), layerMask).Any();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            return Overlapping(Shape.Box(center, orientation, halfExtents), layerMask).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            return Fill(Overlapping(Shape.Capsule(position, position, radius), layerMask), results);
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers)
        {
            return Fill(Overlapping(Shape.Capsule(point0, point1, radius), layerMask), results);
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
        /// Forgets every ignored and touching pair. Called by the host's reset.
        /// </summary>
        internal static void ResetState()
        {
            s_Ignored.Clear();
            s_Touching.Clear();
        }

        /// <summary>
        /// One fixed step: non-kinematic bodies take gravity, their forces and torques and move by
        /// their velocities; then trigger and collision messages go out for pairs that started or
        /// stopped overlapping.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.InstanceID))
            {
                if (!body.isKinematic)
                {
                    body.linearVelocity += body.accumulatedImpulse + (body.accumulatedForce + (body.useGravity ? Gravity : Vector3.zero)) * dt;
                    body.angularVelocity += body.accumulatedTorque * dt;
                    body.transform.position += body.linearVelocity * dt;
                    Vector3 spin = body.angularVelocity;
                    if (spin.sqrMagnitude > 0f)
                    {
                        body.transform.rotation = Quaternion.AngleAxis(spin.magnitude * dt * Mathf.Rad2Deg, spin.normalized) * body.transform.rotation;
                    }
                }
                body.accumulatedForce = body.accumulatedImpulse = body.accumulatedTorque = Vector3.zero;
            }
            SendContacts();
        }

        /// <summary>
        /// A trigger pair is any pair with a trigger; a collision pair is two solid colliders, one on a
        /// non-kinematic body. Colliders on the same body make no pair.
        /// </summary>
        private static void SendContacts()
        {
            Collider[] colliders = Live(AllLayers).ToArray();
            Shape[] shapes = colliders.Select(c => c.WorldShape()).ToArray();
            var now = new Dictionary<(int, int), (Collider a, Collider b, bool trigger)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if ((bodyA != null && bodyA == bodyB) || IsIgnored(a, b) || (!trigger && !Moving(bodyA) && !Moving(bodyB)) || !Shape.Overlap(shapes[i], shapes[j]))
                    {
                        continue;
                    }
                    now[PairKey(a, b)] = (a, b, trigger);
                }
            }
            Dictionary<(int, int), (Collider a, Collider b, bool trigger)> before = s_Touching;
            s_Touching = now;
            foreach (var pair in now)
            {
                if (!before.ContainsKey(pair.Key))
                {
                    SendPair(pair.Value.a, pair.Value.b, pair.Value.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
                }
            }
            foreach (var pair in before)
            {
                // A pair that ended because a collider went away (destroyed, disabled, inactive) sends nothing.
                Collider a = pair.Value.a, b = pair.Value.b;
                if (pair.Value.trigger && !now.ContainsKey(pair.Key) && a && b && a.enabled && b.enabled && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy)
                {
                    SendPair(a, b, "OnTriggerExit");
                }
            }
        }

        private static bool Moving(Rigidbody body)
        {
            return body != null && !body.isKinematic;
        }

        private static void SendPair(Collider a, Collider b, string message)
        {
            SendTo(a, message.StartsWith("OnTrigger") ? b : new Collision(b, b.transform), message);
            SendTo(b, message.StartsWith("OnTrigger") ? a : new Collision(a, a.transform), message);
        }

        /// <summary>To the behaviours on the collider's object and on its Rigidbody's object.</summary>
        private static void SendTo(Collider self, object argument, string message)
        {
            Rigidbody body = self.attachedRigidbody;
            Engine.SendToObject(self.gameObject, message, argument);
            if (body != null && body.gameObject != self.gameObject)
            {
                Engine.SendToObject(body.gameObject, message, argument);
            }
        }

        private static IEnumerable<Collider> Live(int layerMask)
        {
            return Object.FindObjectsByType<Collider>(FindObjectsSortMode.InstanceID).Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        private static IEnumerable<Collider> Overlapping(Shape shape, int layerMask)
        {
            return Live(layerMask).Where(c => Shape.Overlap(c.WorldShape(), shape));
        }

        private static int Fill(IEnumerable<Collider> found, Collider[] results)
        {
            int count = 0;
            foreach (Collider c in found)
            {
                if (count == results.Length)
                {
                    break;
                }
                results[count++] = c;
            }
            return count;
        }

        /// <summary>
        /// The nearest collider the ray meets within maxDistance, every shape grown by radius;
        /// colliders whose grown shape holds the origin, or that skip names, are passed over.
        /// </summary>
        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, Func<Collider, bool> skip)
        {
            hitInfo = default;
            if (direction.sqrMagnitude == 0f)
            {
                return false;
            }
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            Collider found = null;
            Shape foundShape = default;
            foreach (Collider c in Live(layerMask))
            {
                Shape shape = c.WorldShape();
                if ((skip != null && skip(c)) || shape.Distance(origin) <= radius + 1e-5f)
                {
                    continue;
                }
                float t = shape.RayEntry(origin, dir, radius);
                if (t <= best)
                {
                    best = t;
                    found = c;
                    foundShape = shape;
                }
            }
            if (found is null)
            {
                return false;
            }
            // The normal points from the surface to the sphere's center (for a ray, to a point just
            // before the hit).
            Vector3 center = origin + dir * best;
            Vector3 probe = radius > 0f ? center : center - dir * 1e-3f;
            Vector3 point = radius > 0f ? foundShape.ClosestPoint(center) : center;
            hitInfo.collider = found;
            hitInfo.point = point;
            hitInfo.normal = (probe - foundShape.ClosestPoint(probe)).normalized;
            hitInfo.distance = best;
            return true;
        }

        private static (int, int) PairKey(Collider a, Collider b)
        {
            int idA = a.GetInstanceID();
            int idB = b.GetInstanceID();
            return idA <= idB ? (idA, idB) : (idB, idA);
        }
    }

    /// <summary>
    /// A collider's world shape: a box (center A, rotation, half extents) or a segment A..B with a
    /// radius (a sphere when A == B, a capsule otherwise).
    /// </summary>
    internal struct Shape
    {
        public bool IsBox;
        public Vector3 A, B;
        public float Radius;
        public Quaternion Rotation;
        public Vector3 Half;

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            return new Shape { IsBox = true, A = center, B = center, Rotation = rotation, Half = half };
        }

        public static Shape Capsule(Vector3 a, Vector3 b, float radius)
        {
            return new Shape { A = a, B = b, Radius = radius, Rotation = Quaternion.identity };
        }

        /// <summary>A capsule along the transform's local y, scaled by it: radius by the larger of x and z.</summary>
        public static Shape Upright(Transform t, Vector3 center, float radius, float height)
        {
            Vector3 scale = t.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
            float half = Mathf.Max(height * Mathf.Abs(scale.y) * 0.5f, r);
            Vector3 c = t.TransformPoint(center);
            Vector3 axis = t.up * (half - r);
            return Capsule(c - axis, c + axis, r);
        }

        /// <summary>The nearest point of the core (the solid box, or the segment) to p.</summary>
        public Vector3 Core(Vector3 p)
        {
            if (IsBox)
            {
                Vector3 local = Quaternion.Inverse(Rotation) * (p - A);
                local = Vector3.Max(-Half, Vector3.Min(Half, local));
                return A + Rotation * local;
            }
            Vector3 ab = B - A;
            float t = ab.sqrMagnitude == 0f ? 0f : Mathf.Clamp01(Vector3.Dot(p - A, ab) / ab.sqrMagnitude);
            return A + ab * t;
        }

        /// <summary>Distance from p to the surface; zero or less inside.</summary>
        public float Distance(Vector3 p)
        {
            return Vector3.Distance(p, Core(p)) - Radius;
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 core = Core(p);
            Vector3 away = p - core;
            return away.magnitude <= Radius ? p : core + away.normalized * Radius;
        }

        public void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 extent = Vector3.one * Radius;
            if (IsBox)
            {
                for (int i = 0; i < 3; i++)
                {
                    Vector3 axis = Rotation * (Vector3.right * (i == 0 ? 1 : 0) + Vector3.up * (i == 1 ? 1 : 0) + Vector3.forward * (i == 2 ? 1 : 0));
                    extent += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z)) * Half[i];
                }
            }
            min = Vector3.Min(A, B) - extent;
            max = Vector3.Max(A, B) + extent;
        }

        /// <summary>
        /// Whether two shapes meet: the distance between their cores (found by projecting back and
        /// forth between them, which closes in on it for convex shapes) against their radii.
        /// </summary>
        public static bool Overlap(Shape x, Shape y)
        {
            Vector3 p = (y.A + y.B) * 0.5f;
            Vector3 q = x.Core(p);
            for (int i = 0; i < 32; i++)
            {
                Vector3 nextP = y.Core(q);
                Vector3 nextQ = x.Core(nextP);
                bool settled = (nextP - p).sqrMagnitude < 1e-12f && (nextQ - q).sqrMagnitude < 1e-12f;
                p = nextP;
                q = nextQ;
                if (settled)
                {
                    break;
                }
            }
            return Vector3.Distance(p, q) <= x.Radius + y.Radius;
        }

        /// <summary>
        /// Distance along the unit direction at which the ray enters the shape grown by grow
        /// (infinity when it does not); the origin is outside.
        /// </summary>
        public float RayEntry(Vector3 origin, Vector3 dir, float grow)
        {
            if (!IsBox)
            {
                return CapsuleEntry(origin, dir, A, B, Radius + grow);
            }
            Quaternion inverse = Quaternion.Inverse(Rotation);
            Vector3 o = inverse * (origin - A);
            Vector3 d = inverse * dir;
            if (grow <= 0f)
            {
                return BoxEntry(o, d, Half);
            }
            // The box grown by a sphere: the box widened along each axis in turn, and a capsule
            // along each of its twelve edges.
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                Vector3 wider = Half;
                wider[i] += grow;
                best = Mathf.Min(best, BoxEntry(o, d, wider));
                int j = (i + 1) % 3, k = (i + 2) % 3;
                for (int corner = 0; corner < 4; corner++)
                {
                    Vector3 a = Vector3.zero;
                    a[j] = (corner & 1) == 0 ? Half[j] : -Half[j];
                    a[k] = (corner & 2) == 0 ? Half[k] : -Half[k];
                    Vector3 b = a;
                    a[i] = -Half[i];
                    b[i] = Half[i];
                    best = Mathf.Min(best, CapsuleEntry(o, d, a, b, grow));
                }
            }
            return best;
        }

        private static float BoxEntry(Vector3 o, Vector3 d, Vector3 half)
        {
            float enter = 0f, leave = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (Mathf.Abs(o[i]) > half[i])
                    {
                        return float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                leave = Mathf.Min(leave, Mathf.Max(t1, t2));
            }
            return enter <= leave ? enter : float.PositiveInfinity;
        }

        private static float CapsuleEntry(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
        {
            float best = Mathf.Min(SphereEntry(o, d, a, r), SphereEntry(o, d, b, r));
            Vector3 ab = b - a;
            float length = ab.magnitude;
            if (length == 0f)
            {
                return best;
            }
            Vector3 u = ab / length;
            Vector3 m = o - a;
            Vector3 dPerp = d - u * Vector3.Dot(d, u), mPerp = m - u * Vector3.Dot(m, u);
            float qa = dPerp.sqrMagnitude, qb = Vector3.Dot(mPerp, dPerp), qc = mPerp.sqrMagnitude - r * r;
            float disc = qb * qb - qa * qc;
            if (qa > 1e-12f && disc >= 0f)
            {
                float t = (-qb - Mathf.Sqrt(disc)) / qa;
                float along = Vector3.Dot(m + d * t, u);
                if (t >= 0f && along >= 0f && along <= length)
                {
                    best = Mathf.Min(best, t);
                }
            }
            return best;
        }

        private static float SphereEntry(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), disc = b * b - (m.sqrMagnitude - r * r);
            if (disc < 0f)
            {
                return float.PositiveInfinity;
            }
            float t = -b - Mathf.Sqrt(disc);
            return t >= 0f ? t : float.PositiveInfinity;
        }
    }
}
