using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a tube of Faces sides and Radius along a chain of points (world positions, each point
/// leading on to its children) into this object's MeshFilter, in this object's local space. The
/// texture runs along the tube from TexOffset; OriginPoint and TerminationPoint, when given, are
/// shown at the two ends with PointMaterial. Generate runs on demand, or on the next Update while
/// UpdateNeeded is set.
/// </summary>
public class ShowLinkageSmooth : MonoBehaviour
{
	public class LinkagePoint
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public LinkagePoint Parent;
		public LinkagePoint[] Children;
	}

	public LinkagePoint BaseElement;
	public bool UpdateNeeded = true;
	public int Faces = 6;
	public float Radius = 0.05f;
	public bool Capped;
	public Mesh TerminationPoint;
	public Mesh OriginPoint;
	public Material PointMaterial;
	public bool Label;
	public float TexOffset;

	List<Vector3> Verts = new List<Vector3>();
	List<Vector2> UVs = new List<Vector2>();
	List<int> Tris = new List<int>();
	List<GameObject> Ends = new List<GameObject>();

	void Update()
	{
		if (UpdateNeeded)
			Generate();
	}

	public void Generate()
	{
		MeshFilter MF = GetComponent<MeshFilter>();
		if (MF == null || BaseElement == null)
			return;
		UpdateNeeded = false;
		Verts.Clear();
		UVs.Clear();
		Tris.Clear();
		foreach (GameObject E in Ends)
			Destroy(E);
		Ends.Clear();
		Chain(BaseElement, null);
		Mesh M = new Mesh();
		M.vertices = Verts.ToArray();
		M.uv = UVs.ToArray();
		M.triangles = Tris.ToArray();
		M.RecalculateNormals();
		M.RecalculateBounds();
		MF.sharedMesh = M;
	}

	/// <summary>
	/// One tube from From (the branch point, or null at the start) along first children to the
	/// end; every further child starts a tube of its own.
	/// </summary>
	void Chain(LinkagePoint P, LinkagePoint From)
	{
		List<Vector3> Line = new List<Vector3>();
		if (From != null)
			Line.Add(transform.InverseTransformPoint(From.position));
		for (LinkagePoint L = P; L != null; )
		{
			Line.Add(transform.InverseTransformPoint(L.position));
			LinkagePoint Next = null;
			if (L.Children != null && L.Children.Length > 0)
			{
				Next = L.Children[0];
				for (int i = 1; i < L.Children.Length; i++)
					Chain(L.Children[i], L);
			}
			L = Next;
		}
		if (From == null)
			End(OriginPoint, Line[0]);
		End(TerminationPoint, Line[Line.Count - 1]);
		Tube(Line);
	}

	void Tube(List<Vector3> Line)
	{
		if (Line.Count < 2)
			return;
		int Start = Verts.Count;
		float Along = TexOffset;
		for (int i = 0; i < Line.Count; i++)
		{
			Vector3 Dir = Line[Mathf.Min(i + 1, Line.Count - 1)] - Line[Mathf.Max(i - 1, 0)];
			if (Dir == Vector3.zero)
				Dir = Vector3.forward;
			Quaternion Q = Quaternion.LookRotation(Dir, Mathf.Abs(Vector3.Dot(Dir.normalized, Vector3.up)) > 0.99f ? Vector3.right : Vector3.up);
			if (i > 0)
				Along += (Line[i] - Line[i - 1]).magnitude;
			for (int k = 0; k <= Faces; k++)
			{
				float A = k * Mathf.PI * 2 / Faces;
				Verts.Add(Line[i] + Q * new Vector3(Mathf.Cos(A), Mathf.Sin(A), 0) * Radius);
				UVs.Add(new Vector2((float)k / Faces, Along));
			}
			if (i == 0)
				continue;
			int Prev = Start + (i - 1) * (Faces + 1), Cur = Prev + Faces + 1;
			for (int k = 0; k < Faces; k++)
			{
				Tris.AddRange(new int[] { Prev + k, Cur + k, Cur + k + 1, Prev + k, Cur + k + 1, Prev + k + 1 });
			}
		}
		if (Capped)
		{
			Cap(Line[0], Start, true);
			Cap(Line[Line.Count - 1], Verts.Count - (Faces + 1), false);
		}
	}

	void Cap(Vector3 Centre, int Ring, bool Flip)
	{
		int C = Verts.Count;
		Verts.Add(Centre);
		UVs.Add(new Vector2(0.5f, 0.5f));
		for (int k = 0; k < Faces; k++)
			Tris.AddRange(Flip ? new int[] { C, Ring + k + 1, Ring + k } : new int[] { C, Ring + k, Ring + k + 1 });
	}

	void End(Mesh Shape, Vector3 At)
	{
		if (Shape == null)
			return;
		GameObject E = new GameObject(Shape == OriginPoint ? "Origin" : "Termination");
		E.layer = gameObject.layer;
		E.transform.SetParent(transform, false);
		E.transform.localPosition = At;
		E.AddComponent<MeshFilter>().sharedMesh = Shape;
		E.AddComponent<MeshRenderer>().material = PointMaterial;
		Ends.Add(E);
	}
}
