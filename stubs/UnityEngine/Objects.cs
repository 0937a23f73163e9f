// Stand-in for the UnityEngine game engine (not available here): objects, components, the
// hierarchy and the MonoBehaviour messages, driven by Runtime (a host program runs the frames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object u ? this == u : base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        /// <summary>
        /// The rotation argument is ignored in this stub, so the copy keeps the original's
        /// rotation. Unity sets the copy's rotation to the given value.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
            if (go != null) go.transform.position = position;
            return copy;
        }
        public static Object Instantiate(Object original)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = Runtime.Clone(src);
            if (original is GameObject) return copy;
            return copy.GetComponent(original.GetType());
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static void Destroy(Object o) { Runtime.Destroy(o); }
        public static void DestroyImmediate(Object o) { Runtime.Destroy(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool keep;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
            Runtime.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy { get { return selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            List<Behaviour> before = Runtime.BehavioursUnder(this, true);
            selfActive = value;
            Runtime.OnActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t);
            c.go = this;
            components.Add(c);
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (c is Behaviour b) Runtime.OnAdded(b);
            return c;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type t)
        {
            foreach (Component c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Runtime.Walk(this, g =>
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                foreach (Component c in g.components) if (c is T t && !c.destroyed) list.Add(t);
            });
            return list.ToArray();
        }

        // Only active objects are found, as in the engine.
        public static GameObject Find(string name)
        {
            foreach (GameObject g in Runtime.objects) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type t) { return go.GetComponent(t); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool awoken, started, onEnableCalled;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (go.activeInHierarchy) Runtime.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string method, float delay) { Runtime.Later(delay, () => { if (this) Runtime.Send(this, method); }); }
        public void SendMessage(string method, object value) { Runtime.Send(this.gameObject, method, value); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one, localEulerAngles;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        /// <summary>
        /// In this stub worldPositionStays is ignored and localPosition is kept, so the world
        /// position moves into the new parent's frame. Unity keeps the world position when it is
        /// true, which is the case for SetParent(p) and for the parent setter.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            List<Behaviour> before = Runtime.BehavioursUnder(go, true);
            if (m_parent != null) m_parent.children.Remove(this);
            m_parent = p;
            if (p != null) p.children.Add(this);
            Runtime.OnActiveChanged(go, before);
        }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        public Vector3 position
        {
            // World position here is only the sum of the ancestors' local positions, and their
            // rotation and scale are not applied. Unity applies each parent's full transform.
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent == null ? value : value - m_parent.position; }
        }
        /// <summary>
        /// In this stub these get and set the local values, and localEulerAngles and localRotation
        /// are separate fields that never update each other. In Unity they are world values that
        /// share one rotation.
        /// </summary>
        public Vector3 eulerAngles { get { return localEulerAngles; } set { localEulerAngles = value; } }
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part && !c.go.destroyed) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        /// <summary>
        /// Does nothing in this stub. Unity turns the transform to face the target.
        /// </summary>
        public void LookAt(Transform target) { }
        /// <summary>
        /// Adds the angles to localEulerAngles one component at a time and leaves localRotation
        /// unchanged. Unity composes a rotation onto the transform's rotation.
        /// </summary>
        public void Rotate(Vector3 euler) { localEulerAngles = localEulerAngles + euler; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }
    public class BoxCollider : Collider { }
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material, sharedMaterial;
    }
    public class MeshRenderer : Renderer { }
    public class Material : Object
    {
        public Color color = Color.white;
    }
    public class Texture : Object { }
    public class Font : Object { }
    public class AudioClip : Object { }
    public class ParticleSystem : Component { }

    // A text file that ships with the game; `path` names the file whose text it holds.
    public class TextAsset : Object
    {
        public string path;
        public string text { get { return System.IO.File.ReadAllText(path); } }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// PlayOneShot, Play and Stop play nothing and change no state in this stub. In Unity they
        /// start or stop audio on the source.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Play() { }
        public void Stop() { }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) { return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1)); }
        // Piecewise linear between the keys.
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }
}
