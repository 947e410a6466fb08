/*
 * Builds a tube-shaped trail mesh through recorded positions and places a beacon at the last one.
 * Start creates a renderer object under a shared TrailBaseObject, then Sync turns DataPoints into
 * Points with time offsets and flags a redraw. Update calls Redraw when flagged. Redraw
 * interpolates each segment with a Catmull-Rom spline, emits a square ring of four vertices per
 * step, and joins consecutive rings with eight triangles. Vertex alpha rises from 0.2 to 1 along
 * time, and every position is shifted by TrackPoint's position.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovementTracking3D : MonoBehaviour 
{
	public GameObject BeaconPrefab;
	public Material TrailMaterial;
	public Transform TrackPoint;
	[HideInInspector]
	public List<MovementPoint> Points;
	private MeshFilter Filt;
	private MeshRenderer Rend;
	private GameObject Base;
	private float TotalLength;
	/// <summary>
	/// Number of rings emitted between each pair of consecutive points, which also sets the length
	/// of TArray.
	/// </summary>
	public float Divisions = 5;
	[HideInInspector]
	public GameObject Beacon;
	
	/// <summary>
	/// Timestamped samples. At least one must be present before Start, since ApplyPoints reads the
	/// first as time zero.
	/// </summary>
	public List<SRecord> DataPoints = new List<SRecord>();
	
	/// <summary>
	/// A position plus Offset, the seconds since the first sample.
	/// </summary>
	public class MovementPoint
	{
		public Vector3 Position;
		public float Offset;
		
		public MovementPoint()
		{
			
		}
		
		public MovementPoint( Vector3 V )
		{
			Position = V;
		}
	}
	
	public class SRecord
	{
		public System.DateTime DT;
		public Vector3 Position = Vector3.zero;
		public Quaternion Rotation = Quaternion.identity;
		
		public SRecord( Vector3 P , Quaternion R , System.DateTime D )
		{
			Position = P;
			Rotation = R;
			DT = D;
		}
	}
	
	// Use this for initialization
	void Start() 
	{
		// Every trail object shares one TrailBaseObject parent, created at the origin if none is
		// found.
		GameObject GO = GameObject.Find("TrailBaseObject");
		if( GO == null )
		{
			GO = new GameObject();
			GO.name = "TrailBaseObject";
			GO.transform.position = Vector3.zero;
			GO.transform.rotation = Quaternion.identity;
		}
		
		// Base starts at the origin with no rotation, while Redraw computes vertices from world
		// positions.
		Base = new GameObject();
		Base.name = gameObject.name + "Trail Renderer";
		Base.transform.position = Vector3.zero;
		Base.transform.rotation = Quaternion.identity;
		Base.transform.parent = GO.transform;
		
		Filt = Base.GetComponent<MeshFilter>();
		Rend = Base.GetComponent<MeshRenderer>();
		
		if( Filt == null )
		{
			Filt = Base.AddComponent<MeshFilter>();
		}
		
		if( Filt.mesh == null )
		{
			Filt.mesh = new Mesh();
		}
		
		if( Rend == null )
		{
			Rend = Base.AddComponent<MeshRenderer>();
			// TrailMaterial is assigned only when the renderer is newly added.
			Rend.material = TrailMaterial;
		}
		
		Sync();
	}
	
	private void Sync()
	{
		ApplyPoints();	
		ChangedPoints();
	}
	
	private void ApplyPoints()
	{
		Points = new List<MovementPoint>();
		Points.Clear();
		
		// The first sample's time is zero for every Offset, so a sample 2.5 s later gets Offset
		// 2.5.
		long Start = DataPoints[0].DT.Ticks;
		
		foreach( SRecord SR in DataPoints )
		{
			MovementPoint MV = new MovementPoint( SR.Position );
			// Ticks are 100 ns, so dividing by 10,000,000 gives seconds, keeping the fraction.
			MV.Offset = ( SR.DT.Ticks - Start ) / 10000000.0f;
			Points.Add( MV );
		}
	}
	
	/// <summary>
	/// Starts true and is set by ChangedPoints. Redraw clears it, so the mesh is rebuilt once per
	/// change.
	/// </summary>
	bool RedrawNext = true;
	
	public void ChangedPoints()
	{
		RedrawNext = true;
	}
	
	/// <summary>
	/// With fewer than two points it only clears the flag, leaving any earlier mesh as it was.
	/// </summary>
	public void Redraw()
	{
		RedrawNext = false;
		if( Points.Count <= 1 )
			return;
		
		List<Vector3> VL = new List<Vector3>();
		List<Vector2> UV = new List<Vector2>();
		List<int> Tri = new List<int>();
		List<Color> Cols = new List<Color>();
		
		int Count = 0;
		
		Vector3 Scale = new Vector3( 1, 1, 1 );
		
		Vector3 PreviousRight = Vector3.zero;
		
		float Increment = (1.0f / Divisions);
		
		// The total time span, used to normalise alpha.
		float TT = Points[ Points.Count - 1 ].Offset - Points[0].Offset;
		
		// The opening ring faces from point 1 back toward point 0, using this object's up.
		Vector3 Direction = Points[0].Position - Points[1].Position;
		
		Matrix4x4 M4 = Matrix4x4.TRS( Points[0].Position + TrackPoint.position , Quaternion.LookRotation( Direction , transform.up ) , Scale );
		VL.Add( M4.MultiplyPoint( new Vector3( -0.1f , -0.1f , 0 ) ) );
		VL.Add( M4.MultiplyPoint( new Vector3( 0.1f , -0.1f , 0 ) ) );
		VL.Add( M4.MultiplyPoint( new Vector3( 0.1f , 0.1f , 0 ) ) );
		VL.Add( M4.MultiplyPoint( new Vector3( -0.1f , 0.1f , 0 ) ) );
		
		UV.Add( new Vector2( 0 , 0 ) );
		UV.Add( new Vector2( 0.25f , 0 ) );
		UV.Add( new Vector2( 0.5f , 0 ) );
		UV.Add( new Vector2( 0.75f , 0 ) );
		
		// The opening ring is fully transparent.
		Cols.Add( new Color( 1f , 1f , 1f , 0f ) );
		Cols.Add( new Color( 1f , 1f , 1f , 0f ) );
		Cols.Add( new Color( 1f , 1f , 1f , 0f ) );
		Cols.Add( new Color( 1f , 1f , 1f , 0f ) );
		
		float PercChange = 0;
		
		Vector3 OldPosition = Points[0].Position;
		
		float[] TArray = new float[((int)Divisions)];
		
		// Spline parameters per ring. With Divisions 5 this loop gives 0.106, 0.225 and 0.368; the
		// next loop overwrites index 2 and sets 2 to 4 as 0.632, 0.775 and 0.894.
		for( int i = 0; i < Divisions / 2; i++ )
		{
			TArray[i] = 1 - Mathf.Sqrt( ( Divisions - ( i + 1 ) ) / Divisions );
		}
		
		for( int i = (int)Divisions / 2; i < Divisions; i++ )
		{
			TArray[i] = Mathf.Sqrt( i / Divisions );
		}
		
		string Tstring = string.Empty;
		foreach( float t in TArray )
		{
			if( Tstring != string.Empty )
				Tstring += ", ";
			
			Tstring += t.ToString();
		}
		
		float PreviousOffset = 0;
		for( int LowerPoint = 1; LowerPoint < Points.Count; LowerPoint++ )
		{
			float OldOffset = PreviousOffset;
			
			Vector3 UpperPoint;
			
			// For the last segment, a point past the end is extrapolated by repeating the final
			// step; points at x=3 and x=5 give x=7.
			if( LowerPoint < Points.Count - 1 )
			{	
				UpperPoint = Points[ LowerPoint + 1 ].Position;
			}
			else
			{
				UpperPoint = Points[ Points.Count - 1 ].Position + ( Points[ Points.Count - 1 ].Position - Points[ Points.Count - 2 ].Position );
			}
			
			Vector3 LowerPoint2;
			
			// Likewise, the first segment extrapolates a point before Points[0].
			if( LowerPoint > 1 )
			{
				LowerPoint2 = Points[ LowerPoint - 2 ].Position;
			}
			else
			{
				LowerPoint2 = Points[ 0 ].Position + ( Points[ 0 ].Position - Points[ 1 ].Position );
			}
			
			
			for( int a = 0; a < Divisions; a++ )
			{
				PercChange = TArray[ a ];
				
				Vector3 Point1Loc = Points[ LowerPoint - 1 ].Position;
				Vector3 Point2Loc = Points[ LowerPoint ].Position;
				
				// A parameter of exactly 0 or 1 places the ring at the segment's end point and
				// faces it along the straight segment.
				if( PercChange > 0 && PercChange < 1 )
				{
					Point1Loc = SplineSolver( LowerPoint2 , Points[ LowerPoint - 1 ].Position , Points[ LowerPoint ].Position , UpperPoint , PercChange );
					// Point2Loc, one Increment further along, gives the ring's position and,
					// together with Point1Loc, its facing direction.
					Point2Loc = SplineSolver( LowerPoint2 , Points[ LowerPoint - 1 ].Position , Points[ LowerPoint ].Position , UpperPoint , PercChange + Increment );
				}
				
				Direction = Point2Loc - Point1Loc;
				Direction.Normalize();
				
				// Alpha follows time: the offset interpolated at this parameter is divided by TT,
				// then mapped from the range 0 to 1 onto 0.2 to 1. Offsets 0 and 4 on a 10 s track
				// at 0.5 give 2/10 = 0.2, then 0.36.
				float SegmentPerc = Mathf.Lerp( Points[ LowerPoint - 1 ].Offset , Points[ LowerPoint ].Offset , PercChange ) - Points[0].Offset;
				
				SegmentPerc = SegmentPerc / TT;
				
				SegmentPerc = ( SegmentPerc * 0.8f ) + 0.2f;
				
				M4 = Matrix4x4.TRS( Point2Loc + TrackPoint.position , Quaternion.LookRotation( Direction ) , Scale );
				
				// Index of this ring's first vertex; Count holds the previous ring's index, which
				// is 0 for the opening ring.
				int Current = VL.Count;
				VL.Add( M4.MultiplyPoint( new Vector3( -0.1f , -0.1f , 0 ) ) );
				VL.Add( M4.MultiplyPoint( new Vector3( 0.1f , -0.1f , 0 ) ) );
				VL.Add( M4.MultiplyPoint( new Vector3( 0.1f , 0.1f , 0 ) ) );
				VL.Add( M4.MultiplyPoint( new Vector3( -0.1f , 0.1f , 0 ) ) );
				
				UV.Add( new Vector2( 0 , 0 ) );
				UV.Add( new Vector2( 0.25f , 0 ) );
				UV.Add( new Vector2( 0.5f , 0 ) );
				UV.Add( new Vector2( 0.75f , 0 ) );
				
				Cols.Add( new Color( 1f , 1f , 1f , SegmentPerc ) );
				Cols.Add( new Color( 1f , 1f , 1f , SegmentPerc ) );
				Cols.Add( new Color( 1f , 1f , 1f , SegmentPerc ) );
				Cols.Add( new Color( 1f , 1f , 1f , SegmentPerc ) );
				
				// Eight triangles join the previous ring to this one, two per side of the square,
				// going round corners 0, 1, 2, 3 and back to 0.
				Tri.Add( Count );
				Tri.Add( Count + 1 );
				Tri.Add( Current );
				
				Tri.Add( Count + 1 );
				Tri.Add( Current + 1 );
				Tri.Add( Current );
				
				Tri.Add( Count + 1 );
				Tri.Add( Count + 2 );
				Tri.Add( Current + 1 );
				
				Tri.Add( Count + 2 );
				Tri.Add( Current + 2 );
				Tri.Add( Current + 1 );
				
				Tri.Add( Count + 2 );
				Tri.Add( Count + 3 );
				Tri.Add( Current + 2 );
				
				Tri.Add( Count + 3 );
				Tri.Add( Current + 3 );
				Tri.Add( Current + 2 );
				
				Tri.Add( Count + 3 );
				Tri.Add( Count );
				Tri.Add( Current + 3 );
				
				Tri.Add( Count );
				Tri.Add( Current );
				Tri.Add( Current + 3 );
				
				// This ring becomes the previous ring for the next step.
				Count = Current;
				PreviousRight = Direction;
			}
			
			PreviousOffset = OldOffset;
		}
		
		// The beacon is created once, parented to the trail object, and moved to the last point on
		// each redraw.
		if( Beacon == null )
		{
			Beacon = (GameObject)GameObject.Instantiate( BeaconPrefab );
			Beacon.transform.parent = Filt.gameObject.transform;
		}
		
		Beacon.transform.position = Points[Points.Count - 1].Position + TrackPoint.transform.position;
		
		Mesh M = Filt.mesh;
		// Clearing first lets the vertex count change without old triangles indexing past the new
		// vertex array.
		M.Clear();
		M.vertices = VL.ToArray();
		M.uv = UV.ToArray();
		M.SetTriangles( Tri.ToArray() , 0 );
		M.colors = Cols.ToArray();
		M.RecalculateBounds();
		M.RecalculateNormals();
		Rend.enabled = true;
	}
	
	// Update is called once per frame
	void Update() 
	{
		if( RedrawNext )
		{
			Redraw();
		}
	}
	
	/// <summary>
	/// Cubic Hermite interpolation from A to B. s2 to s5 are the four basis weights, and the
	/// tangents are each transform's local x axis scaled by AS and BS. s 0 returns A's position and
	/// s 1 returns B's.
	/// </summary>
	private Vector3 SimpleSplineSolver( Transform A , float AS , Transform B , float BS , float s )
	{
		float s2 = 2 * (s * s * s) - 3 * (s * s) + 1;
		float s3 = -(2 * (s * s * s)) + 3 * (s * s);
		float s4 = (s * s * s) - 2 * (s * s) + s;
		float s5 = (s * s * s) - (s * s);
		Vector3 p0 = A.position;
		Vector3 p1 = B.position;
		Vector3 m0 = Matrix4x4.TRS( new Vector3( 0 , 0 , 0 ) , A.rotation , new Vector3( 1, 1, 1 ) ).MultiplyPoint( new Vector3( 1 , 0 , 0 ) ) * AS;
		Vector3 m1 = Matrix4x4.TRS( new Vector3( 0 , 0 , 0 ) , B.rotation , new Vector3( 1, 1, 1 ) ).MultiplyPoint( new Vector3( 1 , 0 , 0 ) ) * BS;
		
		return ( s2 * p0 ) + ( s3 * p1 ) + ( s4 * m0 ) + ( s5 * m1 );
	}
	
	/// <summary>
	/// The same Hermite form with positions given directly. The identity matrix leaves (1,0,0), so
	/// both tangents lie along world x with lengths AS and BS.
	/// </summary>
	private Vector3 SimpleSplineSolver( Vector3 A , float AS , Vector3 B , float BS , float s )
	{
		float s2 = 2 * (s * s * s) - 3 * (s * s) + 1;
		float s3 = -(2 * (s * s * s)) + 3 * (s * s);
		float s4 = (s * s * s) - 2 * (s * s) + s;
		float s5 = (s * s * s) - (s * s);
		Vector3 p0 = A;
		Vector3 p1 = B;
		Vector3 m0 = Matrix4x4.TRS( new Vector3( 0 , 0 , 0 ) , Quaternion.identity , new Vector3( 1, 1, 1 ) ).MultiplyPoint( new Vector3( 1 , 0 , 0 ) ) * AS;
		Vector3 m1 = Matrix4x4.TRS( new Vector3( 0 , 0 , 0 ) , Quaternion.identity , new Vector3( 1, 1, 1 ) ).MultiplyPoint( new Vector3( 1 , 0 , 0 ) ) * BS;
		
		return ( s2 * p0 ) + ( s3 * p1 ) + ( s4 * m0 ) + ( s5 * m1 );
	}
	
	/// <summary>
	/// Uniform Catmull-Rom: the curve runs from p1 at t 0 to p2 at t 1, with p0 and p3 shaping the
	/// tangents. At t 0 the expression reduces to 0.5·2·p1, which is p1.
	/// </summary>
	private Vector3 SplineSolver( Vector3 p0 , Vector3 p1 , Vector3 p2 , Vector3 p3, float t )
	{
		float x = 0;
		float y = 0;
		float z = 0;
		float t2 = t * t;
		float t3 = t2 * t;
		
		x = 0.5f * ((2*p1.x) + (-p0.x+p2.x)*t + (2*p0.x - 5*p1.x + 4*p2.x - p3.x)*t2 + (-p0.x + 3*p1.x- 3*p2.x + p3.x)*t3);
        y = 0.5f * ((2*p1.y) + (-p0.y+p2.y)*t + (2*p0.y - 5*p1.y + 4*p2.y - p3.y)*t2 + (-p0.y + 3*p1.y- 3*p2.y + p3.y)*t3);
        z = 0.5f * ((2*p1.z) + (-p0.z+p2.z)*t + (2*p0.z - 5*p1.z + 4*p2.z - p3.z)*t2 + (-p0.z + 3*p1.z- 3*p2.z + p3.z)*t3);

		return new Vector3( x , y , z );
	}
}
