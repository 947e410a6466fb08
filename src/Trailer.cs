/*
 * Leaves a trail mesh behind a moving object. At Start it gets an Outline of this object's mesh
 * from ModelSlice. Update records timed position samples while the object moves, and Refresh
 * rebuilds the mesh of a separate GameObject by placing the outline at each sample and stitching
 * each ring to the one before it with quads. With ShowPreview set, Preview instead extrudes the
 * outline once along axis on a child object, and Update does nothing. A sample taken while Broken
 * is set leaves a gap. OnEnable restarts the samples and OnDisable destroys the trail object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Slicing;

public class Trailer : MonoBehaviour {

    /// <summary>
    /// Axis passed to ModelSlice and, in Preview, the extrusion direction.
    /// </summary>
    public Vector3 axis = new Vector3(0, 1, 0);
    public float Extrude = 2.0f;
    public float cut = 0.5f;
    /// <summary>
    /// A new sample needs more than 1 / SampleRate seconds since the last. Example: 2 gives at
    /// least 0.5 s between samples.
    /// </summary>
    public float SampleRate = 1;
    public bool ShowPreview = false;
    public bool Tracking = true;
    public Color Colour = new Color(0, 0.8f, 0, 0.5f);

    /// <summary>
    /// Time the trail began. UVs along the trail are measured from it.
    /// </summary>
    float StartTime = -1;
    Vector3 LastPosition;

    Vector3 InitialPosition, InitialUpPosition;

    /// <summary>
    /// Rotation captured at Start. Later samples reuse it instead of the current rotation.
    /// </summary>
    Quaternion InitialRotation = Quaternion.identity;

    float LastSample = -1;

    Outline Out;


    /// <summary>
    /// Trail object built by Refresh at the world origin and destroyed on disable.
    /// </summary>
    GameObject G;

    /// <summary>
    /// Samples in time order. Each becomes one ring of outline vertices in the trail mesh.
    /// </summary>
    List<Position> Positions = new List<Position>();

    float InitialTime;

    public Material FancyMaterial;

    /// <summary>
    /// Set while Tracking is off and copied onto the next sample, so no quads join that sample's
    /// ring to the previous one.
    /// </summary>
    public bool Broken = false;

    class Position{
        public Quaternion Rotation = Quaternion.identity;
      public  float Tm;
        public Vector3 Pos;
        public bool Broken;
        public Position(float T, Vector3 P) {
            Pos = P;
            Tm = T;
        }
        public Position(float T, Vector3 P,Quaternion Q) {
            Pos = P;
            Tm = T;
            Rotation = Q;
        }
    }

    void Start() {
        InitialUpPosition = transform.up;
        LastPosition = transform.position;

        InitialUpPosition = transform.position;
        StartTime = Time.time;

        if (ShowPreview) {
            Preview();
            return;
        }

        MeshRenderer MR = GetComponent<MeshRenderer>();
        MeshFilter MF = GetComponent<MeshFilter>();

        ModelSlice MySlice = new ModelSlice();
        MySlice.mesh = MF.sharedMesh;
        MySlice.Percentage = cut;
        MySlice.Axis = axis;
        MySlice.Smoothing = false;
        

        // Refresh reuses this outline for every ring.
        Out = MySlice.GetOutline();
        LastSample = Time.time;

        InitialRotation = transform.rotation;

        // OnEnable runs before Start, so on first enable this is the second sample. The first one
        // was added by OnEnable with identity rotation.
        Positions.Add(new Position(LastSample, transform.position, transform.rotation));
    }

    private void OnDisable() {
        if (G != null) {
            Debug.LogWarning("Disabling Trailer Functions");
            Destroy(G);
            Positions.Clear();
        }
    }

    private void OnEnable() {
        Debug.LogWarning("Enabling Trailer Functions");
        StartTime = Time.time;
        Positions.Clear();

        Positions.Add(new Position(Time.time, this.transform.position, InitialRotation));
        InitialTime = Time.time;

        LastPosition = transform.position;
    }

    void Refresh() {
        // The trail object is created once and reused.
        if (G == null) {
            G = new GameObject();
            G.transform.position = Vector3.zero;
            G.transform.localRotation = Quaternion.identity;
            G.transform.localScale = Vector3.one;
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        MeshFilter MF = G.GetComponent<MeshFilter>();

        if (MR == null) {
            MR = G.AddComponent<MeshRenderer>();
        }
        if (MF == null) {
            MF = G.AddComponent<MeshFilter>();
        }

        List<Vector3> NewPoints = new List<Vector3>();
        List<int> NewTriangles = new List<int>();
        List<Vector2> NewUV = new List<Vector2>();

        Vector3 PosCenter = Vector3.zero;
        Vector3 Sc = G.transform.lossyScale;

        Vector3 LocalExtrude = Vector3.zero;

        if (axis.x != 0) {
            LocalExtrude.x = Extrude / (axis.x * Sc.x);
        }
        if (axis.y != 0) {
            LocalExtrude.y = Extrude / (axis.y * Sc.y);
        }
        if (axis.z != 0) {
            LocalExtrude.z = Extrude / (axis.z * Sc.z);
        }

        float ExtrudeLength = LocalExtrude.magnitude;


        ExtrudeLength += Out.OffsetLength;

        foreach (Vector3 V in Out.Vectors) {
            PosCenter += V;
        }
        // Div spaces the V coordinate evenly over the outline, so vertex Aid gets Aid / count.
        // Example: 8 outline points give V = 0, 0.125, ..., 0.875.
        float Div = 1f / Out.Vectors.Length;
        PosCenter /= Out.Vectors.Length;

        int LocalSize = Out.Vectors.Length;



        // Index in NewPoints of the first vertex of the previous ring. It advances by LocalSize
        // per ring.
        int ExtraIndex = 0;

        float TotTime = Time.time - StartTime;
        Position LPos = Positions[Positions.Count - 1];
        foreach (Position P in Positions) {
            // Places the outline at the sample's position and rotation, with the object's current
            // scale.
            Matrix4x4 R = Matrix4x4.TRS(P.Pos, P.Rotation, Vector3.one)*Matrix4x4.TRS(Vector3.zero, Quaternion.identity, transform.lossyScale);
            int Aid = 0;
            // U runs from 0 at StartTime toward 1 now, and the newest sample is forced to 0.
            // Example: StartTime 10, now 14, and a sample at 12 gives U 0.5.
            float LerpPos = (P.Tm - StartTime) / TotTime;
            if (P == LPos) {
                LerpPos = 0;
            }
            foreach (Vector3 V in Out.Vectors) {
                NewPoints.Add(R.MultiplyPoint(V));
                NewUV.Add(new Vector2(LerpPos,Div*Aid));
                Aid++;
            }
            // The first ring has nothing before it to join to.
            if (NewPoints.Count <= LocalSize) {
                continue;
            }

            // A broken sample keeps its ring but gets no quads to the previous one. ExtraIndex
            // still advances past the previous ring.
            if (P.Broken) {
                ExtraIndex += LocalSize;
                continue;
            }

         
            foreach (Vector2 V2 in Out.Edges) {
                // Edges with -1 at either end are skipped.
                if (V2.x == -1 || V2.y == -1) {
                    continue;
                }
                // Each edge (x, y) on the previous ring, together with the same edge on this ring,
                // forms a quad of two triangles.
                Vector3 LineA = NewPoints[(int)V2.y + ExtraIndex] - NewPoints[(int)V2.x + ExtraIndex];
                Vector3 LineB = NewPoints[(int)V2.x + LocalSize + ExtraIndex] - NewPoints[(int)V2.x + ExtraIndex];
                Vector3 N = Vector3.Cross(LineA, LineB);
                // Winding is picked so the face normal points away from this ring's outline centre.
                if (Vector3.Dot(N, NewPoints[(int)V2.x + LocalSize + ExtraIndex] - R.MultiplyPoint(PosCenter)) > 0) {
                    NewTriangles.Add((int)V2.x + ExtraIndex);
                    NewTriangles.Add((int)V2.y + ExtraIndex);
                    NewTriangles.Add((int)V2.x + LocalSize + ExtraIndex);

                    NewTriangles.Add((int)V2.y + ExtraIndex);
                    NewTriangles.Add((int)V2.y + LocalSize + ExtraIndex);
                    NewTriangles.Add((int)V2.x + LocalSize + ExtraIndex);
                } else {
                    NewTriangles.Add((int)V2.y + ExtraIndex);
                    NewTriangles.Add((int)V2.x + ExtraIndex);
                    NewTriangles.Add((int)V2.x + LocalSize + ExtraIndex);
                    NewTriangles.Add((int)V2.y + ExtraIndex);
                    NewTriangles.Add((int)V2.x + LocalSize + ExtraIndex);
                    NewTriangles.Add((int)V2.y + LocalSize + ExtraIndex);
                }
            }
            ExtraIndex += LocalSize;
        }
        // A mesh already on the filter is refilled in place. A new one is assigned only the first
        // time.
        Mesh oF = MF.sharedMesh;
        if (MF.sharedMesh == null) {
            oF = new Mesh();
        }
        oF.vertices = NewPoints.ToArray();
        oF.SetTriangles(NewTriangles.ToArray(), 0);
        oF.uv = NewUV.ToArray();

        oF.RecalculateBounds();
        oF.RecalculateNormals();
        oF.name = gameObject.name + " Trail";
        if (MF.sharedMesh == null) {
            MF.sharedMesh = oF;
        }


        if(FancyMaterial == null) {
            // Falls back to the Materials/Trail material loaded from Resources.
            FancyMaterial = Resources.Load<Material>("Materials/Trail");
        }
        if (FancyMaterial != null) {
            // The renderer's own copy made on the first refresh is kept, so later refreshes make
            // no new copies.
            if (MR.sharedMaterial == null) {
                MR.materials = new Material[1] { FancyMaterial };
            }
            // MR.material returns the renderer's own material instance, so the tint does not
            // change FancyMaterial itself.
            MR.material.SetColor("_TintColor",Colour);
        }
    }


    /// <summary>
    /// Builds a one-off extrusion on a new child with identity local transform: the outline points,
    /// then the same points moved by axis * ExtrudeLength, joined by quads.
    /// </summary>
    void Preview() {
        MeshRenderer MR = GetComponent<MeshRenderer>();
        MeshFilter MF = GetComponent<MeshFilter>();

        ModelSlice MySlice = new ModelSlice();
        MySlice.mesh = MF.sharedMesh;
        MySlice.Percentage = cut;
        MySlice.Axis = axis;
        MySlice.Smoothing = false;

        GameObject RefObject = new GameObject();
        RefObject.transform.SetParent(transform);
        RefObject.transform.localPosition = Vector3.zero;
        RefObject.transform.localRotation = Quaternion.identity;
        RefObject.transform.localScale = Vector3.one;

        MeshRenderer REndr = RefObject.AddComponent<MeshRenderer>();
        MeshFilter RFilt = RefObject.AddComponent<MeshFilter>();

        Outline O = MySlice.GetOutline();
        Mesh M = new Mesh();

        List<Vector3> Points = new List<Vector3>();
        List<int> Tris = new List<int>();

        Vector3 PosCenter = Vector3.zero;
        Vector3 Sc = RefObject.transform.lossyScale;

        Vector3 LocalExtrude = Vector3.zero;

        // ExtrudeLength is Extrude converted into the child's local units per axis component, plus
        // the outline's OffsetLength. Example: axis (0,1,0), scale y 2 and Extrude 2 give 1 plus
        // OffsetLength.
        if (axis.x != 0) {
            LocalExtrude.x = Extrude / (axis.x * Sc.x);
        }
        if (axis.y != 0) {
            LocalExtrude.y = Extrude / (axis.y * Sc.y);
        }
        if (axis.z != 0) {
            LocalExtrude.z = Extrude / (axis.z * Sc.z);
        }

        float ExtrudeLength = LocalExtrude.magnitude;


        ExtrudeLength += O.OffsetLength;

        foreach (Vector3 V in O.Vectors) {
            Points.Add(V);
            PosCenter += V;
        }
        PosCenter /= O.Vectors.Length;

        // The extruded copy of point i sits at i + LocalSize.
        int LocalSize = Points.Count;

        foreach (Vector3 V in O.Vectors) {
            Points.Add(V + axis * ExtrudeLength);
        }

        foreach (Vector2 V2 in O.Edges) {
            if (V2.x == -1 || V2.y == -1) {
                continue;
            }
            Vector3 LineA = Points[(int)V2.y] - Points[(int)V2.x];
            Vector3 LineB = Points[(int)V2.x + LocalSize] - Points[(int)V2.x];
            Vector3 N = Vector3.Cross(LineA, LineB);
            // Winding is picked so the cross product of the quad's edges points away from the
            // outline centre, tested by whether stepping along it moves farther from the centre.
            if ((Points[(int)V2.x] + N - PosCenter).sqrMagnitude > (Points[(int)V2.x] - PosCenter).sqrMagnitude) {
                Tris.Add((int)V2.x);
                Tris.Add((int)V2.y);
                Tris.Add((int)V2.x + LocalSize);

                Tris.Add((int)V2.y);
                Tris.Add((int)V2.y + LocalSize);
                Tris.Add((int)V2.x + LocalSize);
            } else {
                Tris.Add((int)V2.y);
                Tris.Add((int)V2.x);
                Tris.Add((int)V2.x + LocalSize);
                Tris.Add((int)V2.y);
                Tris.Add((int)V2.x + LocalSize);
                Tris.Add((int)V2.y + LocalSize);
            }
        }
        M.vertices = Points.ToArray();
        M.SetTriangles(Tris.ToArray(), 0);
        M.RecalculateBounds();
        M.RecalculateNormals();
        M.name = "Extruded Split Sample";
        RFilt.sharedMesh = M;

        if (FancyMaterial != null) {
            REndr.material = FancyMaterial;
        }
    }
    // Update is called once per frame
    void Update() {
        // The preview is static, so no samples are taken.
        if (ShowPreview) {
            return;
        }
        if (Tracking == false) {
            Broken = true;
            return;
        }
        // Samples only while the object moves. A still object adds nothing.
        if (transform.position != LastPosition) {
            float RelativeTime = (Time.time - LastSample) * SampleRate;
            if (RelativeTime > 1.0f) {
                Position NewSample = new Position(Time.time, transform.position, InitialRotation);
                NewSample.Broken = Broken;
                Positions.Add(NewSample);
                // Refresh rebuilds the whole trail mesh from every sample each time.
                Refresh();

                LastSample = Time.time;
                LastPosition = transform.position;
                Broken = false;
            }
        } else if (Broken == true) {
            Broken = false;
        }
    }
}
