using System.Collections.Generic;
using UnityEngine;

namespace Slicing
{
	/// <summary>
	/// The section of a mesh cut by a plane, in the mesh's own space: the points where the plane
	/// crosses the mesh's edges, each point's outward normal in the plane, and the pairs of points
	/// (indices into Vectors) joined along the section.
	/// </summary>
	public class Outline
	{
		public Vector3[] Vectors;
		public Vector3[] Normals;
		public List<Vector2> Edges;
		// How far the cut plane lies from the mesh's origin along the cut axis.
		public float OffsetLength;
	}
}
