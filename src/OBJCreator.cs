using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Builds a GameObject from Wavefront OBJ text, as FBXCreator builds its meshes: the first group
/// (o or g) is the root's mesh, and each later group becomes a child object of that name with its
/// own mesh, so that bindings find the parts by name. Materials and smoothing are not kept.
/// </summary>
public static class OBJCreator
{
    // One group's mesh as it is read.
    class Part
    {
        public string Group;
        public List<Vector3> Verts = new List<Vector3>();
        public List<Vector2> UVs = new List<Vector2>();
        public List<Vector3> Norms = new List<Vector3>();
        public List<int> Tris = new List<int>();
        public Dictionary<string, int> Corners = new Dictionary<string, int>();
        public bool HasNormals;
    }

    static float F(string S)
    {
        return float.Parse(S, CultureInfo.InvariantCulture);
    }

    // OBJ indices start at 1; negative ones count back from the end of the list.
    static int Index(string S, int Count)
    {
        if (S == string.Empty)
            return -1;
        int I = int.Parse(S);
        return I < 0 ? Count + I : I - 1;
    }

    /// <summary>
    /// InvertYAxis is accepted for parity with FBXCreator; OBJ text is read as it stands.
    /// </summary>
    public static GameObject CreateFromText(string Text, string Name, bool InvertYAxis)
    {
        List<Vector3> V = new List<Vector3>();
        List<Vector2> VT = new List<Vector2>();
        List<Vector3> VN = new List<Vector3>();
        List<Part> Parts = new List<Part> { new Part() };
        Part Cur = Parts[0];

        foreach (string Raw in Text.Split('\n'))
        {
            string[] P = Raw.Trim().Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (P.Length == 0)
                continue;
            switch (P[0])
            {
                case "v":
                    V.Add(new Vector3(F(P[1]), F(P[2]), F(P[3])));
                    break;
                case "vt":
                    VT.Add(new Vector2(F(P[1]), P.Length > 2 ? F(P[2]) : 0));
                    break;
                case "vn":
                    VN.Add(new Vector3(F(P[1]), F(P[2]), F(P[3])));
                    break;
                case "o":
                case "g":
                    string Group = string.Join(" ", P, 1, P.Length - 1);
                    if (Parts.Count == 1 && Cur.Tris.Count == 0)
                    {
                        Cur.Group = Group;
                        break;
                    }
                    Cur = Parts.Find(X => X.Group == Group);
                    if (Cur == null)
                    {
                        Cur = new Part { Group = Group };
                        Parts.Add(Cur);
                    }
                    break;
                case "f":
                    // Polygons are split into a fan of triangles around their first corner.
                    int[] Face = new int[P.Length - 1];
                    for (int i = 1; i < P.Length; i++)
                    {
                        int C;
                        if (!Cur.Corners.TryGetValue(P[i], out C))
                        {
                            string[] Bits = P[i].Split('/');
                            C = Cur.Verts.Count;
                            Vector3 Pos = V[Index(Bits[0], V.Count)];
                            Cur.Verts.Add(Pos);
                            int T = Bits.Length > 1 ? Index(Bits[1], VT.Count) : -1;
                            Cur.UVs.Add(T >= 0 ? VT[T] : Vector2.zero);
                            int N = Bits.Length > 2 ? Index(Bits[2], VN.Count) : -1;
                            Cur.Norms.Add(N >= 0 ? VN[N] : Vector3.zero);
                            Cur.HasNormals |= N >= 0;
                            Cur.Corners.Add(P[i], C);
                        }
                        Face[i - 1] = C;
                    }
                    for (int i = 2; i < Face.Length; i++)
                    {
                        Cur.Tris.Add(Face[0]);
                        Cur.Tris.Add(Face[i - 1]);
                        Cur.Tris.Add(Face[i]);
                    }
                    break;
            }
        }

        GameObject G = new GameObject(Name);
        Build(G, Parts[0], Name);
        for (int i = 1; i < Parts.Count; i++)
        {
            GameObject Child = new GameObject(Parts[i].Group);
            Child.transform.SetParent(G.transform, false);
            Build(Child, Parts[i], Parts[i].Group);
        }
        return G;
    }

    static void Build(GameObject G, Part Pt, string Name)
    {
        Mesh M = new Mesh();
        M.name = Name;
        M.vertices = Pt.Verts.ToArray();
        M.uv = Pt.UVs.ToArray();
        M.triangles = Pt.Tris.ToArray();
        if (Pt.HasNormals)
            M.normals = Pt.Norms.ToArray();
        else
            M.RecalculateNormals();
        M.RecalculateBounds();

        G.AddComponent<MeshFilter>().sharedMesh = M;
        G.AddComponent<MeshRenderer>();
    }
}
