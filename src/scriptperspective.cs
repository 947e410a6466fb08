/*
 * Moves the main camera's rig so that a chosen object, a filtered set of scene objects or the
 * whole scene fills the view from a named angle, and blocks the script while it does so. Begin
 * resolves the target and gathers renderer bounds into a box. It turns that box into a centre
 * point, a viewing distance and an orientation. OnUpdate then eases the rig's parent transform and
 * the camera's local offset from the recorded starting pose toward that goal over two seconds, and
 * calls Finished at the end. The static Apply methods run Begin and a single OnUpdate with the
 * clock wound back, so the move lands at once, while Standalone hands a configured step to
 * StandaloneScriptPoint.
 */
using UnityEngine;
using UnityEngine.VR;

public class scriptperspective : ScriptStep  {

	/// <summary>
	/// Accepts "given", "selected", "*" plus an Identity name, "#" plus a numeric id, the keywords
	/// everything, all, fadeexcepted or first, or any other text for the search index. An empty
	/// string fails when Begin reads its first character.
	/// </summary>
	public string target = "Everything";
	/// <summary>
	/// Matched case-insensitively against the switch in Begin. The chosen rotation is composed onto
	/// a look back along the target's forward axis, except for "auto", which uses its own fixed
	/// tilt when there is a target.
	/// </summary>
	public string angle = "45deg";
	
	/// <summary>
	/// Kept as text: "-1" leaves the fitted distance alone, and any other value is parsed as a
	/// float and replaces that distance only when it is greater than zero.
	/// </summary>
	public string Distance = "-1";

	Vector3 TargetPosition;
	Vector3 OriginalPosition;
	
	float OriginalDistance;
	float TargetDistance;
	
	/// <summary>
	/// Holds the transform of the resolved target. OnUpdate adds its movement since TrackLastPos to
	/// TargetPosition, so the view follows an object that moves during the transition.
	/// </summary>
	Transform TrackChanges;
	Vector3 TrackLastPos = Vector3.zero;
	
	Quaternion TargetOrientation;
	Quaternion OriginalOrientation;
	
	/// <summary>
	/// Holds the time the transition started. OnUpdate maps the two seconds after it onto 0..1 and
	/// sets it to -1 once the move completes.
	/// </summary>
	float Timing = -1;
	
	public GameObject specifictarget;
	


	/// <summary>
	/// The camera's parent receives position and rotation, while the camera itself only gets a
	/// local offset along z that sets the viewing distance.
	/// </summary>
	Transform ObjectToMove;
	Transform CameraToMove;
	
	
	/// <summary>
	/// Runs the step synchronously: with Timing two seconds back, the single OnUpdate call sees
	/// ftime at 1 and places the rig at the final pose at once instead of animating.
	/// </summary>
	public static void Apply(string Target,string Angle = "auto") {
		scriptperspective LookAt = new scriptperspective ();
		LookAt.target = Target;
		LookAt.angle = Angle;
		LookAt.Begin ();
		// A target that is not found finishes the step in Begin, with no camera to move.
		if (LookAt.Complete) return;
		LookAt.Timing = Time.time-2.0f;
		LookAt.OnUpdate ();	
		ControlSystem.Tare();
	}

	/// <summary>
	/// Gives the same immediate placement for an object passed in directly through specifictarget.
	/// </summary>
	public static void Apply(GameObject Target,string Angle = "auto") {
		scriptperspective LookAt = new scriptperspective ();
		LookAt.specifictarget = Target;
		LookAt.angle = Angle;
		LookAt.target = "given";
		LookAt.Begin ();
		LookAt.Timing = Time.time-2.0f;
		LookAt.OnUpdate ();
		ControlSystem.Tare();
	}
	
