// Stand-in for Unity's colliders: spheres (sphere, capsule, wheel) and axis-aligned boxes in world space.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        // World shape of the last update: a box of half extents m_E around m_C, rounded by m_R.
        internal Vector3 m_C, m_E;
        internal float m_R;
        internal bool m_Box;
        internal Rigidbody m_Body;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal virtual void Shape() { }

        protected void Sphere(Vector3 center, float radius)
        {
            var s = transform.lossyScale;
            m_C = transform.TransformPoint(center);
            m_E = Vector3.zero;
            m_R = radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
            m_Box = false;
        }

        public Vector3 ClosestPoint(Vector3 position) { Shape(); return Closest(position); }

        internal Vector3 Closest(Vector3 p)
        {
            var q = Physics.Clamp(p, m_C, m_E);
            var d = p - q;
            return d.magnitude > m_R ? q + d.normalized * m_R : p;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override void Shape() { Sphere(center, radius); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override void Shape() { Sphere(center, radius); }
    }

    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override void Shape() { Sphere(center, radius); }

        public bool isGrounded
        {
            get
            {
                Shape();
                float bottom = m_C.y - m_R;
                if (transform.up.y < 0.5f) return false;
                if (bottom <= 0.1f) return true;
                foreach (var c in Physics.s_Colliders)
                {
                    if (!c.m_Box || c.isTrigger || c.m_Body != null || !c.enabled) continue;
                    float top = c.m_C.y + c.m_E.y;
                    if (MathF.Abs(m_C.x - c.m_C.x) <= c.m_E.x && MathF.Abs(m_C.z - c.m_C.z) <= c.m_E.z && bottom - top <= 0.1f && bottom - top >= -m_R) return true;
                }
                return false;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void Shape()
        {
            var s = transform.lossyScale;
            var r = transform.rotation;
            m_C = transform.TransformPoint(center);
            m_E = Physics.Abs(r * new Vector3(size.x * s.x * 0.5f, 0f, 0f)) + Physics.Abs(r * new Vector3(0f, size.y * s.y * 0.5f, 0f)) + Physics.Abs(r * new Vector3(0f, 0f, size.z * s.z * 0.5f));
            m_R = 0f;
            m_Box = true;
        }
    }
}
