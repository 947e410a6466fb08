/*
 * Builds a tube mesh on this GameObject that runs through the world positions of WorldPoints in
 * array order. GenMesh drives each build: it makes a circular cross-section, turns the world
 * points plus optional corner splits into Path, samples Path into FinalPath as one world-space
 * matrix per ring, then sweeps the cross-section through each matrix and stitches consecutive
 * rings into triangles. Start builds once; after that, Rebuild only raises a flag that the next
 * Update turns into a full regeneration. Path, FinalPath and Profile are shared fields refilled on
 * every pass, and the static plane and line helpers serve the corner-smoothing routines.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class LinkEditorAdjustable : MonoBehaviour
{
	/// <summary>
	/// A control point of the centre line: world position, facing and per-axis scale for the ring
	/// placed there. SmoothedPath marks points made by a smoothing pass, which SmoothPathOld then
	/// leaves alone.
	/// </summary>
	private class PathPoint
	{
		public Vector3 Position;
		public Vector3 Scale;
		public Quaternion Rotation;
		public bool SmoothedPath;
		[HideInInspector]
		public GameObject Adjuster;
		
		public PathPoint()
		{
		}
			
		public PathPoint(Vector3 P,Quaternion R,Vector3 S)
		{
			Position = P;
			Rotation = R;
			Scale = S;
		}

	}
	
	public class LinkPoint
	{
		public Vector3 Position;
		public float Scaling;
		
		public LinkPoint()
		{
		}
	}
	
	/// <summary>
	/// Path holds the control points in order and FinalPath holds one world-space TRS matrix per
	/// ring; both are filled by appending, so GenMesh clears them first.
	/// </summary>
	private List<PathPoint> Path = new List<PathPoint>();
	private List<Matrix4x4> FinalPath = new List<Matrix4x4>();
	
	/// <summary>
	/// Number of points around the cross-section; 4 or fewer also switches the mesh to flat
	/// shading.
	/// </summary>
	public int Faces = 6;
	public int PointLayer = 1;
	
	/// <summary>
	/// When set, a step between world points that increases X or Y gets extra corner points.
	/// </summary>
	public bool AutoSplit = true;
	public int SplitsPer360 = 10;
	/// <summary>
	/// Pull-back distance for split points, control-point offset for BasicPath's spline, and base
	/// size of the smoothing cut-backs.
	/// </summary>
	public float MinBendLength = 1.0f;
	
	/// <summary>
	/// The smallest lossy scale axis among these objects becomes the uniform scale for the whole
	/// path.
	/// </summary>
	public GameObject[] WorldPoints;
	public Material MaterialToUse;
	public Material PointMaterial;
	public Mesh PointMesh;
	public GameObject PathPointPrefab;
	
	private List<Vector3> Profile;
	
	
	
	
	/// <summary>
	/// Set by Rebuild and consumed by Update, so several calls before the next Update cause a
	/// single regeneration.
	/// </summary>
	private bool Changed = false;
	
	private bool SmoothShaded = true;
	
	void Update()
	{
		if( Changed )
		{
			Changed = false;
			GenMesh();
		}
		
	}
	
	void Start()
	{
		CreateLink();
	}
	
	
	private List<Vector3> Vertices;
	private List<int> Triangles;
	
	private Mesh Msh;
	private MeshFilter MF;
	private MeshRenderer MR;
	
	
	/// <summary>
	/// The renderer and filter are added only while MF is unset, so a repeat call just rebuilds the
	/// mesh.
	/// </summary>
	void CreateLink()
	{
		if(MF == null)
		{
			MR = gameObject.AddComponent<MeshRenderer>();
			MR.material = MaterialToUse;
			MF = gameObject.AddComponent<MeshFilter>();
		}
		
		GenMesh();
	}
	
	/// <summary>
	/// Points lie on a circle of radius 0.5 in the local XY plane, giving a unit-diameter ring
	/// before scaling; with Faces 6 the step is 60 degrees: (0.5, 0), (0.25, 0.433), (-0.25, 0.433)
	/// and so on.
	/// </summary>
	void GenerateProfile()
	{
		int Points = Faces;
		
		if(Faces == 1)
		{
			Points = 2;
		}
		
		Profile = new List<Vector3>();
		
		
		float RPP = 360.0f / Points * Mathf.PI / 180.0f;
		
		
		for (int i = 0; i < Faces; i++ )
		{
			
			float A = RPP * i;
			
			float x = 0.5f * Mathf.Cos( A );
			float y = 0.5f * Mathf.Sin( A );
			
			Profile.Add( new Vector3(x, y, 0.0f) );
		}
		
		// Four or fewer points turn off smooth shading, which makes GenMesh store every ring
		// twice.
		if(Profile.Count <= 4)
		{
			SmoothShaded = false;
		}
	}
	
	public void Rebuild()
	{
		Changed = true;
	}
	
	/// <summary>
	/// Parents one PathPointPrefab instance to each world point at its centre, with a fixed
	/// rotation and a scale of 5. Points that already have any child are skipped, so repeated
	/// rebuilds do not stack instances.
	/// </summary>
	void CreateWidgets()
	{
		if(PathPointPrefab == null)
		{
			return;
		}
		
		foreach( GameObject G in WorldPoints )
		{
			if( G.transform.childCount == 0 )
			{
				GameObject NewPoint = (GameObject)Instantiate( PathPointPrefab );
				NewPoint.transform.parent = G.transform;
				NewPoint.transform.localPosition = Vector3.zero;
				NewPoint.transform.localRotation = Quaternion.Euler( -90.0f, -90.0f, 0.0f );
				NewPoint.transform.localScale = new Vector3( 5, 5, 5 );
			}
		
		}
	}
	
	public void DestroyWidgets()
	{
		foreach( GameObject G in WorldPoints )
		{
			if(G.transform.childCount > 0)
			{
				Destroy( G.transform.GetChild(0).gameObject );
			}
		}
	}
	
	/// <summary>
	/// Fills Path from WorldPoints, adding corner splits when AutoSplit is on, then lets BasicPath
	/// fill FinalPath.
	/// </summary>
	void GeneratePath()
	{
		CreateWidgets();
	
		// Takes the smallest axis of any world point's lossy scale: for scales (2, 1, 3) and (0.5,
		// 4, 4) it is 0.5, and every point gets that value on all three axes.
		float SmallestScale = 999.0f;
		
		for (int i = 0; i < WorldPoints.Length; i++) 
		{
			if( WorldPoints[ i ].transform.lossyScale.x < SmallestScale )
			{
				SmallestScale = WorldPoints[ i ].transform.lossyScale.x;
			}
			
			if( WorldPoints[ i ].transform.lossyScale.y < SmallestScale )
			{
				SmallestScale = WorldPoints[ i ].transform.lossyScale.y;
			}
			
			if( WorldPoints[ i ].transform.lossyScale.z < SmallestScale )
			{
				SmallestScale = WorldPoints[ i ].transform.lossyScale.z;
			}
		}
		
		Vector3 SmallestAxis = new Vector3( SmallestScale, SmallestScale, SmallestScale );
		
		for (int i = 0; i < WorldPoints.Length; i++) 
		{
			GameObject G = WorldPoints[ i ];
			Vector3 Scale = SmallestAxis;
			
			if(i>0)
			{
				if(AutoSplit)
				{
		
					// Only increases above 0.1 cause a split; decreases and Z-only moves go
					// straight. From (0,0,0) to (3,2,5) with MinBendLength 1, the X split lands at
					// (2,0,0) and the Y split at (3,1,0), then (3,2,5) follows.
					Vector3 distance = WorldPoints[i].transform.position - WorldPoints[ i - 1 ].transform.position;
					
					// Fetched before either split is added, so the Y split is compared with this
					// point, not with a new X split.
					PathPoint LastAddedPoint = Path[Path.Count - 1];
					
					//Auto X Split
					if(distance.x > 0.1f )
					{
						Vector3 XSplitPosition = new Vector3( WorldPoints[i].transform.position.x, WorldPoints[i - 1].transform.position.y, WorldPoints[ i - 1 ].transform.position.z );
						
						if(XSplitPosition != LastAddedPoint.Position)
						{
							PathPoint NewPoint = new PathPoint();
							
							// Pulled back by MinBendLength along X (no further than the previous
							// point), so the split sits just short of the corner.
							XSplitPosition.x -= Mathf.Min( MinBendLength, distance.x );
							
							NewPoint.Position = XSplitPosition;
							// Splits face the current world point and copy the previous point's
							// scale.
							NewPoint.Rotation = Quaternion.LookRotation(WorldPoints[i].transform.position - XSplitPosition, Vector3.up);
							NewPoint.Scale = LastAddedPoint.Scale;
							
							Path.Add( NewPoint );
						}
						
					}
					
					//Auto Y Split
					if(distance.y > 0.1f )
					{
						Vector3 YSplitPosition = new Vector3( WorldPoints[i].transform.position.x, WorldPoints[i].transform.position.y, WorldPoints[ i - 1 ].transform.position.z );
						
						if( YSplitPosition != LastAddedPoint.Position )
						{
							// Pulled back by MinBendLength along Y (no further than the previous
							// point), the same way as the X split.
							YSplitPosition.y -= Mathf.Min( MinBendLength, distance.y );
							
							PathPoint NewPoint = new PathPoint();
							
							NewPoint.Position = YSplitPosition;
							NewPoint.Rotation = Quaternion.LookRotation(WorldPoints[i].transform.position - YSplitPosition, Vector3.up);
							NewPoint.Scale = LastAddedPoint.Scale;
							
							Path.Add( NewPoint );
						}
					}
				}
			}
			
			Path.Add(new PathPoint(G.transform.position, G.transform.rotation, Scale));
				
		}
		
		BasicPath();
	}
	
	/// <summary>
	/// Faces each path point along the segment arriving at it, with world up as the roll reference;
	/// point 0 has no such segment and copies point 1, so at least two points are needed.
	/// </summary>
	void CalculateRotations()
	{
		for (int i = 1; i < Path.Count ; i++)
		{
			Path[ i ].Rotation = Quaternion.LookRotation( Path[ i ].Position -Path[ i - 1 ].Position, Vector3.up);
		}
		Path[0].Rotation = Path[1].Rotation;
	}
	
	/// <summary>
	/// Evaluates Catmull-Rom per axis: t = 0 returns p1 and t = 1 returns p2, while p0 and p3 shape
	/// the curve between them.
	/// </summary>
	Vector3 SplineSolver(Vector3 p0,Vector3 p1,Vector3 p2,Vector3 p3, float t)
	{
		
		float ax=0.0f;
		float bx=0.0f;
		float cx=0.0f;
		
		float ay = 0.0f;
		float by = 0.0f;
		float cy = 0.0f;
		
		float az = 0.0f;
		float bz = 0.0f;
		float cz = 0.0f;
		
		float tsqr = t * t;
		float tcube = tsqr * t;
		
		ax = 0.5f * ((  2.0f * p1.x) + (-p0.x + p2.x) * t + (  2.0f * p0.x - 5.0f * p1.x + 4 * p2.x - p3.x) * tsqr + (-p0.x + 3.0f * p1.x - 3.0f * p2.x + p3.x) * tcube);
		
		ay = 0.5f * ((  2.0f * p1.y) + (-p0.y + p2.y) * t + (  2.0f * p0.y - 5.0f * p1.y + 4 * p2.y - p3.y) * tsqr + (-p0.y + 3.0f * p1.y - 3.0f * p2.y + p3.y) * tcube);
		
		az = 0.5f * ((  2.0f * p1.z) + (-p0.z + p2.z) * t + (  2.0f * p0.z - 5.0f * p1.z + 4 * p2.z - p3.z) * tsqr + (-p0.z + 3.0f * p1.z - 3.0f * p2.z + p3.z) * tcube);
		
		
		Vector3 pos = new Vector3(ax,ay,az);
				
		return pos;
	}
	
	/// <summary>
	/// Samples each segment at seven fixed fractions from 0.05 to 0.95 and appends the last path
	/// point once, so the first path point gets no ring of its own.
	/// </summary>
	void BasicPath()
	{ 
		float[] DivisionIntervals = new float[]{0.05f,0.1f,0.2f,0.5f,0.8f,0.9f,0.95f};
		
		for(int i = 0; i < Path.Count - 1; i++)
		{
			Vector3 p0,p3;
			
			Vector3 A = Path[ i ].Position;
			Vector3 B = Path[ i + 1 ].Position;
			
			// Coincident points give no direction, so the segment adds no rings.
			if( A == B )
			{
				continue;
			}
			
			// D runs from B toward A; p0 sits 2*MinBendLength from A toward B, and p3 sits the
			// same distance from B toward A. All four lie on line AB and the spline weights sum to
			// one, so samples stay on that line and only their spacing changes.
			Vector3 D = A - B;
			D.Normalize();
			
			p3 = B + (D*MinBendLength*2) ;
			
			p0 = A - (D*MinBendLength*2) ;
			
			foreach(float f in DivisionIntervals)
			{
				Vector3 Result = SplineSolver(p0,A,B,p3,f);
				
				
				Quaternion Rotation = Quaternion.LookRotation(D,this.transform.up);
				
				Vector3 Scale = Vector3.Lerp(Path[ i ].Scale, Path[ i + 1 ].Scale, f);
				
				FinalPath.Add(Matrix4x4.TRS( Result, Rotation, Scale));
			}
			
			// After the last segment the final point is added with its own rotation, so the tube
			// ends exactly there.
			if(i == Path.Count - 2)
			{
				FinalPath.Add(Matrix4x4.TRS( Path[Path.Count-1].Position, Path[Path.Count-1].Rotation, Path[Path.Count-1].Scale ));
			}
		}
	}
	
	/// <summary>
	/// Builds FinalPath straight from Path, replacing each bend with an arc of rings; the first
	/// point takes its own facing as its incoming direction, and the last point always gets a plain
	/// ring. AdjustmentLength is MinBendLength*100/180, about 0.56 for 1: SmoothedPoint sits half
	/// of it behind the point along its facing, and CornerPoint half of it ahead along the outgoing
	/// segment.
	/// </summary>
	void SmoothPath()
	{
	
		for(int i = 0; i < Path.Count; i++)
		{
			Vector3 FwdPath,BackPath;
			
			FwdPath = Path[ i ].Rotation * Vector3.forward;
			BackPath = FwdPath;
			
			Vector3 LastScale = Path[i].Scale;
			Vector3 NextScale = Path[i].Scale;
			
			Quaternion LastRot = Path[i].Rotation;
			Quaternion NextRot = Path[i].Rotation;
			
			if(i>0)
			{
				FwdPath = Path[ i ].Position - Path[ i - 1 ].Position;
				LastScale = Path[ i - 1 ].Scale;
				LastRot = Path[ i - 1 ].Rotation;
			}
			
			if(i < Path.Count - 1)
			{
				BackPath = Path[ i + 1 ].Position - Path[ i ].Position;
				NextScale = Path[ i + 1 ].Scale;
				NextRot = Path[ i + 1 ].Rotation;
			}
			
			Vector3 FwdFinal = FwdPath.normalized;
			Vector3 BackFinal = BackPath.normalized;
			
			float Ang = Vector3.Angle(FwdFinal, BackFinal);
			
			if(Mathf.Abs(Ang) >= 0.01f)
			{
				float AdjustmentLength = MinBendLength * 100.0f / 180.0f;
				
				
				PathPoint P = Path[ i ];
				
				Matrix4x4 RotationM = Matrix4x4.TRS(Vector3.zero, P.Rotation, new Vector3(1,1,1));
				
				
				float d1 = FwdPath.magnitude;
				float d2 = BackPath.magnitude;
				
				float d1Ratio = 1.0f - ((float)AdjustmentLength / 2.0f / (float)d1);
				float d2Ratio = ((float)AdjustmentLength / 2.0f / (float)d2);
				
				PathPoint SmoothedPoint = new PathPoint();
				
				SmoothedPoint.Rotation = Quaternion.LookRotation(FwdFinal, Path[ i ].Rotation * Vector3.up );
				
				SmoothedPoint.Scale = Vector3.Lerp(LastScale, Path[i].Scale, d1Ratio);
				
				Vector3 Dim = RotationM.MultiplyVector(Vector3.forward);
				Dim.Normalize();
				
				SmoothedPoint.Position += P.Position - (Dim * ((float)AdjustmentLength/2.0f) );
				
				
				PathPoint CornerPoint = new PathPoint();
				
				CornerPoint.Position = Path[ i ].Position + ( BackFinal * ( (float)AdjustmentLength / 2.0f) );
				
				CornerPoint.Rotation = Quaternion.LookRotation(BackFinal, Path[ i ].Rotation * Vector3.up );
				
				CornerPoint.Scale = Vector3.Lerp(Path[i].Scale, NextScale, d2Ratio);
				
				
				SmoothedPoint.SmoothedPath = true;
				CornerPoint.SmoothedPath = true;
				
				
				//////////////////////////////////////////////////////////////
				// Calculate Sphere
				
				#region Old Attempt
				Vector3 FwdDir = SmoothedPoint.Rotation * Vector3.forward;
				Vector3 FwdPos = SmoothedPoint.Position;
				
				Vector3 BkDir = CornerPoint.Rotation * Vector3.forward;
				Vector3 BkPos = CornerPoint.Position;
				
				Vector3 JunctionPoint;
				Vector3 JunctionDir;
				
				JunctionPoint = new Vector3();
				JunctionDir = new Vector3();
				
				// The line where the two end planes meet serves as the turn axis;
				// LinePlaneIntersection is then given that line's direction as a plane normal
				// through SmoothedPoint, and its result LinePos is the arc's pivot.
				bool Intersected = PlanePlaneIntersection(out JunctionPoint, out JunctionDir, FwdDir, FwdPos, BkDir, BkPos);
				
				if(Intersected)
				{
					Vector3 LinePos = new Vector3();
					
					bool HadIntersection = LinePlaneIntersection(out LinePos, JunctionPoint, JunctionDir, JunctionDir, SmoothedPoint.Position);
					
					if(HadIntersection)
					{
						Vector3 TwoThirds = new Vector3(1,1,1);
						// With SplitsPer360 at 10, a 150 degree bend gives floor(150/36) = 4 rings
						// at Frac 0, 1/3, 2/3 and 1; a 90 degree bend gives 2, which is also the
						// minimum.
						float Steps = Mathf.Floor( Ang / (360.0f / SplitsPer360) );
						if(Steps < 2)
						{
							Steps = 2;
						}
						for(int j = 0; j < Steps; j++)
						{
							float Frac = j / (Steps - 1.0f);
							
							// Rotates the smoothed frame about LinePos by
							// Inverse(SmoothedPoint.Rotation) times the slerped rotation; at Frac
							// 0 that product is identity, so the first ring is exactly
							// SmoothedPoint. TwoThirds is (1,1,1), so no scaling is added.
							Matrix4x4 T = Matrix4x4.TRS(LinePos, Quaternion.Inverse(SmoothedPoint.Rotation), TwoThirds);
							
							try
							{
								T = T * Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(SmoothedPoint.Rotation, CornerPoint.Rotation, Frac), TwoThirds);
								T = T * Matrix4x4.TRS(-LinePos, Quaternion.identity, TwoThirds);
							}
							catch(Exception)
							{
								Debug.Log("Failed Slerping!");
							}
							
							FinalPath.Add(T * Matrix4x4.TRS(SmoothedPoint.Position, SmoothedPoint.Rotation, SmoothedPoint.Scale));
						}
					}
					else
					{
						FinalPath.Add(Matrix4x4.TRS(SmoothedPoint.Position, SmoothedPoint.Rotation, SmoothedPoint.Scale));
						FinalPath.Add(Matrix4x4.TRS(CornerPoint.Position, CornerPoint.Rotation, CornerPoint.Scale));
					}
				}
				else
				{
					FinalPath.Add(Matrix4x4.TRS(SmoothedPoint.Position, SmoothedPoint.Rotation, SmoothedPoint.Scale));
					FinalPath.Add(Matrix4x4.TRS(CornerPoint.Position, CornerPoint.Rotation, CornerPoint.Scale));
						
				}
				#endregion
				//////////////////////////////////////////////////////////////
				
			}
			else
			{
				FinalPath.Add(Matrix4x4.TRS(Path[ i ].Position, Path[ i ].Rotation, Path[ i ].Scale));	
			}
		}
	
	}
	
	/// <summary>
	/// Works like SmoothPath, but the end points become plain rings, interior points compare their
	/// own facing with the outgoing segment, and the cut-back grows with the turn: AdjustmentLength
	/// = MinBendLength*Angle/180, so 90 degrees with MinBendLength 1 gives 0.5, which puts the new
	/// points 0.25 each side of the point.
	/// </summary>
	void SmoothPathNice()
	{
		FinalPath.Add(Matrix4x4.TRS(Path[0].Position,Path[0].Rotation,Path[0].Scale));
		for(int i = 1; i < Path.Count; i++)
		{
			Vector3 FwdPath,BackPath;
			
			FwdPath = -(Path[ i ].Rotation * Vector3.forward);
			BackPath = -FwdPath;
			
			if(i< Path.Count - 1)
			{
				Vector3 FwdFinal = Path[ i ].Rotation * Vector3.forward;
				Vector3 BackFinal = Path[ i + 1 ].Position - Path[ i ].Position;
			
				FwdFinal.Normalize();
				BackFinal.Normalize();
				
				float Angle = Vector3.Angle(FwdFinal, BackFinal);
				
				if(Mathf.Abs(Angle) >= 0.01f)
				{
					float AdjustmentLength = (MinBendLength * Angle)/180;
					
					
					PathPoint P = Path[ i ];
					
					Matrix4x4 RotationM = Matrix4x4.TRS(Vector3.zero, P.Rotation, new Vector3(1,1,1));
					
					
					float d1 = (Path[ i ].Position - Path[ i - 1 ].Position).magnitude;
					float d2 = (Path[ i + 1 ].Position - Path[ i ].Position).magnitude;
					
					float d1Ratio = 1.0f - ((float)AdjustmentLength / 2.0f / (float)d1);
					float d2Ratio = ((float)AdjustmentLength / 2.0f / (float)d2);
					
					
					// If half the cut-back exceeds the incoming segment, the point moves forward
					// along its facing by the shortfall, and the lengths and ratios are
					// recomputed. This writes into Path, so the next point's incoming length
					// changes too.
					if((AdjustmentLength)/2.0f > d1)
					{
						//Need To Move This Point
						float MovementDist = ((AdjustmentLength)/2.0f) - d1;
						
						Path[ i ].Position += Path[ i ].Rotation * Vector3.forward * MovementDist;
						
						d1 = (Path[ i ].Position - Path[ i - 1 ].Position).magnitude;
						d2 = (Path[ i + 1 ].Position - Path[ i ].Position).magnitude;
					
						d1Ratio = 1.0f - ((float)AdjustmentLength / 2.0f / (float)d1);
						d2Ratio = ((float)AdjustmentLength / 2.0f / (float)d2);
						
						P = Path[ i ];
					}
					
					PathPoint SmoothedPoint = new PathPoint();
					
					SmoothedPoint.Rotation = P.Rotation;
					
					SmoothedPoint.Scale = Vector3.Lerp(Path[i - 1].Scale, Path[i].Scale, d1Ratio);
					
					Vector3 Dim = RotationM.MultiplyVector(Vector3.forward);
					Dim.Normalize();
					
					SmoothedPoint.Position += P.Position - (Dim * ((float)AdjustmentLength/2.0f) );
					
					BackFinal = Path[ i + 1 ].Position - Path[ i ].Position;
					BackFinal.Normalize();
					
					PathPoint CornerPoint = new PathPoint();
					
					CornerPoint.Position = Path[ i ].Position + ( BackFinal * ( (float)AdjustmentLength / 2.0f) );
					
					CornerPoint.Rotation = Quaternion.LookRotation(BackFinal, Path[ i ].Rotation * Vector3.up );
					
					CornerPoint.Scale = Vector3.Lerp(Path[i].Scale, Path[i + 1].Scale, d2Ratio);
					
					
					SmoothedPoint.SmoothedPath = true;
					CornerPoint.SmoothedPath = true;
					
					
					//////////////////////////////////////////////////////////////
					// Calculate Sphere
					
					
					#region Old Attempt
					Vector3 FwdDir = SmoothedPoint.Rotation * Vector3.forward;
					Vector3 FwdPos = SmoothedPoint.Position;
					
					Vector3 BkDir = CornerPoint.Rotation * Vector3.forward;
					Vector3 BkPos = CornerPoint.Position;
					
					Vector3 JunctionPoint;
					Vector3 JunctionDir;
					
					JunctionPoint = new Vector3();
					JunctionDir = new Vector3();
					
					bool Intersected = PlanePlaneIntersection(out JunctionPoint, out JunctionDir, FwdDir, FwdPos, BkDir, BkPos);
					
					if(Intersected)
					{
						Vector3 LinePos = new Vector3();
						
						bool HadIntersection = LinePlaneIntersection(out LinePos, JunctionPoint, JunctionDir, JunctionDir, SmoothedPoint.Position);
						
						if(HadIntersection)
						{
							FinalPath.Add(Matrix4x4.TRS(SmoothedPoint.Position, SmoothedPoint.Rotation, SmoothedPoint.Scale));
							
							Vector3 TwoThirds = new Vector3(1,1,1);
							// Places one ring per 8 degrees, counting both ends: 90 degrees gives
							// Steps 11 and in-between rings j = 1 to 9 at Frac j/10, framed by the
							// smoothed and corner rings. Bends under 24 degrees get no rings in
							// between.
							float Steps = Mathf.Floor( Angle / 8.0f );
							for(int j = 1; j < (int)Steps - 1; j++)
							{
								float Frac = j / (Steps - 1.0f);
								
								Matrix4x4 T = Matrix4x4.TRS(LinePos, Quaternion.Inverse(SmoothedPoint.Rotation), TwoThirds);
								T = T * Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(SmoothedPoint.Rotation, CornerPoint.Rotation, Frac), TwoThirds);
								T = T * Matrix4x4.TRS(-LinePos, Quaternion.identity, TwoThirds);
								
								FinalPath.Add(T * Matrix4x4.TRS(SmoothedPoint.Position, SmoothedPoint.Rotation, SmoothedPoint.Scale));
							}
							FinalPath.Add(Matrix4x4.TRS(CornerPoint.Position, CornerPoint.Rotation, CornerPoint.Scale));
						}
						else
						{
							Debug.LogError("WTF? No intersection? That makes no sense!");
							FinalPath.Add(Matrix4x4.TRS(SmoothedPoint.Position, SmoothedPoint.Rotation, SmoothedPoint.Scale));
							FinalPath.Add(Matrix4x4.TRS(CornerPoint.Position, CornerPoint.Rotation, CornerPoint.Scale));
						}
					}
					else
					{
						Debug.LogError("WTF? No plane intersection? These must be unrelated.");
						FinalPath.Add(Matrix4x4.TRS(SmoothedPoint.Position, SmoothedPoint.Rotation, SmoothedPoint.Scale));
						FinalPath.Add(Matrix4x4.TRS(CornerPoint.Position, CornerPoint.Rotation, CornerPoint.Scale));
						
					}
					#endregion
				}
				else
				{
					FinalPath.Add(Matrix4x4.TRS(Path[ i ].Position, Path[ i ].Rotation, Path[ i ].Scale));
				}
			}
		}
		FinalPath.Add(Matrix4x4.TRS(Path[Path.Count - 1].Position,Path[Path.Count - 1].Rotation,Path[Path.Count - 1].Scale));
	
	}
	
	/// <summary>
	/// lineVec, the unnormalised cross product of the normals, runs along the shared line. ldir
	/// lies in plane 2 across that line, and stepping t along ldir from plane2Position reaches
	/// plane 1, so linePoint lies on both planes. A denominator of magnitude 0.006 or less returns
	/// false with linePoint zero.
	/// </summary>
	public static bool PlanePlaneIntersection(out Vector3 linePoint, out Vector3 lineVec,
	                                          Vector3 plane1Normal, Vector3 plane1Position,
	                                          Vector3 plane2Normal, Vector3 plane2Position)
	{
		linePoint = Vector3.zero;
		lineVec = Vector3.zero;
		
		//Get the cross product of the two vectors to get direction of the line
		
		lineVec = Vector3.Cross(plane1Normal, plane2Normal);
		
		Vector3 ldir = Vector3.Cross(plane2Normal, lineVec);
		
		float denominator = Vector3.Dot(plane1Normal, ldir);
		
		//Prevent divide by zero
		
		if(Mathf.Abs(denominator) > 0.006f)
		{
			Vector3 plane1ToPlane2 = plane1Position - plane2Position;
			float t = Vector3.Dot(plane1Normal, plane1ToPlane2) / denominator;
			
			linePoint = plane2Position + t * ldir;
			
			return true;
		}
		return false;
		
	}
	
	/// <summary>
	/// Returns false with a zero result only when lineVec is exactly perpendicular to the normal.
	/// length is the plane offset divided by lineVec·normal and is applied along the normalised
	/// lineVec, so the result lies on the plane when lineVec has unit length.
	/// </summary>
	public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
	{
		
		intersection = Vector3.zero;
		
		//calculate the distance between the linePoint and the line-plane intersection point
		float dotNumerator = Vector3.Dot((planePoint - linePoint), planeNormal);
		float dotDenominator = Vector3.Dot(lineVec, planeNormal);
	 
		//line and plane are not parallel
		if(dotDenominator != 0.0f)
		{
			float length = dotNumerator / dotDenominator;
	 
			//create a vector from the linePoint to the intersection point
			Vector3 vector = SetVectorLength(lineVec, length);
	 
			//get the coordinates of the line-plane intersection point
			intersection = linePoint + vector;
	
			return true;
		}
		//output not valid
		return false;
	}
	
	/// <summary>
	/// The normal is the normalised cross product of AB and AC. The point is where the medians from
	/// AB's midpoint to C and from AC's midpoint to B meet, which is the centroid: A (0,0,0), B
	/// (3,0,0) and C (0,3,0) give (0,0,1) and (1,1,0). Collinear points leave planePoint at zero.
	/// </summary>
	public static void PlaneFrom3Points(out Vector3 planeNormal, out Vector3 planePoint, Vector3 pointA, Vector3 pointB, Vector3 pointC)
	{
		planeNormal = Vector3.zero;
		planePoint = Vector3.zero;
		
		//first calculate two vectors from the three points
		Vector3 vector1 = pointB - pointA;
		Vector3 vector2 = pointC - pointA;
		
		planeNormal = Vector3.Normalize(Vector3.Cross(vector1, vector2));
	 
		//get the half-way points on each vector
		Vector3 halfwayPointV1 = pointA + (vector1 / 2.0f);
		Vector3 halfwayPointV2 = pointA + (vector2 / 2.0f);
		
		Vector3 V1 = pointC - halfwayPointV1;
		Vector3 V2 = pointB - halfwayPointV2;
	 
		Vector3 dump;
		ClosestPointsOnTwoLines(out planePoint, out dump, halfwayPointV1, V1, halfwayPointV2, V2);
	}
	
	/// <summary>
	/// Keeps the direction of vector and sets its length to size; a negative size flips it.
	/// </summary>
	public static Vector3 SetVectorLength(Vector3 vector, float size)
	{
		//normalize the vector
		Vector3 vectorNormalized = Vector3.Normalize(vector);
	 
		//scale the vector
		return vectorNormalized *= size;
	}
	
	/// <summary>
	/// Solves for s and t that make the join perpendicular to both lines. d = |v1|²|v2|² - (v1·v2)²
	/// is exactly zero for parallel or zero-length directions, and then the method returns false
	/// with both outputs zero.
	/// </summary>
	public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2,
	                                           Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
	{
	 
		closestPointLine1 = Vector3.zero;
		closestPointLine2 = Vector3.zero;
	 
		float a = Vector3.Dot(lineVec1, lineVec1);
		float b = Vector3.Dot(lineVec1, lineVec2);
		float e = Vector3.Dot(lineVec2, lineVec2);
	 
		float d = a*e - b*b;
	    
		//lines are not parallel
		if(d != 0.0f)
		{		 
	        Vector3 r = linePoint1 - linePoint2;
	        float c = Vector3.Dot(lineVec1, r);
	        float f = Vector3.Dot(lineVec2, r);
	         
	        float s = (b*f - c*e) / d;
	        float t = (a*f - c*b) / d;
	         
			closestPointLine1 = linePoint1 + lineVec1 * s;
			closestPointLine2 = linePoint2 + lineVec2 * t;
		 
			return true;
		}
	 
		else
		{
			return false;
		}
	}

	
	#region Part 3
	/// <summary>
	/// Rewrites Path while walking it: each bend point not marked SmoothedPath becomes a smoothed
	/// point plus an inserted corner point, with Adjustment = MinBendLength*Angle/90. The inserted
	/// corner is visited next, and its flag prevents a second replacement; every visited point gets
	/// one plain ring.
	/// </summary>
	void SmoothPathOld()
	{
	
		for(int i =0 ; i < Path.Count; i++)
		{
			Debug.Log("Path Element #" + i + " = " + Path[ i ].Position);
		}
		
		FinalPath.Add(Matrix4x4.TRS(Path[0].Position,Path[0].Rotation,Path[0].Scale));
		for(int i = 1; i < Path.Count; i++)
		{
			float Ang = Quaternion.Angle(Path[ i ].Rotation , Path[ i - 1].Rotation);
			if(Mathf.Abs(Ang) >= 0.01f)
			{
				Debug.Log("Smoothing Required At Point " + i + " - " + Ang + " Degrees");
			}
			
			if(i<Path.Count - 1)
			{
				Vector3 A,B;
				A = Path[ i ].Position - Path[ i - 1].Position;
				B = Path[ i + 1 ].Position - Path[ i].Position;
				
				A.Normalize();
				B.Normalize();
				
				float Angle = Vector3.Angle(A, B);
				
				if(Mathf.Abs(Angle) >= 0.01f)
				{
					Debug.Log("Smoothing Required For Movement Between " + i + " and " + (i+1));
					
					float Adjustment = (MinBendLength * Angle)/90;
					
					if(!Path[i].SmoothedPath)
					{
					
						PathPoint P = Path[ i ];
						Matrix4x4 RotationM = Matrix4x4.TRS(Vector3.zero, P.Rotation, new Vector3(1,1,1));
						
						float d1 = (Path[ i ].Position - Path[ i - 1].Position).magnitude;
						float d2 = (Path[ i + 1 ].Position - Path[ i ].Position).magnitude;
						
						float d1Ratio = 1.0f - (float)Adjustment / 2.0f / (float)d1;
						float d2Ratio = (float)Adjustment / 2.0f / (float)d2;
						
						PathPoint SmoothedPoint = new PathPoint();
						
						SmoothedPoint.Rotation = P.Rotation;
						
						SmoothedPoint.Scale = Vector3.Lerp(Path[i - 1].Scale, Path[i].Scale, d1Ratio);
						
						Vector3 Dim = RotationM.MultiplyVector(Vector3.forward);
						Dim.Normalize();
						
						SmoothedPoint.Position = P.Position - (Dim * ((float)Adjustment/2) );
						
						Vector3 C = Path[i + 1].Position - Path[i].Position;
						
						C.Normalize();
						
						PathPoint CornerPoint = new PathPoint();
						
						CornerPoint.Position = Path[ i ].Position + ( C * ( (float)Adjustment ) / 2.0f );
						CornerPoint.Rotation = Quaternion.LookRotation(C, Path[ i ].Rotation * Vector3.up );
						CornerPoint.Scale = Vector3.Lerp(Path[i].Scale, Path[i + 1].Scale, d2Ratio);
						
						SmoothedPoint.SmoothedPath = true;
						CornerPoint.SmoothedPath = true;
						
						Debug.Log("Removing Item " + i + " At " + Path[ i ].Position);
						
						Path.RemoveAt( i );
						Path.Insert( i, SmoothedPoint );
						Path.Insert( i + 1, CornerPoint );
						
						Debug.Log("Adding Corners @ " + Path[ i ].Position + " and " + Path[ i + 1 ].Position);
					}
					FinalPath.Add(Matrix4x4.TRS(Path[ i ].Position, Path[ i ].Rotation, Path[ i ].Scale));
				}
				else
				{
					FinalPath.Add(Matrix4x4.TRS(Path[ i ].Position, Path[ i ].Rotation, Path[ i ].Scale));
				}
			}
			else
			{
				FinalPath.Add(Matrix4x4.TRS(Path[ i ].Position, Path[ i ].Rotation, Path[ i ].Scale));	
			}
		}
	}
	#endregion
	
	
	/// <summary>
	/// Refills the lists, then adds one ring of Profile.Count vertices per FinalPath matrix,
	/// doubled when flat shaded, and two triangles per profile edge between consecutive rings.
	/// </summary>
	void GenMesh()
	{
		Path.Clear();
		if(FinalPath != null)
		{
			FinalPath.Clear();
		}
		
		if(Profile != null)
		{
			Profile.Clear();
		}
		
		GenerateProfile();
		GeneratePath();

		
		Vertices = new List<Vector3>();
		Triangles = new List<int>();
	
		for (int i = 0; i < FinalPath.Count; i++) 
		{
			//for each Path element, create ring of vertices
			
			Matrix4x4 T = FinalPath[ i ];
			
			for(int j=0; j < Profile.Count;j++)
			{
				// FinalPath is in world space, so each point is placed in the world and then
				// brought into this object's local space, which mesh vertices use.
				Vertices.Add(transform.InverseTransformPoint(T.MultiplyPoint(Profile[j])));
			}
			
			if(!SmoothShaded)
			{
				for(int j=0; j < Profile.Count;j++)
				{
					Vertices.Add(transform.InverseTransformPoint(T.MultiplyPoint(Profile[j])));
				}
			}
			
			
			if (i == 0)
			{
				continue;
			}
		
			// These are the start indices of the previous and current rings, counted back from the
			// end: with Profile.Count 6 and three rings, Vertices.Count is 18, so the rings start
			// at 6 and 12.
			int beginIndexPrev = Vertices.Count - Profile.Count * 2;
			int beginIndex = beginIndexPrev + Profile.Count;
			
			if(!SmoothShaded)
			{
				beginIndexPrev = Vertices.Count - Profile.Count * 4;
				beginIndex = beginIndexPrev + Profile.Count * 2;
			}
			
			
			
			//create triangles from 2 rings of vertices
			for(int j=0; j < Profile.Count;j++)
			{
				bool First = false;
				
				// Even faces use a ring's first copy and odd faces its second, so with an even
				// count such as 4, neighbouring faces share no vertex and their normals stay flat.
				if(j == 0 || j % 2 == 0)
				{
					First = true;
				}
				
				int nextPrev = beginIndexPrev + j + 1;
				if(j == Profile.Count - 1)
					nextPrev = beginIndexPrev;
				
				int next = beginIndex + j + 1;
				if(j == Profile.Count - 1)
					next = beginIndex;
				
				int prev = beginIndexPrev + j;
				int cur = beginIndex + j;
				if(!SmoothShaded && !First)
				{
					nextPrev += Profile.Count;
					next     += Profile.Count;
					prev     += Profile.Count;
					cur      += Profile.Count;
				}
				
				// Two triangles form the quad between vertices j and j+1 of the previous and
				// current rings.
				Triangles.Add(cur);
				Triangles.Add(next);
				Triangles.Add(prev);
				
				Triangles.Add(next);
				Triangles.Add(nextPrev);
				Triangles.Add(prev);
			}
		}
	
		//apply standard mesh creation stuff.
		
		if(MF.sharedMesh != null)
		{
			// An existing mesh is reused; clearing it first drops the old triangles, which could
			// otherwise refer past the end of a shorter vertex array.
			Msh = MF.sharedMesh;
			Msh.Clear();
		}
		else
		{
			Msh = new Mesh();
		}
		
		Msh.vertices = Vertices.ToArray();
		Msh.SetTriangles(Triangles.ToArray(), 0);
		Msh.RecalculateBounds();
		// Normals are computed from the triangles set above, which is why the duplicated
		// flat-shaded vertices give faceted normals.
		Msh.RecalculateNormals();
		
		
		MF.sharedMesh = Msh;

	}
}
