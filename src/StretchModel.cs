/*
 * Extrudes a cross-section of this object's mesh along the path in StretchPoints. Start cuts the
 * shared mesh halfway along Axis with ModelSlice, keeps the returned outline and parents the two
 * returned parts as Front and Back. Redraw places one copy of the outline at each point and joins
 * consecutive copies into a strip that replaces the object's mesh. It also builds a collision mesh
 * from bounding rectangles, moves Back to the first point and Front to the last, and writes the
 * strip to an OBJ file. Out is set only in Start, so Redraw needs Start to have run.
 */
using UnityEngine;
using System.Collections.Generic;
using Slicing;

public class StretchModel : MonoBehaviour {
    public Vector3 Axis = new Vector3(1, 0, 0);
    public List<Vector3> StretchPoints = new List<Vector3>();
    public Material FancyMaterial;

    private Outline Out;
    private bool Changed = false;
    private GameObject Front;
    private GameObject Back;
    private GameObject G;

    // Use this for initialization
    private void Start() {
        // The slice reads sharedMesh here, before Redraw replaces it with the stretched mesh, so
        // the outline comes from the original model.
        MeshFilter DefMF = GetComponent<MeshFilter>();
        ModelSlice MS = new ModelSlice();
        MS.mesh = DefMF.sharedMesh;
        MS.Percentage = 0.5f;
        MS.Axis = Axis;
        MS.Smoothing = false;
        Out = MS.GetOutline();
        Front = MS.GetPart();
        Front.transform.localScale = transform.localScale;
        // Both parts take this renderer's materials, scale and local rotation; the SetParent calls
        // below keep their world pose.
        Front.GetComponent<MeshRenderer>().materials = GetComponent<MeshRenderer>().materials;
        Front.transform.localRotation = transform.localRotation;
        Front.name = "Front";
        Back = MS.GetPart(true);
        Back.transform.localScale = transform.localScale;
        Back.GetComponent<MeshRenderer>().materials = GetComponent<MeshRenderer>().materials;
        Back.transform.localRotation = transform.localRotation;
        Back.name = "Back";
        Front.transform.SetParent(transform, true);
        Back.transform.SetParent(transform, true);

        Redraw();
    }