	/// <summary>
	/// Configures the step like Apply but passes it to StandaloneScriptPoint.RunScriptStep rather
	/// than calling Begin and OnUpdate here.
	/// </summary>
	public static void Standalone(GameObject Target,string Angle = "auto") {
		scriptperspective LookAt = new scriptperspective ();
		LookAt.specifictarget = Target;
		LookAt.angle = Angle;
		LookAt.target = "given";
		StandaloneScriptPoint.RunScriptStep (LookAt);
	}
	public static void Standalone(string Target,string Angle = "auto") {
		scriptperspective LookAt = new scriptperspective ();
		LookAt.target = Target;
		LookAt.angle = Angle;
		StandaloneScriptPoint.RunScriptStep (LookAt);
	}
	
	
	/// <summary>
	/// Decides which objects count toward the everything, all and fadeexcepted bounds. It leaves
	/// out inactive objects, objects carrying DynamicPath, FollowPosition or IgnorePosition,
	/// objects on layer 14, and objects whose grandparent has an Identity.
	/// </summary>
	public static bool FilterObject(GameObject G) {
		if (!G.activeInHierarchy) {
			return false;
		}
		if (!G.activeSelf)
		{
			return false;
		}
		
				
		MonoBehaviour cmp = G.GetComponent<DynamicPath> ();
		if (cmp != null)
			return false;
		cmp = G.GetComponent<FollowPosition> ();
		if (cmp != null)
			return false;
		if (G.layer == 14)
			return false;


		cmp = G.GetComponent<IgnorePosition> ();
		 if (cmp != null)
			return false;


		// Only the grandparent is checked, so an object directly under an Identity passes this
		// test.
		if (G.transform.parent != null)
		if (G.transform.parent.parent != null)
		if (G.transform.parent.parent.GetComponent<Identity>() != null)
			return false;

		return true;
	}
	/// <summary>
	/// Resolves the target and computes the end pose without moving anything. A failed direct
	/// lookup calls Finished and returns before any camera state is read.
	/// </summary>
	public override void Begin ()
	{
		this.Timing = Time.time;
		Blocking = true;
		GameObject targetObj = null;

		bool DirectLookup = false;

		if (target == "given") {
			targetObj = specifictarget;
		}
		
		if (target == "selected") {
			VEMouseUI control = Camera.main.GetComponent<VEMouseUI>();
			if (control!=null) {
				targetObj = control.GetSelection();

			}
			if (targetObj != null) DirectLookup = true;
		}

		
		if (DirectLookup == false) {
			// A leading '*' strips the prefix from target itself, so the keyword checks below see
			// the bare name; the first Identity whose Name matches exactly is used.
			if (target [0] == '*') {
				DirectLookup = true;
				target = target.Substring (1);
				Identity[] idsa = GameObject.FindObjectsOfType<Identity> ();
				foreach (Identity ida in idsa) {
					if (ida.Name == target) {
						targetObj = ida.gameObject;
						break;

					}
				}
			}

			// '#' parses the rest as an integer, which throws if it is not numeric, and matches
			// only non-secondary identities by ARDIID.
			if (target [0] == '#') {
				DirectLookup = true;
				int tar = int.Parse (target.Substring (1));
				Identity[] idsb = GameObject.FindObjectsOfType<Identity> ();
				foreach (Identity ida in idsb) {
					if (ida.ARDIID == tar && ida.Secondary==false) {
						targetObj = ida.gameObject;
						break;
						
					}
				}
			}
		}
		// Other text goes to the search index and only the first result is taken; with no results
		// targetObj stays null and, unlike a direct lookup, no error is logged.
		if (DirectLookup == false) {
			SearchIndex search = DataCore.GetCore().GetComponent<SearchIndex>();
			if (search != null)
			{
				SearchIndex.SearchResult[] results = search.SearchFor(target, false, true);
				if (results.Length > 0) {
					targetObj=results[0].GO;
				}
				
			}
		}
		
		if (DirectLookup == true) {
			if (targetObj == null) {
				Finished();
				Debug.LogError("Unable To Find Specified Object");
				return;
				
			}

			// Climbs until the object's parent is a root, so a part deep in a hierarchy is
			// replaced by the top-level child under that root. A root object itself stays as it
			// is.
			while (targetObj.transform.parent != null) {
				if (targetObj.transform.parent.parent == null) {
					break;
				}
				targetObj = targetObj.transform.parent.gameObject;
			}
		}

		// With VR enabled and a headset present, any requested angle becomes the straight front
		// view.
		if (VRSettings.enabled && VRDevice.isPresent) {
			angle = "front";
		}


		// The starting pose combines the parent's position, the camera's world rotation and the
		// length of its local offset, which are the three values OnUpdate interpolates.
		OriginalPosition = Camera.main.transform.parent.position;
		OriginalOrientation = Camera.main.transform.rotation;
		OriginalDistance = Camera.main.transform.localPosition.magnitude;
		
		switch (angle.ToLower ()) {
		case "45deg":
			TargetOrientation = Quaternion.Euler (new Vector3 (45, 45, 0));
			break;
		case "auto":
			TargetOrientation = Quaternion.Euler (new Vector3 (45, 45, 0));
			break;
		case "above":
		case "top":
			TargetOrientation = Quaternion.Euler (90, 0, 0);
			break;
		case "below":
		case "under":
			TargetOrientation = Quaternion.Euler (-90, 0, 0);
			break;
		case "right":
			TargetOrientation = Quaternion.Euler (0, 90, 0);
			break;
		case "left":
			TargetOrientation = Quaternion.Euler (0, -90, 0);
			break;
		case "front":
			TargetOrientation = Quaternion.Euler (0, 0, 0);
			break;
		case "rear":
			TargetOrientation = Quaternion.Euler (0, 180, 0);
			break;
		}
		
		string tgt = target.ToLower ();

		TargetPosition = OriginalPosition;
		TargetDistance = OriginalDistance;
		// These sentinels mark an empty box: any real bound replaces them, and the test on max.x
		// further down tells whether anything was collected.
		Vector3 min = new Vector3(99999,99999,99999);
		Vector3 max = new Vector3(-99999,-999999,-999999);
		
		
		bool found = false;
		
		if (targetObj != null) {
			GameObject tg = targetObj;
			if (tg.GetComponent<Renderer>() != null) {
				Bounds b = tg.GetComponent<Renderer>().bounds;
				if (b.min.x < min.x) min.x = b.min.x;
				if (b.max.x > max.x) max.x = b.max.x;			
				
				if (b.min.z < min.z) min.z = b.min.z;
				if (b.max.z > max.z) max.z = b.max.z;		
				
				if (b.min.y < min.y) min.y = b.min.y;
				if (b.max.y > max.y) max.y = b.max.y;			
			}
			
			
			Renderer[] rnd = tg.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in rnd) {
				// Child renderers count only when they share the target's layer.
				if (r.gameObject.layer != tg.layer)
					continue;
				Bounds b = r.bounds;
				if (b.min.x < min.x) min.x = b.min.x;
				if (b.max.x > max.x) max.x = b.max.x;			
				
				if (b.min.z < min.z) min.z = b.min.z;
				if (b.max.z > max.z) max.z = b.max.z;	
				
				if (b.min.y < min.y) min.y = b.min.y;
				if (b.max.y > max.y) max.y = b.max.y;	
			}
			
			// Fires only when real bounds were collected but have zero width and height; with no
			// renderers at all the sentinels differ and this branch is skipped.
			if (min.x == max.x && min.y == max.y) {
				min = tg.transform.position;
				max = tg.transform.position;
				Debug.LogError ("Asset Has No Bounds - Center on it's specific position.");
			}

			found = true;
		}
		
