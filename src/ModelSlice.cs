using System.Collections.Generic;
using UnityEngine;

namespace Slicing
{
	/// <summary>
	/// Cuts a mesh by the plane across Axis at Percentage of the mesh's extent along it (0 at its
	/// low end, 1 at its high end). GetOutline gives the section; GetPart a new object with the
	/// part beyond the cut, or the part before it. With Smoothing the section's edges share their
	/// points, with averaged normals; without it each edge has two points of its own, so the sides
	/// built from it stay flat.
	/// </summary>
	public class ModelSlice
	{
		public Mesh mesh;
		public float Percentage = 0.5f;
		public Vector3 Axis = Vector3.right;
		public bool Smoothing = false;

		Plane Cut()
		{
			Vector3 N = Axis.normalized;
			float Lo = float.MaxValue, Hi = float.MinValue;
			foreach (Vector3 V in mesh.vertices)
			{
				float D = Vector3.Dot(N, V);
				Lo = Mathf.Min(Lo, D);
				Hi = Mathf.Max(Hi, D);
			}
			return new Plane(N, -(Lo + (Hi - Lo) * Percentage));
		}

		// Where the edge A-B crosses the plane, as the weight of B; -1 when both ends lie on one
		// side (a point on the plane counts as above it).
		static float Crossing(Plane P, Vector3 A, Vector3 B)
		{
			float Da = P.GetDistanceToPoint(A), Db = P.GetDistanceToPoint(B);
			if ((Da < 0) == (Db < 0))
				return -1;
			return Da / (Da - Db);
		}

		public Outline GetOutline()
		{
			Plane P = Cut();
			Vector3[] V = mesh.vertices;
			List<Vector3> Points = new List<Vector3>();
			List<Vector3> Normals = new List<Vector3>();
			List<Vector2> Edges = new List<Vector2>();
			for (int s = 0; s < mesh.subMeshCount; s++)
			{
				int[] T = mesh.GetTriangles(s);
				for (int t = 0; t + 2 < T.Length; t += 3)
				{
					List<Vector3> Hits = new List<Vector3>();
					for (int e = 0; e < 3; e++)
					{
						Vector3 A = V[T[t + e]], B = V[T[t + (e + 1) % 3]];
						float W = Crossing(P, A, B);
						if (W >= 0)
							Hits.Add(Vector3.Lerp(A, B, W));
					}
					if (Hits.Count != 2 || Hits[0] == Hits[1])
						continue;
					// The triangle's own normal, laid into the plane, points out of the section.
					Vector3 A0 = V[T[t]];
					Vector3 N = Vector3.ProjectOnPlane(Vector3.Cross(V[T[t + 1]] - A0, V[T[t + 2]] - A0), P.normal).normalized;
					Edges.Add(new Vector2(PointFor(Hits[0], N, Points, Normals), PointFor(Hits[1], N, Points, Normals)));
				}
			}
			for (int i = 0; i < Normals.Count; i++)
				Normals[i] = Normals[i].normalized;
			Outline O = new Outline();
			O.Vectors = Points.ToArray();
			O.Normals = Normals.ToArray();
			O.Edges = Edges;
			O.OffsetLength = -P.distance;
			return O;
		}

		int PointFor(Vector3 H, Vector3 N, List<Vector3> Points, List<Vector3> Normals)
		{
			if (Smoothing)
			{
				for (int i = 0; i < Points.Count; i++)
				{
					if (Points[i] == H)
					{
						Normals[i] += N;
						return i;
					}
				}
			}
			Points.Add(H);
			Normals.Add(N);
			return Points.Count - 1;
		}

		/// <summary>
		/// A new object with a MeshFilter and MeshRenderer holding the part of the mesh beyond the
		/// cut along Axis, or the part before it when other is set. Its vertices stay where they
		/// are in the mesh; the cut face is left open.
		/// </summary>
		public GameObject GetPart(bool other = false)
		{
			Plane P = Cut();
			if (other)
				P = new Plane(-P.normal, -P.distance);
			Vector3[] V = mesh.vertices;
			Vector3[] Nm = mesh.normals;
			Vector2[] UV = mesh.uv;
			bool HasN = Nm.Length == V.Length, HasUV = UV.Length == V.Length;
			List<Vector3> Verts = new List<Vector3>();
			List<Vector3> Norms = new List<Vector3>();
			List<Vector2> UVs = new List<Vector2>();
			Dictionary<long, int> Made = new Dictionary<long, int>();
			Mesh M = new Mesh();
			M.name = mesh.name + (other ? " Back" : " Front");
			M.subMeshCount = mesh.subMeshCount;
			List<int[]> Subs = new List<int[]>();
			for (int s = 0; s < mesh.subMeshCount; s++)
			{
				int[] T = mesh.GetTriangles(s);
				List<int> Tris = new List<int>();
				for (int t = 0; t + 2 < T.Length; t += 3)
				{
					// The triangle clipped to the kept side is a polygon of up to four corners.
					List<int> Poly = new List<int>();
					for (int e = 0; e < 3; e++)
					{
						int A = T[t + e], B = T[t + (e + 1) % 3];
						if (P.GetDistanceToPoint(V[A]) >= 0)
							Poly.Add(Vertex(A, A, 0, Made, V, Nm, UV, HasN, HasUV, Verts, Norms, UVs));
						float W = Crossing(P, V[A], V[B]);
						if (W >= 0)
							Poly.Add(Vertex(A, B, W, Made, V, Nm, UV, HasN, HasUV, Verts, Norms, UVs));
					}
					for (int c = 1; c + 1 < Poly.Count; c++)
					{
						Tris.Add(Poly[0]);
						Tris.Add(Poly[c]);
						Tris.Add(Poly[c + 1]);
					}
				}
				Subs.Add(Tris.ToArray());
			}
			M.vertices = Verts.ToArray();
			if (HasN)
				M.normals = Norms.ToArray();
			if (HasUV)
				M.uv = UVs.ToArray();
			for (int s = 0; s < Subs.Count; s++)
				M.SetTriangles(Subs[s], s);
			if (!HasN)
				M.RecalculateNormals();
			M.RecalculateBounds();
			GameObject G = new GameObject(M.name);
			G.AddComponent<MeshFilter>().sharedMesh = M;
			G.AddComponent<MeshRenderer>();
			return G;
		}

		// The index of the new vertex at weight W along A-B, made once for each original vertex
		// and for each cut edge.
		static int Vertex(int A, int B, float W, Dictionary<long, int> Made, Vector3[] V, Vector3[] Nm, Vector2[] UV, bool HasN, bool HasUV, List<Vector3> Verts, List<Vector3> Norms, List<Vector2> UVs)
		{
			if (A > B)
			{
				int X = A;
				A = B;
				B = X;
				W = 1 - W;
			}
			long Key = ((long)A << 32) | (uint)B;
			int I;
			if (Made.TryGetValue(Key, out I))
				return I;
			Verts.Add(Vector3.Lerp(V[A], V[B], W));
			if (HasN)
				Norms.Add(Vector3.Lerp(Nm[A], Nm[B], W).normalized);
			if (HasUV)
				UVs.Add(Vector2.Lerp(UV[A], UV[B], W));
			Made[Key] = Verts.Count - 1;
			return Verts.Count - 1;
		}
	}
}
