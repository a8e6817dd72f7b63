// Stand-in for the Unity engine: Instantiate's deep copy. Serialized fields are copied the way
// Unity's serializer sees them, and references inside the copied hierarchy point at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        /// <summary>
        /// The fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized],
        /// of a type the serializer handles. A stand-in's own state is copied whole unless [NonSerialized].
        /// </summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (IsEngineType(t))
                    {
                        if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        list.Add(f);
                        continue;
                    }
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!SerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        internal static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && SerializableType(t.GetGenericArguments()[0]);
            if (IsEngineType(t) && t.IsValueType) return true;
            return t.IsSerializable && (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var map = new Dictionary<object, object>();
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var objects = new Dictionary<object, object>();
            GameObject clone = CopyTree(sourceGo, objects);
            clone.name = sourceGo.name + "(Clone)";
            foreach (var pair in objects)
                if (pair.Key is Component src) CopyFields(src, pair.Value, objects, 0);

            Transform ct = clone.transform;
            Transform st = sourceGo.transform;
            ct.localPos = st.localPos;
            ct.localRot = st.localRot;
            ct.localScl = st.localScl;
            if (parent != null)
            {
                ct.parentTransform = parent;
                parent.children.Add(ct);
                if (worldSpace) { ct.position = st.position; ct.rotation = st.rotation; }
            }
            if (position.HasValue) ct.position = position.Value;
            if (rotation.HasValue) ct.rotation = rotation.Value;

            Register(clone);
            Wake(clone);
            return original is Component ? (Object)objects[original] : clone;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPos = src.transform.localPos;
            go.transform.localRot = src.transform.localRot;
            go.transform.localScl = src.transform.localScl;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        static void Register(GameObject go)
        {
            go.isAsset = false;
            Engine.Register(go);
            foreach (Transform child in go.transform.children) Register(child.gameObject);
        }

        static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) Engine.Awaken(c);
            foreach (Transform child in go.transform.children.ToArray()) Wake(child.gameObject);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            if (src is Behaviour b) ((Behaviour)dst).SetEnabledSilently(b.enabled);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // Null stays null here; Unity's serializer does not keep null for fields of
            // serializable custom classes, so in a Unity copy such a field holds a new instance.
            if (value == null) return null;
            Type t = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 7) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (IsEngineType(t) && t.IsValueType) return value;
            if (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(value is IDictionary))
            {
                object copy = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
                foreach (FieldInfo f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }
}