    private void Redraw() {
        if(G == null) {
            G = this.gameObject;
            G.transform.position = transform.position;
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        MeshFilter MF = G.GetComponent<MeshFilter>();
        if(MR == null) {
            MR = G.AddComponent<MeshRenderer>();
        }
        if(MF == null) {
            MF = G.AddComponent<MeshFilter>();
        }

        List<Vector3> Verts = new List<Vector3>();
        List<int> Tris = new List<int>();
        List<Vector2> UVs = new List<Vector2>();
        List<Vector3> Normals = new List<Vector3>();

        Vector3[] Corners = new Vector3[4];
        List<Vector3> FinalVerts = new List<Vector3>();
        List<int> FinalTris = new List<int>();
        // The bounds start at the first outline point, so an empty outline throws here; the box is
        // in the outline's own coordinates.
        Bounds B = new Bounds(Out.Vectors[0], Vector3.zero);
        foreach(Vector3 V in Out.Vectors) {
            B.Encapsulate(V);
        }
        Debug.Log(B);
        // The collision rectangle lies across the dominant axis with that coordinate set to 0:
        // Axis (1,0,0) with bounds y -1..1 and z -2..2 gives (0,-1,-2), (0,1,-2), (0,1,2),
        // (0,-1,2). An axis such as (0.7,0.7,0) falls through to the XY rectangle.
        if(Mathf.Abs(Axis.x) > 0.9f) {
            Corners[0] = new Vector3(      0, B.min.y, B.min.z);
            Corners[1] = new Vector3(      0, B.max.y, B.min.z);
            Corners[2] = new Vector3(      0, B.max.y, B.max.z);
            Corners[3] = new Vector3(      0, B.min.y, B.max.z);
        }
        else if(Mathf.Abs(Axis.y) > 0.9f) {
            Corners[0] = new Vector3(B.min.x,       0, B.min.z);
            Corners[1] = new Vector3(B.max.x,       0, B.min.z);
            Corners[2] = new Vector3(B.max.x,       0, B.max.z);
            Corners[3] = new Vector3(B.min.x,       0, B.max.z);
        }
        else {
            Corners[0] = new Vector3(B.min.x, B.min.y, 0      );
            Corners[1] = new Vector3(B.max.x, B.min.y, 0      );
            Corners[2] = new Vector3(B.max.x, B.max.y, 0      );
            Corners[3] = new Vector3(B.min.x, B.max.y, 0      );
        }

        Vector3 Center = Vector3.zero;
        Vector3 LS = G.transform.lossyScale;
        Vector3 BSA = Vector3.zero;
        if(Axis.x != 0) {
            BSA.x = Axis.x * LS.x;
        }
        if(Axis.y != 0) {
            BSA.y = Axis.y * LS.y;
        }
        if(Axis.z != 0) {
            BSA.z = Axis.z * LS.z;
        }
        float AxisLength = BSA.magnitude;
        AxisLength += Out.OffsetLength;
        foreach(Vector3 V in Out.Vectors) {
            Center += V;
        }
        // AR spaces the v texture coordinate evenly round the outline: with 4 points, v is 0,
        // 0.25, 0.5 and 0.75.
        float AR = 1f / Out.Vectors.Length;
        Center /= Out.Vectors.Length;
        int OLEN = Out.Vectors.Length;
        int BX = 0;
        // StretchPoints must hold at least one point or indexing throws. When the object has moved
        // off the first point, its current position is inserted at the front, changing the public
        // list in place.
        if(transform.position != StretchPoints[0]) {
            StretchPoints.Insert(0, transform.position);
            Debug.Log("Adding Initial Position: " + transform.position);
        }
        foreach(Vector3 SP in StretchPoints) {
            Vector3 LC = Vector3.one;
            // Each ring is placed in world space at the stretch point with this object's rotation
            // and scale, then mapped back into local space; at transform.position this round trip
            // returns roughly the outline's own coordinates.
            Matrix4x4 SPM = Matrix4x4.TRS(new Vector3(SP.x, SP.y, SP.z), transform.rotation,transform.lossyScale);
            int X = 0;
            float T1 = 1f;
            foreach(Vector3 V in Out.Vectors) {
                Vector3 NV = SPM.MultiplyPoint(V);
                NV = transform.worldToLocalMatrix.MultiplyPoint(NV);
                Verts.Add(NV);
                Normals.Add(Out.Normals[X]);
                UVs.Add(new Vector2(T1, AR * X));
                X++;
            }
            foreach(Vector3 V in Corners) {
                Vector3 NV = SPM.MultiplyPoint(V);
                NV = transform.worldToLocalMatrix.MultiplyPoint(NV);
                FinalVerts.Add(NV);
            }
            // The first ring has no predecessor, so it adds vertices and corners but no faces;
            // each later ring is joined to the ring OLEN vertices before it.
            if(Verts.Count <= OLEN) {
                continue;
            }
            bool Rev = false;
            foreach(Vector2 TRI in Out.Edges) {
                // The winding test reads rings 0 and 1 without the BX offset, so each outline edge
                // gets the same winding on every segment.
                Vector3 A = Verts[(int)TRI.y] - Verts[(int)(TRI.x)];
                Vector3 AB = Verts[(int)(TRI.x) + OLEN] - Verts[(int)(TRI.x)];
                // C is the face direction from the edge and the step to the next ring. The length
                // of C plus the unit normal is 2 when they agree and 0 when they are opposite;
                // below 1.2, more than about 106 degrees apart, the other winding is used.
                Vector3 C = Vector3.Cross(A, AB).normalized;
                Rev = true;
                if((C + Normals[(int)(TRI.x)]).magnitude < 1.2f) {
                    Rev = false;
                }
                if(!Rev) {
                    // Each edge becomes a quad of two triangles between the previous ring (offset
                    // BX) and the new one (BX + OLEN).
                    Tris.Add((int)TRI.y + BX);
                    Tris.Add((int)TRI.x + BX);
                    Tris.Add((int)(TRI.x) + OLEN + BX);
                    Tris.Add((int)TRI.y + BX);
                    Tris.Add((int)(TRI.x) + OLEN + BX);
                    Tris.Add((int)(TRI.y) + OLEN + BX);

                } else {
                    Tris.Add((int)(TRI.x) + BX);
                    Tris.Add((int)TRI.y + BX);
                    Tris.Add((int)(TRI.x) + OLEN + BX);
                    Tris.Add((int)TRI.y + BX);
                    Tris.Add((int)(TRI.y) + OLEN + BX);
                    Tris.Add((int)(TRI.x) + OLEN + BX);
                }
            }
            BX += OLEN;

            // The last 8 collision vertices are the previous and current rectangles, and quads
            // join corner pairs 0-1, 1-2 and 2-3 between them; on the second point CR is 0.
            int CR = FinalVerts.Count - 8;
            FinalTris.Add(CR);
            FinalTris.Add(CR + 1);
            FinalTris.Add(CR + 4);
            FinalTris.Add(CR + 4);
            FinalTris.Add(CR + 1);
            FinalTris.Add(CR + 5);

            FinalTris.Add(CR + 1);
            FinalTris.Add(CR + 2);
            FinalTris.Add(CR + 5);
            FinalTris.Add(CR + 5);
            FinalTris.Add(CR + 2);
            FinalTris.Add(CR + 6);

            FinalTris.Add(CR + 2);
            FinalTris.Add(CR + 3);
            FinalTris.Add(CR + 6);
            FinalTris.Add(CR + 6);
            FinalTris.Add(CR + 3);
            FinalTris.Add(CR + 7);
        }
        Mesh NM = new Mesh();
        NM.vertices = Verts.ToArray();
        NM.SetTriangles(Tris.ToArray(), 0);
        // Normals come straight from the outline, one per vertex, so they stay parallel with the
        // vertices and UVs.
        NM.SetNormals(Normals);
        NM.uv = UVs.ToArray();
        Debug.Log("Using Normals!");
        NM.RecalculateBounds();

        NM.name = gameObject.name + " Stretch";
        MF.sharedMesh = NM;

        if(FancyMaterial != null) {
            MR.material = FancyMaterial;
        }

        Mesh CM = new Mesh();
        CM.vertices = FinalVerts.ToArray();
        CM.SetTriangles(FinalTris.ToArray(), 0);
        CM.name = "Generated Collision Mesh";
        CM.RecalculateBounds();
        CM.RecalculateNormals();

        Collider C1 = G.GetComponent<BoxCollider>();
        if(C1 != null) {
            Destroy(C1);
        }
        MeshCollider NC = G.GetComponent<MeshCollider>();
        if(NC == null) {
            NC = G.AddComponent<MeshCollider>();
        }
        NC.sharedMesh = CM;
        Back.transform.position = StretchPoints[0];
        Back.transform.rotation = transform.rotation;
        Front.transform.position = StretchPoints[StretchPoints.Count - 1];
        Front.transform.rotation = transform.rotation;
        // Resetting local scale to one lets Front and Back take on this object's scale as
        // children.
        Back.transform.localScale = Vector3.one;
        Front.transform.localScale = Vector3.one;
        Debug.Log("Placed Front @ " + StretchPoints[StretchPoints.Count - 1]);
        // This runs on every redraw, and File.CreateText overwrites the previous file.
        SaveModel(@"c:\tmp\model.obj", ref NM);
    }

    private void SaveModel(string S, ref Mesh M) {
        System.IO.TextWriter TW = System.IO.File.CreateText(S);
        TW.WriteLine("# Sample OBJ File");
        TW.WriteLine("mtllib None.mtl");
        TW.WriteLine("o Stretched");
        Vector3[] Verts = M.vertices;
        Vector3[] Normals = M.normals;
        Vector2[] UVs = M.uv;
        int[] Tris = M.GetTriangles(0);
        // Vertices, normals and UVs are written as parallel lists, so a face can use the same
        // index for v, vt and vn.
        foreach(Vector3 VX in Verts) {
            TW.WriteLine("v " + VX.x + " " + VX.y + " " + VX.z);
        }
        foreach(Vector3 NOR in Normals) {
            Vector3 N1 = NOR;
            if(Mathf.Abs(NOR.x) < 0.001) {
                N1.x = 0;
            }
            if(Mathf.Abs(NOR.y) < 0.001) {
                N1.y = 0;
            }
            if(Mathf.Abs(NOR.z) < 0.001) {
                N1.z = 0;
            }

            TW.WriteLine("vn " + N1.x + " " + N1.y + " " + N1.z);
        }
        foreach(Vector2 UV in UVs) {
            TW.WriteLine("vt " + UV.x + " " + UV.y);
        }
        for(int X = 0; X < Tris.Length; X += 3) {
            // OBJ indices start at 1, so triangle 0,1,2 becomes "f 1/1/1 2/2/2 3/3/3".
            int A = Tris[X] + 1;
            int B = Tris[X + 1] + 1;
            int C = Tris[X + 2] + 1;
            TW.WriteLine("f " + A + "/" + A + "/" + A + " " + B + "/" + B + "/" + B + " " + C + "/" + C + "/" + C);
        }
        TW.Flush();
        TW.Close();
    }

    // Update is called once per frame
    private void Update() {
        if(Changed) {
            Changed = false;
            Redraw();
        }
    }
}
