/*
 * Blocking script step that flies the main camera rig along a chain of related objects and then
 * back to where it began. Begin finds the target by search and builds the path from forward links
 * of the chosen relationship. MoveToNext fits each stop's bounds into view, and OnUpdate
 * interpolates the rig from the Original to the Target pose. After the last stop a return leg runs
 * to the Start pose, then the step unblocks and finishes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class scripttourrelationship : ScriptStep {
	/// <summary>
	/// timing is seconds per leg per path object and distance is the minimum viewing distance, both
	/// read with float.Parse.
	/// </summary>
	public string target = string.Empty;
	public string relationship = "Location";
	public string timing = "0.5";
	public string distance = "20";
	
	//Values for camera movement things
	private Vector3 TargetPosition;
	private Vector3 OriginalPosition;
	/// <summary>
	/// Start values are the rig's pose at Begin and the goal of the return leg; Original values are
	/// the pose when the current leg began.
	/// </summary>
	private Vector3 StartPosition;
	
	private float OriginalDistance;
	private float TargetDistance;
	private float StartDistance;

	private Quaternion TargetOrientation;
	private Quaternion OriginalOrientation;
	private Quaternion StartOrientation;
	
	private float MoveTime = 1;
	private float StartTime = -1;
	
	private bool Initiating = true;
	
	private int Index;
	private List<GameObject> ObjectList = new List<GameObject>();
	private Vector3 OriginalOffset = Vector3.zero;
	
	private List<PathStop> Path = new List<PathStop>();
	private class PathStop {
		public Transform T;
		public float TotalOffset;
	}
	
	private Camera ControllingCamera;
	
	
	/// <summary>
	/// Adds G, then recurses only into RelatedTo links whose Relationship matches and that are
	/// Forwards. An object already on the path ends the walk, so cycles stop. D is passed down but
	/// never read.
	/// </summary>
	private void PathBuilder(GameObject G,String Relationship,int D) {
		if (G == null || Path.Exists(P => P.T == G.transform)) return;
		PathStop PS = new PathStop();
		PS.T = G.transform;
		Path.Add(PS);
		
		RelatedTo[] RTs = G.GetComponents<RelatedTo>();
		foreach (RelatedTo RT in RTs) {
			if (RT.Relationship == Relationship) {
				if (RT.Forwards) {
					PathBuilder(RT.Target,Relationship,D+1);
				}
			}
		}
	}
	
	
	public override void Begin() {
		StartTime = Time.time;
		
		//Set tour to blocking
		Blocking = true;
		MoveTime = float.Parse(timing);
		
		OriginalPosition = Camera.main.transform.parent.position;
		OriginalOrientation = Camera.main.transform.rotation;
		OriginalDistance = Camera.main.transform.localPosition.magnitude;
		
		StartPosition = Camera.main.transform.parent.position;
		StartOrientation = Camera.main.transform.rotation;
		StartDistance = Camera.main.transform.localPosition.magnitude;

		SearchIndex.SearchResult[] Results = SearchIndex.Search(target,false,true);
		// With no search result, Finished is called before any camera movement is set up;
		// otherwise only the first result is used.
		if (Results == null || Results.Length == 0) { Finished(); return; }
		GameObject Obj = Results[0].GO;

		ARDIServer ARDIS = DataCore.GetCore().GetComponent<ARDIServer>();
		ARDIServer.Rel R = ARDIS.GetRelationshipFromName(relationship);
		// A name known to ARDIServer becomes that relationship's Name, so it can match
		// RelatedTo.Relationship; an unknown name is used as given.
		if (R != null) relationship = R.Name;
		PathBuilder(Obj,relationship,0);
		
		ObjectList = new List<GameObject>();
		for (int i=0;i<Path.Count;i++) {
			ObjectList.Add(Path[i].T.gameObject);
		}
		
		Debug.Log("Starting Tour");
		TargetPosition = OriginalPosition;
		TargetDistance = OriginalDistance;
		
		ControllingCamera = Camera.main;

		// This offset, taken from the first object, is added to every stop's centre, so each stop
		// is viewed from the same relative placement.
		OriginalOffset = ControllingCamera.transform.position - Obj.transform.position;
		
		Index = -1;
		MoveToNext();
	}
	
	private bool MoveToNext() {
		StartTime = Time.time;
		
		float Dist = float.Parse(distance);
		
		Camera c = Camera.main;
		Index++;
		// Also returns false when a stop's object has been destroyed; either way OnUpdate then
		// starts the return leg.
		if (Index >= ObjectList.Count) { return false; }
		
		OriginalPosition = Camera.main.transform.parent.position;
		OriginalOrientation = Camera.main.transform.rotation;
		OriginalDistance = Camera.main.transform.localPosition.magnitude;
		// The view keeps its orientation from stop to stop.
		TargetOrientation = OriginalOrientation;
		
		GameObject GO = ObjectList[Index];
		if (GO != null) {
			//----Calculate distance required to fit in bounding box
			GameObject targetObj = GO;
			Vector3 minV = new Vector3(99999f,99999f,99999f);
			Vector3 maxV = new Vector3(-99999f,-999999f,-999999f);
			
			if (targetObj.GetComponent<Renderer>() != null) {
				Bounds bounds = targetObj.GetComponent<Renderer>().bounds;
				if (bounds.min.x < minV.x) { minV.x = bounds.min.x; }
				if (bounds.max.x > maxV.x) { maxV.x = bounds.max.x; }
				
				if (bounds.min.z < minV.z) { minV.z = bounds.min.z; }
				if (bounds.max.z > maxV.z) { maxV.z = bounds.max.z; }
				
				if (bounds.min.y < minV.y) { minV.y = bounds.min.y; }
				if (bounds.max.y > maxV.y) { maxV.y = bounds.max.y; }
			}
			
			Renderer[] Rs = targetObj.GetComponentsInChildren<Renderer>();
			foreach (Renderer R in Rs) {
				Bounds bounds = R.bounds;
				if (bounds.min.x < minV.x) { minV.x = bounds.min.x; }
				if (bounds.max.x > maxV.x) { maxV.x = bounds.max.x; }
				
				if (bounds.min.z < minV.z) { minV.z = bounds.min.z; }
				if (bounds.max.z > maxV.z) { maxV.z = bounds.max.z; }
				
				if (bounds.min.y < minV.y) { minV.y = bounds.min.y; }
				if (bounds.max.y > maxV.y) { maxV.y = bounds.max.y; }
			}
			
			Vector3 Diff = maxV - minV;
			// Half an axis's extent over the tangent of half the view angle gives the distance
			// that fits it. Example: a 10-unit width at a 60° field of view needs 5 / tan 30° ≈
			// 8.66, times 1.1 ≈ 9.5, which the floor then raises to the default 20.
			float xSize = (Diff.x*0.5f) / Mathf.Tan((c.fieldOfView * 0.5f) * Mathf.Deg2Rad);
			float ySize = (Diff.y*0.5f) / Mathf.Tan((c.fieldOfView/c.aspect * 0.5f) * Mathf.Deg2Rad);
			float zSize = (Diff.z*0.5f) / Mathf.Tan((c.fieldOfView * 0.5f) * Mathf.Deg2Rad);
			TargetDistance = Mathf.Max(xSize,Mathf.Max(zSize,ySize)) * 1.1f;
			
			
			
			// Aims at the centre of the combined bounds, not at the object's pivot.
			TargetPosition = new Vector3((minV.x+maxV.x)/2,(minV.y+maxV.y)/2,(minV.z+maxV.z)/2);
			TargetPosition = TargetPosition + OriginalOffset;
			
			if (TargetDistance < Dist) { TargetDistance = Dist; }
		} else {
			return false;
		}
		
		return true;
	}
	
	public override void OnUpdate() {
		
		if (ControllingCamera == null) {
			ControllingCamera = Camera.main;
		}

		float Interpolator;
		// Legs with Index 0, the first and the return, ease over a fixed 2.5 s; other legs run
		// linearly over MoveTime times the path length, for example 0.5 s with 4 objects gives 2
		// s.
		if (Index==0) {
			Interpolator = Mathf.SmoothStep(0.00f,1.00f,(Time.time-StartTime)/2.5f);
		} else {
			Interpolator = (Time.time-StartTime)/(MoveTime*ObjectList.Count);
		}
		if (Interpolator >= 1.0f) {
			if (MoveToNext()) {
				// The overshoot carries into the next leg.
				Interpolator -= 1.0f;
			} else {
				if (ObjectList.Count > 0) {
					OriginalPosition = TargetPosition;
					OriginalOrientation = TargetOrientation;
					OriginalDistance = TargetDistance;
					
					TargetPosition = StartPosition;
					TargetOrientation = StartOrientation;
					TargetDistance = StartDistance;
					
					Index = 0;
					StartTime = Time.time;
					// With the list empty, the next MoveToNext fails on an empty list, which ends
					// the step when the return leg completes.
					ObjectList.Clear();
					Interpolator = 0.01f; //Swing back to start position
				} else {
					Blocking = false;
					Finished();
					return;
				}
			}
		}
		
		// The parent holds position and rotation, and the camera sits on its local -z axis at the
		// interpolated distance.
		ControllingCamera.transform.parent.position = Vector3.Lerp(OriginalPosition,TargetPosition,Interpolator);
		ControllingCamera.transform.parent.rotation = Quaternion.Slerp(OriginalOrientation,TargetOrientation,Interpolator);
		ControllingCamera.transform.localPosition = new Vector3(0,0,-Mathf.Lerp(OriginalDistance,TargetDistance,Interpolator));
		
		//call the parent's OnUpdate function.
		base.OnUpdate();
	}
}
