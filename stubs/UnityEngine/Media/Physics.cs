// Stand-in for the engine's physics modules (UnityEngine): colliders keep their shapes and answer OverlapPoint/bounds
// from their transform; rigidbodies keep what is set on them; nothing is simulated and raycasts hit nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Vector2 textureCoord { get; set; }
    }

    public partial struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Vector2 relativeVelocity { get; set; }
    }

    public partial class Collision2D
    {
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Rigidbody2D rigidbody { get; set; }
        public Rigidbody2D otherRigidbody { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public Vector2 relativeVelocity { get; set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public int contactCount { get { return contacts.Length; } }

        public ContactPoint2D GetContact(int index)
        {
            return contacts[index];
        }
    }

    public partial class PhysicsMaterial2D : Object
    {
        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }
    }

    public partial class Collider : Component
    {
        private bool colliderEnabled = true;

        public bool enabled { get { return colliderEnabled; } set { colliderEnabled = value; } }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            return transform.position;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public bool usedByEffector { get; set; }
        public Vector2 offset { get; set; }
        public float density { get; set; } = 1f;
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal virtual IEnumerable<Vector2> LocalOutline()
        {
            yield return offset;
        }

        public virtual bool OverlapPoint(Vector2 point)
        {
            return false;
        }

        public virtual Bounds bounds
        {
            get
            {
                bool first = true;
                Vector3 min = transform.position, max = min;
                foreach (Vector2 p in LocalOutline())
                {
                    Vector3 w = transform.TransformPoint(new Vector3(p.x, p.y, 0f));
                    min = first ? w : Vector3.Min(min, w);
                    max = first ? w : Vector3.Max(max, w);
                    first = false;
                }
                Bounds b = new Bounds();
                b.SetMinMax(min, max);
                return b;
            }
        }

        public bool IsTouching(Collider2D collider)
        {
            return false;
        }

        public Vector2 ClosestPoint(Vector2 position)
        {
            return transform.position;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            return 0;
        }

        protected Vector2 ToLocal(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return new Vector2(local.x, local.y);
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }
        public bool autoTiling { get; set; }

        internal override IEnumerable<Vector2> LocalOutline()
        {
            Vector2 h = new Vector2(size.x / 2f, size.y / 2f);
            yield return new Vector2(offset.x - h.x, offset.y - h.y);
            yield return new Vector2(offset.x + h.x, offset.y - h.y);
            yield return new Vector2(offset.x + h.x, offset.y + h.y);
            yield return new Vector2(offset.x - h.x, offset.y + h.y);
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 l = ToLocal(point);
            return Math.Abs(l.x - offset.x) <= size.x / 2f + edgeRadius && Math.Abs(l.y - offset.y) <= size.y / 2f + edgeRadius;
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override IEnumerable<Vector2> LocalOutline()
        {
            yield return new Vector2(offset.x - radius, offset.y - radius);
            yield return new Vector2(offset.x + radius, offset.y + radius);
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 l = ToLocal(point);
            float dx = l.x - offset.x, dy = l.y - offset.y;
            return dx * dx + dy * dy <= radius * radius;
        }
    }

    public partial class PolygonCollider2D : Collider2D
    {
        private readonly List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get { return paths.Count; }
            set
            {
                while (paths.Count < value)
                {
                    paths.Add(new Vector2[0]);
                }
                if (value >= 0 && paths.Count > value)
                {
                    paths.RemoveRange(value, paths.Count - value);
                }
            }
        }

        public Vector2[] points { get { return paths.Count > 0 ? paths[0] : new Vector2[0]; } set { SetPath(0, value); } }

        public Vector2[] GetPath(int index)
        {
            return paths[index];
        }

        public void SetPath(int index, Vector2[] points)
        {
            pathCount = Math.Max(pathCount, index + 1);
            paths[index] = points ?? new Vector2[0];
        }

        public void SetPath(int index, List<Vector2> points)
        {
            SetPath(index, points.ToArray());
        }

        public int GetTotalPointCount()
        {
            int n = 0;
            foreach (Vector2[] p in paths)
            {
                n += p.Length;
            }
            return n;
        }

        internal override IEnumerable<Vector2> LocalOutline()
        {
            foreach (Vector2[] path in paths)
            {
                foreach (Vector2 p in path)
                {
                    yield return new Vector2(p.x + offset.x, p.y + offset.y);
                }
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 l = ToLocal(point);
            float x = l.x - offset.x, y = l.y - offset.y;
            bool inside = false;
            foreach (Vector2[] path in paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    if ((path[i].y > y) != (path[j].y > y) && x < (path[j].x - path[i].x) * (y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get { return velocity; } set { velocity = value; } }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }
    }

    public partial class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public Vector2 velocity { get { return linearVelocity; } set { linearVelocity = value; } }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float linearDamping { get { return drag; } set { drag = value; } }
        public float angularDrag { get; set; } = 0.05f;
        public float angularDamping { get { return angularDrag; } set { angularDrag = value; } }
        public float gravityScale { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse && mass > 0f && bodyType == RigidbodyType2D.Dynamic)
            {
                linearVelocity += force / mass;
            }
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse && mass > 0f && bodyType == RigidbodyType2D.Dynamic)
            {
                angularVelocity += torque / mass;
            }
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }

        public void MoveRotation(float angle)
        {
            rotation = angle;
        }

        public void SetRotation(float angle)
        {
            rotation = angle;
        }

        public void SetRotation(Quaternion angle)
        {
            transform.rotation = angle;
        }

        public void Sleep()
        {
        }

        public void WakeUp()
        {
        }

        public bool IsSleeping()
        {
            return false;
        }
    }

    public partial struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public ContactFilter2D NoFilter()
        {
            return new ContactFilter2D();
        }

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public static partial class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool autoSimulation { get; set; } = true;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            return new RaycastHit[0];
        }

        public static void Simulate(float step)
        {
        }

        public static void SyncTransforms()
        {
        }
    }

    public static partial class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            return default(RaycastHit2D);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            return new RaycastHit2D[0];
        }

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            return default(RaycastHit2D);
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            return new RaycastHit2D[0];
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -5)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -5)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(point))
                {
                    hits.Add(c);
                }
            }
            return hits.ToArray();
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
        }

        public static void SyncTransforms()
        {
        }

        public static bool Simulate(float step)
        {
            return false;
        }
    }
}
