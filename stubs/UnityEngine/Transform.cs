// Stand-in for the Unity engine (headless, no renderer): Transform hierarchy with local/world pose maths, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t != null; t = t.parentT)
                if (t == this) { Debug.LogError($"Cannot make '{name}' a child of itself or of its own child."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p == null ? ws : Divide(ws, p.lossyScale);
            }
            if (p != null) go.SetScene(p.go.sceneData);
            Host.RequestTree(go);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var v = lp + lr * Vector3.Scale(ls, point);
            return parentT == null ? v : parentT.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentT != null) point = parentT.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(lr) * (point - lp), ls);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Apply(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Apply(Quaternion.AngleAxis(angle, axis), relativeTo);

        void Apply(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) lr = lr * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.go.objName == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }

    // Layout truth is localPosition; anchoredPosition is read and written relative to the anchor reference in the parent's rect.
    public partial class RectTransform : Transform
    {
        /// <summary>
        /// Both anchors are fixed at the centre and have no setter in this stub, unlike Unity,
        /// where anchorMin and anchorMax can be set. So rect's size is always just sizeDelta, and
        /// anchoredPosition is measured from the centre of the parent's rect: for a parent rect 200
        /// wide with pivot 0.5, rect.x is -100, and the reference x is -100 + 200 * 0.5 = 0.
        /// </summary>
        public Vector2 anchorMin { get; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Rect rect
        {
            get
            {
                var s = sizeDelta;
                if (parentT is RectTransform p)
                {
                    var pr = p.rect;
                    s = new Vector2(s.x + pr.width * (anchorMax.x - anchorMin.x), s.y + pr.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(parentT is RectTransform p)) return Vector2.zero;
                var pr = p.rect;
                return new Vector2(pr.x + pr.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                    pr.y + pr.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get { var a = AnchorReference; return new Vector2(lp.x - a.x, lp.y - a.y); }
            set { var a = AnchorReference; lp = new Vector3(value.x + a.x, value.y + a.y, lp.z); }
        }
    }
}
