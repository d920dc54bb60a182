// Stand-in for the game engine (UnityEngine): plain physics on a flat floor at y = 0, written from what the game's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// EngineHost calls Step once per fixed round: rigidbodies apply gravity and velocity, navmesh
    /// agents walk, then trigger overlaps are compared with the previous step to send OnTriggerExit
    /// and OnTriggerEnter. Each collider is reduced by Shape to a segment swept by a radius, and a
    /// collider whose Shape returns false is skipped by queries, Move and trigger checks. The floor
    /// is not a collider; bodies and controllers are clamped to it directly.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    // A collider without a shape of its own; the shaped kinds below override Shape.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        // The shape as a segment a..b swept by radius r (a sphere when a == b).
        internal virtual bool Shape(out Vector3 a, out Vector3 b, out float r)
        {
            a = Vector3.zero;
            b = Vector3.zero;
            r = 0f;
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>
        /// The sphere always sits on the transform position; Unity's SphereCollider center offset
        /// is not modelled.
        /// </summary>
        internal override bool Shape(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            a = transform.position;
            b = a;
            r = radius * scale;
            return true;
        }
    }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;

        public float radius { get; set; } = 0.5f;

        public Vector3 center { get; set; } = Vector3.zero;

        public bool isGrounded { get; private set; }

        public Vector3 velocity { get; private set; }

        internal override bool Shape(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 c = transform.position + center;
            float half = Math.Max(0f, height * 0.5f - radius);
            a = new Vector3(c.x, c.y - half, c.z);
            b = new Vector3(c.x, c.y + half, c.z);
            r = radius;
            return true;
        }

        // Moves by motion (other colliders never block it), keeps the capsule's bottom on or above
        // the floor, then reports every solid collider the capsule overlaps.
        public void Move(Vector3 motion)
        {
            Transform t = transform;
            Vector3 start = t.position;
            Vector3 p = start + motion;
            float bottom = p.y + center.y - height * 0.5f;
            bool grounded = false;
            if (bottom <= 1e-4f)
            {
                if (bottom < 0f)
                {
                    p = new Vector3(p.x, p.y - bottom, p.z);
                }
                grounded = true;
            }
            t.position = p;
            isGrounded = grounded;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (p - start) * (1f / dt) : Vector3.zero;

            Vector3 a;
            Vector3 b;
            float r;
            Shape(out a, out b, out r);
            float length = motion.magnitude;
            Vector3 direction = length > 1e-6f ? motion * (1f / length) : Vector3.zero;
            List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
            foreach (Collider other in Physics.LiveColliders())
            {
                if (other == this || other.isTrigger || other.gameObject == gameObject || Physics.IsIgnored(this, other))
                {
                    continue;
                }
                Vector3 oa;
                Vector3 ob;
                float otherRadius;
                if (!other.Shape(out oa, out ob, out otherRadius))
                {
                    continue;
                }
                Vector3 mine;
                Vector3 theirs;
                Physics.ClosestBetweenSegments(a, b, oa, ob, out mine, out theirs);
                Vector3 gap = mine - theirs;
                float distance = gap.magnitude;
                if (distance >= r + otherRadius)
                {
                    continue;
                }
                Vector3 normal = distance > 1e-6f ? gap * (1f / distance) : Vector3.up;
                hits.Add(new ControllerColliderHit
                {
                    collider = other,
                    point = theirs + normal * otherRadius,
                    moveDirection = direction
                });
            }
            foreach (ControllerColliderHit hit in hits)
            {
                if (this == null || gameObject == null)
                {
                    break;
                }
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }

        public Vector3 point { get; internal set; }

        public Vector3 moveDirection { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public float mass { get; set; } = 1f;

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        // The change of velocity a force brings in one physics step.
        Vector3 Change(Vector3 force, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Acceleration:
                    return force * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return force * (1f / m);
                case ForceMode.VelocityChange:
                    return force;
                default:
                    return force * (Time.fixedDeltaTime / m);
            }
        }

        /// <summary>
        /// Velocity changes at once, even on a kinematic body, whereas Unity applies forces at the
        /// next physics step and ignores them on kinematic bodies. With ForceMode.Force, mass 2,
        /// fixedDeltaTime 0.02 and force (0, 100, 0), velocity gains (0, 1, 0).
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity = velocity + Change(force, mode);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddRelativeForce(new Vector3(x, y, z), mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            angularVelocity = angularVelocity + Change(transform.TransformDirection(torque), mode);
        }

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddRelativeTorque(new Vector3(x, y, z), mode);
        }

        // Only the push along the force counts; the turn it would give is left out.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
        }

        // Pushes away from the explosion (lowered by upwardsModifier), full at its centre, falling
        // off linearly to nothing at explosionRadius (a radius of 0 or less reaches everywhere).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 here = position;
            float distance = (here - explosionPosition).magnitude;
            float falloff = 1f;
            if (explosionRadius > 0f)
            {
                if (distance > explosionRadius)
                {
                    return;
                }
                falloff = 1f - distance / explosionRadius;
            }
            Vector3 from = new Vector3(explosionPosition.x, explosionPosition.y - upwardsModifier, explosionPosition.z);
            Vector3 away = here - from;
            float length = away.magnitude;
            Vector3 direction = length > 1e-6f ? away * (1f / length) : Vector3.up;
            AddForce(direction * (explosionForce * falloff), mode);
        }

        /// <summary>
        /// There is no drag, and angularVelocity never turns the object, unlike Unity. The floor
        /// clamp acts on the transform position, not the collider, so the pivot comes to rest at y
        /// = 0 and only downward velocity is removed.
        /// </summary>
        internal void Simulate(float dt)
        {
            if (isKinematic)
            {
                return;
            }
            Vector3 v = velocity;
            if (useGravity)
            {
                v = new Vector3(v.x, v.y + Physics.gravity.y * dt, v.z);
            }
            Vector3 p = transform.position + v * dt;
            if (p.y < 0f)
            {
                p = new Vector3(p.x, 0f, p.z);
                if (v.y < 0f)
                {
                    v = new Vector3(v.x, 0f, v.z);
                }
            }
            velocity = v;
            transform.position = p;
        }
    }

    // Walks its object straight at the destination across the flat floor, keeping its height.
    public class NavMeshAgent : Behaviour
    {
        Vector3 target;
        bool hasTarget;
        bool stopped;

        public float speed { get; set; } = 3.5f;

        public float stoppingDistance { get; set; }

        public Vector3 velocity { get; set; }

        public Vector3 destination
        {
            get { return hasTarget ? target : transform.position; }
            set { SetDestination(value); }
        }

        // Flat distance to the destination; 0 with no destination.
        public float remainingDistance
        {
            get
            {
                if (!hasTarget)
                {
                    return 0f;
                }
                Vector3 p = transform.position;
                float dx = target.x - p.x;
                float dz = target.z - p.z;
                return (float)Math.Sqrt(dx * dx + dz * dz);
            }
        }

        /// <summary>
        /// Always returns true and takes the point as given, with none of Unity's path finding or
        /// reachability check.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasTarget = true;
            return true;
        }

        public void Stop()
        {
            stopped = true;
            velocity = Vector3.zero;
        }

        public void Resume()
        {
            stopped = false;
        }

        /// <summary>
        /// Moves at full speed from the first step, with no acceleration or turning rate, and the
        /// step is cut short of the stopping distance. Speed 3.5, dt 0.1, remaining 1 and
        /// stoppingDistance 0.8 give a step of 0.2.
        /// </summary>
        internal void Walk(float dt)
        {
            if (stopped || !hasTarget || dt <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            float remaining = remainingDistance;
            float step = Math.Min(speed * dt, remaining - stoppingDistance);
            if (remaining <= 1e-6f || step <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 p = transform.position;
            float dx = (target.x - p.x) / remaining;
            float dz = (target.z - p.z) / remaining;
            Vector3 motion = new Vector3(dx * step, 0f, dz * step);
            transform.position = p + motion;
            transform.rotation = Quaternion.LookRotation(new Vector3(dx, 0f, dz));
            velocity = motion * (1f / dt);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -1;

        static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity { get; set; } = DefaultGravity;

        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();

        static readonly Dictionary<(int, int), (Collider, Collider)> overlapping = new Dictionary<(int, int), (Collider, Collider)>();

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID();
            int y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null)
            {
                return;
            }
            if (ignore)
            {
                ignored.Add(Key(collider1, collider2));
            }
            else
            {
                ignored.Remove(Key(collider1, collider2));
            }
        }

        internal static bool IsIgnored(Collider a, Collider b)
        {
            return ignored.Contains(Key(a, b));
        }

        internal static void ResetState()
        {
            ignored.Clear();
            overlapping.Clear();
            gravity = DefaultGravity;
        }

        // Enabled colliders on active, live objects.
        internal static List<Collider> LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in EngineHost.ActiveComponents<Collider>())
            {
                if (c != null && c.enabled)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in LiveColliders())
            {
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0)
                {
                    continue;
                }
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                {
                    continue;
                }
                list.Add(c);
            }
            return list;
        }

        // ---- Queries ----

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            return hits.ToArray();
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, Math.Max(0f, radius), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                Vector3 a;
                Vector3 b;
                float r;
                if (!c.Shape(out a, out b, out r))
                {
                    continue;
                }
                if ((position - ClosestOnSegment(position, a, b)).magnitude < r + radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        static bool Cast(Vector3 origin, Vector3 direction, float castRadius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            List<RaycastHit> hits = CastAll(origin, direction, castRadius, maxDistance, layerMask, queryTriggerInteraction);
            if (hits.Count == 0)
            {
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        // Every shape the (swept) ray enters within maxDistance, nearest first. A shape that
        // already holds the start of the ray is not hit.
        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float castRadius, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-9f || maxDistance < 0f)
            {
                return hits;
            }
            Vector3 d = direction * (1f / length);
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                Vector3 a;
                Vector3 b;
                float r;
                if (!c.Shape(out a, out b, out r))
                {
                    continue;
                }
                float R = r + castRadius;
                if ((origin - ClosestOnSegment(origin, a, b)).magnitude < R)
                {
                    continue;
                }
                float t = EnterCapsule(origin, d, a, b, R);
                if (t < 0f || t > maxDistance)
                {
                    continue;
                }
                Vector3 centre = origin + d * t;
                Vector3 gap = centre - ClosestOnSegment(centre, a, b);
                float g = gap.magnitude;
                Vector3 normal = g > 1e-6f ? gap * (1f / g) : d * -1f;
                RaycastHit hit = new RaycastHit();
                hit.collider = c;
                hit.distance = t;
                hit.normal = normal;
                hit.point = centre - normal * castRadius;
                hits.Add(hit);
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        // ---- Geometry ----

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f)
            {
                return a;
            }
            float s = Math.Clamp(Vector3.Dot(p - a, ab) / len2, 0f, 1f);
            return a + ab * s;
        }

        // The closest points between segments p1..q1 and p2..q2.
        internal static void ClosestBetweenSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= eps)
            {
                s = 0f;
                t = Math.Clamp(f / e, 0f, 1f);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps)
                {
                    t = 0f;
                    s = Math.Clamp(-c / a, 0f, 1f);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > eps ? Math.Clamp((b * f - c * e) / denom, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Math.Clamp(-c / a, 0f, 1f);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Math.Clamp((b - c) / a, 0f, 1f);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Where a ray (unit direction d) from outside first enters a sphere; -1 if never.
        static float EnterSphere(Vector3 o, Vector3 d, Vector3 centre, float radius)
        {
            Vector3 oc = o - centre;
            float b = Vector3.Dot(oc, d);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            float disc = b * b - c;
            if (disc < 0f)
            {
                return -1f;
            }
            float t = -b - (float)Math.Sqrt(disc);
            return t >= 0f ? t : -1f;
        }

        // Where a ray from outside first enters the capsule a..b of the given radius: the first
        // entry into either end sphere or the side of the cylinder between them; -1 if never.
        static float EnterCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float radius)
        {
            float best = -1f;
            float t = EnterSphere(o, d, a, radius);
            if (t >= 0f)
            {
                best = t;
            }
            Vector3 ab = b - a;
            float length = ab.magnitude;
            if (length < 1e-6f)
            {
                return best;
            }
            t = EnterSphere(o, d, b, radius);
            if (t >= 0f && (best < 0f || t < best))
            {
                best = t;
            }
            Vector3 u = ab * (1f / length);
            Vector3 w = o - a;
            Vector3 dp = d - u * Vector3.Dot(d, u);
            Vector3 wp = w - u * Vector3.Dot(w, u);
            float A = Vector3.Dot(dp, dp);
            if (A > 1e-12f)
            {
                float B = Vector3.Dot(wp, dp);
                float C = Vector3.Dot(wp, wp) - radius * radius;
                float disc = B * B - A * C;
                if (disc >= 0f)
                {
                    t = (-B - (float)Math.Sqrt(disc)) / A;
                    float along = Vector3.Dot(w + d * t, u);
                    if (t >= 0f && along >= 0f && along <= length && (best < 0f || t < best))
                    {
                        best = t;
                    }
                }
            }
            return best;
        }

        static bool Overlap(Collider x, Collider y)
        {
            Vector3 xa;
            Vector3 xb;
            float xr;
            Vector3 ya;
            Vector3 yb;
            float yr;
            if (!x.Shape(out xa, out xb, out xr) || !y.Shape(out ya, out yb, out yr))
            {
                return false;
            }
            Vector3 cx;
            Vector3 cy;
            ClosestBetweenSegments(xa, xb, ya, yb, out cx, out cy);
            return (cx - cy).magnitude < xr + yr;
        }

        // ---- The physics step (the host calls it after each FixedUpdate round) ----

        internal static void Step(float dt)
        {
            List<Rigidbody> bodies = new List<Rigidbody>(EngineHost.ActiveComponents<Rigidbody>());
            foreach (Rigidbody body in bodies)
            {
                if (body != null)
                {
                    body.Simulate(dt);
                }
            }

            List<NavMeshAgent> agents = new List<NavMeshAgent>(EngineHost.ActiveComponents<NavMeshAgent>());
            foreach (NavMeshAgent agent in agents)
            {
                if (agent != null && agent.enabled)
                {
                    agent.Walk(dt);
                }
            }

            UpdateTriggers();
        }

        /// <summary>
        /// Unlike Unity, no Rigidbody is needed for trigger events, OnTriggerStay is never sent,
        /// and solid pairs produce no collision messages.
        /// </summary>
        static void UpdateTriggers()
        {
            List<Collider> live = LiveColliders();
            List<Rigidbody> owners = new List<Rigidbody>(live.Count);
            foreach (Collider c in live)
            {
                owners.Add(c.attachedRigidbody);
            }

            Dictionary<(int, int), (Collider, Collider)> now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider x = live[i];
                    Collider y = live[j];
                    if (!x.isTrigger && !y.isTrigger)
                    {
                        continue;
                    }
                    // Colliders of one object, or of one body, do not meet each other.
                    if (x.gameObject == y.gameObject || (owners[i] != null && owners[i] == owners[j]))
                    {
                        continue;
                    }
                    if (IsIgnored(x, y) || !Overlap(x, y))
                    {
                        continue;
                    }
                    now[Key(x, y)] = (x, y);
                }
            }

            List<(Collider, Collider)> exits = new List<(Collider, Collider)>();
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in overlapping)
            {
                if (!now.ContainsKey(pair.Key))
                {
                    exits.Add(pair.Value);
                }
            }
            List<(Collider, Collider)> enters = new List<(Collider, Collider)>();
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in now)
            {
                if (!overlapping.ContainsKey(pair.Key))
                {
                    enters.Add(pair.Value);
                }
            }

            overlapping.Clear();
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in now)
            {
                overlapping[pair.Key] = pair.Value;
            }

            foreach ((Collider x, Collider y) in exits)
            {
                Tell(x, "OnTriggerExit", y);
                Tell(y, "OnTriggerExit", x);
            }
            foreach ((Collider x, Collider y) in enters)
            {
                Tell(x, "OnTriggerEnter", y);
                Tell(y, "OnTriggerEnter", x);
            }
        }

        // Sends a trigger message to the receiver's object if that object is still there and active.
        static void Tell(Collider receiver, string message, Collider other)
        {
            if (receiver == null)
            {
                return;
            }
            GameObject target = receiver.gameObject;
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            target.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static partial class EngineHost
    {
        static partial void ResetPhysics()
        {
            Physics.ResetState();
        }
    }
}
