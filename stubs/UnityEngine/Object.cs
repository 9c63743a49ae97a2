// Stand-in for Unity's Object, GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.m_Destroyed, bn = (object)b == null || b.m_Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, default); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, position, rotation);
        }

        public static void Destroy(Object obj) { if (obj) Engine.s_Destroy.Add(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            // Unity only keeps root objects and warns for a child, while this stub marks the root
            // of whatever hierarchy the target is in.
            var g = target as GameObject ?? ((Component)target).gameObject;
            g.transform.root.gameObject.m_Keep = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var g in Engine.s_Objects)
                if (!g.m_Destroyed && g.activeInHierarchy)
                {
                    if (g is T t) r.Add(t);
                    foreach (var c in g.m_Components) if (c is T ct && !c.m_Destroyed) r.Add(ct);
                }
            return r.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var a = FindObjectsOfType<T>();
            return a.Length > 0 ? a[0] : null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_Active, m_Asset, m_Held, m_Keep;
        public int layer;
        /// <summary>
        /// This is a plain field, so any string is accepted, while Unity's tag setter throws for a
        /// tag that is not defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }

        internal GameObject(string name, Type transformType)
        {
            this.name = name;
            m_Asset = Engine.s_Mode == 2;
            m_Held = Engine.s_Mode == 1;
            Attach((Component)Activator.CreateInstance(transformType, true));
            if (!m_Asset) Engine.s_Objects.Add(this);
            if (Engine.s_Mode == 0) Engine.Refresh(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                // A RectTransform takes the place of the plain Transform.
                var t = (Transform)Activator.CreateInstance(typeof(T), true);
                t.Replace(transform);
                return (T)(Component)t;
            }
            var c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            if (m_Active && c is Behaviour b) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) r.Add(t);
            return r.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            var r = new List<T>();
            Collect(this, r);
            return r.ToArray();
        }

        static void Collect<T>(GameObject g, List<T> r)
        {
            if (!g.activeInHierarchy) return;
            r.AddRange(g.GetComponents<T>());
            foreach (var child in g.transform.m_Children) Collect(child.gameObject, r);
        }

        public T GetComponentInChildren<T>()
        {
            var a = GetComponentsInChildren<T>();
            return a.Length > 0 ? a[0] : default;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        // Calls the method on every behaviour, disabled ones too; inactive objects get no messages.
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour && !c.m_Destroyed) Engine.Send(c, methodName, value);
        }

        /// <summary>
        /// Only the object's own name is compared, so the slash-separated hierarchy paths Unity
        /// accepts find nothing here.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var g in Engine.s_Objects)
                if (!g.m_Destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        internal bool m_Awake, m_OnEnabled, m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_GameObject.m_Active) return;
                if (value) Engine.Wake(this);
                else Engine.Disable(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = this, m_Routine = routine };
            Engine.s_Coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.s_Coroutines) if (co.m_Owner == (object)this) co.m_Done = true;
        }

        public void Invoke(string methodName, float time)
        {
            Engine.s_Invokes.Add((this, methodName, Time.s_Time + time, Engine.s_Seq++));
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal double m_Until;
        internal long m_Frame;

        internal void Step()
        {
            try
            {
                if (!m_Routine.MoveNext())
                {
                    m_Done = true;
                    return;
                }
                m_Until = m_Routine.Current is WaitForSeconds w ? Time.s_Time + w.m_Seconds : 0;
                m_Frame = Engine.s_Frame;
            }
            catch (Exception e)
            {
                m_Done = true;
                Engine.Log(e);
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// This is internal here, while Unity's SerializeField is public, so only this assembly can
    /// apply it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class SerializeField : Attribute { }
}
