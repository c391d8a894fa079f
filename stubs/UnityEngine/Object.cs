// Stand-in for Unity's engine: UnityEngine.Object (identity, Destroy, Instantiate by copying), plain state, headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        /// <summary>
        /// Ids here count up from 1 for every object made, while Unity gives objects created at run
        /// time negative instance ids.
        /// </summary>
        [NonSerialized] internal int id = ++lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        public string name
        {
            get => this is Component c ? c.gameObject.name : objectName;
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed, yNull = (object)y == null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => o != null;

        /// <summary>Destroys at the end of the frame, or after t seconds of scaled time.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if ((object)obj != null) Engine.destroys.Add((obj, Time.now + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Engine.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);

        // Copies the whole tree like Unity: every component made fresh, then its serialized fields copied,
        // references inside the copied tree pointing at the copies; then the copy wakes up.
        static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject or a Component can be copied here: any other Object, such as a
            // Material or Sprite, fails this cast with an InvalidCastException, whereas Unity's
            // Instantiate copies such objects too.
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            if (parent != null) copy.transform.Attach(parent, parent.childList.Count);
            foreach (var o in map.Values)
                if (o is GameObject g) Engine.objects.Add(g);
                else if (o is MonoBehaviour b) Engine.behaviours.Add(b);
            if (copy.activeInHierarchy) copy.Activate();
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, false);
            copy.activeSelfField = source.activeSelf;
            copy.tag = source.tag;
            map[source] = copy;
            foreach (var c in source.components)
            {
                var cc = c is Transform ? copy.transform : copy.AddRaw(c.GetType());
                map[c] = cc;
            }
            foreach (var child in source.transform.childList)
                CloneTree(child.gameObject, map).transform.Attach(copy.transform, copy.transform.childList.Count);
            return copy;
        }

        static readonly object Skip = new object();

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    var v = CopyValue(f.GetValue(src), f.FieldType, map);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }

        // Unity's serialization rules: primitives, enums, strings, engine structs, object references,
        // one-dimensional arrays and List<T>, and [Serializable] classes and structs; nothing else is copied.
        static object CopyValue(object v, Type type, Dictionary<object, object> map)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return v != null && map.TryGetValue(v, out var m) ? m : v;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return v;
            bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            if ((type.IsArray && type.GetArrayRank() == 1) || list)
            {
                var et = list ? type.GetGenericArguments()[0] : type.GetElementType();
                if (et.IsArray || (et.IsGenericType && et.GetGenericTypeDefinition() == typeof(List<>))) return Skip;
                var items = (IList)v ?? Array.Empty<object>();
                var copies = new List<object>();
                foreach (var item in items)
                {
                    var c = CopyValue(item, et, map);
                    if (c == Skip) return Skip;
                    copies.Add(c);
                }
                IList result = list ? (IList)Activator.CreateInstance(type) : Array.CreateInstance(et, copies.Count);
                for (int i = 0; i < copies.Count; i++)
                    if (list) result.Add(copies[i]); else result[i] = copies[i];
                return result;
            }
            bool ours = type.Assembly == typeof(Object).Assembly;
            if (type.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return Skip;
            if (!ours && !type.IsDefined(typeof(SerializableAttribute), false)) return Skip;
            if (type.IsValueType && ours) return v;
            // A null field of a [Serializable] class stays null in the copy here; Unity's
            // serializer gives such a field a new default instance instead.
            if (v == null) return null;
            var copy = type.IsValueType ? v : Create(type);
            // Nesting has no depth limit here, so a cycle of non-null [Serializable] objects
            // recurses without end, while Unity's serializer stops at ten levels with a warning.
            CopyFields(v, copy, map);
            return copy;
        }

        // Like Unity's serializer: the parameterless constructor if there is one, else no constructor.
        internal static object Create(Type type) => type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
    }
}
