// Engine stand-in: cameras (real projection maths, nothing drawn), lights, and UnityEngine.VR reporting no device.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, orthographicSize = 5, depth;
        public bool orthographic;
        public Rect rect = new Rect(0, 0, 1, 1);
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture;
        float fixedAspect = -1;

        // Main: the first enabled, active camera tagged MainCamera; current: set only while a camera renders.
        static Camera cached; static int cachedFrame = -1;
        public static Camera main
        {
            get
            {
                if (cachedFrame == Time.frameCount && cached != null && cached.enabled && cached.gameObject.activeInHierarchy && cached.CompareTag("MainCamera")) return cached;
                cachedFrame = Time.frameCount; return cached = allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
            }
        }
        public static Camera current;
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

        public float aspect { get { if (fixedAspect > 0) return fixedAspect; var p = pixelRect; return p.height > 0 ? p.width / p.height : 1; } set { fixedAspect = value; } }
        public void ResetAspect() { fixedAspect = -1; }
        public Rect pixelRect
        {
            get { float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h); }
            set { float w = Screen.width, h = Screen.height; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // View space here: Unity's camera looks along its +Z (no scale); viewport (0,0) bottom-left, z = depth in world units.
        Vector3 ToView(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
        Vector3 FromView(Vector3 v) { return transform.position + transform.rotation * v; }
        float HalfH(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = ToView(p); float hh = HalfH(v.z), hw = hh * aspect;
            return new Vector3(0.5f + 0.5f * v.x / hw, 0.5f + 0.5f * v.y / hh, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float hh = HalfH(p.z), hw = hh * aspect;
            return FromView(new Vector3((p.x - 0.5f) * 2 * hw, (p.y - 0.5f) * 2 * hh, p.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
        public Ray ViewportPointToRay(Vector3 p)
        {
            var o = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : (o - transform.position).normalized);
        }
        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }

        public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; } }
        /// <summary>
        /// Returns at once. Unity renders the camera into its target here, so a targetTexture is
        /// left as it was.
        /// </summary>
        public void Render() { }
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1, range = 10, spotAngle = 30;
        public LightShadows shadows;
    }
}

namespace UnityEngine.VR
{
    public enum VRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand }
    public static class VRSettings
    {
        // No device: VR can never be switched on.
        public static bool enabled { get { return false; } set { } }
    }
    public static class VRDevice
    {
        public static bool isPresent { get { return false; } }
    }
    public static class InputTracking
    {
        public static Quaternion GetLocalRotation(VRNode node) { return Quaternion.identity; }
    }
}
