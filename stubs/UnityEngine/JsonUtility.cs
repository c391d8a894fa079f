// Stand-in for Unity's engine: JsonUtility over the public and [SerializeField] plain fields of a flat object (plain state, headless).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Reads and writes JSON through System.Text.Json. A JSON text whose root is not an object
    /// leaves every field of the new object at its default here, whereas Unity's FromJson throws an
    /// ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                foreach (var f in Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(obj), f.FieldType);
                }
                w.WriteEndObject();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            var obj = Object.Create(typeof(T));
            using (var doc = JsonDocument.Parse(json))
                if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    foreach (var f in Fields(typeof(T)))
                        if (doc.RootElement.TryGetProperty(f.Name, out var p)) f.SetValue(obj, Read(p, f.FieldType));
            return (T)obj;
        }

        // Fields as Unity serializes them, base class first: public or [SerializeField], not static,
        // readonly or [NonSerialized], of a plain type (number, bool, enum or string).
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var own = new List<FieldInfo>();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        && (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string)))
                        own.Add(f);
                list.InsertRange(0, own);
            }
            return list;
        }

        static void Write(Utf8JsonWriter w, object v, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else w.WriteNumberValue(Convert.ToInt64(v));
        }

        static object Read(JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            return e.TryGetInt64(out var l) ? Convert.ChangeType(l, t) : Convert.ChangeType(e.GetDouble(), t);
        }
    }
}
