// Stand-in for Unity's engine: JsonUtility over public and [SerializeField] fields (plain state, headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, obj, obj.GetType());
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            using (var doc = JsonDocument.Parse(json))
                return (T)Read(doc.RootElement, typeof(T));
        }

        // Fields as Unity serializes them, base class first: public or [SerializeField], not static,
        // readonly or [NonSerialized], of a type it can write.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var own = new List<FieldInfo>();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                        own.Add(f);
                list.InsertRange(0, own);
            }
            return list;
        }

        static Type Element(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            var e = Element(t);
            if (e != null) return Element(e) == null && Serializable(e);
            if (typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
            return t.Assembly == typeof(JsonUtility).Assembly ? t.IsValueType : t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void Write(Utf8JsonWriter w, object v, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (Element(t) != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (var item in (IList)v) Write(w, item, Element(t));
                w.WriteEndArray();
            }
            else
            {
                w.WriteStartObject();
                if (v != null)
                    foreach (var f in Fields(t))
                    {
                        w.WritePropertyName(f.Name);
                        Write(w, f.GetValue(v), f.FieldType);
                    }
                w.WriteEndObject();
            }
        }

        static object Read(JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return e.TryGetInt64(out var l) ? Convert.ChangeType(l, t) : Convert.ChangeType(e.GetDouble(), t);
            var et = Element(t);
            if (et != null)
            {
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array) foreach (var item in e.EnumerateArray()) items.Add(Read(item, et));
                if (!t.IsArray)
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in items) list.Add(item);
                    return list;
                }
                var array = Array.CreateInstance(et, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            var obj = Object.Create(t);
            if (e.ValueKind == JsonValueKind.Object)
                foreach (var f in Fields(t))
                    if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, Read(p, f.FieldType));
            return obj;
        }
    }
}
