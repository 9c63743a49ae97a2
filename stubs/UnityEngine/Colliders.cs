// Stand-in for Unity's colliders: spheres (sphere, capsule, wheel) and axis-aligned boxes in world space.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        // World shape of the last update: a box of half extents m_Extents around m_Center, rounded by m_Radius.
        internal Vector3 m_Center, m_Extents;
        internal float m_Radius;
        internal bool m_Box;
        internal Rigidbody m_Body;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal virtual void Shape() { }

        protected void Sphere(Vector3 center, float radius)
        {
            var scale = transform.lossyScale;
            m_Center = transform.TransformPoint(center);
            m_Extents = Vector3.zero;
            m_Radius = radius * MathF.Max(MathF.Abs(scale.x), MathF.Max(MathF.Abs(scale.y), MathF.Abs(scale.z)));
            m_Box = false;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Shape();
            var inBox = Physics.Clamp(position, m_Center, m_Extents);
            var offset = position - inBox;
            return offset.magnitude > m_Radius ? inBox + offset.normalized * m_Radius : position;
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
        /// <summary>
        /// The capsule's height is ignored here, so it collides as a sphere of its radius. Unity's
        /// capsule also spans its height.
        /// </summary>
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
                float bottom = m_Center.y - m_Radius;
                if (transform.up.y < 0.5f) return false;
                if (bottom <= 0.1f) return true;
                foreach (var c in Physics.s_Colliders)
                {
                    if (!c.m_Box || c.isTrigger || c.m_Body != null || !c.enabled) continue;
                    float top = c.m_Center.y + c.m_Extents.y;
                    if (MathF.Abs(m_Center.x - c.m_Center.x) <= c.m_Extents.x && MathF.Abs(m_Center.z - c.m_Center.z) <= c.m_Extents.z && bottom - top <= 0.1f && bottom - top >= -m_Radius) return true;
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
            var scale = transform.lossyScale;
            var rotation = transform.rotation;
            m_Center = transform.TransformPoint(center);
            // Unity keeps a box collider oriented. Here a rotated box becomes the axis-aligned box
            // around it, so a 2×1×1 box turned 45° about y gets half extents of about 1.06, 0.5
            // and 1.06.
            m_Extents = Physics.Abs(rotation * new Vector3(size.x * scale.x * 0.5f, 0f, 0f)) + Physics.Abs(rotation * new Vector3(0f, size.y * scale.y * 0.5f, 0f)) + Physics.Abs(rotation * new Vector3(0f, 0f, size.z * scale.z * 0.5f));
            m_Radius = 0f;
            m_Box = true;
        }
    }
}
