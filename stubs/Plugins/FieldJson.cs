// Stand-in helper of the game framework: JSON by fields as the engine serialises them (public fields and [SerializeField]
// private ones, base class first; lists, arrays, nested classes and structs; enums as numbers), plus dictionaries for save data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Valtanix
{
    internal static class FieldJson
    {
        public static string Write(object value)
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream)) Write(w, value);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static object Read(string json, Type type)
        {
            using (var doc = JsonDocument.Parse(json)) return Read(doc.RootElement, type);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))
                        && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        private static void Write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry e in dict)
                    {
                        w.WritePropertyName(Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                        Write(w, e.Value);
                    }
                    w.WriteEndObject();
                    return;
                case IList list:
                    w.WriteStartArray();
                    foreach (var item in list) Write(w, item);
                    w.WriteEndArray();
                    return;
            }
            if (v.GetType().IsPrimitive)
            {
                w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
                return;
            }
            w.WriteStartObject();
            foreach (var f in Fields(v.GetType()))
            {
                w.WritePropertyName(f.Name);
                Write(w, f.GetValue(v));
            }
            w.WriteEndObject();
        }

        private static object Read(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive)
                return Convert.ChangeType(t == typeof(float) || t == typeof(double) ? e.GetDouble()
                    : (object) (e.TryGetInt64(out long l) ? l : (long) Math.Round(e.GetDouble())), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var a = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
                int i = 0;
                foreach (var item in e.EnumerateArray()) a.SetValue(Read(item, t.GetElementType()), i++);
                return a;
            }
            if (typeof(IDictionary).IsAssignableFrom(t))
            {
                var args = t.GetGenericArguments();
                var dict = (IDictionary) Activator.CreateInstance(t);
                foreach (var p in e.EnumerateObject())
                    dict[Convert.ChangeType(p.Name, args[0], CultureInfo.InvariantCulture)] = Read(p.Value, args[1]);
                return dict;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var list = (IList) Activator.CreateInstance(t);
                foreach (var item in e.EnumerateArray()) list.Add(Read(item, t.GetGenericArguments()[0]));
                return list;
            }
            // Fields the JSON leaves out keep what the constructor gave them.
            var o = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(o, Read(p, f.FieldType));
            return o;
        }
    }
}
