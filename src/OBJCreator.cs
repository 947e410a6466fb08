using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Builds one GameObject from Wavefront OBJ text: the whole model is a single mesh on the root,
/// with a MeshFilter and MeshRenderer. Groups, materials and smoothing are not kept.
/// </summary>
public static class OBJCreator
{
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
        List<Vector3> Verts = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        List<Vector3> Norms = new List<Vector3>();
        List<int> Tris = new List<int>();
        Dictionary<string, int> Corners = new Dictionary<string, int>();
        bool HasNormals = false;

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
                case "f":
                    // Polygons are split into a fan of triangles around their first corner.
                    int[] Face = new int[P.Length - 1];
                    for (int i = 1; i < P.Length; i++)
                    {
                        int C;
                        if (!Corners.TryGetValue(P[i], out C))
                        {
                            string[] Bits = P[i].Split('/');
                            C = Verts.Count;
                            Vector3 Pos = V[Index(Bits[0], V.Count)];
                            Verts.Add(Pos);
                            int T = Bits.Length > 1 ? Index(Bits[1], VT.Count) : -1;
                            UVs.Add(T >= 0 ? VT[T] : Vector2.zero);
                            int N = Bits.Length > 2 ? Index(Bits[2], VN.Count) : -1;
                            Norms.Add(N >= 0 ? VN[N] : Vector3.zero);
                            HasNormals |= N >= 0;
                            Corners.Add(P[i], C);
                        }
                        Face[i - 1] = C;
                    }
                    for (int i = 2; i < Face.Length; i++)
                    {
                        Tris.Add(Face[0]);
                        Tris.Add(Face[i - 1]);
                        Tris.Add(Face[i]);
                    }
                    break;
            }
        }

        Mesh M = new Mesh();
        M.name = Name;
        M.vertices = Verts.ToArray();
        M.uv = UVs.ToArray();
        M.triangles = Tris.ToArray();
        if (HasNormals)
            M.normals = Norms.ToArray();
        else
            M.RecalculateNormals();
        M.RecalculateBounds();

        GameObject G = new GameObject(Name);
        G.AddComponent<MeshFilter>().sharedMesh = M;
        G.AddComponent<MeshRenderer>();
        return G;
    }
}
