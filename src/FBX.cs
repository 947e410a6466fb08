/*
 * Reads text-format FBX data and turns it into Unity GameObjects that carry meshes, a parent
 * hierarchy and animation components. CreateFromText first has FBXImporter parse the text into a
 * tree of Node objects under Base. FBXObject.CreateFromFBX then reads the Objects, Connections and
 * Takes nodes of that tree into FBXMesh and Lamination data. Last, CreateFromText makes one
 * GameObject per kept mesh, builds its Mesh in SimpleLoad and TangentSolver, re-parents the
 * objects and attaches one Laminator per usable take to the root. Parsing and mesh building share
 * one convention: source Y and Z are swapped for vertices, normals and translations, and triangle
 * corners are read in reversed order.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Static builder that turns parsed FBXObject data into a GameObject hierarchy with meshes and
/// animation components.
/// </summary>
public class FBXCreator
{
    public FBXCreator()
    {

    }

    /// <summary>
    /// Returns the root GameObject. It returns null when LoadFBXFromString reports failure or when
    /// no mesh is kept, because Top then never gets set.
    /// </summary>
    public static GameObject CreateFromText(string Txt, bool InvertYAxis = false)
    {
        FBXImporter fbx = new FBXImporter();
        if (!fbx.LoadFBXFromString(Txt))
        {
            return null;
        }
        FBXObject OBJ = new FBXObject();
        OBJ.CreateFromFBX(fbx);
        GameObject Top = null;
        Dictionary<string, GameObject> Lookup = new Dictionary<string, GameObject>();
        for (int i = 0; i < OBJ.Meshes.Count; i++)
        {
            // A mesh with more than 64000 source vertices gets no GameObject and no Lookup entry,
            // so nothing can later parent to it.
            if (OBJ.Meshes[i].Vertices.Count > 64000)
            {
                continue;
            }

            // Every new object starts at the origin with unit scale. The file's local transform is
            // applied only in the second pass, and only to meshes that have a kept parent.
            GameObject W = new GameObject();
            W.name = OBJ.Meshes[i].Name;
            W.transform.position = new Vector3(0, 0, 0);
            W.transform.localScale = new Vector3(1, 1, 1);

            // The first mesh kept becomes the root and later ones are parented under it.
            if (Top != null)
            {
                W.transform.SetParent(Top.transform);
            }
            else
            {
                Top = W;
            }

            FBXMesh M = OBJ.Meshes[i];
            // SimpleLoad adds the MeshFilter, the MeshRenderer and the built Mesh to W.
            SimpleLoad(ref W, ref M, i);
            // Lookup is keyed by mesh name, so two kept meshes with the same name make Add throw
            // an ArgumentException.
            Lookup.Add(M.Name, W);
        }
        // Parenting is a separate pass after all GameObjects exist, so a parent that comes later
        // in Meshes than its child is still found.
        foreach (FBXMesh M in OBJ.Meshes)
        {
            // A mesh or parent that was skipped for its vertex count has no Lookup entry, and the
            // mesh then stays under the root.
            if (M.Parent != null && Lookup.ContainsKey(M.Name) && Lookup.ContainsKey(M.Parent.Name))
            {
                Lookup[M.Name].transform.SetParent(Lookup[M.Parent.Name].transform);

                // Translation, Rotation and Scale are read only in this branch. Rotation values go
                // to Quaternion.Euler unchanged, which takes degrees.
                Lookup[M.Name].transform.localPosition = M.Translation.ToVec3();
                Lookup[M.Name].transform.localRotation = Quaternion.Euler(M.Rotation.ToVec3());
                Lookup[M.Name].transform.localScale = M.Scale.ToVec3();
            }
        }

        // Each take with a nonzero TotalTime and at least one channel becomes its own Laminator on
        // Top. Loop, Speed and Perc start as false, 0 and 0.
        foreach (Lamination L in OBJ.Animations)
        {
            if(L.TotalTime == 0)
            {
                continue;
            }
            if(L.Channels.Length == 0)
            {
                continue;
            }
            Laminator A = Top.AddComponent<Laminator>();
            A.anim = L;
            A.Loop = false;
            A.Speed = 0;
            A.Perc = 0;
        }

        return Top;
    }

    /// <summary>
    /// Builds a Unity Mesh from one FBXMesh. It expands faces into triangles and welds corners on
    /// smooth faces into shared output vertices, then fills positions, UVs and triangles and adds
    /// normals and tangents.
    /// </summary>
    static void SimpleLoad(ref GameObject GO, ref FBXMesh Fl, int ObjectNo = 0)
    {
        MeshFilter MF = GO.AddComponent<MeshFilter>();
        GO.AddComponent<MeshRenderer>();

        Mesh MS = new Mesh();
        MS.name = Fl.Name;
        List<Vector3> Verts = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        List<Vector2> UV2s = new List<Vector2>();
        List<Vector3> Normals = new List<Vector3>();
        List<Color32> Colors = new List<Color32>();

        bool HasNormals = false;
        bool HasUV = false;

        if(Fl.UVs.Count>0)
        {
            HasUV = true;
        }
        if(Fl.Normals.Count>0)
        {
            HasNormals = true;
        }

        // Maps a source vertex index to every output vertex already emitted for it. The welding
        // checks below search this list.
        Dictionary<int, List<int>> Lookup = new Dictionary<int, List<int>>();

        List<int> Tris = new List<int>();
        int MaxIndex = 0;

        int UVIndex = 0;

        if(Fl.UVs.Count==0)
        {
            HasUV = false;
        }
        else { HasUV = true; }

        bool HasSecondUV = false;
        if (Fl.SecondaryUVs.Count > 0)
        {
            HasSecondUV = true;
        }

        // Each face gives exactly one triangle, built from its corners 0, 2 and 1. Corner k reads
        // its UV at UVIndex plus k, so the UV lists must hold one entry per polygon corner, in
        // face order.
        for (int vf = 0; vf < Fl.Faces.Count; vf++)
        {
            // Parsing swaps y and z, which mirrors the geometry and so reverses triangle winding.
            // Taking the corners in the order 0, 2, 1 reverses the winding again.
            int VertexIndex = Fl.Faces[vf].VertexIndices[0];
            int NormalIndex = -1;
            Vector3 Pos = Fl.Vertices[VertexIndex].ToVec3();
            Vector2 UV = Vector2.zero;
            Vector2 UV2 = Vector2.zero;

            if(HasUV)
            {
                // The Vector3 turns into a Vector2 here, and its zero z is dropped.
                UV = new Vector3(Fl.UVs[UVIndex].u, Fl.UVs[UVIndex].v);
            }
            if(HasSecondUV)
            {
                UV2 = new Vector3(Fl.SecondaryUVs[UVIndex].u, Fl.SecondaryUVs[UVIndex].v);
            }
            
            NormalIndex = -1;

            // Only a smooth face may reuse an existing output vertex, and only one made from the
            // same source vertex with an equal primary UV. Example: two smooth faces that share
            // source vertex 5 with the same UV both point at one output vertex. If the second face
            // were not smooth it would get a copy, so RecalculateNormals gives the copy its own
            // normal and the edge looks hard.
            if (Fl.Faces[vf].Smooth &&Lookup.ContainsKey(VertexIndex))
            {
                if (Lookup[VertexIndex].Count != 0)
                {
                    for (int h = 0; h < Lookup[VertexIndex].Count; h++)
                    {
                        // Only the primary UV is compared; UV2 is not. When several candidates
                        // match, the last one in the list wins.
                        if (UVs[Lookup[VertexIndex][h]] == UV)
                        {
                            NormalIndex = Lookup[VertexIndex][h];
                        }
                    }
                }
            }

            // A new vertex is registered in Lookup even when its face is not smooth, so a later
            // smooth face can still weld onto it.
            if (NormalIndex == -1)
            {
                Verts.Add(Pos);
                UVs.Add(UV);
                if (HasSecondUV)
                {
                    UV2s.Add(UV2);
                }
                NormalIndex = Verts.Count - 1;
                if (!Lookup.ContainsKey(VertexIndex))
                {
                    Lookup.Add(VertexIndex, new List<int>());
                }
                Lookup[VertexIndex].Add(NormalIndex);
            }
            // Despite its name, NormalIndex holds the output vertex index that goes into the
            // triangle list.
            Tris.Add(NormalIndex);

            NormalIndex = -1;
            // Second emitted corner: source corner 2, whose UV is at UVIndex + 2. The welding
            // logic is the same as for the first corner.
            VertexIndex = Fl.Faces[vf].VertexIndices[2];
            Pos = Fl.Vertices[VertexIndex].ToVec3();

            if (HasUV)
            {
                UV = new Vector3(Fl.UVs[(UVIndex + 2)].u, Fl.UVs[(UVIndex + 2)].v);
            }
            if (HasSecondUV)
            {
                UV2 = new Vector3(Fl.SecondaryUVs[(UVIndex + 2)].u, Fl.SecondaryUVs[(UVIndex + 2)].v);
            }
            NormalIndex = -1;
            if (Fl.Faces[vf].Smooth && Lookup.ContainsKey(VertexIndex))
            {
                if (Lookup[VertexIndex].Count != 0)
                {
                    for (int h = 0; h < Lookup[VertexIndex].Count; h++)
                    {
                        if (UVs[Lookup[VertexIndex][h]] == UV)
                        {
                            NormalIndex = Lookup[VertexIndex][h];
                        }
                    }
                }
            }

            if (NormalIndex == -1)
            {
                Verts.Add(Pos);
                UVs.Add(UV);
                if (HasSecondUV)
                {
                    UV2s.Add(UV2);
                }
                NormalIndex = Verts.Count - 1;
                if (!Lookup.ContainsKey(VertexIndex))
                {
                    Lookup.Add(VertexIndex, new List<int>());
                }
                Lookup[VertexIndex].Add(NormalIndex);
            }
            Tris.Add(NormalIndex);

            NormalIndex = -1;
            // Third emitted corner: source corner 1, whose UV is at UVIndex + 1.
            VertexIndex = Fl.Faces[vf].VertexIndices[1];
            Pos = Fl.Vertices[VertexIndex].ToVec3();

            if (HasUV)
            {
                UV = new Vector3(Fl.UVs[(UVIndex + 1)].u, Fl.UVs[(UVIndex + 1)].v);
            }
            if (HasSecondUV)
            {
                UV2 = new Vector3(Fl.SecondaryUVs[(UVIndex + 1)].u, Fl.SecondaryUVs[(UVIndex + 1)].v);
            }

            NormalIndex = -1;
            if (Fl.Faces[vf].Smooth && Lookup.ContainsKey(VertexIndex))
            {
                if (Lookup[VertexIndex].Count != 0)
                {
                    for (int h = 0; h < Lookup[VertexIndex].Count; h++)
                    {
                        if (UVs[Lookup[VertexIndex][h]] == UV)
                        {
                            NormalIndex = Lookup[VertexIndex][h];
                        }
                    }
                }
            }
            if (NormalIndex == -1)
            {
                Verts.Add(Pos);
                UVs.Add(UV);
                if (HasSecondUV)
                {
                    UV2s.Add(UV2);
                }
                NormalIndex = Verts.Count - 1;
                if (!Lookup.ContainsKey(VertexIndex))
                {
                    Lookup.Add(VertexIndex, new List<int>());
                }
                Lookup[VertexIndex].Add(NormalIndex);
            }
            Tris.Add(NormalIndex);

            // The UV cursor moves three entries per face, one for each corner read.
            UVIndex += 3;
        }

        foreach (int D in Tris)
        {
            if (D > MaxIndex)
            {
                MaxIndex = D;
            }
        }
        // Unity checks the lengths of uv, uv2 and normals, and the indices in the triangle list,
        // against the current vertex array, so vertices must be assigned first.
        MS.vertices = Verts.ToArray();
        // Every emitted vertex adds one UV (zero when the source has none), so uv is set whenever
        // there are vertices. TangentSolver depends on that.
        if (UVs.Count > 0)
        {
            MS.uv = UVs.ToArray();
        }
        if (UV2s.Count > 0)
        {
            MS.uv2 = UV2s.ToArray();
        }
        if (Normals.Count > 0)
        {
            MS.normals = Normals.ToArray();
        }
        if (Colors.Count > 0)
        {
            MS.colors32 = Colors.ToArray();
        }

        // All triangles go into submesh 0.
        MS.SetTriangles(Tris.ToArray(), 0);
        MS.RecalculateBounds();

        // When no normals were assigned, they are computed from the triangles. Vertices that were
        // split for non-smooth faces then keep separate normals. This must run before
        // TangentSolver, which reads normals.
        if (Normals.Count == 0)
        {
            MS.RecalculateNormals();
        }

        TangentSolver(ref MS);
        MF.sharedMesh = MS;

        
    }

    /// <summary>
    /// Computes one tangent per vertex from positions, UVs and normals, then writes them back to
    /// the mesh. The mesh must already have normals and uv arrays of vertexCount length.
    /// </summary>
    static void TangentSolver(ref Mesh theMesh)
    {
        int vertexCount = theMesh.vertexCount;
        Vector3[] vertices = theMesh.vertices;
        Vector3[] normals = theMesh.normals;
        Vector2[] texcoords = theMesh.uv;
        int[] triangles = theMesh.triangles;
        // The triangle array holds three indices per triangle; tri steps through it three at a
        // time.
        int triangleCount = triangles.Length / 3;
        Vector4[] tangents = new Vector4[vertexCount];
        // tan1 and tan2 add up, for each vertex, the s (U) and t (V) directions of every triangle
        // that uses it.
        Vector3[] tan1 = new Vector3[vertexCount];
        Vector3[] tan2 = new Vector3[vertexCount];
        int tri = 0;
        for (int i = 0; i <= (triangleCount - 1); i++)
        {
            int i1 = triangles[tri];
            int i2 = triangles[tri + 1];
            int i3 = triangles[tri + 2];

            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 v3 = vertices[i3];

            Vector2 w1 = texcoords[i1];
            Vector2 w2 = texcoords[i2];
            Vector2 w3 = texcoords[i3];

            // These are the edge vectors from corner 1 to corners 2 and 3.
            float x1 = (v2.x - v1.x);
            float x2 = (v3.x - v1.x);
            float y1 = (v2.y - v1.y);
            float y2 = (v3.y - v1.y);
            float z1 = (v2.z - v1.z);
            float z2 = (v3.z - v1.z);

            // These are the matching UV deltas along the same two edges.
            float s1 = (w2.x - w1.x);
            float s2 = (w3.x - w1.x);
            float t1 = (w2.y - w1.y);
            float t2 = (w3.y - w1.y);

            // Inverse determinant of the 2x2 UV delta matrix. When the triangle's UV area is zero,
            // r is infinite and the sums for its corners become non-finite.
            float r = 1f / (s1 * t2 - s2 * t1);
            // Worked example: v1=(0,0,0), v2=(1,0,0), v3=(0,1,0) with UVs (0,0), (1,0), (0,1) give
            // s1=1, s2=0, t1=0, t2=1 and r=1. So sDir=(1,0,0) and tDir=(0,1,0).
            Vector3 sDir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tDir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            // Each corner of a triangle gets the same directions, so shared vertices average the
            // triangles around them.
            tan1[i1] = tan1[i1] + sDir;
            tan1[i2] = tan1[i2] + sDir;
            tan1[i3] = tan1[i3] + sDir;
            tan2[i1] = tan2[i1] + tDir;
            tan2[i2] = tan2[i2] + tDir;
            tan2[i3] = tan2[i3] + tDir;

            tri = (tri + 3);
        }
        for (int i = 0; i <= (vertexCount - 1); i++)
        {
            Vector3 n = normals[i];
            Vector3 t = tan1[i];

            // Gram-Schmidt orthogonalize
            Vector3.OrthoNormalize(ref n, ref t);
            // The tangent's xyz is the accumulated s direction after it has been made unit length
            // and perpendicular to the normal.
            tangents[i].x = t.x;
            tangents[i].y = t.y;
            tangents[i].z = t.z;

            // Calculate handedness
            int w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0f) ? -1 : 1;
            // w is -1 when cross(n, t) points away from the accumulated t direction, as with
            // mirrored UVs, and 1 otherwise.
            tangents[i].w = w;
        }
        theMesh.tangents = tangents;
    }
}

/// <summary>
/// Holds meshes and animation takes read out of a parsed FBX node tree.
/// </summary>
public class FBXObject
{

    /// <summary>
    /// One entry per Model node that has both vertices and polygon indices, in file order.
    /// </summary>
    public List<FBXMesh> Meshes = new List<FBXMesh>();
    /// <summary>
    /// One entry per Take node. Takes whose channels were all skipped stay in this list too.
    /// </summary>
    public List<Lamination> Animations = new List<Lamination>();

    public FBXObject()
    {

    }

    /// <summary>
    /// Fills Meshes and Animations from an FBXImporter that has already loaded data. It reads
    /// geometry from Objects, then parent links from Connections, then takes from Takes. Parenting
    /// and animation look meshes up by name, so the geometry pass must come first. The method
    /// always returns true.
    /// </summary>
    public bool CreateFromFBX(FBXImporter FBX)
    {
        // Gather Basic Models
        FBXImporter.Node Meshes = FBX.GetNode("Objects");
        // Only children named Model become meshes; other children of Objects are ignored.
        foreach (FBXImporter.Node M in Meshes.Children) // Iterate through "Model" Entries
        {
            if (M.Name == "Model")
            {
                // The unnamed property is the node's header text. Example: the header
                // "Model::Cube", "Mesh" comes back from GetProperty as Model::Cube", "Mesh with
                // the outer quotes cut. Cutting one character before the comma removes the inner
                // quote, leaving Model::Cube, and the "::" step leaves Cube.
                string Name = M.GetProperty(string.Empty);
                int DA = Name.IndexOf(",");
                if (DA != -1)
                {
                    Name = Name.Substring(0, DA - 1);
                }
                DA = Name.IndexOf("::");
                if (DA != -1)
                {
                    Name = Name.Substring(DA + 2);
                }

                FBXMesh FM = new FBXMesh();
                string Vertexes = M.GetProperty("Vertices");
                string Indexes = M.GetProperty("PolygonVertexIndex");
                // A model without Vertices or PolygonVertexIndex is skipped. It never appears in
                // Meshes, so connections and takes that name it find nothing.
                if (Indexes == string.Empty || Vertexes == string.Empty)
                {
                    continue;
                }

                #region Get Vertices
                    // Parse Vertices
                string[] VPs = Vertexes.Split(',');
                // Values come in x,y,z triples, and an empty entry, as after a trailing comma,
                // ends the list. The y and z are swapped: "1,2,3" becomes (1,3,2).
                for (int i = 0; i < VPs.Length; i += 3)
                {
                    if (VPs[i] == string.Empty)
                    {
                        break;
                    }
                    FBXMesh.Vertex V = new FBXMesh.Vertex();

                    V.x = float.Parse(VPs[i]);
                    V.y = float.Parse(VPs[i + 2]);
                    V.z = float.Parse(VPs[i + 1]);
                    FM.Vertices.Add(V);
                }
                #endregion
                #region Get Faces
                    // Parse Indexes
                List<int> Fs = new List<int>();
                VPs = Indexes.Split(',');
                for (int i = 0; i < VPs.Length; i++)
                {
                    if (VPs[i] == string.Empty)
                    {
                        break;
                    }
                    int Ind = int.Parse(VPs[i]);
                    // A negative index closes a polygon and stores -(index+1). Example: 0,1,-3
                    // closes the face {0,1,2}, since (3)-1 = 2.
                    if (Ind < 0)
                    {
                        Fs.Add((-Ind) - 1);
                        FBXMesh.Face Fc = new FBXMesh.Face();
                        Fc.VertexIndices = Fs.ToArray();
                        FM.Faces.Add(Fc);
                        Fs.Clear();
                    }
                    else
                    {
                        Fs.Add(Ind);
                    }

                }
                #endregion

                foreach (FBXImporter.Node MX in M.Children)
                {
                    if (MX.Name == "Properties60") // "Properties60/Property[Lcl Translation]"
                    {
                        foreach (FBXImporter.Node.Property P in MX.Properties)
                        {
                            string[] PP = P.Value.Split(',');
                            // PP[0] is the quoted property name; the first and last character are
                            // cut to remove the quotes.
                            string Name2 = PP[0].Substring(1, PP[0].Length - 2);
                            // "Type, Prop, ??, XXX, YYY, ZZZ, ???"
                            if (Name2 == "Lcl Translation")
                            {
                                FBXMesh.Vertex V = new FBXMesh.Vertex();
                                // Translation swaps Y and Z like the vertices do; PP[3] to PP[5]
                                // hold the three components.
                                V.x = float.Parse(PP[3]);
                                V.y = float.Parse(PP[5]);
                                V.z = float.Parse(PP[4]);
                                FM.Translation = V;
                            }
                            if (Name2 == "Lcl Rotation")
                            {
                                FBXMesh.Vertex V = new FBXMesh.Vertex();
                                // Rotation keeps the source axis order with no swap.
                                V.x = float.Parse(PP[3]);
                                V.y = float.Parse(PP[4]);
                                V.z = float.Parse(PP[5]);
                                FM.Rotation = V;
                            }
                            if (Name2 == "Lcl Scaling")
                            {
                                FBXMesh.Vertex V = new FBXMesh.Vertex();
                                V.x = float.Parse(PP[3]);
                                V.y = float.Parse(PP[4]);
                                V.z = float.Parse(PP[5]);
                                FM.Scale = V;
                            }
                        }
                    }
                    if (MX.Name == "LayerElementNormal")
                    {
                        // Only ByPolygonVertex with Direct reference is read; other normal layouts
                        // leave Normals empty. The normals get the same y/z swap as vertices.
                        if (MX.GetProperty("MappingInformationType") == "ByPolygonVertex")
                        {
                            FM.NormalMapping = FBXMesh.MappingMode.ByPolygonVertex;
                            if (MX.GetProperty("ReferenceInformationType") == "Direct")
                            {
                                Vertexes = MX.GetProperty("Normals");
                                VPs = Vertexes.Split(',');
                                for (int i = 0; i < VPs.Length; i += 3)
                                {
                                    if (VPs[i] == string.Empty)
                                    {
                                        break;
                                    }
                                    FBXMesh.Vertex V = new FBXMesh.Vertex();

                                    V.x = (float.Parse(VPs[i]));
                                    V.y = (float.Parse(VPs[i + 2]));
                                    V.z = (float.Parse(VPs[i + 1]));
                                    FM.Normals.Add(V);
                                }
                            }
                        }
                    }
                    if (MX.Name == "LayerElementSmoothing")
                    {
                        // Faces default to smooth, and an entry of "0" turns face i off. Both
                        // branches index Faces directly, so the smoothing list must not be longer
                        // than the face list.
                        if (MX.GetProperty("MappingInformationType") == "ByPolygon")
                        {
                            if (MX.GetProperty("ReferenceInformationType") == "Direct")
                            {
                                VPs = MX.GetProperty("Smoothing").Split(',');
                                for (int i = 0; i < VPs.Length; i++)
                                {
                                    if (VPs[i] == "0")
                                    {
                                        FM.Faces[i].Smooth = false;
                                    }
                                }
                            }
                            if (MX.GetProperty("ReferenceInformationType") == "IndexToDirect")
                            {
                                VPs = MX.GetProperty("Smoothing").Split(',');
                                string[] Index = MX.GetProperty("SmoothingIndex").Split(',');
                                for (int i = 0; i < Index.Length; i++)
                                {
                                    if (VPs[int.Parse(Index[i])] == "0")
                                    {
                                        FM.Faces[i].Smooth = false;
                                    }
                                }
                            }
                        }
                    }
                    if (MX.Name == "LayerElementUV")
                    {
                        bool Secondary = false;
                        // A UV layer named LevelMap or Level fills SecondaryUVs; every other UV
                        // layer fills UVs.
                        if(MX.GetProperty("Name") == "LevelMap" || MX.GetProperty("Name") == "Level")
                        {
                            Secondary = true;
                        }
                        if (MX.GetProperty("MappingInformationType") == "ByPolygonVertex")
                        {
                            FM.UVMapping = FBXMesh.MappingMode.ByPolygonVertex;
                            if (MX.GetProperty("ReferenceInformationType") == "Direct")
                            {
                                VPs = MX.GetProperty("UV").Split(',');
                                // Direct UVs are (u,v) pairs listed in polygon-corner order.
                                for (int i = 0; i < VPs.Length; i+=2)
                                {
                                    FBXMesh.UV U = new FBXMesh.UV();
                                    U.u = (float.Parse(VPs[i]) );

                                    U.v = (float.Parse(VPs[i+1]) / 1);
                                    if (!Secondary)
                                    {
                                        FM.UVs.Add(U);
                                    }
                                    else
                                    {
                                        FM.SecondaryUVs.Add(U);
                                    }
                                }
                            }
                            if (MX.GetProperty("ReferenceInformationType") == "IndexToDirect")
                            {
                                VPs = MX.GetProperty("UV").Split(',');
                                string[] Index = MX.GetProperty("UVIndex").Split(',');
                                for (int i = 0; i < Index.Length; i++)
                                {
                                    // Each UVIndex entry selects a pair in the UV array. Example:
                                    // index 3 reads VPs[6] and VPs[7]. The result is one UV per
                                    // polygon corner, the same layout as Direct.
                                    int Ab = int.Parse(Index[i])*2;
                                    FBXMesh.UV U = new FBXMesh.UV();
                                    U.u = (float.Parse(VPs[Ab]));
                                    U.v = (float.Parse(VPs[Ab + 1])/1 );
                                    if (!Secondary)
                                    {
                                        FM.UVs.Add(U);
                                    }
                                    else
                                    {
                                        FM.SecondaryUVs.Add(U);
                                    }

                                }
                            }
                        }
                    }
                }

                FM.Name = Name;
                this.Meshes.Add(FM);

            }
        }

        // Connect entries link a child to a parent by name.
        Meshes = FBX.GetNode("Connections");
        foreach(FBXImporter.Node.Property N in Meshes.Properties)
        {
            if (N.Name == "Connect")
            {
                // The value is split on commas. Field 1 is the child and field 2 the parent, both
                // cleaned to the text after "::".
                string Value = N.Value;
                string[] Data = Value.Split(',');
                string First = Cleanup(Data[1]);
                string Second = Cleanup(Data[2]);
                // A link to Scene leaves the mesh at top level, with Parent null.
                if (Second == "Scene")
                {
                    continue;
                }

                int IndexA = -1;
                int IndexB = -1;;
                // If names repeat, the last matching mesh is used for each side.
                for (int i = 0; i < this.Meshes.Count; i++)
                {
                    
                    if (this.Meshes[i].Name == First)
                    {
                        IndexA = i;
                    }
                    if(this.Meshes[i].Name == Second)
                    {
                        IndexB = i;
                    }
                }
                if(IndexB!=-1 && IndexA !=-1)
                {
                    this.Meshes[IndexA].Parent = this.Meshes[IndexB];
                }
            }
        }

        // Each Take child becomes one Lamination. Key times are divided by that take's
        // ReferenceTime.
        Meshes = FBX.GetNode("Takes");
        if(Meshes!=null)
        if(Meshes.Children!=null)
        if (Meshes.Children.Count>0)
        {
            foreach (FBXImporter.Node FX in Meshes.Children)
            {
                Console.WriteLine("Asset Has Animations!");
                if (FX.Name == "Take")
                {
                    Lamination.LanimBuilder LB = new Lamination.LanimBuilder();

                    string Ref = FX.GetProperty("ReferenceTime");
                    // The second comma field of ReferenceTime is the time divisor. Example: a
                    // RefTime of 1000 and a key time of 500 give 0.5.
                    long RefTime = long.Parse(Ref.Split(',')[1]);
                    foreach (FBXImporter.Node FY in FX.Children)
                    {
                        if (FY.Name == "Model")
                        {
                            // Get Path
                            string Path = "";
                            string Name3 = FY.GetProperty("");
                            int B = Name3.IndexOf("::");
                            Name3 = Name3.Substring(B + 2);
                            Path = "";
                            FBXMesh M = null;
                            foreach (FBXMesh Me in this.Meshes)
                            {
                                if (Me.Name == Name3)
                                {
                                    M = Me;
                                    break;
                                }
                            }
                            // Takes also animate models without geometry (cameras, lights), which
                            // have no object to move.
                            if (M == null)
                            {
                                continue;
                            }
                            // The path is built from the mesh up to, but not including, the
                            // top-level mesh. Example: C under B under A gives "B/C", and after
                            // the trailing slash "B/C/".
                            while (M.Parent != null)
                            {
                                if (Path != string.Empty)
                                {
                                    Path = M.Name + "/" + Path;
                                }
                                else
                                {
                                    Path = M.Name;
                                }
                                M = M.Parent;
                            }
                            if (Path != string.Empty)
                            {
                                Path += "/";
                            }
                            // Find Name
                            string Name = FY.GetProperty("");
                            Debug.Log("Component '" + Name + " is animated.");
                            // Channels nest three deep: a Transform group, then T, R or S, then an
                            // axis. The resulting target looks like "B/C/Translate:Z".
                            foreach (FBXImporter.Node FZ in FY.Children)
                            {
                                if (FZ.Name == "Channel")
                                {
                                    foreach (FBXImporter.Node GX in FZ.Children)
                                    {
                                        if (GX.Name == "Channel")
                                        {
                                            foreach (FBXImporter.Node GY in GX.Children)
                                            {
                                                if (GY.Name == "Channel")
                                                {
                                                    string TargetProp = Path;
                                                    // Only channels under a Transform group are read;
                                                    // others add nothing.
                                                    if (FZ.GetProperty("") == "Transform")
                                                    {
                                                        if (GX.GetProperty("") == "T")
                                                        {
                                                            TargetProp += "Translate:";
                                                        }
                                                        if (GX.GetProperty("") == "R")
                                                        {
                                                            TargetProp += "Rotate:";
                                                        }
                                                        if (GX.GetProperty("") == "S")
                                                        {
                                                            TargetProp += "Scale:";
                                                        }

                                                        string Axis = GY.GetProperty("");
                                                        // Translate channel axes swap Y and Z to match the
                                                        // vertex and translation swap; rotate and scale keep
                                                        // their source order, as their fields do.
                                                        bool Swap = GX.GetProperty("") == "T";
                                                        if (Swap && Axis == "Z")
                                                        {
                                                            Axis = "Y";
                                                        }
                                                        else if (Swap && Axis == "Y")
                                                        {
                                                            Axis = "Z";
                                                        }
                                                        TargetProp += Axis;
                                                        // Channels with zero or one key are dropped, and no
                                                        // channel is created for them.
                                                        if (GY.GetProperty("KeyCount") == "1")
                                                        {
                                                            continue;
                                                        }
                                                        if (GY.GetProperty("KeyCount") == "0")
                                                        {
                                                            continue;
                                                        }
                                                        Lamination.ChannelBuilder Chan = LB.AddChannel(TargetProp);
                                                        // Default must be present and numeric, or
                                                        // float.Parse throws.
                                                        Chan.Default = float.Parse(GY.GetProperty("Default"));
                                                        string[] KS = GY.GetProperty("Key").Split(',');
                                                        // Keys are read in groups of three entries. The
                                                        // first is the raw time, the second is the value,
                                                        // and the third is skipped.
                                                        for (int i = 0; i < KS.Length; i += 3)
                                                        {
                                                            long Num = long.Parse(KS[i]);
                                                            float Curve = float.Parse(KS[i + 1]);
                                                            float mTime = (float)((double)Num / (double)RefTime);
                                            
                                                            Chan.Keyframes.Add(mTime, Curve);
                                                        }
                                                        Debug.Log("Applying Keyset: " + TargetProp);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }


                        }
                    }
                    // Each take adds its Lamination even when no channel was kept. CreateFromText
                    // skips such takes later.
                    this.Animations.Add(LB.Create());
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Trims S, strips the surrounding quotes if it starts with one, and drops everything up to
    /// "::". Example: ` "Model::Cube"` becomes Cube. S must not be empty after trimming, because
    /// S2[0] is read.
    /// </summary>
    string Cleanup(string S)
    {
        string S2 = S.Trim();
        if (S2[0] == '"')
        {
            S2 = S2.Substring(1, S2.Length - 2);
        }
        int DA = S2.IndexOf("::");
        if (DA != -1)
        {
            S2 = S2.Substring(DA + 2);
        }
        return S2;
    }
}

public class FBXMesh
{
    /// <summary>
    /// These stay null until CreateFromFBX finds the matching Lcl property, and CreateFromText
    /// reads them for every mesh that has a kept parent.
    /// </summary>
    public Vertex Translation;
    public Vertex Scale;
    public Vertex Rotation;

    /// <summary>
    /// A plain three-float holder used for positions, normals and transform values.
    /// </summary>
    public class Vertex
    {
        public float x;
        public float y;
        public float z;

        public Vertex()
        {
        }
        public Vector3 ToVec3()
        {
            return new Vector3(x, y, z);
        }
    }
    public class Face
    {
        /// <summary>
        /// Source vertex indices in polygon order. SimpleLoad reads only the first three.
        /// </summary>
        public int[] VertexIndices;
        /// <summary>
        /// True unless a smoothing layer marks the face with "0".
        /// </summary>
        public bool Smooth = true;
    }

    public string Name;
    /// <summary>
    /// Set from a Connect entry and used for parenting and for building animation paths.
    /// </summary>
    public FBXMesh Parent = null;
    public List<Vertex> Vertices = new List<Vertex>();
    public List<Face> Faces = new List<Face>();
    public List<Vertex> Normals = new List<Vertex>();
    public List<UV> UVs = new List<UV>();
    public List<UV> SecondaryUVs = new List<UV>();
    public MappingMode NormalMapping = MappingMode.ByPolygonVertex;
    public MappingMode UVMapping = MappingMode.ByPolygonVertex;

    public enum MappingMode
    {
        ByVertex,
        ByPolygonVertex
    }
    public class UV
    {
        public float u;
        public float v;
    }
}
/// <summary>
/// Turns text-format FBX into a Node tree. Base is empty until LoadFromStream runs, so GetValue and
/// GetNode need a load first.
/// </summary>
public class FBXImporter
{
    /// <summary>
    /// The root node, named "Document", which a new one replaces on each LoadFromStream call.
    /// </summary>
    Node Base;

    /// <summary>
    /// Cleared at the start of LoadFBX.
    /// </summary>
    List<FBXObject> Objects = new List<FBXObject>();

    public FBXImporter()
    {
    }

    /// <summary>
    /// Returns the value at a slash path under Base, or an empty string when it is not found.
    /// </summary>
    public string GetValue(string S)
    {
        return Base.Get(S, string.Empty);
    }

    public FBXImporter.Node GetNode(string S)
    {
        return Base.GetNode(S);
    }

    /// <summary>
    /// One brace-delimited block of the text file, with its Name:value lines as Properties and
    /// nested blocks as Children.
    /// </summary>
    public class Node
    {
        public string Name = string.Empty;
        /// <summary>
        /// Properties and Children stay null until the parser adds a first entry, so code that
        /// walks them must expect null.
        /// </summary>
        public List<Property> Properties;
        public List<Node> Children;

        public Node()
        {
        }

        /// <summary>
        /// Replaces Properties with a new, empty list.
        /// </summary>
        public void LoadProperties(string s)
        {
            StringBuilder B = new StringBuilder();
            Properties = new List<Property>();
        }

        /// <summary>
        /// Walks a slash path. A segment that matches a child node moves into it; otherwise the
        /// first property with that name on the current node is returned at once. Example:
        /// "Header/Version" goes into Header and returns its Version value. It returns an empty
        /// string when nothing matches.
        /// </summary>
        public string Get(string Target, string Default = "")
        {
            string[] Path = Target.Split('/');
            Node N = this;
            foreach (string P in Path)
            {
                bool Found = false;
                foreach (Node C in N.Children)
                {
                    if (C.Name == P)
                    {
                        Found = true;
                        N = C;
                        break;
                    }
                }
                if (!Found)
                {
                    foreach (Property B in N.Properties)
                    {
                        if (B.Name == P)
                        {
                            return B.Value;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Walks the path like Get, but collects every property whose name matches a segment that
        /// is not a child, and keeps walking. It returns null when there are none.
        /// </summary>
        public string[] GetAllValues(string Target)
        {
            List<string> All = new List<string>();
            string[] Path = Target.Split('/');
            Node N = this;
            foreach (string P in Path)
            {
                bool Found = false;
                foreach (Node C in N.Children)
                {
                    if (C.Name == P)
                    {
                        Found = true;
                        N = C;
                        break;
                    }
                }
                if (!Found)
                {
                    foreach (Property B in N.Properties)
                    {
                        if (B.Name == P)
                        {
                            All.Add(B.Value);
                        }
                    }
                }
            }
            if (All.Count == 0)
            {
                return null;
            }
            return All.ToArray();
        }

        /// <summary>
        /// Same walk as GetAllValues, but returns the Property objects themselves; null when there
        /// are none.
        /// </summary>
        public Property[] GetAllProperties(string Target)
        {
            List<Property> All = new List<Property>();
            string[] Path = Target.Split('/');
            Node N = this;
            foreach (string P in Path)
            {
                bool Found = false;
                foreach (Node C in N.Children)
                {
                    if (C.Name == P)
                    {
                        Found = true;
                        N = C;
                        break;
                    }
                }
                if (!Found)
                {
                    foreach (Property B in N.Properties)
                    {
                        if (B.Name == P)
                        {
                            All.Add(B);
                        }
                    }
                }
            }
            if (All.Count == 0)
            {
                return null;
            }
            return All.ToArray();
        }

        /// <summary>
        /// Returns the first property with exactly this name on this node. Null or empty values
        /// give Default, and a value starting with a quote loses its first and last character.
        /// </summary>
        public string GetProperty(string Target, string Default = "")
        {
            foreach (Property M in Properties)
            {
                if (M.Name == Target)
                {
                    if (M.Value == null)
                    {
                        return Default;
                    }
                    if (M.Value.Length == 0)
                    {
                        return Default;
                    }
                    if (M.Value[0] == '"')
                    {
                        return M.Value.Substring(1, M.Value.Length - 2);
                    }
                    return M.Value;
                }
            }
            return Default;
        }

        /// <summary>
        /// Walks a slash path through child nodes, first match per segment. It returns a node only
        /// when the last segment matches. A segment that finds no child leaves N unchanged, so
        /// later segments are searched from the same node.
        /// </summary>
        public Node GetNode(string Target)
        {
            string[] Path = Target.Split('/');
            Node N = this;
            for (int i = 0; i < Path.Length; i++)
            {
                bool Found = false;
                foreach (Node d in N.Children)
                {
                    if (d.Name == Path[i])
                    {
                        Found = true;
                        N = d;
                        if (i == Path.Length - 1)
                        {
                            return N;
                        }
                        break;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Name-value pair. The header text of a block is stored with an empty name.
        /// </summary>
        public class Property
        {
            public string Name;
            public string Value;
            public Property(string N, string V)
            {
                Name = N;
                Value = V;
            }
        }
    }

    /// <summary>
    /// Compares the first 22 bytes of the file against the fixed signature in KB, and returns true
    /// only if all match. LoadFBX refuses files for which this is true.
    /// </summary>
    bool IsBinary(string FileName)
    {
        Stream S = File.OpenRead(FileName);
        byte[] B = new byte[22];
        S.Read(B, 0, 22);
        S.Close();
        byte[] KB = new byte[] { 0x4B, 0x61, 0x79, 0x64, 0x61, 0x72, 0x61, 0x20, 0x46, 0x42, 0x58, 0x20, 0x42, 0x69, 0x6E, 0x61, 0x72, 0x79, 0x20, 0x20, 0x00, 0x1A, 0x00 }; ;
        for (int i = 0; i < 22; i++)
        {
            if (KB[i] != B[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Encoding.ASCII turns any non-ASCII character into '?' before parsing.
    /// </summary>
    public bool LoadFBXFromString(string Content)
    {
        byte[] floats = Encoding.ASCII.GetBytes(Content);
        Stream S = new MemoryStream(floats, 0, floats.Length);

        bool Result = LoadFromStream(S);
        S.Close();
        return Result;
    }

    /// <summary>
    /// Line-based parser. A line "Name: value" adds a property, and "Name: value {" opens a child
    /// node whose header value is stored as an unnamed property. A line "}" closes the current
    /// node. A node opens only when the "{" is on the same line as its name. It always returns
    /// true.
    /// </summary>
    public bool LoadFromStream(Stream S)
    {
        // Stack holds the chain of open nodes, and its last entry is always NowNode.
        List<Node> Stack = new List<Node>();
        Base = new Node();
        Base.Children = new List<Node>();
        Base.Name = "Document";
        Node NowNode;
        NowNode = Base;
        Stack.Add(NowNode);

        // Prop is the most recent property, and it lives across node boundaries. Lines with no
        // colon are appended to it, which joins arrays that wrap over several lines.
        Node.Property Prop = null;

        TextReader TX = new StreamReader(S);
        string Line = TX.ReadLine();
        while (Line != null)
        {
            Line = Line.Trim();
            if (Line == string.Empty)
            {
                Line = TX.ReadLine();
                continue;
            }
            // Lines starting with ';' are comments and are skipped.
            if (Line[0] == ';')
            {
                Line = TX.ReadLine();
                continue;
            }
            // Closing a block pops the stack and makes the enclosing node current again.
            if (Line.Trim() == "}")
            {
                Stack.RemoveAt(Stack.Count - 1);
                NowNode = Stack[Stack.Count - 1];
                Line = TX.ReadLine();
                continue;
            }

            // The name ends at the first colon, and everything after it, trimmed, is the value.
            int i = Line.IndexOf(":");
            if (i == -1)
            {
                if (Prop != null)
                {
                    // The text is appended without a separator. Wrapped arrays still split
                    // correctly because each wrapped line ends with a comma.
                    Prop.Value += Line;
                }
                Line = TX.ReadLine();
                continue;
            }

            string N = Line.Substring(0, i);
            string Val = Line.Substring(i + 1).Trim();
            bool Child = false;

            // Text before "{" becomes the header. Example: Model: "Model::Cube", "Mesh" { gives a
            // node named Model with that header.
            i = Val.IndexOf("{");
            if (i != -1)
            {
                Child = true;
                Val = Val.Substring(0, i).Trim();
            }
            else
            {
                if (NowNode.Properties == null)
                {
                    NowNode.Properties = new List<Node.Property>();
                }
                Prop = new Node.Property(N, Val);
                NowNode.Properties.Add(Prop);
            }

            if (Child)
            {
                Node New = new Node();
                if (Val != string.Empty)
                {
                    New.Properties = new List<Node.Property>();
                    New.Properties.Add(new Node.Property(string.Empty, Val));
                }
                New.Name = N;
                if (NowNode.Children == null)
                {
                    NowNode.Children = new List<Node>();
                }
                NowNode.Children.Add(New);
                NowNode = New;
                Stack.Add(NowNode);
            }
            Line = TX.ReadLine();
        }
        return true;
    }

    /// <summary>
    /// Loads from a file path; it returns false without parsing when the file matches the binary
    /// signature.
    /// </summary>
    public bool LoadFBX(string Filename)
    {
        Objects.Clear();

        if (IsBinary(Filename))
        {
            return false;
        }
        Stream S = File.Open(Filename, FileMode.Open);
        bool Result = LoadFromStream(S);
        S.Close();

        return Result;
    }
}
