using System.Collections.Generic;
using System.Linq;
using VESystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// When the user rotates our asset we generate a duplicate with:
/// 1) Old object location and scale
/// 2) new rotation followed by current one.
/// 
/// This lets the user visualise how 'wrong' the rotation is.
/// 
/// This script builds the duplicate and hodl its rotation separately
/// from the one used in the final export.
/// </summary>
public class DifferentialAngleDisplay : MonoBehaviour
{
    public Quaternion Final;
    Bounds Bnd;

    void Start()
    {
    }

    void Update()
    {
    }

    public void Prepare(GameObject G)
    {
        // Without a Renderer the bounds stay at their default zero size, so the box collapses to a
        // point.
        if (G.GetComponent<Renderer>() != null)
            Bnd = G.GetComponent<Renderer>().bounds;

        // Adds its own MeshFilter and MeshRenderer, so this should be called once per object.
        MeshFilter F = this.gameObject.AddComponent<MeshFilter>();
        this.gameObject.AddComponent<MeshRenderer>();

        List<Vector3> B_Verts = new List<Vector3>();
        List<int> B_Tris = new List<int>();
        // Corners are taken from world-space bounds but set as local mesh vertices, so the box
        // only lines up when this object sits at the origin unrotated.
        B_Verts.Add(new Vector3(Bnd.min.x, Bnd.min.y, Bnd.min.z));
        B_Verts.Add(new Vector3(Bnd.max.x, Bnd.min.y, Bnd.min.z));
        B_Verts.Add(new Vector3(Bnd.min.x, Bnd.max.y, Bnd.min.z));
        B_Verts.Add(new Vector3(Bnd.max.x, Bnd.max.y, Bnd.min.z));

        B_Verts.Add(new Vector3(Bnd.min.x, Bnd.min.y, Bnd.max.z));
        B_Verts.Add(new Vector3(Bnd.max.x, Bnd.min.y, Bnd.max.z));
        B_Verts.Add(new Vector3(Bnd.min.x, Bnd.max.y, Bnd.max.z));
        B_Verts.Add(new Vector3(Bnd.max.x, Bnd.max.y, Bnd.max.z));

        // Indices 0 to 3 are the near face at min z and 4 to 7 the far face at max z.
        B_Tris.Add(0);
        B_Tris.Add(1);
        B_Tris.Add(2);
        B_Tris.Add(1);
        B_Tris.Add(3);
        B_Tris.Add(2);

        B_Tris.Add(4);
        B_Tris.Add(5);
        B_Tris.Add(6);
        B_Tris.Add(5);
        B_Tris.Add(7);
        B_Tris.Add(6);

        // The four sides join the two faces: bottom, top, min x and max x.
        B_Tris.Add(0);
        B_Tris.Add(4);
        B_Tris.Add(1);
        B_Tris.Add(1);
        B_Tris.Add(4);
        B_Tris.Add(5);

        B_Tris.Add(2);
        B_Tris.Add(3);
        B_Tris.Add(6);
        B_Tris.Add(3);
        B_Tris.Add(7);
        B_Tris.Add(6);

        B_Tris.Add(0);
        B_Tris.Add(2);
        B_Tris.Add(4);
        B_Tris.Add(2);
        B_Tris.Add(6);
        B_Tris.Add(4);

        B_Tris.Add(1);
        B_Tris.Add(5);
        B_Tris.Add(3);
        B_Tris.Add(3);
        B_Tris.Add(5);
        B_Tris.Add(7);

        UnityEngine.Mesh NewMesh = new UnityEngine.Mesh();
        NewMesh.vertices = B_Verts.ToArray();
        NewMesh.triangles = B_Tris.ToArray();

        F.sharedMesh = NewMesh;
    }

    /// <summary>
    /// Overload taking a rotation; Unity calls only the parameterless Update each frame, so this
    /// one runs only when called directly.
    /// </summary>
    public void Update(Quaternion Alternative)
    {
        // Only the rotation is changed; position and scale stay as they were when the box was
        // built.
        this.transform.localRotation = Alternative;
    }
}
