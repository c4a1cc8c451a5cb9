// Stand-in for the Unity engine's JsonUtility (ToJson only): public and [SerializeField] fields of the object,
// nested [Serializable] classes/structs, arrays and lists; engine objects as {"instanceID":n}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            if (IsComposite(obj.GetType())) WriteObject(sb, obj, prettyPrint, 0); else sb.Append("{}");
            return sb.ToString();
        }

        static bool IsEngine(Type t) => t.Assembly == typeof(JsonUtility).Assembly;
        static bool IsComposite(Type t) => !t.IsPrimitive && !t.IsEnum && t.Namespace?.StartsWith("System") != true && !typeof(IList).IsAssignableFrom(t)
            && (t.IsDefined(typeof(SerializableAttribute), false) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && IsEngine(t)));

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Supported(Type t)
        {
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && Supported(e);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (IsComposite(t) && !typeof(Delegate).IsAssignableFrom(t));
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType)
                if (!IsEngine(x) || x.IsValueType) chain.Insert(0, x);
            return chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    && Supported(f.FieldType));
        }

        static void Newline(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', 4 * depth); }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                Newline(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) Newline(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                sb.Append('{'); Newline(sb, pretty, depth + 1); WriteString(sb, "instanceID");
                sb.Append(pretty ? ": " : ":").Append(v is Object o && o != null ? o.GetInstanceID() : 0);
                Newline(sb, pretty, depth); sb.Append('}');
                return;
            }
            if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(t == typeof(char) ? (int)(char)v : v, CultureInfo.InvariantCulture)); return; }
            var e = ElementType(t);
            if (e != null)
            {
                var items = v as IList ?? new object[0];
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    Newline(sb, pretty, depth + 1);
                    WriteValue(sb, items[i], e, pretty, depth + 1);
                }
                if (items.Count > 0) Newline(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            if (depth > 10) { sb.Append("{}"); return; }
            v ??= t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            WriteObject(sb, v, pretty, depth);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
                }
            }
            sb.Append('"');
        }
    }
}
