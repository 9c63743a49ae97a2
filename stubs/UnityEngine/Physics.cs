// Stand-in for Unity's physics engine: plain rigidbodies, shapes, overlaps and casts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>
        /// Gravity here is read-only and fixed at 9.81 downward on y, while Unity's Physics.gravity
        /// can also be set.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        internal static List<Collider> s_Colliders = new List<Collider>();
        static HashSet<(Collider, Collider)> s_Triggers = new HashSet<(Collider, Collider)>(), s_Touches = new HashSet<(Collider, Collider)>();
        static List<(GameObject, string, object)> s_Messages = new List<(GameObject, string, object)>();

        internal static Vector3 Abs(Vector3 vector) { return new Vector3(MathF.Abs(vector.x), MathF.Abs(vector.y), MathF.Abs(vector.z)); }

        internal static Vector3 Clamp(Vector3 point, Vector3 center, Vector3 extents)
        {
            return new Vector3(Math.Clamp(point.x, center.x - extents.x, center.x + extents.x), Math.Clamp(point.y, center.y - extents.y, center.y + extents.y), Math.Clamp(point.z, center.z - extents.z, center.z + extents.z));
        }

        static float Get(Vector3 vector, int axis) { return axis == 0 ? vector.x : axis == 1 ? vector.y : vector.z; }
        static Vector3 Axis(int axis, float sign) { return axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign); }
        static Vector3 Velocity(Collider collider) { return collider.m_Body != null ? collider.m_Body.velocity : Vector3.zero; }

        static void Move(Rigidbody body, Vector3 delta)
        {
            body.transform.position += delta;
            foreach (var c in s_Colliders) if ((object)c.m_Body == body) c.m_Center += delta;
        }

        // Overlap of two shapes: normal from b towards a, depth > 0 when they intersect.
        static float Depth(Collider a, Collider b, out Vector3 normal)
        {
            var extents = a.m_Extents + b.m_Extents;
            float radius = a.m_Radius + b.m_Radius;
            var outside = a.m_Center - Clamp(a.m_Center, b.m_Center, extents);
            float distance = outside.magnitude;
            if (distance > 0f)
            {
                normal = outside / distance;
                return radius - distance;
            }
            var offset = a.m_Center - b.m_Center;
            var inside = extents - Abs(offset);
            int axis = inside.x <= inside.y && inside.x <= inside.z ? 0 : inside.y <= inside.z ? 1 : 2;
            normal = Axis(axis, Get(offset, axis) >= 0f ? 1f : -1f);
            return Get(inside, axis) + radius;
        }

        static void Send(Collider collider, string message, object value)
        {
            s_Messages.Add((collider.gameObject, message, value));
            if (collider.m_Body != null && collider.m_Body.gameObject != collider.gameObject) s_Messages.Add((collider.m_Body.gameObject, message, value));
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
                    low = MathF.Min(low, c.m_Center.y - c.m_Extents.y - c.m_Radius);
                    ball |= c is SphereCollider;
                }
                // Each body with a non-trigger collider reaching below y = 0 is lifted back to 0
                // as if it stood on an endless floor, which Unity does not add; in Unity only
                // colliders in the scene stop a body.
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
                float depth = Depth(a, b, out var normal);
                // Unity's contact offset: shapes within 0.01 count as touching.
                if (depth <= -0.01f) continue;
                var key = (a, b);
                if (a.isTrigger || b.isTrigger)
                {
                    triggers.Add(key);
                    if (!s_Triggers.Contains(key))
                    {
                        Send(a, "OnTriggerEnter", b);
                        Send(b, "OnTriggerEnter", a);
                    }
                    Send(a, "OnTriggerStay", b);
                    Send(b, "OnTriggerStay", a);
                    continue;
                }
                Rigidbody bodyA = a.m_Body, bodyB = b.m_Body;
                bool dynamicA = bodyA != null, dynamicB = bodyB != null;
                if (!dynamicA && !dynamicB) continue;
                // Only OnCollisionEnter and the two trigger messages are sent, so unlike Unity
                // this stub never sends OnCollisionStay, OnCollisionExit or OnTriggerExit.
                touches.Add(key);
                if (!s_Touches.Contains(key))
                {
                    var velocity = Velocity(a) - Velocity(b);
                    Send(a, "OnCollisionEnter", new Collision { collider = b, relativeVelocity = velocity, contacts = new[] { new ContactPoint { normal = normal } } });
                    Send(b, "OnCollisionEnter", new Collision { collider = a, relativeVelocity = -velocity, contacts = new[] { new ContactPoint { normal = -normal } } });
                }
                if (depth <= 0f) continue;
                if (dynamicA && dynamicB)
                {
                    float inverseA = 1f / bodyA.mass, inverseB = 1f / bodyB.mass, inverseSum = inverseA + inverseB;
                    Move(bodyA, normal * (depth * inverseA / inverseSum));
                    Move(bodyB, normal * (-depth * inverseB / inverseSum));
                    float approach = Vector3.Dot(bodyA.velocity - bodyB.velocity, normal);
                    if (approach < 0f)
                    {
                        bodyA.velocity -= normal * (approach * inverseA / inverseSum);
                        bodyB.velocity += normal * (approach * inverseB / inverseSum);
                    }
                }
                else
                {
                    var body = dynamicA ? bodyA : bodyB;
                    if (!dynamicA) normal = -normal;
                    Move(body, normal * depth);
                    float approach = Vector3.Dot(body.velocity, normal);
                    // A body hitting a static collider faster than 1 m/s rebounds at half that
                    // speed here, whereas Unity's default physic material has no bounciness.
                    if (approach < 0f) body.velocity -= normal * (approach * (approach < -1f ? 1.5f : 1f));
                }
            }
            s_Triggers = triggers;
            s_Touches = touches;

            var messages = s_Messages.ToArray();
            s_Messages.Clear();
            foreach (var (target, message, value) in messages) target.SendMessage(message, value);
        }

        // Nearest collider hit by a sphere of the given radius swept from origin along direction.
        static bool Cast(Vector3 origin, Vector3 direction, float distance, float radius, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float best = distance;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.Shape();
                float hit;
                Vector3 normal = Vector3.zero;
                if (!c.m_Box)
                {
                    float reach = c.m_Radius + radius;
                    var fromCenter = origin - c.m_Center;
                    float along = Vector3.Dot(fromCenter, direction), inside = fromCenter.sqrMagnitude - reach * reach, discriminant = along * along - inside;
                    if (inside <= 0f || discriminant < 0f) continue;
                    hit = -along - MathF.Sqrt(discriminant);
                    if (hit < 0f) continue;
                    normal = (origin + direction * hit - c.m_Center) / reach;
                }
                else
                {
                    float near = float.MinValue, far = float.MaxValue;
                    bool miss = false;
                    for (int axis = 0; axis < 3 && !miss; axis++)
                    {
                        float start = Get(origin, axis), step = Get(direction, axis);
                        float low = Get(c.m_Center, axis) - Get(c.m_Extents, axis) - radius, high = Get(c.m_Center, axis) + Get(c.m_Extents, axis) + radius;
                        if (MathF.Abs(step) < 1e-7f)
                        {
                            miss = start <= low || start >= high;
                            continue;
                        }
                        float enter = (low - start) / step, leave = (high - start) / step;
                        if (enter > leave) (enter, leave) = (leave, enter);
                        if (enter > near)
                        {
                            near = enter;
                            normal = Axis(axis, step > 0f ? -1f : 1f);
                        }
                        far = MathF.Min(far, leave);
                    }
                    if (miss || near < 0f || near > far) continue;
                    hit = near;
                }
                if (hit > best) continue;
                best = hit;
                hitInfo = new RaycastHit { point = origin + direction * hit - normal * radius, normal = normal, collider = c };
            }
            return hitInfo.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = ~4)
        {
            var line = end - start;
            return Cast(start, line.normalized, line.magnitude, 0f, layerMask, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~4)
        {
            return Cast(ray.origin, ray.direction, maxDistance, radius, layerMask, out hitInfo);
        }
    }
}
