// Stand-in for Unity's player loop: the host's API, scene loading, lifecycle messages, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<(string name, Action build)> s_Scenes = new List<(string, Action)>();
        internal static readonly Dictionary<string, Func<GameObject>> s_Prefabs = new Dictionary<string, Func<GameObject>>();
        internal static readonly SortedDictionary<int, string> s_Layers = new SortedDictionary<int, string>();

        public static void AddScene(string name, Action build) { s_Scenes.Add((name, build)); }
        public static void AddPrefab(string path, Func<GameObject> build) { s_Prefabs[path] = build; }
        public static void AddLayer(int index, string name) { s_Layers[index] = name; }

        public static void Frame(float deltaTime)
        {
            Engine.LoadPending();
            Engine.s_Frame++;
            Time.s_Delta = deltaTime * Time.timeScale;
            Time.s_Time += Time.s_Delta;
            Time.s_Real += deltaTime;

            foreach (var b in Engine.Behaviours())
                if (b.m_OnEnabled && !b.m_Started && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    if (Engine.Send(b, "Start") is IEnumerator e && b is MonoBehaviour m) m.StartCoroutine(e);
                }

            // No catch-up limit applies here: a 1 s frame with a fixedDeltaTime of 0.02 runs 50
            // FixedUpdate and physics steps. Unity stops adding steps once Time.maximumDeltaTime
            // is used up.
            while (Time.s_Fixed + Time.fixedDeltaTime <= Time.s_Time + 1e-9)
            {
                Time.s_Fixed += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                Engine.Run("FixedUpdate");
                try { Physics.Simulate(Time.fixedDeltaTime); } catch (Exception e) { Engine.Log(e); }
                Time.s_InFixed = false;
            }

            Engine.Run("Update");

            foreach (var co in Engine.s_Coroutines.ToArray())
            {
                var o = co.m_Owner;
                if (co.m_Done || o.m_Destroyed || !o.gameObject.m_Active) co.m_Done = true;
                else if (co.m_Frame < Engine.s_Frame && Time.s_Time >= co.m_Until) co.Step();
            }
            Engine.s_Coroutines.RemoveAll(co => co.m_Done);

            var due = Engine.s_Invokes.Where(i => i.time <= Time.s_Time).OrderBy(i => i.time).ThenBy(i => i.seq).ToArray();
            Engine.s_Invokes.RemoveAll(i => i.time <= Time.s_Time);
            foreach (var i in due) if (!i.owner.m_Destroyed) Engine.Send(i.owner, i.method);

            Engine.Run("LateUpdate");
            Engine.Flush();
            Engine.LoadPending();
        }
    }

    static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Object> s_Destroy = new List<Object>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, double time, long seq)> s_Invokes = new List<(MonoBehaviour, string, double, long)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static long s_Seq, s_Frame;
        // 0: running, 1: a scene builder runs, 2: a prefab builder runs.
        internal static int s_Mode;
        internal static string s_PendingScene, s_SceneName = "";

        internal static void Log(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Console.Error.WriteLine(e);
        }

        static MethodInfo Method(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(i => i.Name == name && i.GetParameters().Length <= 1);
            return s_Methods[(type, name)] = m;
        }

        // Calls a message by name (any access level); an exception is logged and the frame goes on.
        internal static object Send(object target, string name, object value = null)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (Exception e)
            {
                Log(e);
                return null;
            }
        }

        internal static List<Behaviour> Behaviours()
        {
            var r = new List<Behaviour>();
            foreach (var g in s_Objects.ToArray())
                if (g.m_Active)
                    foreach (var c in g.m_Components) if (c is Behaviour b) r.Add(b);
            return r;
        }

        internal static void Run(string message)
        {
            foreach (var b in Behaviours())
                if (b.m_OnEnabled && b.m_Started && !b.m_Destroyed && b.m_GameObject.m_Active) Send(b, message);
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.m_GameObject.m_Active || b.m_Destroyed) return;
            if (!b.m_Awake)
            {
                b.m_Awake = true;
                Send(b, "Awake");
            }
            if (b.m_Enabled && !b.m_OnEnabled && b.m_GameObject.m_Active)
            {
                b.m_OnEnabled = true;
                Send(b, "OnEnable");
            }
        }

        // OnDisable, for a behaviour that had been enabled.
        internal static void Disable(Behaviour b)
        {
            if (!b.m_OnEnabled) return;
            b.m_OnEnabled = false;
            Send(b, "OnDisable");
        }

        // Brings the lifecycle of g and its children up to date with activeInHierarchy.
        internal static void Refresh(GameObject g)
        {
            if (g.m_Asset || g.m_Held || g.m_Destroyed) return;
            bool active = g.activeInHierarchy;
            if (active != g.m_Active)
            {
                g.m_Active = active;
                foreach (var c in g.m_Components.ToArray())
                {
                    if (!(c is Behaviour b)) continue;
                    if (active) Wake(b);
                    else Disable(b);
                }
                if (!active) foreach (var co in s_Coroutines) if (co.m_Owner.m_GameObject == (object)g) co.m_Done = true;
            }
            foreach (var t in g.transform.m_Children.ToArray()) Refresh(t.gameObject);
        }

        static void Subtree(GameObject g, List<GameObject> r)
        {
            r.Add(g);
            foreach (var t in g.transform.m_Children) Subtree(t.gameObject, r);
        }

        // End of frame: OnDisable, OnDestroy, then the objects read as null.
        internal static void Flush()
        {
            while (s_Destroy.Count > 0)
            {
                var list = s_Destroy.ToArray();
                s_Destroy.Clear();
                foreach (var o in list)
                {
                    if (o.m_Destroyed) continue;
                    var objects = new List<GameObject>();
                    var comps = new List<Component>();
                    if (o is GameObject g)
                    {
                        Subtree(g, objects);
                        foreach (var x in objects) comps.AddRange(x.m_Components);
                    }
                    else if (!(o is Transform)) comps.Add((Component)o);
                    foreach (var c in comps)
                        if (c is Behaviour b && !c.m_Destroyed) Disable(b);
                    foreach (var c in comps)
                        if (c is Behaviour b && b.m_Awake && !c.m_Destroyed) Send(b, "OnDestroy");
                    foreach (var c in comps) c.m_Destroyed = true;
                    foreach (var x in objects)
                    {
                        x.m_Destroyed = true;
                        x.m_Active = false;
                    }
                    if (o is GameObject root) root.transform.m_Parent?.m_Children.Remove(root.transform);
                    else if (o is Component oc) oc.m_GameObject.m_Components.Remove(oc);
                }
            }
            s_Objects.RemoveAll(g => g.m_Destroyed);
        }

        internal static void LoadPending()
        {
            if (s_PendingScene == null) return;
            string name = s_PendingScene;
            s_PendingScene = null;
            int index = Host.s_Scenes.FindIndex(s => s.name == name);
            if (index < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var g in s_Objects.ToArray())
                if (g.transform.m_Parent == null && !g.m_Keep) s_Destroy.Add(g);
            Flush();
            s_SceneName = name;
            int first = s_Objects.Count;
            s_Mode = 1;
            try { Host.s_Scenes[index].build(); } catch (Exception e) { Log(e); }
            s_Mode = 0;
            var created = s_Objects.Skip(first).ToArray();
            foreach (var g in created) g.m_Held = false;
            foreach (var g in created) Refresh(g);
            foreach (var g in s_Objects.ToArray()) if (g.m_Active && !g.m_Destroyed) g.SendMessage("OnLevelWasLoaded", index);
        }

        // Object.Instantiate: copies the hierarchy, its serialized fields and the references into it.
        internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            int mode = s_Mode;
            if (mode == 0) s_Mode = 1;
            var root = CopyTree(src, null, map, pairs);
            s_Mode = mode;
            root.name = src.name + "(Clone)";
            root.transform.m_Position = position ?? src.transform.position;
            root.transform.m_Rotation = position.HasValue ? rotation : src.transform.rotation;
            foreach (var (a, b) in pairs) CopyFields(a.GetType(), a, b, map, 0);
            if (mode == 0)
            {
                var list = new List<GameObject>();
                Subtree(root, list);
                foreach (var g in list) g.m_Held = false;
                Refresh(root);
            }
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var st = src.transform;
            var g = new GameObject(src.name, st.GetType()) { layer = src.layer, tag = src.tag, m_ActiveSelf = src.m_ActiveSelf };
            var t = g.transform;
            t.m_Position = st.m_Position;
            t.m_Rotation = st.m_Rotation;
            t.m_Scale = st.m_Scale;
            t.m_Parent = parent;
            parent?.m_Children.Add(t);
            map[src] = g;
            map[st] = t;
            pairs.Add((st, t));
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in st.m_Children) CopyTree(child.gameObject, t, map, pairs);
            return g;
        }

        // Unity serializes public fields and [SerializeField] ones, not static, readonly or [NonSerialized].
        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))) yield return f;
        }

        static void CopyFields(Type type, object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Serialized(type))
                if (CopyValue(f.FieldType, f.GetValue(from), map, depth, out var v)) f.SetValue(to, v);
        }

        static bool CopyValue(Type t, object v, Dictionary<object, object> map, int depth, out object r)
        {
            r = v;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (v != null && map.TryGetValue(v, out var m)) r = m;
                return true;
            }
            if (t.IsValueType && t.Namespace == typeof(Vector3).Namespace && t.Assembly == typeof(Vector3).Assembly) return true;
            if (depth > 10) return false;
            // Arrays and lists whose elements are themselves arrays or lists are copied here too,
            // element by element. Unity's serializer does not serialize such nested collections.
            Type e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (e != null)
            {
                var items = new List<object>();
                if (v != null)
                    foreach (var x in (IEnumerable)v)
                    {
                        if (!CopyValue(e, x, map, depth + 1, out var y)) return false;
                        items.Add(y);
                    }
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    r = a;
                }
                else
                {
                    var l = (IList)Activator.CreateInstance(t);
                    foreach (var y in items) l.Add(y);
                    r = l;
                }
                return true;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
            r = Activator.CreateInstance(t, true);
            if (v != null) CopyFields(t, v, r, map, depth + 1);
            return true;
        }
    }
}
