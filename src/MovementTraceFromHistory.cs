using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The trail of MovementTracking3D, fed from recorded history: a square tube through the recorded
/// positions on a Catmull-Rom spline, transparent at the oldest point and rising from 0.2 to full
/// alpha toward the newest, with a beacon on the newest point that Tracing3D moves along the trail.
/// </summary>
public class MovementTraceFromHistory : MonoBehaviour
{
	public GameObject BeaconPrefab;
	public Material TrailMaterial;
	/// <summary>
	/// Added to every drawn position and to the beacon.
	/// </summary>
	public Vector3 TrackStart = Vector3.zero;
	/// <summary>
	/// Half the tracked object's size: the beacon is scaled to it. Zero or less (an object without
	/// renderers) leaves the beacon and the tube at their own size.
	/// </summary>
	public Vector3 Offset = Vector3.zero;
	/// <summary>
	/// Thickness of the tube, as a multiple of 0.2 units.
	/// </summary>
	public float Scaling = 1;
	public int Divisions = 5;
	[HideInInspector]
	public GameObject Beacon;
	[HideInInspector]
	public List<TracePoint> Points = new List<TracePoint>();

	public class TracePoint
	{
		public Vector3 Position;
		/// <summary>
		/// Seconds after the first record.
		/// </summary>
		public float TimeOffset;
	}

	class Record
	{
		public DateTime Stamp;
		public Vector3 Position;
	}

	List<Record> Records = new List<Record>();
	GameObject Base;
	MeshFilter Filt;
	MeshRenderer Rend;
	bool RedrawNext = false;
	List<Vector3> VL = new List<Vector3>();
	List<Vector2> UV = new List<Vector2>();
	List<Color> Cols = new List<Color>();
	List<int> Tri = new List<int>();
	Vector3 LastDirection = Vector3.forward;
	static readonly Vector3[] Corners = { new Vector3(-0.1f, -0.1f, 0), new Vector3(0.1f, -0.1f, 0), new Vector3(0.1f, 0.1f, 0), new Vector3(-0.1f, 0.1f, 0) };

	public void ClearPoints()
	{
		Records.Clear();
	}

	public void AddPoint(DateTime Stamp, Vector3 Position)
	{
		Record R = new Record();
		R.Stamp = Stamp;
		R.Position = Position;
		Records.Add(R);
	}

	/// <summary>
	/// Rebuilds Points from the records; the mesh follows on the next Update.
	/// </summary>
	public void Regenerate()
	{
		Points.Clear();
		foreach (Record R in Records)
		{
			TracePoint P = new TracePoint();
			P.Position = R.Position;
			P.TimeOffset = (float)(R.Stamp - Records[0].Stamp).TotalSeconds;
			Points.Add(P);
		}
		RedrawNext = true;
	}

	void Start()
	{
		// Every trail hangs under one root at the world origin, so its vertices are world positions
		// that this object's transform does not move.
		GameObject Root = GameObject.Find("TrailBaseObject");
		if (Root == null)
			Root = new GameObject("TrailBaseObject");

		Base = new GameObject(gameObject.name + "Trail Renderer");
		Base.transform.parent = Root.transform;
		Filt = Base.AddComponent<MeshFilter>();
		Filt.mesh = new Mesh();
		Rend = Base.AddComponent<MeshRenderer>();
		if (TrailMaterial != null)
			Rend.material = TrailMaterial;
	}

	void Update()
	{
		if (RedrawNext && Filt != null)
			Redraw();
	}

	void OnDestroy()
	{
		if (Base != null)
			Destroy(Base);
	}

	void Redraw()
	{
		RedrawNext = false;
		// A segment needs two points; with fewer the mesh is left as it was.
		if (Points.Count < 2)
			return;

		VL.Clear();
		UV.Clear();
		Cols.Clear();
		Tri.Clear();

		int Last = Points.Count - 1;
		float Span = Points[Last].TimeOffset - Points[0].TimeOffset;
		Vector3 Previous = Points[0].Position;
		AddRing(Previous, Spline(0, 1.0f / Divisions) - Previous, 0);

		for (int s = 1; s <= Last; s++)
		{
			for (int a = 1; a <= Divisions; a++)
			{
				float t = (float)a / Divisions;
				Vector3 Pos = Spline(s, t);
				// Alpha follows time, 0.2 at the start of the record and 1 at its end.
				float Elapsed = Mathf.Lerp(Points[s - 1].TimeOffset, Points[s].TimeOffset, t) - Points[0].TimeOffset;
				AddRing(Pos, Pos - Previous, Span > 0 ? 0.2f + 0.8f * Elapsed / Span : 1);
				Previous = Pos;
			}
		}

		if (Beacon == null && BeaconPrefab != null)
		{
			Beacon = (GameObject)Instantiate(BeaconPrefab);
			Beacon.transform.parent = Base.transform;
		}
		if (Beacon != null)
		{
			Beacon.transform.position = Points[Last].Position + TrackStart;
			if (Offset.x > 0)
				Beacon.transform.localScale = Offset * 2;
		}

		Mesh M = Filt.mesh;
		M.Clear();
		M.vertices = VL.ToArray();
		M.uv = UV.ToArray();
		M.SetTriangles(Tri.ToArray(), 0);
		M.colors = Cols.ToArray();
		M.RecalculateBounds();
		M.RecalculateNormals();
		Rend.enabled = true;
	}

	/// <summary>
	/// A square ring across the travel direction, joined to the previous ring by four quads.
	/// </summary>
	void AddRing(Vector3 Centre, Vector3 Direction, float Alpha)
	{
		// Repeated positions give no direction, so the last one is kept.
		if (Direction.sqrMagnitude < 1e-10f)
			Direction = LastDirection;
		LastDirection = Direction;
		Vector3 Up = Mathf.Abs(Vector3.Dot(Direction.normalized, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
		Matrix4x4 M4 = Matrix4x4.TRS(Centre + TrackStart, Quaternion.LookRotation(Direction, Up), Offset.x > 0 ? new Vector3(Scaling, Scaling, 1) : Vector3.one);

		int Current = VL.Count;
		for (int c = 0; c < 4; c++)
		{
			VL.Add(M4.MultiplyPoint(Corners[c]));
			UV.Add(new Vector2(c * 0.25f, 0));
			Cols.Add(new Color(1f, 1f, 1f, Alpha));
			if (Current > 0)
			{
				int Prev = Current - 4;
				int Next = (c + 1) % 4;
				Tri.Add(Prev + c);
				Tri.Add(Prev + Next);
				Tri.Add(Current + c);
				Tri.Add(Prev + Next);
				Tri.Add(Current + Next);
				Tri.Add(Current + c);
			}
		}
	}

	/// <summary>
	/// Position t (0..1) along the segment from point s-1 to point s; past either end of the record
	/// the neighbouring step is mirrored to make the outer control point.
	/// </summary>
	Vector3 Spline(int s, float t)
	{
		if (s < 1)
			s = 1;
		int Last = Points.Count - 1;
		Vector3 p1 = Points[s - 1].Position;
		Vector3 p2 = Points[s].Position;
		Vector3 p0 = s > 1 ? Points[s - 2].Position : p1 + (p1 - p2);
		Vector3 p3 = s < Last ? Points[s + 1].Position : p2 + (p2 - p1);
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * ((2 * p1) + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (3 * p1 - p0 - 3 * p2 + p3) * t3);
	}
}
