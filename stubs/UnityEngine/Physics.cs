// Stand-in for Unity's physics engine: plain rigidbodies, shapes, overlaps and casts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        internal static List<Collider> s_Colliders = new List<Collider>();
        static HashSet<(Collider, Collider)> s_Triggers = new HashSet<(Collider, Collider)>(), s_Touches = new HashSet<(Collider, Collider)>();
        static List<(GameObject, string, object)> s_Messages = new List<(GameObject, string, object)>();

        internal static Vector3 Abs(Vector3 v) { return new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z)); }

        internal static Vector3 Clamp(Vector3 p, Vector3 c, Vector3 e)
        {
            return new Vector3(Math.Clamp(p.x, c.x - e.x, c.x + e.x), Math.Clamp(p.y, c.y - e.y, c.y + e.y), Math.Clamp(p.z, c.z - e.z, c.z + e.z));
        }

        static float Get(Vector3 v, int k) { return k == 0 ? v.x : k == 1 ? v.y : v.z; }
        static Vector3 Axis(int k, float s) { return k == 0 ? new Vector3(s, 0f, 0f) : k == 1 ? new Vector3(0f, s, 0f) : new Vector3(0f, 0f, s); }
        static Vector3 Velocity(Collider c) { return c.m_Body != null ? c.m_Body.velocity : Vector3.zero; }

        static void Move(Rigidbody b, Vector3 delta)
        {
            b.transform.position += delta;
            foreach (var c in s_Colliders) if ((object)c.m_Body == b) c.m_C += delta;
        }

        // Overlap of two shapes: normal n from b towards a, depth > 0 when they intersect.
        static float Depth(Collider a, Collider b, out Vector3 n)
        {
            var e = a.m_E + b.m_E;
            float r = a.m_R + b.m_R;
            var d = a.m_C - Clamp(a.m_C, b.m_C, e);
            float m = d.magnitude;
            if (m > 0f) { n = d / m; return r - m; }
            var o = a.m_C - b.m_C;
            var p = e - Abs(o);
            int k = p.x <= p.y && p.x <= p.z ? 0 : p.y <= p.z ? 1 : 2;
            n = Axis(k, Get(o, k) >= 0f ? 1f : -1f);
            return Get(p, k) + r;
        }

        static void Send(Collider c, string message, object value)
        {
            s_Messages.Add((c.gameObject, message, value));
            if (c.m_Body != null && c.m_Body.gameObject != c.gameObject) s_Messages.Add((c.m_Body.gameObject, message, value));
        }

        internal static void Simulate(float step)
        {
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            foreach (var b in bodies) b.Step(step);
            s_Colliders.Clear();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                c.Shape();
                c.m_Body = c.attachedRigidbody;
                s_Colliders.Add(c);
            }

            foreach (var b in bodies)
            {
                float low = float.MaxValue;
                bool ball = false;
                foreach (var c in s_Colliders)
                {
                    if ((object)c.m_Body != b || c.isTrigger) continue;
                    low = MathF.Min(low, c.m_C.y - c.m_E.y - c.m_R);
                    ball |= c is SphereCollider;
                }
                if (low >= 0f) continue;
                Move(b, new Vector3(0f, -low, 0f));
                // Below 1 m/s a ball stops bouncing, so that it comes to rest.
                if (b.velocity.y < 0f) b.velocity.y = ball && b.velocity.y < -1f ? -b.velocity.y * 0.5f : 0f;
            }

            var triggers = new HashSet<(Collider, Collider)>();
            var touches = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < s_Colliders.Count; i++)
            for (int j = i + 1; j < s_Colliders.Count; j++)
            {
                Collider a = s_Colliders[i], b = s_Colliders[j];
                if (a is WheelCollider || b is WheelCollider || (object)a.m_Body == b.m_Body) continue;
                float depth = Depth(a, b, out var n);
                // Unity's contact offset: shapes within 0.01 count as touching.
                if (depth <= -0.01f) continue;
                var key = (a, b);
                if (a.isTrigger || b.isTrigger)
                {
                    triggers.Add(key);
                    if (!s_Triggers.Contains(key)) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
                    Send(a, "OnTriggerStay", b);
                    Send(b, "OnTriggerStay", a);
                    continue;
                }
                Rigidbody ra = a.m_Body, rb = b.m_Body;
                bool da = ra != null, db = rb != null;
                if (!da && !db) continue;
                touches.Add(key);
                if (!s_Touches.Contains(key))
                {
                    var v = Velocity(a) - Velocity(b);
                    var p = a.m_Box ? a.Closest(b.m_C) : b.Closest(a.m_C);
                    Send(a, "OnCollisionEnter", new Collision { collider = b, relativeVelocity = v, contacts = new[] { new ContactPoint { point = p, normal = n } } });
                    Send(b, "OnCollisionEnter", new Collision { collider = a, relativeVelocity = -v, contacts = new[] { new ContactPoint { point = p, normal = -n } } });
                }
                if (depth <= 0f) continue;
                if (da && db)
                {
                    float ia = 1f / ra.mass, ib = 1f / rb.mass, s = ia + ib;
                    Move(ra, n * (depth * ia / s));
                    Move(rb, n * (-depth * ib / s));
                    float vn = Vector3.Dot(ra.velocity - rb.velocity, n);
                    if (vn < 0f) { ra.velocity -= n * (vn * ia / s); rb.velocity += n * (vn * ib / s); }
                }
                else
                {
                    var body = da ? ra : rb;
                    if (!da) n = -n;
                    Move(body, n * depth);
                    float vn = Vector3.Dot(body.velocity, n);
                    if (vn < 0f) body.velocity -= n * (vn * (vn < -1f ? 1.5f : 1f));
                }
            }
            s_Triggers = triggers;
            s_Touches = touches;

            var messages = s_Messages.ToArray();
            s_Messages.Clear();
            foreach (var (target, message, value) in messages) target.SendMessage(message, value);
        }

        // Nearest collider hit by a sphere of the given radius swept from origin along direction.
        static bool Cast(Vector3 origin, Vector3 dir, float distance, float radius, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float best = distance;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.Shape();
                float t;
                Vector3 n = Vector3.zero;
                if (!c.m_Box)
                {
                    float r = c.m_R + radius;
                    var oc = origin - c.m_C;
                    float b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - r * r, disc = b * b - q;
                    if (q <= 0f || disc < 0f) continue;
                    t = -b - MathF.Sqrt(disc);
                    if (t < 0f) continue;
                    n = (origin + dir * t - c.m_C) / r;
                }
                else
                {
                    float near = float.MinValue, far = float.MaxValue;
                    bool miss = false;
                    for (int k = 0; k < 3 && !miss; k++)
                    {
                        float o = Get(origin, k), d = Get(dir, k), lo = Get(c.m_C, k) - Get(c.m_E, k) - radius, hi = Get(c.m_C, k) + Get(c.m_E, k) + radius;
                        if (MathF.Abs(d) < 1e-7f) { miss = o <= lo || o >= hi; continue; }
                        float t1 = (lo - o) / d, t2 = (hi - o) / d;
                        if (t1 > t2) (t1, t2) = (t2, t1);
                        if (t1 > near) { near = t1; n = Axis(k, d > 0f ? -1f : 1f); }
                        far = MathF.Min(far, t2);
                    }
                    if (miss || near < 0f || near > far) continue;
                    t = near;
                }
                if (t > best) continue;
                best = t;
                hitInfo = new RaycastHit { point = origin + dir * t - n * radius, normal = n, collider = c };
            }
            return hitInfo.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = ~4)
        {
            var d = end - start;
            return Cast(start, d.normalized, d.magnitude, 0f, layerMask, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~4)
        {
            return Cast(ray.origin, ray.direction, maxDistance, radius, layerMask, out hitInfo);
        }
    }
}
