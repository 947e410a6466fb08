// Engine stand-in: meshes, mesh filters and renderers (per-renderer material instances, world bounds), text meshes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
        Color[] cols = new Color[0];
        Vector4[] tans = new Vector4[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        internal MeshFilter owner;
        public Bounds bounds;

        static T[] C<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
        public Vector3[] vertices { get { return C(verts); } set { verts = C(value); } }
        public Vector3[] normals { get { return C(norms); } set { norms = C(value); } }
        public Vector2[] uv { get { return C(uv0); } set { uv0 = C(value); } }
        public Vector2[] uv2 { get { return C(uv1); } set { uv1 = C(value); } }
        public Color[] colors { get { return C(cols); } set { cols = C(value); } }
        public Color32[] colors32 { get { return cols.Select(c => (Color32)c).ToArray(); } set { cols = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); } }
        public Vector4[] tangents { get { return C(tans); } set { tans = C(value); } }
        public int vertexCount { get { return verts.Length; } }
        public int subMeshCount
        {
            get { return subs.Count; }
            set { while (subs.Count < value) subs.Add(new int[0]); if (value > 0 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
        }
        public int[] triangles { get { return subs.SelectMany(s => s).ToArray(); } set { subs = new List<int[]> { C(value) }; RecalculateBounds(); } }
        /// <summary>
        /// Always true in this stub, while Unity reports false for a mesh whose data is not kept
        /// readable on the CPU.
        /// </summary>
        public bool isReadable { get { return true; } }

        public int[] GetTriangles(int submesh) { return C(subs[submesh]); }
        public void SetTriangles(int[] t, int submesh) { if (submesh >= subs.Count) subMeshCount = submesh + 1; subs[submesh] = C(t); RecalculateBounds(); }
        public void SetTriangles(List<int> t, int submesh) { SetTriangles(t.ToArray(), submesh); }
        public void SetVertices(List<Vector3> v) { verts = v.ToArray(); }
        public void SetNormals(List<Vector3> v) { norms = v.ToArray(); }
        public void SetTangents(List<Vector4> v) { tans = v.ToArray(); }
        public void SetColors(List<Color> v) { cols = v.ToArray(); }
        public void SetColors(List<Color32> v) { colors32 = v.ToArray(); }
        public void Clear() { Clear(true); }
        /// <summary>
        /// The keepVertexLayout argument is ignored here and every attribute array is emptied,
        /// whereas Unity uses it to decide whether the vertex attribute layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout) { verts = new Vector3[0]; norms = new Vector3[0]; uv0 = new Vector2[0]; uv1 = new Vector2[0]; cols = new Color[0]; tans = new Vector4[0]; subs = new List<int[]> { new int[0] }; bounds = new Bounds(); }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    var f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        /// <summary>
        /// Empty in this stub, unlike Unity, which reorders the mesh's vertex and index data for
        /// rendering performance.
        /// </summary>
        public void Optimize() { }
        internal override Object CloneAsset() { var m = (Mesh)base.CloneAsset(); m.owner = null; m.subs = subs.Select(s => (int[])s.Clone()).ToList(); return m; }
        internal Mesh Copy(string newName) { var m = (Mesh)CloneAsset(); m.name = newName; return m; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh
        {
            get { if (sharedMesh != null && !ReferenceEquals(sharedMesh.owner, this)) { sharedMesh = sharedMesh.Copy(sharedMesh.name + " Instance"); sharedMesh.owner = this; } return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        bool on = true;
        Material[] mats = new Material[0];
        public bool enabled { get { return on; } set { on = value; } }
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        public bool castShadows { get { return shadowCastingMode != Rendering.ShadowCastingMode.Off; } set { shadowCastingMode = value ? Rendering.ShadowCastingMode.On : Rendering.ShadowCastingMode.Off; } }
        /// <summary>
        /// Only the enabled flag and the object's activity are checked, whereas Unity reports
        /// whether any camera currently sees the renderer.
        /// </summary>
        public bool isVisible { get { return on && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { var m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1]; m[0] = value; mats = m; }
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }
        // Reading material(s) gives this renderer its own copies, named "X (Instance)", as Unity does.
        Material Own(Material m)
        {
            if (m == null || ReferenceEquals(m.owner, this)) return m;
            var c = new Material(m); c.name = m.name + " (Instance)"; c.owner = this; return c;
        }
        public Material material
        {
            get { if (mats.Length == 0) return null; var o = Own(mats[0]); if (!ReferenceEquals(o, mats[0])) sharedMaterial = o; return o; }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { var m = mats.Select(Own).ToArray(); mats = m; return (Material[])m.Clone(); }
            set { sharedMaterials = value; }
        }

        // Local-space bounds of what this renderer draws; null: nothing known.
        internal virtual Bounds? LocalBounds() { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : (Bounds?)null; }
        public virtual Bounds bounds
        {
            get
            {
                var lb = LocalBounds();
                if (lb == null) return new Bounds(transform.position, Vector3.one);
                return WorldBounds(transform, lb.Value);
            }
        }
        internal static Bounds WorldBounds(Transform t, Bounds lb)
        {
            Vector3 mn = lb.min, mx = lb.max; Bounds b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            for (int i = 1; i < 8; i++) b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] points = new Vector3[2];
        public bool useWorldSpace = true;
        public float startWidth = 1, endWidth = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(0, value)); } }
        public void SetVertexCount(int n) { positionCount = n; }
        public void SetPosition(int i, Vector3 p) { points[i] = p; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public override Bounds bounds
        {
            get
            {
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Func<Vector3, Vector3> w = p => useWorldSpace ? p : transform.TransformPoint(p);
                var b = new Bounds(w(points[0]), Vector3.zero);
                foreach (var p in points) b.Encapsulate(w(p));
                return b;
            }
        }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1;
        public TextAnchor anchor;
    }

    public sealed class Skybox : Behaviour
    {
        public Material material;
    }

    public sealed class Gizmos
    {
        public static Color color = Color.white;
        /// <summary>
        /// Draws nothing in this stub, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
