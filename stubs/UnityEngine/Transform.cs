// Stand-in for Unity's Transform hierarchy and RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 m_Position, m_Scale = Vector3.one;
        internal Quaternion m_Rotation = Quaternion.identity;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get { return m_Position; } set { m_Position = value; } }
        public Vector3 localScale { get { return m_Scale; } set { m_Scale = value; } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_Position : m_Parent.TransformPoint(m_Position); }
            set { m_Position = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_Rotation : m_Parent.rotation * m_Rotation; }
            set { m_Rotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return m_Parent == null ? m_Scale : Vector3.Scale(m_Parent.lossyScale, m_Scale); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        /// <summary>
        /// Parent has no setter here, while Unity's parent property can also be assigned.
        /// </summary>
        public Transform parent { get { return m_Parent; } }

        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = m_Position + m_Rotation * Vector3.Scale(m_Scale, p);
            return m_Parent == null ? q : m_Parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Inverse(m_Rotation) * ((m_Parent == null ? p : m_Parent.InverseTransformPoint(p)) - m_Position);
            return new Vector3(q.x / m_Scale.x, q.y / m_Scale.y, q.z / m_Scale.z);
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void Rotate(Vector3 axis, float angle) { m_Rotation = m_Rotation * Quaternion.AngleAxis(angle, axis); }

        // The world position, rotation and scale stay.
        public void SetParent(Transform parent)
        {
            Vector3 p = position, s = lossyScale;
            var r = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            position = p;
            rotation = r;
            var ps = parent == null ? Vector3.one : parent.lossyScale;
            m_Scale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
            Engine.Refresh(gameObject);
        }

        public void SetAsFirstSibling()
        {
            // A root transform keeps its place here, whereas Unity moves it to the front of the
            // scene's root objects.
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(0, this);
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_Children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        // Takes the place of the old transform (AddComponent<RectTransform>).
        internal void Replace(Transform old)
        {
            m_Position = old.m_Position;
            m_Rotation = old.m_Rotation;
            m_Scale = old.m_Scale;
            m_Parent = old.m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
            m_Children.AddRange(old.m_Children);
            foreach (var c in m_Children) c.m_Parent = this;
            m_GameObject = old.m_GameObject;
            m_GameObject.m_Components[0] = this;
            old.m_Destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition, sizeDelta;
    }
}
