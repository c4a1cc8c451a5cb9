// Stand-in for the Unity engine (headless, no physics engine): Physics queries against the enabled BoxColliders of
// active objects in loaded scenes (oriented boxes in world space), Collider, BoxCollider, CapsuleCollider, RaycastHit, LayerMask.
using System;

namespace UnityEngine
{
    public static partial class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Only BoxColliders are tested here; Unity tests every enabled collider type, such as
        /// spheres, capsules and mesh colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray, 0f, out hitInfo, maxDistance, layerMask);

        // The sphere sweep is the ray against each box grown by the radius.
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray, radius, out hitInfo, maxDistance, layerMask);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1)
        {
            int n = 0;
            foreach (var c in Colliders(layerMask))
            {
                if (n == results.Length) break;
                if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) results[n++] = c;
            }
            return n;
        }

        static System.Collections.Generic.IEnumerable<BoxCollider> Colliders(int layerMask)
        {
            foreach (var c in Object.FindObjectsOfType<BoxCollider>())
                if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
        }

        static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            foreach (var c in Colliders(layerMask))
            {
                if (!c.Cast(ray, radius, out float t, out Vector3 normal) || t > maxDistance || (found && t >= hitInfo.distance)) continue;
                // Growing the box by the radius squares off its edges and corners, so a sphere
                // cast here can hit near a box edge where Unity's rounded sweep would pass by.
                hitInfo = new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t) - normal * radius };
                found = true;
            }
            return found;
        }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    // The cylinder primitive's collider; its callers replace it with a BoxCollider, so queries ignore it.
    public partial class CapsuleCollider : Collider
    {
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        // World centre, unit axes and half sizes of the box.
        void World(out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            var t = transform;
            Quaternion r = t.rotation;
            Vector3 s = Vector3.Scale(size, t.lossyScale);
            c = t.TransformPoint(center);
            axes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
        }

        // Slab test of the ray against the box grown by grow; a ray starting inside misses, as in the engine.
        internal bool Cast(Ray ray, float grow, out float distance, out Vector3 normal)
        {
            World(out Vector3 c, out Vector3[] a, out Vector3 h);
            Vector3 p = c - ray.origin;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            distance = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float e = Vector3.Dot(a[i], p), f = Vector3.Dot(a[i], ray.direction), hh = h[i] + grow;
                if (Math.Abs(f) > 1e-7f)
                {
                    float t1 = (e - hh) / f, t2 = (e + hh) / f;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; normal = f > 0f ? -a[i] : a[i]; }
                    if (t2 < tmax) tmax = t2;
                }
                else if (Math.Abs(e) > hh) return false;
            }
            if (tmin > tmax || tmin < 0f) return false;
            distance = tmin;
            return true;
        }

        internal Vector3 ClosestPoint(Vector3 point)
        {
            World(out Vector3 c, out Vector3[] a, out Vector3 h);
            Vector3 d = point - c, q = c;
            for (int i = 0; i < 3; i++) q += a[i] * Mathf.Clamp(Vector3.Dot(d, a[i]), -h[i], h[i]);
            return q;
        }
    }

    public partial struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Handles", "Blocks", "Path" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
