// Stand-in for the Unity engine (headless, no renderer): GameObject (components, activation, scene membership, lookups).
using System;
using System.Collections.Generic;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        [NonSerialized] internal Transform tf;
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal SceneData sceneData;
        [NonSerialized] internal bool activeSelfF = true;

        public GameObject(string name) : this(name, false, Host.TargetScene) { }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, Host.TargetScene)
        {
            foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect, SceneData scene)
        {
            objName = name;
            sceneData = scene;
            tf = rect ? new RectTransform() : new Transform();
            tf.go = this;
            components.Add(tf);
            Host.objects.Add(this);
        }

        public Transform transform => tf;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public Scene scene => sceneData == null || sceneData.isPrefab ? default : new Scene(sceneData);
        internal bool InScene => sceneData != null && !sceneData.isPrefab;

        public bool activeSelf => activeSelfF;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = tf; t != null; t = t.parentT) if (!t.go.activeSelfF) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfF == value) return;
            activeSelfF = value;
            Host.RequestTree(this);
        }

        internal void SetScene(SceneData s)
        {
            sceneData = s;
            foreach (var c in tf.children) c.go.SetScene(s);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(tf is RectTransform)) ReplaceTransform();
            if (typeof(Transform).IsAssignableFrom(type)) return tf;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in r.types)
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Host.Request(mb);
            return c;
        }

        // Adding a RectTransform replaces the Transform, keeping pose, parent and children.
        void ReplaceTransform()
        {
            var old = tf;
            var rt = new RectTransform { go = this, lp = old.lp, lr = old.lr, ls = old.ls, parentT = old.parentT };
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            foreach (var c in old.children) { c.parentT = rt; rt.children.Add(c); }
            old.children.Clear();
            old.destroyed = true;
            components[0] = tf = rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }

        bool Collect<T>(List<T> list, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (var c in components)
                if (c is T t) { list.Add(t); if (first) return true; }
            foreach (var child in tf.children)
                if (child.go.Collect(list, includeInactive, first)) return true;
            return false;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = tf; t != null; t = t.parentT)
            {
                if (!t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            foreach (var g in Host.objects)
                if (!g.destroyed && g.InScene && g.objName == name && g.activeInHierarchy) return g;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else g.AddComponent<CapsuleCollider>();
            return g;
        }
    }
}
