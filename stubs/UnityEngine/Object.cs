// Stand-in for the Unity engine (headless, no renderer): Object (null once destroyed), Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        [NonSerialized] int id = ++nextId;
        [NonSerialized] internal string objName;
        [NonSerialized] internal bool destroyed, destroyQueued;

        public string name
        {
            get => this is Component c ? c.go?.objName : objName;
            set { if (this is Component c) c.go.objName = value; else objName = value; }
        }

        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj) || obj.destroyQueued) return;
            obj.destroyQueued = true;
            Host.destroyQueue.Add((obj, Host.now + t));
        }

        public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (g == null) return;
            if (g.tf.parentT != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g.SetScene(SceneManager.Ddol);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var list = Live<T>(true);
            return list.Count > 0 ? list[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Live<T>(false).ToArray();

        static List<T> Live<T>(bool first) where T : Object
        {
            var list = new List<T>();
            foreach (var g in Host.objects)
            {
                if (g.destroyed || !g.InScene || !g.activeInHierarchy) continue;
                if (g is T tg) list.Add(tg);
                foreach (var c in g.components) if (c is T t) list.Add(t);
                if (first && list.Count > 0) break;
            }
            return list;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);

        // Deep copy of the hierarchy; serialized fields copied, references into the copied hierarchy remapped.
        static Object Clone(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                // A plain Object such as a Material is copied member by member, so its reference
                // fields (for a Material, its property dictionary) are shared with the original,
                // unlike Unity, which gives the copy its own data.
                var o = (Object)original.MemberwiseClone();
                o.id = ++nextId;
                o.destroyQueued = false;
                o.objName = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            Host.BeginBatch();
            try
            {
                var root = CloneTree(src, parent != null ? parent.go.sceneData : Host.TargetScene, map, pairs);
                root.objName = src.objName + "(Clone)";
                foreach (var (s, d) in pairs) CopyFields(s, d, map);
                if (parent != null) root.tf.SetParent(parent, false);
                else { root.tf.position = src.tf.position; root.tf.rotation = src.tf.rotation; }
                foreach (var (_, d) in pairs) if (d is MonoBehaviour mb) Host.Request(mb);
                return original is GameObject ? root : map[original];
            }
            finally { Host.EndBatch(); }
        }

        static GameObject CloneTree(GameObject src, SceneData scene, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.objName, src.tf is RectTransform, scene);
            g.activeSelfF = src.activeSelfF;
            g.layer = src.layer;
            g.tag = src.tag;
            map[src] = g;
            foreach (var c in src.components)
            {
                var d = c is Transform ? g.tf : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) { d.go = g; g.components.Add(d); }
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in src.tf.children)
            {
                var cg = CloneTree(child.go, scene, map, pairs);
                cg.tf.parentT = g.tf;
                g.tf.children.Add(cg.tf);
            }
            return g;
        }

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Fields declared by the engine stand-in are all copied (except [NonSerialized]); the game's by the engine's rule:
        // public or [SerializeField], not readonly, of a serializable type.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Serializable(f.FieldType, engine)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        static bool Serializable(Type t, bool engine)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType(), engine);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0], engine);
            if (t.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType) return engine || t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
            return !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool Element(Type e, bool engine) =>
            !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(e, engine);

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the copy, while Unity's serializer turns a null
                // string into an empty one and a null field of a serializable class into a new
                // instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map, depth));
                    return list;
            }
            var type = v.GetType();
            if (type.IsValueType) return v;
            // Plain objects nested deeper than seven levels become null in the copy; Unity's
            // serializer goes to a depth of ten.
            if (depth >= 7) return null;
            var copy = type.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
