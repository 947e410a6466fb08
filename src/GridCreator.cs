using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the site grid as one mesh of thin strips on the horizontal plane. Corner and the two
/// axis points are scene (x, z) pairs (Corner.z is the height, or AnchorZ's height when set); a
/// line is drawn every LineEvery grid units, Scale grid units to a scene unit, across the
/// parallelogram the two axes span, in world space wherever the grid object sits.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class GridCreator : MonoBehaviour
{
    public Vector3 Corner = Vector3.zero;
    public Vector2 XAxisPoint = new Vector2(10, 0);
    public Vector2 YAxisPoint = new Vector2(0, 10);
    public float LineEvery = 1;
    public float Scale = 1;
    public GameObject AnchorZ;

    // What the mesh was last drawn for; it is redrawn when a setting changes or the grid moves.
    Vector4 DrawnFor = new Vector4(float.NaN, 0, 0, 0);
    Vector4 DrawnAxes;
    Matrix4x4 DrawnAt;

    void Update()
    {
        float Height = AnchorZ != null ? AnchorZ.transform.position.y : Corner.z;
        Vector4 For = new Vector4(Corner.x, Corner.y, Height, LineEvery / Scale);
        Vector4 Axes = new Vector4(XAxisPoint.x, XAxisPoint.y, YAxisPoint.x, YAxisPoint.y);
        if (For != DrawnFor || Axes != DrawnAxes || transform.localToWorldMatrix != DrawnAt)
        {
            DrawnFor = For;
            DrawnAxes = Axes;
            DrawnAt = transform.localToWorldMatrix;
            Draw(Height);
        }
    }

    void Draw(float Height)
    {
        Vector3 O = new Vector3(Corner.x, Height, Corner.y);
        Vector3 X = new Vector3(XAxisPoint.x, Height, XAxisPoint.y) - O;
        Vector3 Y = new Vector3(YAxisPoint.x, Height, YAxisPoint.y) - O;
        float Step = Scale > 0 && LineEvery > 0 ? LineEvery / Scale : 1;
        float Width = Step * 0.02f;
        List<Vector3> V = new List<Vector3>();
        List<int> T = new List<int>();
        // Lines along X at steps up Y, then lines along Y at steps along X.
        Strips(O, X, Y, Step, Width, V, T);
        Strips(O, Y, X, Step, Width, V, T);

        for (int i = 0; i < V.Count; i++)
            V[i] = transform.InverseTransformPoint(V[i]);
        Mesh M = new Mesh();
        M.name = "Grid";
        M.vertices = V.ToArray();
        M.triangles = T.ToArray();
        M.RecalculateNormals();
        M.RecalculateBounds();
        MeshFilter MF = GetComponent<MeshFilter>();
        if (MF == null)
            MF = gameObject.AddComponent<MeshFilter>();
        MF.sharedMesh = M;
    }

    static void Strips(Vector3 O, Vector3 Along, Vector3 Across, float Step, float Width, List<Vector3> V, List<int> T)
    {
        if (Across.magnitude == 0 || Along.magnitude == 0)
            return;
        Vector3 Side = Vector3.Cross(Along.normalized, Vector3.up) * (Width / 2);
        for (float D = 0; D <= Across.magnitude + Step * 0.001f; D += Step)
        {
            Vector3 Start = O + Across.normalized * D;
            int B = V.Count;
            V.Add(Start - Side);
            V.Add(Start + Side);
            V.Add(Start + Along + Side);
            V.Add(Start + Along - Side);
            T.AddRange(new int[] { B, B + 1, B + 2, B, B + 2, B + 3 });
        }
    }
}
