/*
 * Builds a square tube mesh that follows the path through the First, Mid and Last scene objects.
 * GenMesh clears the path, profile and matrix lists, then GenerateProfile makes a square
 * cross-section and GeneratePath reads the three transforms, after which SmoothPath turns each
 * corner into an arc and writes one world-space TRS matrix per ring into FinalPath. Each matrix
 * places a copy of the profile, and neighbouring rings are joined by quads in the MeshFilter's
 * shared mesh. Start adds the renderer and filter once and builds the mesh, and Rebuild only sets
 * a flag that Update consumes on the next frame. The static plane and line helpers supply the
 * geometry for the corner arcs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
 
public class LinkEditor : MonoBehaviour {
 
	 /// <summary>
	 /// One pose on the path, copied from a transform's position, rotation and scale. SmoothedPath
	 /// marks the corner points the smoothing code creates, and SmoothPathOld checks it so that it
	 /// does not split a corner point a second time.
	 /// </summary>
	 class PathPoint {
		public Vector3 Position;
		public Vector3 Scale;
		public Quaternion Rotation;
		public bool SmoothedPath;
		
		/// <summary>
		/// Leaves every field at its default, so callers set the fields they need afterwards.
		/// </summary>
		public PathPoint() {
			
		}
		
		public PathPoint(Vector3 P, Quaternion R, Vector3 S) {
			Position = P;
			Rotation = R;
			Scale = S;
		}
	}
    
	public GameObject First;
	public GameObject Mid;
	public GameObject Last;
	/// <summary>
	/// Path holds the control poses and FinalPath holds one matrix per ring of the tube. GenMesh
	/// clears and refills both on every rebuild.
	/// </summary>
	List<PathPoint> Path = new List<PathPoint>();
	List<Matrix4x4> FinalPath = new List<Matrix4x4>();
	public Material MaterialToUse;
	/// <summary>
	/// Sets how much of the path a corner uses: Bend = MinBendLength * angle / 180. With 2.0, a 90°
	/// turn gives Bend 1, so the arc starts 0.5 before the corner and ends 0.5 after it.
	/// </summary>
	public float MinBendLength = 2.0f;
	
	/// <summary>
	/// When false, GenMesh writes every ring's vertices twice so that neighbouring sides get
	/// separate normals. GenerateProfile sets it to false for the four-point profile.
	/// </summary>
	private bool SmoothShaded = true;
 
	List<Vector3> Profile;
	/// <summary>
	/// Dirty flag. Any number of Rebuild calls within one frame lead to a single GenMesh in the
	/// next Update.
	/// </summary>
	bool Changed;
	void Update() {
		if(Changed) {
			Changed = false;
			GenMesh();
		}
	}
 
	List<Vector3> Vertices ;
	List<int> Triangles ;
	Mesh Msh;
	MeshFilter MF;
	MeshRenderer MR;
	
	void Start() {
		CreateLink();
	}
	
	/// <summary>
	/// The components are added only while MF is null, so a second call does not stack duplicate
	/// renderers or filters. MR takes MaterialToUse.
	/// </summary>
	void CreateLink() {
		if (MF == null) {
			MR = gameObject.AddComponent<MeshRenderer>();
			MR.material = MaterialToUse;
			MF = gameObject.AddComponent<MeshFilter>();
		}
		GenMesh();
	}
	
	/// <summary>
	/// Makes a 2×2 square centred on the origin in the XY plane, with its corners listed in winding
	/// order. The ring matrices scale it, so each transform's localScale sets the tube's thickness
	/// at that point.
	/// </summary>
	void GenerateProfile() {
		Profile = new List<Vector3>();
		  
		Vector3 v = new Vector3(1,-1,0);
		Profile.Add(v);
		v = new Vector3(1,1,0);
		Profile.Add(v);
		v = new Vector3(-1,1,0);
		Profile.Add(v);
		v = new Vector3(-1,-1,0);
		Profile.Add(v);
		
		// A four-corner profile is drawn with hard edges.
		if (Profile.Count == 4) {
			SmoothShaded = false;
		}
		
	}
 
	public void Rebuild() {
		Changed = true;
	}
	
	/// <summary>
	/// Appends the world poses of the three objects in order, so it depends on GenMesh having
	/// cleared Path first.
	/// </summary>
	void GeneratePath() {
		Path.Add(new PathPoint(First.transform.position, First.transform.rotation, First.transform.localScale));
		Path.Add(new PathPoint(Mid.transform.position, Mid.transform.rotation, Mid.transform.localScale));
		Path.Add(new PathPoint(Last.transform.position, Last.transform.rotation, Last.transform.localScale));
		
		SmoothPath();
	}
	
	/// <summary>
	/// Aims each point along the leg that arrives at it, and gives the first point the second
	/// point's rotation. This needs at least two points.
	/// </summary>
	void CalculateRotations() {
		for (int i  = 1;i<Path.Count;i++) {
			Path[i].Rotation = Quaternion.LookRotation( Path[i].Position - Path[i-1].Position, Vector3.up);
		}
		Path[0].Rotation = Path[1].Rotation;
	}
	
	/// <summary>
	/// Evaluates a Catmull-Rom segment between p1 and p2 on each axis. For example, t = 0 leaves
	/// only .5*2*p1 = p1, and at t = 1 the terms sum to p2.
	/// </summary>
	Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		float tx =0,ty=0,tz=0;
		float t2 = t * t;
		float t3 = t2 * t;

		tx =  .5f *(2*p1.x + (-p0.x+p2.x)*t + (2*p0.x-5*p1.x+4*p2.x-p3.x)*t2+(-p0.x+3*p1.x - 3*p2.x + p3.x)*t3);
		ty =  .5f *(2*p1.y + (-p0.y+p2.y)*t + (2*p0.y-5*p1.y+4*p2.y-p3.y)*t2+(-p0.y+3*p1.y - 3*p2.y + p3.y)*t3);
		tz =  .5f *(2*p1.z + (-p0.z+p2.z)*t + (2*p0.z-5*p1.z+4*p2.z-p3.z)*t2+(-p0.z+3*p1.z - 3*p2.z + p3.z)*t3);

		return new Vector3(tx, ty, tz);
	}
	
	/// <summary>
	/// For each control point it compares the incoming and outgoing directions. A straight point
	/// adds one matrix. A corner adds a run of matrices that sweep from PointA, pulled back on the
	/// incoming leg, to PointB, pushed on along the outgoing leg.
	/// </summary>
	void SmoothPath() {
		for (int i = 0; i < Path.Count; i++ ) {
			// At an end point the missing leg is the point's own forward axis. If First or Last is
			// not aligned with its leg, the end point is treated as a corner as well.
			Vector3 LastForward = Path[i].Rotation * Vector3.forward;
			Vector3 NextForward = LastForward;
			
			Vector3 LastScale = Path[i].Scale;
			Vector3 NextScale = Path[i].Scale;
			
			// lerp last scale to current scale based on the minimum width (link length), the angle difference, and the distance from the next point.
			Quaternion LastRotation = Path[i].Rotation;
			Quaternion NextRotation = Path[i].Rotation;
			
			if (i > 0 ){
				LastForward = Path[i].Position - Path[i-1].Position;
				LastScale = Path[i-1].Scale;
				LastRotation = Path[i-1].Rotation;
			}
			
			if (i < Path.Count-1) {
				NextForward = Path[i+1].Position - Path[i].Position;
				NextScale = Path[i+1].Scale;
				NextRotation = Path[i+1].Rotation;
			}
			
			Vector3 LastForwardUnit = LastForward.normalized;
			Vector3 NextForwardUnit = NextForward.normalized;

			Debug.Log ("Vectors - " + LastForwardUnit + " / " + NextForwardUnit);
			// Vector3.Angle returns 0 to 180 degrees. Any turn under 0.01° counts as straight.
			float Angle = Vector3.Angle(LastForwardUnit, NextForwardUnit);
			
			if (Mathf.Abs (Angle) >= 0.01f) {
				Debug.Log ("Smoothing Required For Movement Between " + LastForwardUnit +" and "+ NextForwardUnit +" (Point " + i + ", " + Angle + " Degrees)");
				
				float Bend = MinBendLength * Angle / 180.0f;
				PathPoint Current = Path[i];
				
				float LastLength = LastForward.magnitude;
				float NextLength = NextForward.magnitude;
				
				// Gives the fraction along each leg where the arc meets it, used to blend scale.
				// For example, Bend 1 on a leg of length 4 gives LastLerp 1 - 0.5/4 = 0.875 and
				// NextLerp 0.125.
				float LastLerp = 1.0f- ((Bend/2.0f)/LastLength);
				float NextLerp = (Bend/2.0f)/NextLength;
				
				PathPoint PointA = new PathPoint();
				// Both new points keep the corner's own up axis for roll, so the tube does not
				// twist through the turn.
				PointA.Rotation = Quaternion.LookRotation(LastForwardUnit, Path[i].Rotation * Vector3.up);
				PointA.Scale = Vector3.Lerp(LastScale, Path[i].Scale, LastLerp);
					
				// PointA starts at zero, so += sets it to the corner pulled back by Bend/2 along
				// the incoming leg, as PointB is pushed on along the outgoing one.
				PointA.Position += Current.Position - (LastForwardUnit * (Bend / 2.0f));

				PathPoint PointB = new PathPoint();
				PointB.Position = Path[i].Position + (NextForwardUnit * (Bend / 2.0f));
				PointB.Rotation = Quaternion.LookRotation(NextForwardUnit, Path[i].Rotation * Vector3.up);
				PointB.Scale = Vector3.Lerp(Path[i].Scale, NextScale, NextLerp);

				// Mark Them As Smoothing Links So They 
				PointA.SmoothedPath = true;
				PointB.SmoothedPath = true;
				
				// Each plane passes through PointA or PointB with that point's facing as its
				// normal. The two planes meet on the axis that the cross-section turns about.
				Vector3 plane1Normal = PointA.Rotation * Vector3.forward;
				Vector3 plane1Pos = PointA.Position;
				
				Vector3 plane2Normal = PointB.Rotation * Vector3.forward;
				Vector3 plane2Pos = PointB.Position;
				
				Vector3 linePnt = new Vector3();
				Vector3 lineVec = new Vector3();
				
				// If the planes are nearly parallel there is no axis, and the corner becomes just
				// the two matrices for PointA and PointB.
				if (PlanePlaneIntersection(out linePnt, out lineVec, plane1Normal, plane1Pos, plane2Normal, plane2Pos)) {
					Vector3 rotCenter = new Vector3();
					
					// The plane here goes through PointA with the axis direction as its normal, so
					// the hit point is PointA projected onto the axis. That point serves as the
					// centre of rotation.
					if (LinePlaneIntersection(out rotCenter, linePnt, lineVec.normalized, lineVec.normalized, PointA.Position)) {
						Debug.Log ("Center Of Rotation: " + rotCenter + " For Angle "+ Angle);
	
						Vector3 Oops = new Vector3(1,1,1);
						
						// One ring per 5° with a floor of two. For example, 90° gives 18 rings and
						// 7° gives floor(1.4) = 1, which is raised to 2.
						float Subdivisions = Mathf.Floor (Angle/5.0f);
						if (Subdivisions < 2.0f) { Subdivisions = 2.0f; } // minimum of two subdivs (lerp from original
						
						for (int k = 0; k < Subdivisions; k++ ) {
							
							// Runs from 0 at k = 0 up to exactly 1 at the last ring, so the sweep
							// ends at PointB's orientation.
							float LerpVal = k / (Subdivisions -1.0f);
							
							// Read right to left, the product moves rotCenter to the origin,
							// undoes PointA's rotation, applies the blended rotation and moves
							// back. At LerpVal 0 this is the identity, and the first ring equals
							// PointA's pose.
							Matrix4x4 RotMatrixInv = Matrix4x4.TRS(rotCenter, Quaternion.Slerp(PointA.Rotation, PointB.Rotation, LerpVal), Oops);
										
							try {
								RotMatrixInv *= Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(PointA.Rotation), Oops);
								RotMatrixInv *= Matrix4x4.TRS(-rotCenter, Quaternion.identity, Oops);
							}
							catch (Exception ex)
							{
								Debug.Log ("Failed Slerping!");
							}
							// Applying the rotation to PointA's TRS swings the ring around
							// rotCenter rather than around PointA.
							FinalPath.Add(RotMatrixInv * Matrix4x4.TRS(PointA.Position, PointA.Rotation, PointA.Scale));
						}
					}
					else 
					{ 
						FinalPath.Add (Matrix4x4.TRS(PointA.Position, PointA.Rotation, PointA.Scale));
						FinalPath.Add (Matrix4x4.TRS(PointB.Position, PointB.Rotation, PointB.Scale));
					}	
				}
				else 
				{ 
					FinalPath.Add (Matrix4x4.TRS(PointA.Position, PointA.Rotation, PointA.Scale));
					FinalPath.Add (Matrix4x4.TRS(PointB.Position, PointB.Rotation, PointB.Scale));
				}
				
			} else
			{				
				FinalPath.Add (Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
			}
			
		}
		for (int i = 0; i < Path.Count; i++) {
			Debug.Log ("Path Element #" + i + " = " + Path[i].Position + " / "+Path[i].Rotation.eulerAngles);
		}
		for (int i = 0; i < FinalPath.Count; i++) {
		
		}
	}
	
	
	
	// http://www.codeproject.com/Articles/26897/Quaternion-and-Vectors-for-3D-Graphics-in-C-Part-I-of-III
	void SmoothPathNice() {
		// An alternative smoothing pass. It adds the end points as they are and compares each
		// interior point's own forward axis with its outgoing leg. It may move a corner forward so
		// that the arc fits on the incoming leg.
		FinalPath.Add(Matrix4x4.TRS(Path[0].Position, Path[0].Rotation, Path[0].Scale));
		
		for (int i = 1; i < Path.Count; i++ ) {
			Vector3 LastForward = -(Path[i].Rotation * Vector3.forward);
			Vector3 NextForward = -LastForward;
			
			if (i < Path.Count-1) {
				Vector3 LastFoward = Path[i].Rotation * Vector3.forward;
				Vector3 NextForwardUnit = Path[i+1].Position - Path[i].Position;

				LastFoward.Normalize();
				NextForwardUnit.Normalize();
				
				float Angle = Vector3.Angle(LastFoward, NextForwardUnit);
				
				if (Mathf.Abs (Angle) >= 0.01f) {
					Debug.Log ("Smoothing Required For Movement Between " + i +" ( "+ Path[i].Position +" ) and "+ (i+1) +" ( "+ Path[i+1].Position +" ) ");
					float Bend = MinBendLength * Angle / 180.0f;
					
						PathPoint Current = Path[i];
					
						Matrix4x4 Matrix = Matrix4x4.TRS(Vector3.zero, Current.Rotation, new Vector3(1,1,1));
	
						float LastLength = (Path[i].Position - Path[i-1].Position).magnitude;
						float NextLength = (Path[i+1].Position - Path[i].Position).magnitude;
					
						float LastLerp = 1.0f - ((Bend/2.0f) / LastLength);
						float NextLerp = ((Bend/2.0f) / NextLength);
						 
						// If half the bend is longer than the incoming leg, the corner moves along
						// its forward axis by the shortfall, and the lengths and blend factors are
						// recomputed. For example, Bend/2 = 1 on a leg of 0.6 moves it by 0.4.
						if (Bend/2.0f > LastLength) {
							float fixDist = (Bend/2.0f) - LastLength;
							Path[i].Position += Path[i].Rotation * Vector3.forward * fixDist;
							LastLength = (Path[i].Position - Path[i-1].Position).magnitude;
							NextLength = (Path[i+1].Position - Path[i].Position).magnitude;
							LastLerp = 1.0f - ((Bend/2.0f) / LastLength);
							NextLerp = ((Bend/2.0f) / NextLength);
							Current = Path[i];
						}
					
						PathPoint PointA = new PathPoint();
						PointA.Rotation = Current.Rotation;
						PointA.Scale = Vector3.Lerp(Path[i-1].Scale, Path[i].Scale, LastLerp);
						 
						Vector3 FinalForward = Matrix.MultiplyVector(Vector3.forward);
						FinalForward.Normalize();
						
						PointA.Position += Current.Position - (FinalForward * (Bend / 2.0f));
		
	
						Vector3 NextForwardVector = Path[i+1].Position - Path[i].Position;
						NextForwardVector.Normalize();
						PathPoint PointB = new PathPoint();
						PointB.Position = Path[i].Position + (NextForwardVector * (Bend / 2.0f));
						PointB.Rotation = Quaternion.LookRotation(NextForwardVector, Path[i].Rotation * Vector3.up);
						PointB.Scale = Vector3.Lerp(Path[i].Scale, Path[i+1].Scale, NextLerp);
		
		
						// Mark Them As Smoothing Links So They Don't Get Smoothed Again.
						PointA.SmoothedPath = true;
						PointB.SmoothedPath = true;
						
						Vector3 plane1Normal = PointA.Rotation * Vector3.forward;
						Vector3 plane1Pos = PointA.Position;
						
						Vector3 plane2Normal = PointB.Rotation * Vector3.forward;
						Vector3 plane2Pos = PointB.Position;
						
						Vector3 linePnt = new Vector3();
						Vector3 lineVec = new Vector3();
						
						if (PlanePlaneIntersection(out linePnt, out lineVec, plane1Normal, plane1Pos, plane2Normal, plane2Pos)) {
							Vector3 rotCenter = new Vector3();
							
							if (LinePlaneIntersection(out rotCenter, linePnt, lineVec, lineVec, PointA.Position)) {
								Debug.Log ("Center Of Rotation: " + rotCenter + " For Angle "+ Angle);
								
								FinalPath.Add(Matrix4x4.TRS(PointA.Position, PointA.Rotation, PointA.Scale));
								
								Vector3 Oops = new Vector3(1,1,1);
								
								// One division per 8°. PointA and PointB are added around the
								// loop, which adds rings only for k from 1 to Divisions - 2. For
								// example, 90° gives 11 divisions and 9 inner rings, while fewer
								// than 3 divisions add none.
								float Divisions = Mathf.Floor(Angle / 8.0f);
								
								for (int k = 1; k < Divisions - 1;k++) {
									
									float LerpVal = k / (Divisions-1);
							
									// Read right to left, a point is moved by -rotCenter, rotated
									// by the blend, then by PointA's inverse rotation, and moved
									// back.
									Matrix4x4 RotMatrixInv = Matrix4x4.TRS(rotCenter, Quaternion.Inverse(PointA.Rotation), Oops);
									RotMatrixInv *= Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(PointA.Rotation, PointB.Rotation, LerpVal), Oops);
									RotMatrixInv *= Matrix4x4.TRS(-rotCenter, Quaternion.identity, Oops);
										
									FinalPath.Add(RotMatrixInv * Matrix4x4.TRS(PointA.Position, PointA.Rotation, PointA.Scale));
								}
							
								FinalPath.Add(Matrix4x4.TRS(PointB.Position, PointB.Rotation, PointB.Scale));
							}
							else 
							{ 
								Debug.LogError ("WTF? No intersection? That makes no sense!");
								FinalPath.Add (Matrix4x4.TRS(PointA.Position, PointA.Rotation, PointA.Scale));
								FinalPath.Add (Matrix4x4.TRS(PointB.Position, PointB.Rotation, PointB.Scale));
							}	
						}
						else 
						{ 
							Debug.LogError ("WTF? No plane intersection? These must be unrelated.");
							FinalPath.Add (Matrix4x4.TRS(PointA.Position, PointA.Rotation, PointA.Scale));
							FinalPath.Add (Matrix4x4.TRS(PointB.Position, PointB.Rotation, PointB.Scale));
						}
				} else
				{				
					FinalPath.Add (Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
				}
			} else {
			}
			
		}
		FinalPath.Add(Matrix4x4.TRS(Path[Path.Count-1].Position, Path[Path.Count-1].Rotation, Path[Path.Count-1].Scale));
		
		for (int i = 0; i < Path.Count; i++) {
			Debug.Log ("Path Element #" + i + " = " + Path[i].Position + " / "+Path[i].Rotation.eulerAngles);
		}
		for (int i = 0; i < FinalPath.Count; i++) {
		}
	}
		
	/// <summary>
	/// The line direction is the cross product of the normals, and its length is not normalized.
	/// ldir lies in plane 2, at right angles to that line. The point is found by walking from
	/// plane2Position along ldir until plane 1 is reached. A dot product of ldir with plane 1's
	/// normal of 0.006 or less counts as parallel, and the method then returns false.
	/// </summary>
	public static bool PlanePlaneIntersection(out Vector3 linePoint, out Vector3 lineVec, Vector3 plane1Normal, Vector3 plane1Position, Vector3 plane2Normal, Vector3 plane2Position) {
		linePoint = Vector3.zero;
		lineVec = Vector3.zero;
		lineVec = Vector3.Cross(plane1Normal, plane2Normal);
		Vector3 ldir = Vector3.Cross(plane2Normal, lineVec);
		
		float numerator = Vector3.Dot(plane1Normal, ldir);
		
		if (Mathf.Abs(numerator) > 0.006f) {
			Vector3 plane1ToPlane2 = plane1Position - plane2Position;
			float t = Vector3.Dot(plane1Normal, plane1ToPlane2)/numerator;
			linePoint = plane2Position + t * ldir;
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Divides the distance from the line point to the plane, measured along the normal, by the
	/// line direction's component along the normal. That gives a signed length, applied to the unit
	/// direction. For example, a line from the origin along +Z hits the plane z = 3 at (0,0,3). The
	/// method returns false only when the denominator is exactly zero.
	/// </summary>
	public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint){
		 intersection = Vector3.zero;
		
		float length; 
		float dotNumerator; 
		float dotDenominator; 
		
		dotNumerator = Vector3.Dot( (planePoint - linePoint), planeNormal); 
		dotDenominator = Vector3.Dot(lineVec, planeNormal); 
		
		if (dotDenominator != 0.0f){ 
			length =  dotNumerator / dotDenominator; 
			Vector3 vector = SetVectorLength(lineVec, length); 
			 
			intersection = linePoint + vector;
			
			return true;
		} else {
			 
			return false;
		} 
	}
	
	/// <summary>
	/// The normal is the normalized cross product of AB and AC. The point is where the line from
	/// AB's midpoint to C meets the line from AC's midpoint to B. Both are medians, so they meet at
	/// the centroid: A(0,0,0), B(3,0,0) and C(0,3,0) give (1,1,0).
	/// </summary>
	public static void PlaneFrom3Points(out Vector3 planeNormal, out Vector3 planePoint, Vector3 pointA, Vector3 pointB, Vector3 pointC){
    	planeNormal = Vector3.zero;
    	planePoint = Vector3.zero;
    	
    	Vector3 v1 = pointB - pointA;
    	Vector3 v2 = pointC - pointA;

   		planeNormal = Vector3.Normalize(Vector3.Cross(v1, v2));
    	
    	Vector3 P1mid = pointA + (v1/2); 			// get the midpoint on vector P1 
    	Vector3 P2mid = pointA + (v2 / 2); 		// get the midpoint on vector P2 
    	
    	// compute vectors along the 2 bisecting lines 
    	Vector3 P1m = pointC - P1mid; 
    	Vector3 P2m = pointB - P2mid; 
    	
   		// intersect the 2 lines to find the circumcenter[point on the plane] 
    	Vector3 closestPt2;
    	ClosestPointsOnTwoLines(out  planePoint, out closestPt2, P1mid, P1m, P2mid, P2m);
	}

	/// <summary>
	/// Keeps the direction of vector and gives it length |size|. A negative size reverses it.
	/// </summary>
	public static Vector3 SetVectorLength(Vector3 vector, float size) {
    
    //normalize the vector
    	Vector3 vectorNormalized = Vector3.Normalize(vector);
    
    //scale the vector
    	return vectorNormalized = vectorNormalized * size;
	}
	
	/// <summary>
	/// Solves for the parameters s and t that minimise the distance between the two lines. d =
	/// |u|²|v|² - (u·v)² is zero only for parallel or zero directions, and in that case both
	/// outputs stay zero and the method returns false.
	/// </summary>
	public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2){
		closestPointLine1 = Vector3.zero;
		closestPointLine2 = Vector3.zero;
		
		float a = Vector3.Dot(lineVec1, lineVec1);
		float b = Vector3.Dot(lineVec1, lineVec2);
		float e = Vector3.Dot(lineVec2, lineVec2);
		
		float d = a*e - b*b;
	
		//lines are not parallel
		if(d != 0.0f){
			 
			Vector3 r = linePoint1 - linePoint2;
			float c = Vector3.Dot(lineVec1, r);
			float f = Vector3.Dot(lineVec2, r);
			 
			float s = (b*f - c*e) / d;
			float t = (a*f - c*b) / d;
	
			closestPointLine1 = linePoint1 + lineVec1 * s;
			closestPointLine2 = linePoint2 + lineVec2 * t;
	
			return true;
		}	
		else{ 
			return false;
		}
	} 
	
	
	/// <summary>
	/// Edits Path in place, replacing each corner with PointA and PointB. Here Bend uses angle /
	/// 90, so MinBendLength 2 at 90° gives Bend 2. The loop reads Path.Count on each pass, so it
	/// also visits the inserted PointB, which its SmoothedPath flag keeps from being split again.
	/// </summary>
	void SmoothPathOld() {
		for (int i = 0; i < Path.Count; i++) {
			Debug.Log ("Path Element #" + i + " = " + Path[i].Position);
		}
		FinalPath.Add(Matrix4x4.TRS(Path[0].Position, Path[0].Rotation, Path[0].Scale));
		
		for (int i = 1; i < Path.Count; i++ ) {
			
			// Last Rotation to Current Rotation.
			float Angle = Quaternion.Angle(Path[i].Rotation, Path[i-1].Rotation);
			
			
			if (Mathf.Abs (Angle) >= 0.01f) {
				Debug.Log ("Smoothing Required At Point " + i + " - " + Angle + " Degrees");
			}
				
			if (i < Path.Count-1) {
				Vector3 NextForward = Path[i].Position - Path[i-1].Position;
				Vector3 NextForwardUnit = Path[i+1].Position - Path[i].Position;

				NextForward.Normalize();
				NextForwardUnit.Normalize();
				
				float NextAngle = Vector3.Angle(NextForward, NextForwardUnit);
				
				if (Mathf.Abs (NextAngle) >= 0.01f) {
					Debug.Log ("Smoothing Required For Movement Between "+ i +" and "+ (i+1) );
					
					float Bend = MinBendLength * NextAngle / 90.0f;
					
					if (Path[i].SmoothedPath == false) {
						PathPoint Current = Path[i];
					
						Matrix4x4 Matrix = Matrix4x4.TRS(Vector3.zero, Current.Rotation,new Vector3(1,1,1));
	
						float LastLength = (Path[i].Position - Path[i-1].Position).magnitude;
						float NextLength = (Path[i+1].Position - Path[i].Position).magnitude;
					
						float LastLerp = 1.0f - ((Bend/2.0f) / LastLength);
						float NextLerp = ((Bend/2.0f) / NextLength);
						 
						PathPoint PointA = new PathPoint();
						PointA.Rotation = Current.Rotation;
						PointA.Scale = Vector3.Lerp(Path[i-1].Scale, Path[i].Scale, LastLerp);
						 
						Vector3 FinalForward = Matrix.MultiplyVector(Vector3.forward);
						FinalForward.Normalize();
						
						PointA.Position += Current.Position - (FinalForward * (Bend / 2.0f));

						Vector3 NextForwardVector = Path[i+1].Position - Path[i].Position;
						NextForwardVector.Normalize();
						PathPoint PointB = new PathPoint();
						PointB.Position = Path[i].Position + (NextForwardVector * (Bend / 2.0f));
						PointB.Rotation = Quaternion.LookRotation(NextForwardVector, Path[i].Rotation * Vector3.up);
						PointB.Scale = Vector3.Lerp(Path[i].Scale, Path[i+1].Scale, NextLerp);
		
						// Mark Them As Smoothing Links So They Don't Get Smoothed Again.
						PointA.SmoothedPath = true;
						PointB.SmoothedPath = true;
		
						Debug.Log("Removing Item "+ i + " At " + Path[i].Position);
						Path.RemoveAt(i);
					
						Path.Insert (i, PointA);
						Path.Insert (i+1, PointB);
						Debug.Log ("Adding Corners @ " + Path[i].Position + " and " + Path[i+1].Position);
					}
					FinalPath.Add(Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));		
				} else
				{				
					FinalPath.Add (Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
				}
			} else {
				FinalPath.Add (Matrix4x4.TRS(Path[i].Position, Path[i].Rotation, Path[i].Scale));
			}
			
		}

		
		for (int i = 0; i < FinalPath.Count; i++) {
		
		}
	}
	
	/// <summary>
	/// The order matters. Clearing first keeps the appending generators from adding to old data,
	/// and the profile and path must both exist before the rings are built.
	/// </summary>
	void GenMesh() {
		
		Path.Clear();
		
		if (FinalPath != null) {	
			FinalPath.Clear();
		}
		
		if (Profile != null) {
			Profile.Clear();
		}
		
		GenerateProfile();
		GeneratePath();
		
		Vertices = new List<Vector3>();
		Triangles = new List<int>();
 
		// loop along path
		for(int pi = 0; pi < FinalPath.Count; ++pi) {
			Matrix4x4 M = FinalPath[pi];
			
			// for each point in the profile, add a new vertex transformed by the current Path
			for(int vi=0;vi<Profile.Count;++vi) {
				// The matrices are built from world transforms, so each vertex is converted into
				// this object's local space, which is where mesh vertices live.
				Vertices.Add(transform.InverseTransformPoint(M.MultiplyPoint(Profile[vi])));
			}
			
			if (SmoothShaded == false) {
				for(int vi=0;vi<Profile.Count;++vi) {
					// The second copy of the ring is used by the odd sides, so no vertex is shared
					// by two neighbouring faces and RecalculateNormals gives flat faces.
					Vertices.Add(transform.InverseTransformPoint(M.MultiplyPoint(Profile[vi])));
				}
			}
			
			// triangles
			if (pi > 0) {
				
				// baseIndex is the first vertex of the previous ring and baseIndex2 is the first
				// of the current one. For example, with four points and doubled rings, at pi = 1
				// the vertex count is 16, which gives 0 and 8.
				int baseIndex = Vertices.Count - Profile.Count * 2;
				int baseIndex2 = baseIndex + Profile.Count;
				
				// SmoothShaded means we use the same vertices for all sides of the tubular meshes that we create.
				if (SmoothShaded == false) {
					baseIndex = Vertices.Count - Profile.Count * 4;
					baseIndex2 = baseIndex + Profile.Count * 2;
				}
				

				for(int vi=0;vi<Profile.Count;++vi) {
					bool even = false;
					
					// Sides 0 and 2 use the first copy and sides 1 and 3 use the second. As a
					// result, every vertex in either copy belongs to exactly one side.
					if ((vi == 0) || (vi%2 == 0)) {
						even = true;
					}
					
					int v1 = baseIndex+vi+1;
					// The last side wraps back to the ring's first vertex, which closes the tube.
					if (vi==(Profile.Count-1)) {
						v1 = baseIndex;
					}
					int v2 = baseIndex2+vi+1;
					if (vi==(Profile.Count-1)) {
						v2 = baseIndex2;
					}
					
					int s1 = baseIndex+vi;
					int s2 = baseIndex2+vi;
					if ((SmoothShaded == false) && (even == false)) {
						v1 += Profile.Count ;
						v2 += Profile.Count;
						s1 += Profile.Count;
						s2 += Profile.Count;
					}

					// Two triangles make the quad between the previous ring's edge (s1, v1) and
					// the current ring's edge (s2, v2). Their winding sets which way the faces
					// point.
					Triangles.Add (s2);
					Triangles.Add (s1);
					Triangles.Add (v2);
			
					Triangles.Add (v2);
					Triangles.Add (s1);
					Triangles.Add (v1);
				}			
			}
		}
	 
		// Reuses the existing shared mesh so that repeated rebuilds do not create new meshes.
		// Clearing it first keeps old triangles from pointing past the new vertex array.
		if (MF.sharedMesh != null) {
			Msh = MF.sharedMesh;
			Msh.Clear();
		} else {
			Msh = new Mesh();
		}
		
		Msh.vertices = Vertices.ToArray(); 
		
		Msh.SetTriangles(Triangles.ToArray(), 0); 
  
 		// Bounds and normals are recalculated after the triangles are set, because normals are
 		// computed from the triangles.
 		Msh.RecalculateBounds(); 
		Msh.RecalculateNormals();
		
		MF.sharedMesh = Msh;
	}
}
