// Stand-in for the Unity engine (headless, no renderer): Ray.
namespace UnityEngine
{
    public partial struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        public Vector3 origin { get; set; }
        /// <summary>
        /// Unlike Unity, setting direction does not normalize it.
        /// </summary>
        public Vector3 direction { get; set; }

        public Vector3 GetPoint(float distance) => origin + direction * distance;

        public override string ToString() => "Origin: " + origin + ", Dir: " + direction;
    }
}