		// Each keyword adds to any box already built from targetObj. "everything" takes every
		// object FilterObject accepts, while "all" and "fadeexcepted" also skip the Environment
		// tag, and the latter looks only at FaderSystem's exception list.
		if (tgt == "everything") {
			GameObject[] objs = GameObject.FindObjectsOfType<GameObject> ();
			foreach (GameObject O in objs) {
				if (!FilterObject(O))
				{
					continue;
				}

				if (O.GetComponent<Renderer>() != null) {
					Bounds b = O.GetComponent<Renderer>().bounds;
					
					if (b.min.x < min.x) min.x = b.min.x;
					if (b.max.x > max.x) max.x = b.max.x;			
					
					if (b.min.z < min.z) min.z = b.min.z;
					if (b.max.z > max.z) max.z = b.max.z;	
					
					if (b.min.y < min.y) min.y = b.min.y;
					if (b.max.y > max.y) max.y = b.max.y;	
					}
				
			}
		}

		GameObject leftObject = null;
		GameObject rightObject = null;
		
		if (tgt == "all") {
			GameObject[] objs = GameObject.FindObjectsOfType<GameObject> ();
			foreach (GameObject O in objs) {
				if (!FilterObject(O))
				{
					continue;
				}
				if (O.tag=="Environment") continue;
				if (O.GetComponent<Renderer>() != null) {
					Bounds b = O.GetComponent<Renderer>().bounds;
					
					if (b.min.x < min.x) {
						leftObject = O;
						min.x = b.min.x;
					}
					if (b.max.x > max.x) { 
						rightObject = O;
						max.x = b.max.x;			
					}
					
					if (b.min.z < min.z) min.z = b.min.z;
					if (b.max.z > max.z) max.z = b.max.z;	
					
					if (b.min.y < min.y) min.y = b.min.y;
					if (b.max.y > max.y) max.y = b.max.y;	
				}
				
			}
		}
		
		if (tgt == "fadeexcepted")
		{
			FaderSystem fs = DataCore.GetCore().GetComponent<FaderSystem>();
			GameObject[] objs = fs.Exceptions.ToArray();
			
			foreach (GameObject O in objs) {
				if (!FilterObject(O))
				{
					continue;
				}
				if (O.tag=="Environment") continue;
				if (O.GetComponent<Renderer>() != null) {
					Bounds b = O.GetComponent<Renderer>().bounds;
					
					if (b.min.x < min.x) {
						leftObject = O;
						min.x = b.min.x;
					}
					if (b.max.x > max.x) { 
						rightObject = O;
						max.x = b.max.x;			
					}
					
					if (b.min.z < min.z) min.z = b.min.z;
					if (b.max.z > max.z) max.z = b.max.z;	
					
					if (b.min.y < min.y) min.y = b.min.y;
					if (b.max.y > max.y) max.y = b.max.y;	
				}
				
			}
		}
		
