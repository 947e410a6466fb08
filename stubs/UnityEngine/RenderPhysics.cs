// Engine stand-in: colliders and raycasts against their shapes (box, sphere, mesh triangles), triggers, character controller, rigidbody state, straight-line NavMesh.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct RaycastHit
    {
        internal Collider col;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        public int triangleIndex { get; set; }
        public Collider collider { get { return col; } }
        public Transform transform { get { return col != null ? col.transform : null; } }
        public Rigidbody rigidbody { get { return col != null ? col.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~4, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;

        public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray, out h, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance) { RaycastHit h; return Raycast(ray, out h, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            var all = Cast(ray, maxDistance, layerMask, null, queriesHitTriggers);
            hit = all.Count > 0 ? all[0] : new RaycastHit();
            return all.Count > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(new Ray(origin, direction), out h); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { return Raycast(new Ray(origin, direction), out hit); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) { return Raycast(new Ray(origin, direction), out hit, maxDistance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask); }
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return Cast(ray, maxDistance, layerMask, null, queriesHitTriggers).ToArray(); }

        // Every enabled collider on an active object whose layer is in the mask; hits nearest first.
        internal static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, Collider skip, bool triggers)
        {
            var r = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || ReferenceEquals(c, skip) || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Intersect(ray, maxDistance, out h)) r.Add(h);
            }
            r.Sort((a, b) => a.distance.CompareTo(b.distance));
            return r;
        }

        // Non-Unity: sends OnTriggerEnter/Exit for pairs of a trigger and a collider on a Rigidbody or CharacterController
        // whose world bounds start/stop overlapping. Called by CharacterController.Move and once a frame by the loop.
        static readonly Dictionary<long, Collider[]> contacts = new Dictionary<long, Collider[]>();
        static Physics() { Engine.Resetting += contacts.Clear; }
        public static void Step()
        {
            var cols = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
            var movers = cols.Where(c => c is CharacterController || c.attachedRigidbody != null).ToList();
            var now = new Dictionary<long, Collider[]>();
            foreach (var t in cols.Where(c => c.isTrigger))
                foreach (var m in movers)
                    if (!ReferenceEquals(t, m) && t.bounds.Intersects(m.bounds)) now[(long)t.GetInstanceID() << 32 | (uint)m.GetInstanceID()] = new[] { t, m };
            foreach (var kv in contacts.ToList())
                if (!now.ContainsKey(kv.Key) && kv.Value[0] && kv.Value[1] && kv.Value[0].gameObject.activeInHierarchy && kv.Value[1].gameObject.activeInHierarchy && kv.Value[0].enabled && kv.Value[1].enabled)
                    Send("OnTriggerExit", kv.Value);
            foreach (var kv in now)
                if (!contacts.ContainsKey(kv.Key)) Send("OnTriggerEnter", kv.Value);
            contacts.Clear();
            foreach (var kv in now) contacts[kv.Key] = kv.Value;
        }
        static void Send(string msg, Collider[] p)
        {
            p[0].gameObject.SendMessage(msg, p[1], SendMessageOptions.DontRequireReceiver);
            if (p[1]) p[1].gameObject.SendMessage(msg, p[0], SendMessageOptions.DontRequireReceiver);
        }
    }

    public class Collider : Component
    {
        bool on = true;
        public bool enabled { get { return on; } set { on = value; } }
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return Renderer.WorldBounds(transform, LocalBox()); } }
        // The shape as a box in local space (used for bounds, and for raycasts by the box-like colliders).
        internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }

        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Intersect(ray, maxDistance, out hit); }

        // Rays starting inside a solid shape do not hit it, as in Unity.
        internal virtual bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var t = transform; Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            Bounds b = LocalBox(); Vector3 mn = b.min, mx = b.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
            }
            if (axis < 0 || tmin > tmax || tmin < 0 || tmin > maxDistance) return false;
            var n = Vector3.zero; n[axis] = d[axis] > 0 ? -1 : 1;
            hit = new RaycastHit { col = this, distance = tmin, point = ray.GetPoint(tmin), normal = t.TransformDirection(n).normalized };
            return true;
        }
    }

    // Like Unity, a box added to an object with a mesh fits the mesh's bounds (here at first use, unless set before).
    public class BoxCollider : Collider
    {
        Vector3 c, s = Vector3.one; bool fitted;
        void Fit() { if (fitted) return; fitted = true; var f = GetComponent<MeshFilter>(); if (f != null && f.sharedMesh != null) { c = f.sharedMesh.bounds.center; s = f.sharedMesh.bounds.size; } }
        public Vector3 center { get { Fit(); return c; } set { Fit(); c = value; } }
        public Vector3 size { get { Fit(); return s; } set { Fit(); s = value; } }
        internal override Bounds LocalBox() { return new Bounds(center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * radius * 2); }
        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var s = transform.lossyScale; float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (q <= 0 || disc < 0) return false;
            float dist = -b - Mathf.Sqrt(disc);
            if (dist < 0 || dist > maxDistance) return false;
            var p = ray.GetPoint(dist);
            hit = new RaycastHit { col = this, distance = dist, point = p, normal = (p - c).normalized };
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        /// <summary>
        /// Raycasts fall back to Collider.Intersect on this box, so a ray can hit the corners of
        /// the capsule's bounding box, unlike Unity, which tests the rounded capsule shape.
        /// </summary>
        internal override Bounds LocalBox() { var s = Vector3.one * radius * 2; s[direction] = Mathf.Max(height, radius * 2); return new Bounds(center, s); }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds LocalBox() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); }
        // Non-convex: the triangles themselves, hit from either side.
        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            // A convex mesh collider is hit as its bounding box here, whereas Unity tests its
            // convex hull.
            if (convex || sharedMesh == null || sharedMesh.vertexCount == 0) return base.Intersect(ray, maxDistance, out hit);
            hit = new RaycastHit();
            var t = transform; Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tmin; if (!LocalBox().IntersectRay(new Ray(o, d), out tmin) && !LocalBox().Contains(o)) return false;
            var v = sharedMesh.vertices; var tri = sharedMesh.triangles; var uv = sharedMesh.uv;
            float best = maxDistance; int bi = -1; float bu = 0, bv = 0;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p); if (Mathf.Abs(det) < 1e-12f) continue;
                Vector3 s = o - a; float u = Vector3.Dot(s, p) / det; if (u < 0 || u > 1) continue;
                Vector3 qv = Vector3.Cross(s, e1); float w = Vector3.Dot(d, qv) / det; if (w < 0 || u + w > 1) continue;
                float dist = Vector3.Dot(e2, qv) / det;
                if (dist >= 0 && dist <= best) { best = dist; bi = i; bu = u; bv = w; }
            }
            if (bi < 0) return false;
            Vector3 w0 = t.TransformPoint(v[tri[bi]]), n = Vector3.Cross(t.TransformPoint(v[tri[bi + 1]]) - w0, t.TransformPoint(v[tri[bi + 2]]) - w0).normalized;
            if (Vector3.Dot(n, ray.direction) > 0) n = -n;
            var tc = uv.Length == v.Length ? uv[tri[bi]] * (1 - bu - bv) + uv[tri[bi + 1]] * bu + uv[tri[bi + 2]] * bv : Vector2.zero;
            hit = new RaycastHit { col = this, distance = best, point = ray.GetPoint(best), normal = n, textureCoord = tc, triangleIndex = bi / 3 };
            return true;
        }
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
        public float moveLength { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    // Moves freely through walls; snaps onto ground below (any non-trigger collider) and reports it.
    public class CharacterController : Collider
    {
        public Vector3 center, velocity;
        public float radius = 0.5f, height = 2, slopeLimit = 45, stepOffset = 0.3f, skinWidth = 0.08f;
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        internal override Bounds LocalBox() { return new Bounds(center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2)); }

        public CollisionFlags Move(Vector3 motion)
        {
            var start = transform.position; var target = start + motion;
            // Only Below is ever reported, and walls or ceilings never stop the motion, unlike
            // Unity, which also reports Sides and Above and slides the controller along obstacles.
            isGrounded = false; collisionFlags = CollisionFlags.None;
            if (motion.y <= 0)
            {
                float half = Mathf.Max(height * 0.5f, radius) * Mathf.Abs(transform.lossyScale.y);
                var mid = transform.TransformPoint(center) - start + target;
                var hits = Physics.Cast(new Ray(mid, Vector3.down), half + skinWidth, Physics.DefaultRaycastLayers, this, false);
                var g = hits.FirstOrDefault(h => !h.collider.transform.IsChildOf(transform));
                if (g.collider != null)
                {
                    if (g.distance < half) target.y += half - g.distance;
                    isGrounded = true; collisionFlags = CollisionFlags.Below;
                    gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { controller = this, collider = g.collider, point = g.point, normal = g.normal, moveDirection = motion.normalized, moveLength = motion.magnitude }, SendMessageOptions.DontRequireReceiver);
                }
            }
            transform.position = target;
            velocity = Time.deltaTime > 0 ? (target - start) / Time.deltaTime : Vector3.zero;
            Physics.Step();
            return collisionFlags;
        }
        float fall;
        public bool SimpleMove(Vector3 speed)
        {
            fall = isGrounded ? 0 : fall + Physics.gravity.y * Time.deltaTime;
            Move(new Vector3(speed.x, fall, speed.z) * Time.deltaTime);
            return isGrounded;
        }
    }

    // Plain state: nothing is simulated.
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public bool useGravity = true, isKinematic;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }
        /// <summary>
        /// Velocity changes at once, and also when isKinematic is set, while Unity applies forces
        /// during the next physics step and ignores them on kinematic bodies.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode) { velocity += mode == ForceMode.VelocityChange ? f : mode == ForceMode.Impulse ? f / mass : f / (mode == ForceMode.Force ? mass : 1) * Time.fixedDeltaTime; }
        /// <summary>
        /// The position changes immediately, while Unity moves the body during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    // No baked navigation: the mesh is the ground (the first collider below a point, characters aside, or the point itself
    // where there is none) and every path is a straight line on it.
    public static class NavMesh
    {
        public const int AllAreas = -1;
        static Vector3 Ground(Vector3 p)
        {
            foreach (var h in Physics.Cast(new Ray(p + Vector3.up * 0.1f, Vector3.down), 100, Physics.DefaultRaycastLayers, null, false))
                if (!(h.collider is CharacterController)) return h.point;
            return p;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            // areaMask is ignored, and the result is always true with a complete two-corner path,
            // whereas Unity returns false when no path joins the points.
            path.corners = new[] { Ground(sourcePosition), Ground(targetPosition) }; path.status = NavMeshPathStatus.PathComplete; return true;
        }
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            var g = Ground(sourcePosition);
            // maxDistance and areaMask are ignored, and hit is always true even far from any
            // collider, whereas Unity returns false when no NavMesh point lies within maxDistance.
            hit = new NavMeshHit { position = g, distance = (g - sourcePosition).magnitude, hit = true }; return true;
        }
    }
}
