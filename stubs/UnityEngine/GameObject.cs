// Stand-in for the Unity engine: GameObject, its components, tag, layer and active state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;       // a prefab loaded from Resources: no lifecycle, not in the scene
        internal bool keptOnLoad;    // DontDestroyOnLoad
        bool active = true;
        Transform xform;

        /// <summary>
        /// Any string is accepted here, unlike Unity, whose setter throws for a tag that is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is accepted here, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asAsset)
        {
            this.name = name;
            isAsset = asAsset;
            xform = new Transform();
            xform.Attach(this);
            components.Add(xform);
            if (!asAsset) Engine.Register(this);
        }

        public Transform transform { get { return xform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed) return false;
                for (Transform t = xform; t != null; t = t.parent)
                    if (!t.gameObject.active) return false;
                return true;
            }
        }

        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive) Engine.HierarchyActiveChanged(this, nowActive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            if (activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(this, type, includeInactive, found);
            return found.ToArray();
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            // An asset's objects count by their own active flag, as a prefab's do in Unity.
            if (!includeInactive && !(go.isAsset ? go.active : go.activeInHierarchy)) return;
            found.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform) Collect(child.gameObject, type, includeInactive, found);
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = xform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// The options argument is ignored, so a message no component handles passes silently,
        /// unlike Unity, which logs an error under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb) Engine.CallMessage(mb, methodName, value);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) t = root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
