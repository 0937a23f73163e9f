// Stand-in for the UnityEngine game engine: the player loop that the engine runs. A host program
// builds the scenes, calls Frame() and loads the level that Application.LoadLevel asks for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Runtime
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();
        static int building;

        // Called at the start of each frame, on the main thread (the relays deliver what arrived here).
        public static event Action BeforeUpdate;
        public static int levelRequested = -1;
        public static bool quitRequested;

        public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }

        // While a scene is built, Awake and OnEnable wait until every object and reference is in place.
        public static void BeginScene() { building++; }
        public static void EndScene()
        {
            if (--building > 0) return;
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b) Wake(b);
        }

        // Unloads every object that is not kept across loads, as a level load does.
        public static void UnloadScene()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && !g.transform.root.gameObject.keep) Destroy(g);
            objects.RemoveAll(g => g.destroyed);
        }

        public static void Frame(float dt)
        {
            Time.Advance(dt);
            BeforeUpdate?.Invoke();
            for (int i = later.Count - 1; i >= 0; i--)
                if (later[i].Key <= Time.time) { Action a = later[i].Value; later.RemoveAt(i); a(); }
            List<Behaviour> live = Live();
            // Starts go from the last made to the first, so a scene's parts start before the manager that arranges them.
            for (int i = live.Count - 1; i >= 0; i--)
            {
                Behaviour b = live[i];
                if (!b.started && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Send(b, "Start"); }
            }
            foreach (Behaviour b in live)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
            objects.RemoveAll(g => g.destroyed);
        }

        // Sends a message to every behaviour of every live object (the engine's broadcast).
        public static void Broadcast(string method, params object[] args)
        {
            foreach (Behaviour b in Live()) if (b.isActiveAndEnabled) Send(b, method, args);
        }

        static List<Behaviour> Live()
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed) foreach (Component c in g.components.ToArray()) if (c is Behaviour b) list.Add(b);
            return list;
        }

        internal static void Later(float delay, Action a) { later.Add(new KeyValuePair<float, Action>(Time.time + delay, a)); }

        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        public static MethodInfo FindMethod(Type t, string name, int argc)
        {
            string key = t.FullName + "." + name + "/" + argc;
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type x = t; x != null && m == null; x = x.BaseType)
                foreach (MethodInfo mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && (argc < 0 || mi.GetParameters().Length == argc)) { m = mi; break; }
            methods[key] = m;
            return m;
        }

        // Calls the named message on a behaviour if it has one, private ones too.
        public static void Send(Behaviour b, string method, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), method, args.Length);
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); if (Rethrow) throw e.InnerException; }
        }
        public static void Send(GameObject g, string method, params object[] args)
        {
            foreach (Component c in g.components.ToArray()) if (c is Behaviour b) Send(b, method, args);
        }

        // Tests want an exception in a script to fail them; the host logs it and goes on, as the engine does.
        public static bool Rethrow;

        static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (!b.destroyed && b.m_enabled && !b.onEnableCalled && b.gameObject.activeInHierarchy) { b.onEnableCalled = true; Send(b, "OnEnable"); }
        }

        internal static void OnAdded(Behaviour b)
        {
            if (building == 0 && b.gameObject.activeInHierarchy) Wake(b);
        }

        internal static List<Behaviour> BehavioursUnder(GameObject g, bool activeOnly)
        {
            List<Behaviour> list = new List<Behaviour>();
            Walk(g, x =>
            {
                if (activeOnly && !x.activeInHierarchy) return;
                foreach (Component c in x.components) if (c is Behaviour b) list.Add(b);
            });
            return list;
        }

        internal static void OnActiveChanged(GameObject g, List<Behaviour> before)
        {
            if (building > 0) return;
            List<Behaviour> after = BehavioursUnder(g, true);
            foreach (Behaviour b in before)
                if (!after.Contains(b) && b.onEnableCalled) { b.onEnableCalled = false; if (b.m_enabled) Send(b, "OnDisable"); }
            foreach (Behaviour b in after)
                if (!before.Contains(b)) Wake(b);
        }

        internal static void Walk(GameObject g, Action<GameObject> a)
        {
            a(g);
            foreach (Transform c in g.transform.children.ToArray()) Walk(c.gameObject, a);
        }

        internal static void Destroy(Object o)
        {
            // Destruction is immediate in this stub: the flags are set, OnDestroy is sent and the
            // object leaves its parent's children during the call, whereas Unity's Object.Destroy
            // waits until after the current Update loop.
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is Component c && !(o is Transform))
            {
                c.destroyed = true;
                // Only OnDestroy is sent here; Unity first sends OnDisable to a behaviour that is
                // enabled and active.
                if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                c.gameObject.components.Remove(c);
                return;
            }
            GameObject g = o as GameObject ?? ((Component)o).gameObject;
            if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
            Walk(g, x =>
            {
                x.destroyed = true;
                foreach (Component k in x.components)
                {
                    k.destroyed = true;
                    // As with a single component, no OnDisable comes before OnDestroy here, unlike
                    // Unity.
                    if (k is Behaviour b && b.awoken) Send(b, "OnDestroy");
                }
            });
        }

        // Copies an object's whole hierarchy; references inside it point at the copies, as the engine does.
        internal static GameObject Clone(GameObject src)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            building++;
            try
            {
                copy = CloneTree(src, src.transform.parent, map);
                foreach (KeyValuePair<Object, Object> kv in map)
                    if (kv.Key is Component from && !(from is Transform)) CopyFields(from, (Component)kv.Value, map);
            }
            finally
            {
                building--;
            }
            copy.keep = false;
            if (building == 0)
                Walk(copy, g => { if (g.activeInHierarchy) foreach (Component c in g.components.ToArray()) if (c is Behaviour b) Wake(b); });
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name);
            g.tag = src.tag;
            g.layer = src.layer;
            g.selfActive = src.selfActive;
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localScale = src.transform.localScale;
            g.transform.localEulerAngles = src.transform.localEulerAngles;
            g.transform.localRotation = src.transform.localRotation;
            if (parent != null) g.transform.SetParent(parent);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component k = (Component)Activator.CreateInstance(c.GetType());
                k.go = g;
                g.components.Add(k);
                map[c] = k;
            }
            foreach (Transform child in src.transform.children.ToArray()) CloneTree(child.gameObject, g.transform, map);
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
            if (from is Behaviour a) ((Behaviour)to).m_enabled = a.m_enabled;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object u) return map.TryGetValue(u, out Object m) ? m : u;
            if (v is Array arr)
            {
                Array a = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) a.SetValue(CopyValue(arr.GetValue(i), map), i);
                return a;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList l = (IList)Activator.CreateInstance(v.GetType());
                foreach (object x in list) l.Add(CopyValue(x, map));
                return l;
            }
            // Only serializable classes are copied by the engine; others start empty in the copy.
            if (v.GetType().IsSerializable)
            {
                object o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
                CopyFields(v, o, map);
                return o;
            }
            return null;
        }
    }
}