		if (max.x != -99999) {
			
			Vector3 SizeBuild = max-min;
			
			// Each axis gives the distance at which half its size fits in half the field of view.
			// With a field of view of 60 and a width of 10, 5 / tan(30°) is about 8.66, and the
			// largest axis times 1.5 gives roughly 13.
			float VertX = (SizeBuild.x / 2) / Mathf.Tan ((Camera.main.fieldOfView / 2) * Mathf.Deg2Rad);
			float VertY = (SizeBuild.y / 2) / Mathf.Tan ((Camera.main.fieldOfView / Camera.main.aspect / 2) * Mathf.Deg2Rad);
			float VertZ = (SizeBuild.z / 2) / Mathf.Tan ((Camera.main.fieldOfView/2) * Mathf.Deg2Rad);
			
			TargetDistance = Mathf.Max (VertX, VertY, VertZ) * 1.5f;
			// A zero-size box, as in the no-bounds case above, falls back to a distance of 15.
			if (TargetDistance == 0)
				TargetDistance = 15;
			TargetPosition = new Vector3(min.x + (SizeBuild.x/2 ),min.y + (SizeBuild.y/2 ),min.z + (SizeBuild.z/2 ));
		}
		
		// "first" keeps the rig where it is and pulls the camera in to its pivot.
		if (tgt == "first") {
			TargetDistance = 0;
			TargetPosition = OriginalPosition;
		}
		
		GameObject targetGO = targetObj;
		if (targetObj != null) {
			Identity id = targetObj.GetComponent<Identity> ();
			if (id != null) {
				// For a secondary identity, the nearest ancestor with a non-secondary Identity
				// becomes the orientation reference and the view pulls back by another quarter. If
				// no such ancestor exists, targetGO stays the original object.
				if (id.Secondary) {
					for (Transform T = targetObj.transform; T!= null;T = T.parent)
					{
						id = T.gameObject.GetComponent<Identity> ();
						if (id != null)
						{
							if (id.Secondary == false)
								break;
						}
						
					}
					
					if (id != null)
					if (id.Secondary == false)
					{
						targetGO = id.gameObject;
						TargetDistance *= 1.25f;
					}
					
				}
			}
		}

		// Applied after the 1.25 factor, so an explicit distance is used exactly as given.
		if (Distance != "-1") {
			float numD = float.Parse(Distance);
			if (numD > 0)
			TargetDistance = numD;
		}


		if (targetObj != null) {
			TrackChanges = targetObj.transform;
			TrackLastPos = TrackChanges.transform.position;
		}
		
		// "auto" looks back along the target's forward axis with world up and adds a fixed 20°
		// tilt and turn. Named angles are composed on the target's own frame, or on the world
		// frame when there is no target.
		if ( targetObj != null && angle.ToLower () == "auto") {
			TargetOrientation = Quaternion.LookRotation(-targetGO.transform.forward,Vector3.up);
			TargetOrientation *= Quaternion.Euler (20, 20, 0);
		} else {
			Quaternion AngleOffset = TargetOrientation;
			if (targetGO == null)
				TargetOrientation = Quaternion.LookRotation(-Vector3.forward,Vector3.up);
			else TargetOrientation = Quaternion.LookRotation(-targetGO.transform.forward,targetGO.transform.up);
			TargetOrientation *= AngleOffset;
			
			
		}

		CameraToMove = Camera.main.transform;
		ObjectToMove = CameraToMove.parent;
	}
	public override void OnUpdate ()
	{
		// Dividing by 2 makes the move last two seconds; SmoothStep clamps the value to 0..1 and
		// eases both ends.
		float ftime = (Time.time - Timing)/2;
		ftime = Mathf.SmoothStep (0, 1, ftime);
		// When the target moves, the end point shifts by the same amount, measured against the
		// last seen position.
		if (TrackChanges != null)
		if (TrackChanges.position != TrackLastPos) {
			TargetPosition += TrackChanges.position - TrackLastPos;
			TrackLastPos = TrackChanges.position;
		}
		// On completion the final pose is set and Finished is called, but the interpolation below
		// still runs with ftime at 1, so its values are the ones that remain.
		if (ftime >= 1) {
			ftime = 1;
			Timing = -1;
			ObjectToMove.position = TargetPosition;
			ObjectToMove.rotation = TargetOrientation;
			CameraToMove.localPosition = new Vector3(0,0,TargetDistance);
			ControlSystem.Tare();
			Finished ();
		}
		ObjectToMove.position = Vector3.Lerp(OriginalPosition,TargetPosition,ftime);
		ObjectToMove.rotation = Quaternion.Slerp(OriginalOrientation,TargetOrientation,ftime);
		CameraToMove.localPosition = new Vector3(0,0,-Mathf.Lerp(OriginalDistance,TargetDistance,ftime));
		
		base.OnUpdate ();
	}
}
