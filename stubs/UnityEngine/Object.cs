// Stand-in for the Unity engine: the base of every engine object, Unity's null, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        string objectName = "";

        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

        public override int GetHashCode() { return instanceId; }

        /// <summary>Unity's null: a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static void Destroy(Object obj, float t = 0f) { if (obj) Engine.ScheduleDestroy(obj, t); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child's root is marked here, unlike Unity, which only warns and keeps nothing when
            // the target is not a root object.
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, null, null, false); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, position, rotation, null, false); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, null, null, false); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, position, rotation, null, false); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        /// <summary>Active scene objects and enabled components of the type, as Unity finds them.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
