/*
 * Cuts the mesh on this object's MeshFilter with a plane facing +X, keeps the part on the plane's
 * positive side, and caps the cut with triangles from a MIConvexHull Delaunay triangulation of the
 * cut points. Start stores the filter's mesh as baseMesh. Update reslices whenever SliceX or
 * SliceY differs from the values stored by the last slice. UpdateSlice always builds a fresh mesh
 * from baseMesh, so slices never stack, and RestoreMesh puts baseMesh back on disable. Vertex
 * colours mark how each triangle was cut.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class AOESlicer : MonoBehaviour {
    public AreaOfEffect[] AOEs;
    /// <summary>
    /// These are fractions of the mesh bounds, scaled by 1.1. Only SliceX moves the plane, and only
    /// changes to SliceX or SliceY trigger a reslice in Update.
    /// </summary>
    public float SliceX = 0.5f;
    public float SliceY = 0.5f;
    public float SliceZ = 0.5f;

    /// <summary>
    /// Slice values of the last completed slice, which Update compares against.
    /// </summary>
    float LastSliceX, LastSliceY, LastSliceZ;
    /// <summary>
    /// Unsliced source mesh. Every slice reads from it, never from the filter's current mesh.
    /// </summary>
    public Mesh baseMesh;

    /// <summary>
    /// One flag per baseMesh vertex, true where the vertex is at or below the plane's X and gets
    /// cut away.
    /// </summary>
    private bool[] Trimmed;

    /// <summary>
    /// Does nothing if baseMesh was never set.
    /// </summary>
    void RestoreMesh() {
        if (baseMesh != null) {
            MeshFilter mf = gameObject.GetComponent<MeshFilter>();
            mf.sharedMesh = baseMesh;
        }
    }

    void UpdateSlice() {
        if (baseMesh == null) {
            return;
        }

        // Both zero means no slice. The Last values are not stored on this path, so after a
        // nonzero slice Update keeps calling UpdateSlice each frame while both stay zero.
        if (SliceX == 0 && SliceY == 0) {
            RestoreMesh();
            return;
        }

        LastSliceX = SliceX;
        LastSliceY = SliceY;
        LastSliceZ = SliceZ;


        // Only submesh 0 is read, and the result has only submesh 0.
        int[] Tris = baseMesh.GetTriangles(0);
        Vector3[] Points = baseMesh.vertices;

        Vector3 BoxSize = baseMesh.bounds.size;
        // Example: bounds.min.x = -1, size.x = 2 and SliceX = 0.5 give 2 * 1.1 * 0.5 - 1 = 0.1.
        // Because of the 1.1 factor, any SliceX above about 0.91 puts the plane past bounds.max
        // and trims every vertex.
        Vector3 AoEBR = new Vector3(BoxSize.x * 1.1f * SliceX, BoxSize.y * 1.1f * SliceY, BoxSize.z * 1.1f * SliceZ);
        AoEBR += baseMesh.bounds.min;

        // The cutting plane faces +X through the slice point, so SliceX sets where it cuts.
        Plane P = new Plane(new Vector3(1, 0, 0), AoEBR);
        // With a +X normal the plane's distance is -AoEBR.x, so the Y and Z parts of AoEBR have no
        // effect on the cut.
        Debug.Log("Cutting Model Along Knife Edge @ " + P.normal + ", " + P.distance);

        Trimmed = new bool[Points.Length];

        // GetSide is true only for x strictly greater than the plane's X, so a vertex exactly on
        // the plane counts as trimmed.
        for (int i = 0, j = Points.Length; i < j; i++) {
            if (!P.GetSide(Points[i])) {
                Trimmed[i] = true;
            }
        }

        int k = 0;
        foreach (Vector3 V in Points) {
            Debug.Log(k + " = " + V + " - " + Trimmed[k]);
            k++;
        }

        //Now Continue
        List<Color> NewColors = new List<Color>();
        // Indices in NewPoints of every plane crossing point, with repeats where triangles share a
        // cut edge. These points seed the cap.
        List<int> CutPointIndices = new List<int>();
        // Kept original vertices are added once and reused by later triangles. Crossing points are
        // never entered here.
        Dictionary<int, int> OldPointMap = new Dictionary<int, int>();//Map Old Points to new Points
        // NewPoints and NewColors grow in step, one colour per point, so SetColors matches the
        // vertex count.
        List<Vector3> NewPoints = new List<Vector3>();
        List<int> NewTris = new List<int>();




        // Walks the triangles three indices at a time and sorts each by how many of its corners
        // are trimmed.
        for (int p = Tris.Length, t = 0; t < p; t += 3) {
            int Pt1 = Tris[t];
            int Pt2 = Tris[t + 1];
            int Pt3 = Tris[t + 2];

            int TrimCount = 0;

            if (Trimmed[Pt1]) {
                TrimCount++;
            }
            if (Trimmed[Pt2]) {
                TrimCount++;
            }
            if (Trimmed[Pt3]) {
                TrimCount++;
            }
            //If all points are trimmed outside; Get rid of triangle
            if (TrimCount == 3) {
                Debug.Log("Triangle Eliminated!");
                continue;
            }

            //If no points are trimmed outside; pass it along...
            if (TrimCount == 0) {
                Debug.Log("Triangle Copied!");
                // TrimCount / 3 is 0 in this branch, so copied vertices get red 0. Vertices first
                // added by cut triangles keep red 1 or 0.5.
                float Heat = TrimCount / 3f;
                if (!OldPointMap.ContainsKey(Pt1)) {
                    NewPoints.Add(Points[Pt1]);
                    NewColors.Add(new Color(Heat, 0, 0, 1));
                    OldPointMap.Add(Pt1, NewPoints.Count - 1);
                }
                if (!OldPointMap.ContainsKey(Pt2)) {
                    NewPoints.Add(Points[Pt2]);
                    NewColors.Add(new Color(Heat, 0, 0, 1));
                    OldPointMap.Add(Pt2, NewPoints.Count - 1);
                }
                if (!OldPointMap.ContainsKey(Pt3)) {
                    NewPoints.Add(Points[Pt3]);
                    NewColors.Add(new Color(Heat, 0, 0, 1));
                    OldPointMap.Add(Pt3, NewPoints.Count - 1);
                }
                NewTris.Add(OldPointMap[Pt1]);
                NewTris.Add(OldPointMap[Pt2]);
                NewTris.Add(OldPointMap[Pt3]);
                continue;
            }

            //If 2 points of a triangle lies outside. Add it to knife edge points and make smaller triangle
            if (TrimCount == 2) {
                Debug.Log("Triangle Lost Two Points");
                int A = Pt1;
                int B = Pt2;
                int C = Pt3;

                // Rotates the corners so A is the single kept corner. A cyclic rotation keeps the
                // triangle's winding.
                if (!Trimmed[Pt2]) {
                    A = Pt2;
                    B = Pt3;
                    C = Pt1;
                }
                if (!Trimmed[Pt3]) {
                    A = Pt3;
                    B = Pt1;
                    C = Pt2;
                }
                float R;
                // The ray starts at the kept corner and points away from B, so the plane lies
                // behind it. Plane.Raycast then reports a negative distance, and stepping back by
                // its absolute value along dir lands where edge A–B crosses the plane.
                Vector3 dir = (Points[A] - Points[B]).normalized;
                bool FoundPoint = P.Raycast(new Ray(Points[A], dir), out R);
                Vector3 NewPoint1 = Vector3.zero;
                if (R != 0) {
                    NewPoint1 = (Points[A] - (dir * Mathf.Abs(R)));
                }

                dir = (Points[A] - Points[C]).normalized;
                FoundPoint = P.Raycast(new Ray(Points[A], dir), out R);
                Vector3 NewPoint2 = Vector3.zero;
                if (R != 0) {
                    NewPoint2 = (Points[A] - (dir * Mathf.Abs(R)));
                }
                Debug.Log("Old Triangle: " + Points[A] + " - " + Points[B] + " " + Points[C]);

                if (!OldPointMap.ContainsKey(A)) {
                    NewPoints.Add(Points[A]);
                    NewColors.Add(new Color(1, 0, 0, 1));
                    OldPointMap.Add(A, NewPoints.Count - 1);
                }
                if (!OldPointMap.ContainsKey(B)) {
                    NewColors.Add(new Color(1, 0, 0, 1));
                    NewPoints.Add(NewPoint1);
                    CutPointIndices.Add(NewPoints.Count - 1);
                } else {
                    Debug.Log("Point Already Exists - " + NewPoint1 + " vs " + NewPoints[OldPointMap[B]]);
                }

                if (!OldPointMap.ContainsKey(C)) {
                    NewColors.Add(new Color(1, 0, 0, 1));
                    NewPoints.Add(NewPoint2);
                    CutPointIndices.Add(NewPoints.Count - 1);
                }

                NewTris.Add(OldPointMap[A]);
                NewTris.Add(NewPoints.Count - 2);
                NewTris.Add(NewPoints.Count - 1);
                continue;
            }

            //If 1 point of a triangle lies outside. Make two new Triangles
            if (TrimCount == 1) {
                Debug.Log("Single Point Trimmed");
                // Rotates so Alone is the one trimmed corner and B, C follow it in the original
                // winding order.
                int Alone = Pt1;
                int B = Pt2;
                int C = Pt3;

                if (Trimmed[Pt2]) {
                    Alone = Pt2;
                    B = Pt3;
                    C = Pt1;
                }
                if (Trimmed[Pt3]) {
                    Alone = Pt3;
                    B = Pt1;
                    C = Pt2;
                }
                float R = 0;
                // As in the two-trimmed case, the ray points from Alone through B and beyond, so
                // the plane is behind it. B - dir * |R| is where edge B–Alone crosses the plane.
                Vector3 dir = (Points[B] - Points[Alone]).normalized;
                bool FoundPoint = P.Raycast(new Ray(Points[B], dir), out R);
                Vector3 NewPoint1 = Vector3.zero;
                if (R != 0) {
                    NewPoint1 = (Points[B] - (dir * Mathf.Abs(R)));
                }

                dir = (Points[C] - Points[Alone]).normalized;
                FoundPoint = P.Raycast(new Ray(Points[C], dir), out R);
                Vector3 NewPoint2 = Vector3.zero;
                if (R != 0) {
                    NewPoint2 = (Points[C] - (dir * Mathf.Abs(R)));
                }
                Debug.Log("Old Triangle: " + Points[Alone] + " - " + Points[B] + " " + Points[C]);
                // B and C are shared with neighbouring triangles through OldPointMap. The two
                // crossing points are always appended as new entries.
                int PointAid = 0;
                if (!OldPointMap.ContainsKey(B)) {

                    NewColors.Add(new Color(0.5f, 0, 0, 1));
                    NewPoints.Add(Points[B]);
                    PointAid = NewPoints.Count - 1;
                    OldPointMap.Add(B, NewPoints.Count - 1);
                } else {
                    PointAid = OldPointMap[B];
                }
                int PointCid;
                if (!OldPointMap.ContainsKey(C)) {
                    NewColors.Add(new Color(0.5f, 0, 0, 1));
                    NewPoints.Add(Points[C]);
                    OldPointMap.Add(C, NewPoints.Count - 1);
                    PointCid = NewPoints.Count - 1;
                } else {
                    PointCid = OldPointMap[C];
                }
                NewColors.Add(new Color(0.5f, 0, 0, 1));
                NewPoints.Add(NewPoint1);
                int NewP1Index = NewPoints.Count - 1;
                CutPointIndices.Add(NewP1Index);
                NewColors.Add(new Color(0.5f, 0, 0, 1));
                NewPoints.Add(NewPoint2);
                int NewP2Index = NewPoints.Count - 1;
                CutPointIndices.Add(NewP2Index);

                // The kept quad B, C, P2, P1 is split along P1–C into triangles (P1, B, C) and
                // (P2, P1, C), both keeping the original winding.
                NewTris.Add(NewP1Index);
                NewTris.Add(PointAid);
                NewTris.Add(PointCid);
                NewTris.Add(NewP2Index);
                NewTris.Add(NewP1Index);
                NewTris.Add(PointCid);
                continue;
            }
        }

        //Build a 3D hern with the contours
        List<HullVertex> HulVerts = new List<HullVertex>();
        int PointCount = 0;
        // A cut point is kept only when no later entry has exactly the same position, so each
        // position enters the hull once, at its last occurrence. Example: entries 7 and 12 share a
        // spot; entry 7 finds entry 12 and is skipped, while entry 12 is kept.
        for (int n = 0; n < CutPointIndices.Count; n++) {
            int Ndex = CutPointIndices[n];
            bool Duplicate = true;
            for (int i = n + 1; i < CutPointIndices.Count; i++) {
                if (NewPoints[CutPointIndices[i]] == NewPoints[Ndex]) {
                    Duplicate = false;
                    break;
                }
            }
            if (!Duplicate) {
                continue;
            }
            HullVertex V = new HullVertex();
            V.Position = new double[3];
            V.Position[0] = NewPoints[Ndex].x;
            V.Position[1] = NewPoints[Ndex].y;
            V.Position[2] = NewPoints[Ndex].z;
            HulVerts.Add(V);
            PointCount++;
        }
        var Triangulation = MIConvexHull.DelaunayTriangulation<HullVertex, SliceCell>.Create(HulVerts, null);

        List<Vector3> NewPointTris = new List<Vector3>();

        // Only the first three vertices of each cell are used. MeshIndices receives their final
        // vertex indices.
        foreach (SliceCell T in Triangulation.Cells) {
            T.MeshIndices = new int[4];
            int[] MovedDown = new int[4];
            for (int i = 0; i < 3; i++) {
                bool Addeds = false;
                int PointRef = i;
                Vector3 Vec = new Vector3((float)T.Vertices[PointRef].Position[0], (float)T.Vertices[PointRef].Position[1], (float)T.Vertices[PointRef].Position[2]);

                // A cap vertex within squared distance 0.05 (about 0.22 units) of an earlier cap
                // vertex is merged into it.
                for (int m = 0; m < NewPointTris.Count; m++) {
                    if (Mathf.Abs((NewPointTris[m] - Vec).sqrMagnitude) < 0.05f) {
                        Addeds = true;
                        // Cap vertices are appended to NewPoints after this loop, and NewPoints
                        // does not change inside it, so each cap index is offset by NewPoints'
                        // current count.
                        T.MeshIndices[i] = m + NewPoints.Count;
                        MovedDown[i] = m;
                        break;
                    }
                }
                if (!Addeds) {
                    NewPointTris.Add(Vec);
                    // Example: with 40 mesh points, the third new cap vertex gets index 40 + 3 - 1
                    // = 42.
                    T.MeshIndices[i] = NewPoints.Count + NewPointTris.Count - 1;
                    MovedDown[i] = NewPointTris.Count - 1;
                }
            }
            // The order 0, 2, 1 reverses the cell's vertex order for the cap face.
            NewTris.Add(T.MeshIndices[0]);
            NewTris.Add(T.MeshIndices[2]);
            NewTris.Add(T.MeshIndices[1]);
        }

        // Cap vertices are coloured black, keeping one colour per vertex.
        foreach (Vector3 NPT in NewPointTris) {
            NewPoints.Add(NPT);
            NewColors.Add(new Color(0, 0, 0, 1));
        }



        // A new mesh is made each time. baseMesh is left untouched so RestoreMesh can bring it
        // back.
        Mesh slicedMesh = new Mesh();
        slicedMesh.SetVertices(NewPoints);
        slicedMesh.SetTriangles(NewTris, 0);
        slicedMesh.SetColors(NewColors);
        slicedMesh.RecalculateBounds();
        slicedMesh.RecalculateNormals();
        slicedMesh.name = "Sliced Mesh";

        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        mf.sharedMesh = slicedMesh;
    }

    //For Future Units; Reset Mesh when object is disbaled
    void OnEnable() {
        // Unity calls OnEnable before Start, so on first enable baseMesh is unset unless assigned
        // in the Inspector, and this returns early. The first Update then slices, since LastSliceX
        // starts at 0.
        UpdateSlice();
    }

    void OnDisable() {
        // Shows the unsliced mesh while disabled.
        RestoreMesh();
    }

    // Use this for initialization
    void Start() {
        // Overwrites any Inspector value of baseMesh with the mesh the filter holds at this
        // moment.
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        baseMesh = mf.sharedMesh;
    }

    // Update is called once per frame
    void Update() {
        // SliceZ is not compared, so changing only SliceZ does not reslice.
        if (SliceX != LastSliceX || SliceY != LastSliceY) {
            UpdateSlice();
        }
    }
}
