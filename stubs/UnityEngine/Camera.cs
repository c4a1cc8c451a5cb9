// Stand-in for the Unity engine (headless, no renderer): Camera projection maths; rendering draws nothing.
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// Fixed at 60 degrees in this stub, whereas Unity's field of view can also be set.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        /// <summary>
        /// Fixed at 0.3 in this stub, whereas Unity lets the near plane be set. ScreenPointToRay
        /// starts its rays at this depth.
        /// </summary>
        public float nearClipPlane { get; } = 0.3f;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// Both render calls do nothing in this stub, so a target texture keeps its contents,
        /// unlike Unity, which draws the camera's view into it.
        /// </summary>
        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }

        // Half extents of the view at depth z (camera space; the camera looks along +z).
        Vector2 HalfView(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2f) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfView(l.z);
            return new Vector3((l.x / half.x + 1f) * 0.5f * pixelWidth, (l.y / half.y + 1f) * 0.5f * pixelHeight, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfView(position.z);
            var l = new Vector3((position.x / pixelWidth * 2f - 1f) * half.x, (position.y / pixelHeight * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * l;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.rotation * Vector3.forward : origin - transform.position);
        }
    }
}
