/*
 * Runs a step-by-step on-screen workflow for drawing a path between two scene objects and posting
 * it to a server. StartConnecting arms the state machine. OnGUI then draws one panel per state,
 * and its buttons move State from choosing a target, through an optional relationship or
 * copy-source choice, to start point, end point and drawing or editing. Update handles the raycast
 * clicks, the snapped placement of new points, the dragging of edit handles, and a two-second
 * camera-rig move timed by TransitionTime. While drawing or editing, the path lives as the
 * GameObject array LEA.WorldPoints, which the helpers grow, shrink and rebuild. FinishDrawing
 * turns the path into a string and starts SaveConnectionPoints, and Completed then resets the
 * shared fields' session.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
public class ConnectionEditor : MonoBehaviour {

	/// <summary>
	/// Set by StartConnecting and read by nearly every later step, so no panel or Update branch may
	/// run before it is assigned.
	/// </summary>
	private GameObject StartPoint;
	/// <summary>
	/// The destination object, chosen on the ChooseType panel; later steps use it to fly the
	/// camera, parent the end point and fill the save form.
	/// </summary>
	private GameObject Target;
	/// <summary>
	/// ExitPoint and EntryPoint are the path's two ends, either existing children of the assets or
	/// new objects named "&lt;StartPoint name&gt; Link"; that suffix is how Completed and the
	/// Cancel button tell created ends from existing ones.
	/// </summary>
	private GameObject ExitPoint;
	private GameObject EntryPoint;

	/// <summary>
	/// ColliderMask filters the click raycasts that pick surface points for the start and end,
	/// EditorMask the Drawing-state raycast and WidgetMask the Editing-state raycast.
	/// </summary>
	public LayerMask ColliderMask;
	public LayerMask EditorMask;
	public LayerMask OffsetMask;
	public LayerMask WidgetMask;
	/// <summary>
	/// These three are handed to LEA only when a copied path is opened for editing in the Copy
	/// panel.
	/// </summary>
	public Material PointEditMaterial;
	public Mesh PointEditMesh;
	public GameObject PointEditWidget;

	/// <summary>
	/// -1 means no camera transition is running; any other value is the Time.time it began, and
	/// Update keeps working while it is set even when State is Inactive.
	/// </summary>
	float TransitionTime = -1;

	CurrentState State = CurrentState.Inactive;
	/// <summary>
	/// Lerp ends for the camera rig, which is Camera.main's parent transform.
	/// </summary>
	Vector3 OriginalPos = Vector3.zero;
	Vector3 DestinationPos = Vector3.zero;

	float OriginalOffset = 0;
	float DestinationOffset = 0;

	/// <summary>
	/// Which handle axis is being dragged in Editing, with none meaning no drag. The base is the
	/// mouse position at press, the original position is the grabbed handle's world position at
	/// press, and the object is that handle.
	/// </summary>
	MovementDirection PointMovement = MovementDirection.none;
	Vector3 PointMovementBase = Vector3.zero;
	Vector3 PointMovementOriginalPos = Vector3.zero;
	GameObject PointMovementObject = null;

	public Material OtherRelationshipMaterial;

	/// <summary>
	/// Rebuilt on each handle press; holds the other path points that share a coordinate with the
	/// grabbed one, so they follow it on that axis.
	/// </summary>
	List<LinkedPoint> LinkedPoints;

	/// <summary>
	/// Pairs a path point with the axis on which it matched; a point matching on two axes is listed
	/// twice, once per axis.
	/// </summary>
	class LinkedPoint {
		public GameObject Point;
		public LinkType By = LinkType.z;
		public LinkedPoint (GameObject P, LinkType L) {
			By = L;
			Point = P;
		}
		public enum LinkType {x,y,z}
	}
	
	/// <summary>
	/// One parsed line of the server reply in SaveConnection: its ID, its position, and the anchor
	/// number parsed from an "A" condition, left 0 otherwise.
	/// </summary>
	class Chunk {
		public Vector3 Vector;
		public int ID;
		public int Anchor;
		public Chunk () {}
	}

	/// <summary>
	/// Preview sphere showing where a click would place a point; it is created on first hover and
	/// destroyed whenever a point is placed.
	/// </summary>
	GameObject Marker;

	/// <summary>
	/// Screen position at mouse-down; a point is placed on mouse-up only if the mouse has moved no
	/// more than one pixel since then.
	/// </summary>
	Vector3 MouseClickPos = Vector3.zero;

	/// <summary>
	/// Camera-rig rotation captured when the start point is chosen; BeginDrawing turns the rig back
	/// to it.
	/// </summary>
	Quaternion StartPointRotation = Quaternion.identity;
	Quaternion OriginalRotation = Quaternion.identity;
	Quaternion DestinationRotation = Quaternion.identity;

	enum MovementDirection {none,right,up,forward}

	/// <summary>
	/// Only sets state, so the ChooseType panel shows on the next OnGUI. SaveDetail is reset
	/// because a cancelled earlier session may have left it false.
	/// </summary>
	public void StartConnecting (GameObject Origin) {
		State = CurrentState.ChooseType;
		StartPoint = Origin;
		SaveDetail = true;
	}

	/// <summary>
	/// Normal flow is ChooseType, then ChooseRel if several relationships exist, then Copy if a
	/// copy source exists, then ChooseStartPoint, ChooseEndPoint and Drawing; Copy can jump
	/// straight to Editing.
	/// </summary>
	enum CurrentState {Inactive,ChooseType,ChooseRel,ChooseStartPoint,Copy,Drawing,Editing,ChooseEndPoint};

	Vector3 InitialTouch = Vector3.zero;
	/// <summary>
	/// Origin for shift axis-locking in PointClipper; it starts at the exit point and moves to each
	/// newly placed point.
	/// </summary>
	Vector3 OriginalExtrudePos = Vector3.zero;
	Vector3 LastExtrudePos = Vector3.zero;

	bool Extruding = false;

	/// <summary>
	/// World-unit distance within which a coordinate snaps to a snap point or to the entry point.
	/// </summary>
	float ClampThreshold = 0.25f;
	bool PointDropped = false;

	LinkEditorAdjustable LEA;
	GameObject LineEditControl;
	public GameObject LineEditPrefab;

	/// <summary>
	/// Later points of StartPoint's other stored relationship paths, filled by BeginDrawing and
	/// matched against in PointClipper.
	/// </summary>
	List<Vector3> SnapPoints = new List<Vector3> ();

	/// <summary>
	/// Returns a snapped copy of a hit position. With shift held, only the largest-magnitude
	/// component of the offset from OriginalExtrudePos is kept; an offset of (3, 1, -0.5) becomes
	/// (3, 0, 0). Each coordinate within ClampThreshold of a snap point is then replaced, skipping
	/// the axes zeroed by the lock, and finally the entry point's coordinates are applied.
	/// EntryPoint must be set, which holds in the Drawing state that calls this.
	/// </summary>
	Vector3 PointClipper (Vector3 StrikePos) {

		bool AxisOK = false;
		bool AltMethodY = false;
		bool AxisClamped = false;

		// Now, check the NEXT shift key, which controls vector fixing
		if (Input.GetKey (KeyCode.RightShift) || Input.GetKey (KeyCode.LeftShift)) {

			// Vector
			Vector3 Pos = StrikePos - OriginalExtrudePos;

			Vector3 OutputPos = Pos;

			Vector3 AbsPos = new Vector3 (Mathf.Abs (Pos.x), Mathf.Abs (Pos.y), Mathf.Abs (Pos.z));

			// Strict comparisons send ties to the z branch, so an offset of (2, 2, 0) becomes (0,
			// 0, 0).
			if (AbsPos.x > AbsPos.y && AbsPos.x > AbsPos.z) {
				OutputPos = new Vector3 (Pos.x, 0, 0);
				// The flags name the axes that snap points must not touch: here y and z, which the
				// lock has zeroed, so only x can still snap.
				AltMethodY = true;
				AxisClamped = true;
			} else if (AbsPos.y > AbsPos.z && AbsPos.y > AbsPos.x) {
				OutputPos = new Vector3 (0, Pos.y, 0);
				AxisOK = true;
				AxisClamped = true;
			} else {
				OutputPos = new Vector3 (0, 0, Pos.z);
				AltMethodY = true;
				AxisOK = true;
			}
			StrikePos = OriginalExtrudePos + OutputPos;
		}

		// Each snap point within range overwrites the coordinate, so when several qualify the last
		// one in the list wins.
		foreach (Vector3 V in SnapPoints) {
			if (Mathf.Abs (StrikePos.x - V.x) < ClampThreshold && !AxisOK) {
				StrikePos.x = V.x;
			}
			if (Mathf.Abs (StrikePos.y - V.y) < ClampThreshold && !AltMethodY) {
				StrikePos.y = V.y;
			}
			if (Mathf.Abs (StrikePos.z - V.z) < ClampThreshold && !AxisClamped) {
				StrikePos.z = V.z;
			}
		}

		// Clamp against target point
		Vector3 TargetEndPos = EntryPoint.transform.position;
		
		// This runs last and ignores the lock flags, so the entry point's coordinates take
		// precedence over snap points and can also move a locked axis.
		if (Mathf.Abs (StrikePos.x - TargetEndPos.x) < ClampThreshold) {
			StrikePos.x = TargetEndPos.x;
		}
		if (Mathf.Abs (StrikePos.y - TargetEndPos.y) < ClampThreshold) {
			StrikePos.y = TargetEndPos.y;
		}
		if (Mathf.Abs (StrikePos.z - TargetEndPos.z) < ClampThreshold) {
			StrikePos.z = TargetEndPos.z;
		}
		
		return StrikePos;
	}

	/// <summary>
	/// The state blocks are separate ifs; the start and end blocks return after changing State so
	/// the next block does not act on the same click in that frame.
	/// </summary>
	void Update () {
		if (State == CurrentState.Inactive && TransitionTime == -1) {
			return;
		}
		// Input.mousePosition counts y from the bottom while GUI rects count from the top, so y is
		// flipped as Screen.height minus y before the blockout test.
		if (State == CurrentState.ChooseStartPoint) {
			// Check for click
			// Clicks on the wizard's box belong to its buttons.
			if (Input.GetMouseButtonDown (0) && ControlSystem.BlockoutTest (new Vector2 (Input.mousePosition.x, Screen.height - Input.mousePosition.y))) {
				Ray R = Camera.main.ScreenPointToRay (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0));
				
				RaycastHit Hit = new RaycastHit ();
				if (Physics.Raycast (R, out Hit, 50000, ColliderMask)) {
					

					// The new exit is parented to StartPoint at the hit point; LookRotation points
					// its forward along the surface normal, and the extra 90-degree x turn puts
					// its up axis there instead.
					ExitPoint = new GameObject ();
					ExitPoint.name = StartPoint.name + " Link";
					ExitPoint.transform.parent = StartPoint.transform;

					ExitPoint.transform.position = Hit.point;
					ExitPoint.transform.rotation = Quaternion.LookRotation (Hit.normal) * Quaternion.Euler (new Vector3 (90, 0, 0));
					ExitPoint.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);

					State = CurrentState.ChooseEndPoint;

					OriginalExtrudePos = ExitPoint.transform.position;

					// Starts a camera move toward Target; both rotation ends are the current one,
					// so only position changes.
					TransitionTime = Time.time;

					OriginalPos = Camera.main.transform.parent.position;
					DestinationPos = Target.transform.position;
					OriginalRotation = Camera.main.transform.parent.rotation;
					DestinationRotation = Camera.main.transform.parent.rotation;
					StartPointRotation = Camera.main.transform.parent.rotation;
					return;
				}
			}
		}
		if (State == CurrentState.ChooseEndPoint) {

			// Check for click
			// Clicks on the wizard's box belong to its buttons.
			if (Input.GetMouseButtonDown (0) && ControlSystem.BlockoutTest (new Vector2 (Input.mousePosition.x, Screen.height - Input.mousePosition.y))) {
				Ray R = Camera.main.ScreenPointToRay (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0));
				
				RaycastHit Hit = new RaycastHit ();
				if (Physics.Raycast (R, out Hit, 50000, ColliderMask)) {
					

					// Parented to Target so it moves with that asset; the state change and
					// BeginDrawing follow in the same frame.
					EntryPoint = new GameObject ();
					EntryPoint.name = StartPoint.name + " Link";
					EntryPoint.transform.parent = Target.transform;

					EntryPoint.transform.position = Hit.point;
					EntryPoint.transform.rotation = Quaternion.LookRotation (Hit.normal) * Quaternion.Euler (new Vector3 (90, 0, 0));
					EntryPoint.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);

					State = CurrentState.Drawing;

					BeginDrawing ();
					return;
				}
			}
		}

		// Editing a copied path: hovering the handle layer shows the marker, pressing a named
		// handle starts an axis drag, and holding the button moves the point.
		if (State == CurrentState.Editing) {
			Ray ray = Camera.main.ScreenPointToRay (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0));
			
			RaycastHit Hit = new RaycastHit ();
			if (Physics.Raycast (ray, out Hit, 50000, WidgetMask)) {
				Vector3 Pos = Hit.point;
				Vector3 Normal = Hit.normal;

				if (Input.GetMouseButtonDown (0)) {
					Object.Destroy (Marker);
					Marker = null;
					Debug.LogWarning ("Placing Point Here...");
				} else {
					if (Marker == null) {
						Marker = GameObject.CreatePrimitive (PrimitiveType.Sphere);
					}
					Marker.transform.position = Pos;
					Marker.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
				}


				// Mouse clicking
				if (Input.GetMouseButtonDown (0)) {
					
					// Handle collider names pick the axis; any other name leaves PointMovement as
					// it was but still records the base, object and linked points below.
					if (Hit.collider.name == "Right") {
						PointMovement = MovementDirection.right;
					}
					if (Hit.collider.name == "Upwards") {
						PointMovement = MovementDirection.up;
					}
					if (Hit.collider.name == "Forwards") {
						PointMovement = MovementDirection.forward;
					}
					
					
					
					PointMovementBase = Input.mousePosition;
					PointMovementOriginalPos = Hit.collider.gameObject.transform.position;
					PointMovementObject = Hit.collider.gameObject;
					LinkedPoints = new List<LinkedPoint> ();
					// Links are found against the handle's own world position, within 0.01 on each
					// axis; the handle's grandparent is the point root that the drag moves.
					foreach (GameObject a in LEA.WorldPoints) {
						// The grabbed point's own root is skipped.
						if (a == Hit.collider.gameObject.transform.parent.parent.gameObject) {
							continue;
						}
						if (Mathf.Abs (a.transform.position.x - PointMovementOriginalPos.x) < 0.01f) {
							LinkedPoints.Add (new LinkedPoint (a, LinkedPoint.LinkType.x));
						}
						if (Mathf.Abs (a.transform.position.y - PointMovementOriginalPos.y) < 0.01f) {
							LinkedPoints.Add (new LinkedPoint (a, LinkedPoint.LinkType.y));
						}
						if (Mathf.Abs (a.transform.position.z - PointMovementOriginalPos.z) < 0.01f) {
							LinkedPoints.Add (new LinkedPoint (a, LinkedPoint.LinkType.z));
						}
					}
					// Marks the click as taken with ControlSystem; the Drawing block reads this
					// back through ConsumedMouseInput.
					ControlSystem.ConsumeMouseInput ();
				}
			}

			// Mouse movement
			if (PointMovement != MovementDirection.none) {

				// Release
				if (!Input.GetMouseButton (0)) {
					// Releasing the button ends the drag; the linked list stays until the next
					// press replaces it.
					PointMovement = MovementDirection.none;
					PointMovementObject = null;
				} else {
					// Distance across
					float MouseWidth = (Input.mousePosition - PointMovementBase).magnitude;
					if (PointMovement == MovementDirection.forward || PointMovement == MovementDirection.right) {
						if (Input.mousePosition.x - PointMovementBase.x < 0) {
							MouseWidth = -MouseWidth;
						}
					} else {
						if (Input.mousePosition.y - PointMovementBase.y < 0) {
							MouseWidth = -MouseWidth;
						}
					}
					// Axis move
					Vector3 Vector = Vector3.zero;
					Vector3 NewPos = Vector3.zero;
					switch (PointMovement) {
					case MovementDirection.forward:
						Vector = PointMovementObject.transform.forward;
						break;
					case MovementDirection.up:
						Vector = PointMovementObject.transform.up;
						
						break;
					case MovementDirection.right:
						// The right handle moves along the handle's negative right axis.
						Vector = -PointMovementObject.transform.right;
						break;
					}
					NewPos = PointMovementOriginalPos + (Vector * MouseWidth * 0.01f);
					// Skipping an unchanged position avoids moving linked points and rebuilding
					// when the mouse has not moved.
					if (PointMovementObject.transform.parent.parent.position != NewPos) {
						PointMovementObject.transform.parent.parent.position = NewPos;
						// Linked points copy only the coordinate they matched on, so they stay
						// aligned with the dragged point on that axis.
						foreach (LinkedPoint P in LinkedPoints) {
							switch (P.By) {
							case LinkedPoint.LinkType.x:
								P.Point.transform.position = new Vector3 (NewPos.x,
				                                    P.Point.transform.position.y, 
				                                    P.Point.transform.position.z);
								break;
							case LinkedPoint.LinkType.y:
								P.Point.transform.position = new Vector3 (P.Point.transform.position.x, 
				                                    NewPos.y, 
				                                    P.Point.transform.position.z);
								break;
							case LinkedPoint.LinkType.z:
								P.Point.transform.position = new Vector3 (P.Point.transform.position.x,
				                                    P.Point.transform.position.y, 
				                                    NewPos.z);
								break;

							}
						}

						LEA.Rebuild ();
					}
					ControlSystem.ConsumeMouseInput ();
				}
			}
		}

		// Adjusting
		if (State == CurrentState.Drawing) {
			// Ctrl or Command with C removes the last point; at least one point, the first, always
			// remains, and the edit control moves to the new last point.
			if (Input.GetKey (KeyCode.LeftControl) || 
			    Input.GetKey (KeyCode.RightControl) ||
				Input.GetKey (KeyCode.LeftCommand) || 
			    Input.GetKey (KeyCode.RightCommand)) {
				if (Input.GetKeyDown (KeyCode.C)) {
					if (LEA.WorldPoints.Length > 1) {
						GameObject[] ODL = new GameObject[LEA.WorldPoints.Length - 1];
						for (int i=0; i<LEA.WorldPoints.Length-1; i++) {
							ODL [i] = LEA.WorldPoints [i];
						}
						LEA.WorldPoints = ODL;
						LineEditControl.transform.position = ODL [ODL.Length - 1].transform.position;
						LEA.Rebuild ();
					}
				}
			
			}



			Ray ray = Camera.main.ScreenPointToRay (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0));
			
			RaycastHit Hit = new RaycastHit ();
			if (Physics.Raycast (ray, out Hit, 50000, EditorMask)) {
				Vector3 Pos = Hit.point;
				Vector3 Normal = Hit.normal;

				// The press position is recorded so that the release can tell a click from a drag.
				if (Input.GetMouseButtonDown (0)) {
					MouseClickPos = Input.mousePosition;
				}

				if (Input.GetMouseButtonUp (0)) {
					// A click already taken, for example by a GUI control, places nothing.
					if (ControlSystem.ConsumedMouseInput ()) {
						return;
					}
					if ((MouseClickPos - Input.mousePosition).magnitude > 1) {
						return;
					}
					Debug.LogWarning ("Placing Point Here...");

					ControlSystem.ConsumeMouseInput ();

					bool Placed = false;


					if (!Placed) {
						// The same snapping used for the hover marker, so the placed point lands
						// where the marker showed.
						Pos = PointClipper (Pos);
						
						GameObject NL = new GameObject ();
						// The new point goes where the marker shows, at the snapped Pos.
						NL.transform.position = Pos;
						NL.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
						
						
						
						// Arrays are copied into a one-longer array to append; LEA gets a new
						// array rather than an edited one.
						GameObject[] OD = new GameObject[LEA.WorldPoints.Length + 1];
						
						for (int i=0; i<LEA.WorldPoints.Length; i++) {
							OD [i] = LEA.WorldPoints [i];
						}
						OD [LEA.WorldPoints.Length] = NL;
						LEA.WorldPoints = OD;
						Placed = true;
						LineEditControl.transform.position = Pos;
					}

					// The next shift-locked segment measures from this point.
					OriginalExtrudePos = Pos;

					Object.Destroy (Marker);
					Marker = null;
					LEA.Rebuild ();

				} else {
					// Hover preview: the marker follows the snapped position until the next
					// release.
					if (Marker == null) {
						Marker = GameObject.CreatePrimitive (PrimitiveType.Sphere);
					}
					Pos = PointClipper (Pos);
					Marker.transform.position = Pos;
					Marker.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
				}
			}
		}

		// Transitions
		if (TransitionTime > -1) {
			// Progress over two seconds: one second in gives Delay 0.5, SmoothStep 0.5 and a
			// halfway pose. Past 1 the position is set to the destination exactly, Tare is called
			// and the transition is cleared; rotation keeps its last slerped value.
			float Delay = (Time.time - TransitionTime) / 2f;

			if (Delay > 1) {
				Camera.main.transform.parent.position = DestinationPos;
				ControlSystem.Tare ();
				TransitionTime = -1;
				return;
			}
			float I = Mathf.SmoothStep (0, 1, Delay);
			Camera.main.transform.parent.position = Vector3.Lerp (OriginalPos, DestinationPos, I);

			
			Camera.main.transform.parent.rotation = Quaternion.Slerp (OriginalRotation, DestinationRotation, I);
		}
	}

	/// <summary>
	/// Needs StartPoint, ExitPoint and StartPointRotation set. It flies the camera to the exit
	/// point and back to the rotation captured at the start, puts the edit control at the exit,
	/// attaches LEA to ExitPoint with a one-point path, and draws StartPoint's other stored paths
	/// as thin lines whose points become snap points.
	/// </summary>
	void BeginDrawing () {
		TransitionTime = Time.time;
		OriginalPos = Camera.main.transform.parent.position;
		OriginalRotation = Camera.main.transform.parent.rotation;
		DestinationRotation = StartPointRotation;
		DestinationPos = ExitPoint.transform.position;

		Debug.Log ("Rotating From " + OriginalRotation + " to " + StartPointRotation);


		LineEditControl = Object.Instantiate (LineEditPrefab) as GameObject;
		LineEditControl.SetActive (true);
		LineEditControl.transform.position = ExitPoint.transform.position;
		LineEditControl.transform.rotation = ExitPoint.transform.rotation;
		LineEditControl.transform.localScale = new Vector3 (1, 1, 1);
		// Unparented after being posed, so it keeps its world pose independent of the prefab's
		// placement.
		LineEditControl.transform.parent = null;

		LEA = ExitPoint.AddComponent<LinkEditorAdjustable> ();
		LEA.AutoSplit = false;
		LEA.MaterialToUse = NewLineMaterial;

		LEA.WorldPoints = new GameObject[1];
		LEA.WorldPoints [0] = ExitPoint;


		// Show other connections from source
		RelationshipPathCollection RPC = DataCore.GetCore ().GetComponent<RelationshipPathCollection> ();


		// Snap points from a previous session are cleared before refilling.
		SnapPoints.Clear ();
		RelatedTo[] RT = StartPoint.GetComponents<RelatedTo> ();
		RelationshipDetails DR = DataCore.GetCore ().GetComponent<RelationshipDetails> ();
		if (RT != null) {
			foreach (RelatedTo Rel in RT) {

				// Each relationship is looked up by the ID that matches its name; only stored
				// paths with more than two points are drawn.
				Vector3[] Points = RPC.GetPath (StartPoint, Rel.Target, DR.GetIDForName (Rel.Relationship));
				if (Points != null) {
					if (Points.Length > 2) {
						GameObject NLine = new GameObject ();
						NLine.name = "Other Relationship";
						NLine.transform.localPosition = Vector3.zero;
						NLine.transform.localScale = Vector3.one;
						NLine.transform.localRotation = Quaternion.identity;
						// Kept so that FinishDrawing can destroy these lines.
						DisplayedLines.Add (NLine);
						ShowLinkageSmooth.LinkagePoint DrawFrom = null;

						ShowLinkageSmooth LS = NLine.AddComponent<ShowLinkageSmooth> ();
						LS.BaseElement = new ShowLinkageSmooth.LinkagePoint ();
						LS.BaseElement.Parent = null;
						LS.BaseElement.position = Points [0];
						LS.BaseElement.rotation = Quaternion.identity;
						LS.Radius = 0.05f;

						DrawFrom = LS.BaseElement;
					

					
						// Builds a single-child chain from the first point, and every point except
						// the first is added to SnapPoints.
						for (int z=1; z<Points.Length; z++) {
							SnapPoints.Add (Points [z]);
							ShowLinkageSmooth.LinkagePoint NP = new ShowLinkageSmooth.LinkagePoint ();
							NP.Parent = DrawFrom;
							NP.position = Points [z];
							NP.rotation = Quaternion.identity;

							DrawFrom.Children = new ShowLinkageSmooth.LinkagePoint[1];
							DrawFrom.Children [0] = NP;

							DrawFrom = NP;
						}


						NLine.AddComponent<MeshFilter> ();
						MeshRenderer MR = NLine.AddComponent<MeshRenderer> ();
						Material[] Mats = new Material[1];
						
					
							
					
						Mats [0] = OtherRelationshipMaterial;
						MR.materials = Mats;

					}
				}
			}
		}
	}



	/// <summary>
	/// With WorldPoints [Exit, A], DropPoint(true) gives [Exit, NL, A], where NL sits at the edit
	/// control, and the overwrite then gives [Exit, NL, EntryPoint].
	/// </summary>
	void AutoComplete () {
		DropPoint (true);
		// DropPoint copies the last element forward, and this then overwrites that last slot with
		// EntryPoint, so the path ends on the entry point.
		LEA.WorldPoints [LEA.WorldPoints.Length - 1] = EntryPoint;
		LEA.Rebuild ();
	}

	/// <summary>
	/// Inserts a new point just before the last one, so [P0, P1] becomes [P0, NL, P1]. The new
	/// point sits at OriginalExtrudePos, or at the edit control when CurrentPos is true, and takes
	/// the control's scale and rotation. WorldPoints must not be empty, since the last slot is
	/// read.
	/// </summary>
	void DropPoint (bool CurrentPos = false) {
		GameObject NL = new GameObject ();
		if (!CurrentPos) {
			NL.transform.position = OriginalExtrudePos;
		} else {
			NL.transform.position = LineEditControl.transform.position;
		}
		NL.transform.localScale = LineEditControl.transform.localScale;
		NL.transform.rotation = LineEditControl.transform.rotation;
		
		
		
		GameObject[] OD = new GameObject[LEA.WorldPoints.Length + 1];
		
		for (int i=0; i<LEA.WorldPoints.Length; i++) {
			OD [i] = LEA.WorldPoints [i];
		}
		OD [LEA.WorldPoints.Length] = OD [LEA.WorldPoints.Length - 1];
		OD [LEA.WorldPoints.Length - 1] = NL;
		
		
		LEA.WorldPoints = OD;
		PointDropped = true;
	}

	/// <summary>
	/// Names of every relationship from StartPoint to the chosen Target, filled when a target
	/// button is pressed.
	/// </summary>
	public List<string> RelationshipsHit;
	List<string> CopyTargets;
	/// <summary>
	/// The relationship name is resolved to a numeric ID only at save time; empty or unknown names
	/// save as ID 0.
	/// </summary>
	public string ActiveRelationship = string.Empty;
	/// <summary>
	/// Gates saving in both save coroutines; Completed overwrites it with its argument.
	/// </summary>
	bool SaveDetail = true;

	/// <summary>
	/// Ends a drawing or editing session: it removes the widgets, the reference lines and the
	/// marker, then writes the path as "A-&lt;start id&gt;:x,y,z|x,y,z|...|A-&lt;target
	/// id&gt;:x,y,z" and starts the save.
	/// </summary>
	void FinishDrawing () {

		LEA.DestroyWidgets ();

		if (DisplayedLines != null) {
			foreach (GameObject G in DisplayedLines) {
				Destroy (G);
			}
		}

		if (Marker != null) {
			Destroy (Marker);
			Marker = null;
		}
		VEMouseUI VE = Camera.main.GetComponent<VEMouseUI> ();
		VE.ShowControls ();
		string Points = string.Empty;
		int b = -1;
		// The first point is reparented to StartPoint and the last to Target before reading
		// localPosition, so both ends are stored relative to their assets. Middle points give
		// localPosition against whatever parent they already have.
		foreach (GameObject F in LEA.WorldPoints) {
			b++;
			if (b == 0) {
				F.transform.parent = StartPoint.transform;
				Points += "A-" + StartPoint.gameObject.GetComponent<Identity> ().ARDIID;
				Vector3 P = F.transform.localPosition;
				// Invariant culture keeps '.' as the decimal mark, so ',' can separate components.
				Points += ":" + P.x.ToString (CultureInfo.InvariantCulture) + 
					"," + P.y.ToString (CultureInfo.InvariantCulture) +
						"," + P.z.ToString (CultureInfo.InvariantCulture);
			} else if (b == LEA.WorldPoints.Length - 1) {
				F.transform.parent = Target.transform;
				Points += "|A-" + Target.gameObject.GetComponent<Identity> ().ARDIID;
				Vector3 P = F.transform.localPosition;
				Points += ":" + P.x.ToString (CultureInfo.InvariantCulture) + 
					"," + P.y.ToString (CultureInfo.InvariantCulture) +
						"," + P.z.ToString (CultureInfo.InvariantCulture);
			} else {
				Vector3 P = F.transform.localPosition;
				Points += "|" + 
					P.x.ToString (CultureInfo.InvariantCulture) + 
					"," + P.y.ToString (CultureInfo.InvariantCulture) +
						"," + P.z.ToString (CultureInfo.InvariantCulture);
			}
		}

		object[] Obj2 = new object[1];
		Obj2[0] = Points;
		// A coroutine started by name runs at once until its first yield, so SaveDetail is read
		// now, before Completed changes it; this is what lets the Drawing Cancel button stop the
		// save.
		StartCoroutine ("SaveConnectionPoints",Obj2);
		

		Object.Destroy (LineEditControl);
	}
	

	/// <summary>
	/// Posts the start and target IDs, the path string and the relationship ID, then waits for the
	/// reply and logs any error. Nothing is sent when SaveDetail is false.
	/// </summary>
	IEnumerator SaveConnectionPoints (object[] Ob) {

		if (SaveDetail) {
			Debug.Log ("Saving Connection Between Items");
			string Path = (string) Ob [0];
			string ServerName = DataCore.GetCore ().GetComponent<ARDIServer> ().WebURL;
			WWWForm WF = new WWWForm ();
			WF.AddField ("fromid", StartPoint.GetComponent<Identity> ().ARDIID);
			WF.AddField ("toid", Target.GetComponent<Identity> ().ARDIID);
			WF.AddField ("points", Path);

			int RelID = 0;
			Debug.Log ("Searching For Active Relationship: " + ActiveRelationship);
			if (ActiveRelationship != string.Empty) {
				RelationshipDetails RD = DataCore.GetCore ().GetComponent<RelationshipDetails> ();

				// No break: if several relationships share the name, the last one's ID is used.
				foreach (RelDetail RDL in RD.Relationships) {
					if (RDL.Name == ActiveRelationship) {
						RelID = RDL.ID;
					}
				}
			}

			WF.AddField ("rel", RelID);

			Debug.Log ("FromID = " + StartPoint.GetComponent<Identity> ().ARDIID + 
			           " to " + Target.GetComponent<Identity> ().ARDIID + 
			           " via relationship " + RelID);

			Debug.Log ("Points = " + Path);

			// The form goes to the host named by ARDIServer.WebURL, and the coroutine resumes when
			// the request finishes.
			WWW www = new WWW ("http://" + ServerName + "/api/saveconnection", WF);
		
			yield return www;
			Debug.Log ("Saved Connection via http://" + ServerName + "/api/saveconnection - " + www.text);
				
			if (!string.IsNullOrEmpty (www.error)) {
				Debug.LogError ("Failure: " + www.error);
			}
		}
	}



	/// <summary>
	/// Unity may call this several times per frame; each state block draws its panel, and a button
	/// that changes State returns so that later blocks do not draw in the same call.
	/// </summary>
	void OnGUI () {
        if (State == CurrentState.Inactive)
        {
            return;
        }
		if (State == CurrentState.ChooseType) {
			// The first pass sizes the panel, with a 120-pixel minimum width; the second draws one
			// button per distinct target name. Two targets give a height of 30 × 3 + 30 = 120.
			RelatedTo[] RT = StartPoint.GetComponents<RelatedTo>();

			List<string> Choices = new List<string>();

			float MaxLength = 120;
			foreach (RelatedTo R in RT) {
				float Width = GUI.skin.button.CalcSize(new GUIContent(R.Target.name)).x;
				if (Width > MaxLength) {
					MaxLength = Width;
				}
				// Targets are deduplicated by name, so two objects with the same name share one
				// button, which picks the first in component order.
				if (Choices.Contains(R.Target.name)) {
					continue;
				}
				Choices.Add(R.Target.name);
			}

			float TargetWidth = MaxLength + 10;
			float TargetHeight = (30 * (Choices.Count+1));

			if (TargetHeight == 0) {
				TargetHeight = 30;
			}

			TargetHeight += 30;

			GUI.Box (new Rect (10, 10, TargetWidth, TargetHeight), string.Empty);

			float Y = 40;

			GUI.Label (new Rect (15, 15, TargetWidth, 25), "Connect To...");
			

			Choices.Clear();

			foreach (RelatedTo R in RT) {
				if (Choices.Contains(R.Target.name)) {
					continue;
				}
				Choices.Add(R.Target.name);

				if (GUI.Button (new Rect (15, Y, MaxLength, 25), R.Target.name)) {
					State = CurrentState.ChooseStartPoint;
					Target = R.Target;

					// Gathers every relationship from StartPoint to the chosen target; the list is
					// never empty, because the clicked entry itself matches.
					RelationshipsHit = new List<string>();

					RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();

					foreach (RelatedTo R2 in RT) {
						if (R2.Target == Target) {
							RelationshipsHit.Add (R2.Relationship);
						}
					}

					if (RelationshipsHit.Count > 1) {
						State = CurrentState.ChooseRel;
						return;
					}
					FaderSystem Fader = DataCore.GetCore().GetComponent<FaderSystem>();
					// Fades every object except the two ends to 0.4 alpha; Completed cancels this.
					Fader.DefaultAlpha = 0.4f;
					Fader.Exceptions.Add(Target);
					Fader.Exceptions.Add(StartPoint);
					Fader.AllBut(true);

					ActiveRelationship = RelationshipsHit[0];
					
					Debug.Log ("Set Active Relationship: " + RelationshipsHit[0]);

					// OfferCopyMode switches to Copy when another stored path exists; otherwise
					// State stays ChooseStartPoint.
					if (!OfferCopyMode (Target, RelationshipsHit[0])) {
						ShowConnectionPoints ();
					}
					return;
				}
				Y+=30;
			}
			if (GUI.Button (new Rect (15, Y, MaxLength, 25), "Cancel")) {
				// Completed(false) also sets Inactive and stores false in SaveDetail.
				Completed (false);
				State = CurrentState.Inactive;
			}
			ControlSystem.BlockoutRect(new Rect(10, 10, TargetWidth, TargetHeight));
		}


		// Same layout as the target panel, but with one button per relationship name; the chosen
		// name becomes ActiveRelationship.
		if (State == CurrentState.ChooseRel) {
			RelatedTo[] RT = StartPoint.GetComponents<RelatedTo>();
			
			float MaxLength = 120;
			foreach (string R in RelationshipsHit) {
				float Width = GUI.skin.button.CalcSize(new GUIContent(R)).x;
				if (Width > MaxLength) {
					MaxLength = Width;
				}
			}
			
			float TargetWidth = MaxLength + 10;
			float TargetHeight = (30 * (RelationshipsHit.Count+1));
			
			if (TargetHeight == 0) {
				TargetHeight = 30;
			}
			
			TargetHeight += 30;
			
			GUI.Box (new Rect (10, 10, TargetWidth, TargetHeight), string.Empty);
			
			float Y = 40;
			
			GUI.Label (new Rect (15, 15, TargetWidth, 25), "Connect To...");


			foreach (string R in RelationshipsHit) {
				if (GUI.Button (new Rect (15, Y, MaxLength, 25), R)) {
					State = CurrentState.ChooseStartPoint;
					FaderSystem Fader = DataCore.GetCore().GetComponent<FaderSystem>();
					Fader.DefaultAlpha = 0.4f;
					Fader.Exceptions.Add(Target);
					Fader.Exceptions.Add(StartPoint);
					Fader.AllBut(true);
					ActiveRelationship = R;

					Debug.Log ("Set Active Relationship: " + R);

					

					if (!OfferCopyMode (Target, ActiveRelationship)) {
						ShowConnectionPoints ();
					}
					return;
				}
				Y+=30;
			}
			if (GUI.Button (new Rect (15, Y, MaxLength, 25), "Cancel")) {
				Completed (false);
				State = CurrentState.Inactive;
			}

		}

		// Lists the relationships whose stored paths can be copied; choosing one rebuilds that
		// path as new, editable point objects and goes to Editing. The height allows for two extra
		// rows, Create New and Cancel.
		if (State == CurrentState.Copy) {
			
			float MaxLength = 120;
			foreach (string R in CopyTargets) {
				float Width = GUI.skin.button.CalcSize(new GUIContent(R)).x;
				if (Width > MaxLength) {
					MaxLength = Width;
				}
			}
			
			float TargetWidth = MaxLength + 10;
			float TargetHeight = (30 * (CopyTargets.Count+2));
			
			if (TargetHeight == 0) {
				TargetHeight = 30;
			}
			
			TargetHeight += 30;
			
			GUI.Box (new Rect (10, 10, TargetWidth, TargetHeight), string.Empty);
			
			
			float Y = 40;
			
			GUI.Label (new Rect (15, 15, TargetWidth, 25), "Copy Path From...");
			
			foreach (string R in CopyTargets) {
				if (GUI.Button (new Rect (15, Y, MaxLength, 25), R)) {
					
					State = CurrentState.Editing;
					RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
					
					RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
					int RDI = RD.GetIDForName(R);
					
					// OfferCopyMode offered this name only for a stored path of more than two
					// points, so the index below has points to read.
					Vector3[] Pts = RPC.GetPath(StartPoint, Target, RDI);
					
					
					// Create copy
					
					ExitPoint = new GameObject();
					ExitPoint.transform.position = Pts[Pts.Length-1];
					ExitPoint.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
					ExitPoint.transform.rotation = Quaternion.identity;
					

					LEA = ExitPoint.AddComponent<LinkEditorAdjustable> ();
					LEA.AutoSplit = false;
					LEA.MaterialToUse = NewLineMaterial;
					
					LEA.WorldPoints = new GameObject[Pts.Length];

					for (int i=0; i<Pts.Length; i++) {
						GameObject P = new GameObject();
						P.transform.position = Pts[i];
						P.transform.rotation = Quaternion.identity;
						P.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
						LEA.WorldPoints[i] = P;
					}
					
					// Only copied paths get the point mesh, material and widget prefab, which
					// provide the handles that the Editing raycast hits.
					LEA.PointMesh = PointEditMesh;
					LEA.PointMaterial = PointEditMaterial;
					LEA.PathPointPrefab = PointEditWidget;
					LEA.Rebuild ();
					
					
					return;
				}
				Y+=30;
			}
			if (GUI.Button (new Rect (15, Y, MaxLength, 25), "Create New")) {
				State = CurrentState.ChooseStartPoint;
				ShowConnectionPoints ();
				
				return;
			}
			Y+=30;
			if (GUI.Button (new Rect (15, Y, MaxLength, 25), "Cancel")) {
				Completed (true);
				State = CurrentState.Inactive;
			}
		}

		// Save runs FinishDrawing and then Completed(true); Cancel only calls Completed, so the
		// session ends unsaved.
		if (State == CurrentState.Editing) {
			float TargetWidth = 150;


			
			float BoxWidth = TargetWidth + 10;
			float BoxHeight = (30 * 3);
			
			if (BoxHeight == 0) {
				BoxHeight = 30;
			}
			
			BoxHeight += 30;
			
			GUI.Box (new Rect (10, 10, BoxWidth, BoxHeight), string.Empty);
			
			float Y = 40;
			
			GUI.Label (new Rect (15, 15, BoxWidth, 25), "Edit Controls");
			
			if (GUI.Button (new Rect (15, Y, TargetWidth, 25), "Save")) {				
				FinishDrawing ();
				Completed (true);
				State = CurrentState.Inactive;
			}
			Y+=30;
			if (GUI.Button (new Rect (15, Y, TargetWidth, 25), "Cancel")) {
				Completed(true);
				State = CurrentState.Inactive;
			}
			
			ControlSystem.BlockoutRect(new Rect(10, 10, BoxWidth, BoxHeight));
		}







		// Sizing counts only children whose names begin with '#', while the buttons list every
		// child except "AR Tag" and "LockedHalo".
		if (State == CurrentState.ChooseStartPoint) {
			float TargetWidth = 120;

			int NoOfPoints = 0;
			bool HasPoints = false;
			for (int i=0; i<StartPoint.transform.childCount; i++) {
				if (StartPoint.transform.GetChild(i).name.Substring(0,1) != "#") {
					continue;
				}
				float Width = GUI.skin.button.CalcSize(new GUIContent(StartPoint.transform.GetChild(i).name)).x;
				if (Width > TargetWidth) {
					TargetWidth = Width;
				}
				NoOfPoints ++;
				HasPoints = true;

			}

			if (NoOfPoints == 0) {
				NoOfPoints = 1;
			}

			float BoxWidth = TargetWidth + 10;
			float BoxHeight = (30 * (NoOfPoints + 1));
			
			if (BoxHeight == 0) {
				BoxHeight = 30;
			}
			
			BoxHeight += 140;
			
			GUI.Box (new Rect (10, 10, BoxWidth, BoxHeight), string.Empty);
			
			float Y = 40;
			
			GUI.Label (new Rect (15, 15, BoxWidth, 25), "Choose Start Point");

			for (int i=0; i<StartPoint.transform.childCount; i++) {

				if(StartPoint.transform.GetChild(i).name == "AR Tag" )
					continue;
				if(StartPoint.transform.GetChild(i).name == "LockedHalo" )
					continue;

				if (GUI.Button (new Rect (15, Y, TargetWidth, 25), StartPoint.transform.GetChild(i).name)) {
					State = CurrentState.ChooseEndPoint;

					// An existing child is used as the exit, so Completed leaves it in place.
					ExitPoint = StartPoint.transform.GetChild(i).gameObject;

					// Starts the camera move toward Target, as the click branch in Update does.
					TransitionTime = Time.time;
					
					OriginalPos = Camera.main.transform.parent.position;
					DestinationPos = Target.transform.position;
					OriginalRotation = Camera.main.transform.parent.rotation;
					DestinationRotation = Camera.main.transform.parent.rotation;
					StartPointRotation = Camera.main.transform.parent.rotation;
					return;
				}
				Y+=30;
			}
			if (!HasPoints) {
				// Offered only when no '#'-prefixed child exists.
				if (GUI.Button (new Rect (15, Y, TargetWidth, 25), "Click")) {
					State = CurrentState.ChooseEndPoint;
					
					// A new point at the start asset's centre.
					ExitPoint = new GameObject (StartPoint.name + " Link");
					ExitPoint.transform.parent = StartPoint.transform;
					ExitPoint.transform.localPosition = Vector3.zero;
					
					TransitionTime = Time.time;
					
					OriginalPos = Camera.main.transform.parent.position;
					DestinationPos = Target.transform.position;
					OriginalRotation = Camera.main.transform.parent.rotation;
					DestinationRotation = Camera.main.transform.parent.rotation;
					StartPointRotation = Camera.main.transform.parent.rotation;
					return;
				}
				Y+=30;
			}

			if (GUI.Button (new Rect (15, Y, TargetWidth, 25), "Cancel")) {
				// Completed sets State to Inactive itself.
				Completed (true);
			}
			ControlSystem.BlockoutRect(new Rect(10, 10, BoxWidth, BoxHeight));
		}



		
		// One button per child of Target; choosing one makes it the entry point and starts
		// drawing.
		if (State == CurrentState.ChooseEndPoint) {

			
			float TargetWidth = 120;
			
			
			for (int i=0; i<Target.transform.childCount; i++) {

				float Width = GUI.skin.button.CalcSize(new GUIContent(Target.transform.GetChild(i).name)).x;
				if (Width > TargetWidth) {
					TargetWidth = Width;
				}
			}
			
			int NoOfPoints = Target.transform.childCount;
			if (NoOfPoints == 0) {
				NoOfPoints = 1;
			}
			
			float BoxWidth = TargetWidth + 10;
			float BoxHeight = (30 * (NoOfPoints + 1));
			
			if (BoxHeight == 0) {
				BoxHeight = 30;
			}
			
			BoxHeight += 30;
			
			GUI.Label (new Rect (15, 15, BoxWidth, 25), "Choose End Point");
			GUI.Box (new Rect (10, 10, BoxWidth, BoxHeight), string.Empty);
			
			float Y = 30;
			
			for (int i=0; i<Target.transform.childCount; i++) {
				
				if (GUI.Button (new Rect (15, Y, TargetWidth, 25), Target.transform.GetChild(i).name)) {
					State = CurrentState.Drawing;

					// Shift-locking for the first segment measures from the exit point.
					OriginalExtrudePos = ExitPoint.transform.position;
					
					EntryPoint = Target.transform.GetChild(i).gameObject;

					BeginDrawing ();
					
					return;
				}
				Y+=30;
			}

			// If the target has no children, "Center" ends on a new point at the target's centre.
			if (Target.transform.childCount == 0) {
				if (GUI.Button (new Rect (15, Y, TargetWidth, 25), "Center")) {
					
					EntryPoint = new GameObject (StartPoint.name + " Link");
					EntryPoint.transform.parent = Target.transform;
					EntryPoint.transform.localPosition = Vector3.zero;
					
					State = CurrentState.Drawing;
					
					OriginalExtrudePos = ExitPoint.transform.position;

					BeginDrawing ();
					
					return;
				}
				Y+=30;
			}
			
			if (GUI.Button (new Rect (15, Y, TargetWidth, 25), "Cancel")) {
				Completed(true);
				State = CurrentState.Inactive;
			}

			ControlSystem.BlockoutRect(new Rect(10, 10, BoxWidth, BoxHeight));
		}
		// The drawing panel has no blockout rect, so clicks on its buttons also reach the Update
		// raycast, which then relies on ConsumedMouseInput.
		if(State == CurrentState.Drawing)
		{
			float Y = 15;
			if (GUI.Button (new Rect (15, Y, 150, 25), "Finished")) {




				// The edit control sits at the last placed point, so the entry point is moved
				// there before saving.
				EntryPoint.transform.position = LineEditControl.transform.position;
				
				FinishDrawing ();
				Completed (true);
			}
			Y+=30;
			// Ends the path on the real entry point by running AutoComplete before saving.
			if (GUI.Button (new Rect (15, Y, 150, 25), "Auto-Complete")) {
				AutoComplete ();
				
				FinishDrawing ();
				Completed (true);
			}
			Y+=30;
			if (GUI.Button (new Rect (15, Y, 150, 25), "Cancel")) {
				// Nothing is saved, and only the points made for this path go.
				SaveDetail = false;
				FinishDrawing ();
				if (EntryPoint.name == StartPoint.name + " Link") Destroy (EntryPoint);
				
				Completed (true);
			}
		}
	}

	/// <summary>
	/// Collects the names of StartPoint's other relationships to Targ that already have a stored
	/// path of more than two points. If any exist it switches to Copy and returns true; otherwise
	/// State is left unchanged.
	/// </summary>
	bool OfferCopyMode (GameObject Targ, string Relname) {
		Debug.LogWarning ("Checking For Copy Targets!");
		CopyTargets = new List<string>();

		RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
	
		
		RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();


		RelatedTo[] RT = StartPoint.GetComponents<RelatedTo>();
		foreach (RelatedTo R in RT) {
			if (R.Target == Targ) {
				Debug.Log ("Checking Relationship " + R.Relationship);
				if (Relname != R.Relationship) {
					int DRDT = RD.GetIDForName(R.Relationship);
					Vector3[] Pts = RPC.GetPath(StartPoint, Targ, DRDT);
					// Only other relationships on the same pair, with more than two stored points,
					// are offered as copy sources.
					if (Pts != null && Pts.Length > 2) {			// Is there anything there?
						CopyTargets.Add(R.Relationship);
					}
				}
			}
		}

		if (CopyTargets.Count > 0) {
			State = CurrentState.Copy;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Destroys every object in TempPoints and sets the list to null; a null list is skipped.
	/// </summary>
	void KillConnectionPoints() {
		if (TempPoints != null ) {
			foreach (GameObject G in TempPoints) {
				Destroy(G);
			}
		}
		TempPoints = null;
	}

	List<GameObject> TempPoints;

	List<GameObject> DisplayedLines = new List<GameObject>();



	void ShowConnectionPoints () {
	}

	/// <summary>
	/// Ends the session: it destroys the temporary points, records whether a later save may run,
	/// lifts the fade, returns the editor to Translate mode and goes Inactive.
	/// </summary>
	void Completed (bool SaveIt = true) {

		KillConnectionPoints ();
		// This runs after FinishDrawing's coroutine has already checked SaveDetail, so it affects
		// only later saves.
		SaveDetail = SaveIt;
		FaderSystem Fader = DataCore.GetCore().GetComponent<FaderSystem>();
		Fader.Cancel ();

		EditorMode EM = GetComponent<EditorMode>();
		EM.SetMode(EditorMode.EditingMode.Translate);

		State = CurrentState.Inactive;
		scriptperspective.Standalone (StartPoint, "auto");
		// Any exception, for example from a missing renderer, is swallowed so that the cleanup
		// below still runs.
		try {
				ExitPoint.GetComponent<Renderer>().material = FinalLineMaterial;
			} catch { }

		// Only a start point made for this path goes; an existing one of the asset stays.
		if (ExitPoint != null && ExitPoint.name == StartPoint.name + " Link") Object.Destroy (ExitPoint);
	}
	public Material NewLineMaterial;
	public Material FinalLineMaterial;

	/// <summary>
	/// An alternative save, started by SaveDetails, that posts the end poses and world positions,
	/// then reads the server's reply of "ID=Condition|Point" lines and registers them with
	/// RelationshipPathCollection.
	/// </summary>
	IEnumerator SaveConnection () {

		if (SaveDetail) {
			Debug.Log ("Saving Connection Between Items");
			string ServerName = DataCore.GetCore().GetComponent<ARCCCollaboration>().WebServerURL;
			WWWForm WF = new WWWForm ();
			WF.AddField ("fromid", StartPoint.GetComponent<Identity> ().ARDIID);
			WF.AddField ("toid", Target.GetComponent<Identity> ().ARDIID);
			// Each pose is written as position|rotation|scale, and Shave strips the brackets of
			// each ToString result.
			string Loc = Shave (ExitPoint.transform.position.ToString ()) + "|" + 
					Shave (ExitPoint.transform.rotation.ToString()) + "|" + 
					Shave (ExitPoint.transform.lossyScale.ToString ());
			WF.AddField ("spoint", Loc);

			Loc = Shave (EntryPoint.transform.position.ToString ()) + "|" + 
					Shave (EntryPoint.transform.rotation.ToString()) + "|" + 
					Shave (EntryPoint.transform.lossyScale.ToString ());

			WF.AddField ("epoint", Loc);

			Loc = string.Empty;
			for (int z=0; z<LEA.WorldPoints.Length; z++) {
				if (Loc != string.Empty) {
					Loc += "|";
				}
				// Vector3 ToString keeps its brackets here, so each point appears as "(x, y, z)".
				Loc+= LEA.WorldPoints [z].transform.position;
			}
			WF.AddField ("points", Loc);

			WWW www = new WWW ("http://" + ServerName + "/api/saveconnection", WF);
		
			yield return www;
			Debug.Log ("Saved Connection - " + www.text);

			RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
	

			List<Chunk> ChunkSet = new List<Chunk>();

			string[] Lines = www.text.Split('\n');
			foreach (string S in Lines) {
				string St = S.Trim();
				string[] Parts = St.Split('=');
				// Lines without '=' are skipped; the value must contain a '|', since Bits[1] is
				// read.
				if (Parts.Length < 2) {
					continue;
				}
				string[] Bits = Parts[1].Split('|');
				string Point = string.Empty;
				string Condition = string.Empty;
				Condition = Bits[0];
				Point = Bits[1];
			
				Vector3 V = OptimisedEnvBuild.StrToVector(Point);
				Chunk Chk = new Chunk();
				Chk.ID = int.Parse(Parts[0]);
				Chk.Vector = V;
				Chk.Anchor = 0;
				// A condition such as "A-5" gives Anchor 5 by parsing from the third character.
				if (Condition.Length > 0 && Condition[0] == 'A') {
					Chk.Anchor = int.Parse(Condition.Substring(2));
				}
				ChunkSet.Add(Chk);
			}


			int Rel = 0;



			if (ActiveRelationship != string.Empty) {
				RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();

				foreach (RelDetail RDL in RD.Relationships) {
					if (RDL.Name == ActiveRelationship) {
						Rel = RDL.ID;
					}
				}
			}

			

			// The reply must yield at least two chunks, since ChunkSet[1] is read: the first is
			// registered as leaving StartPoint and the last as arriving at Target.
			RPC.AddOutput(ChunkSet[0].ID, Rel, ChunkSet[0].Vector, ChunkSet[1].ID, StartPoint, null);
			// Middle chunks each link forward to the next chunk's ID, the last one to the final
			// chunk, so with chunks 0..4 the links are 1→2, 2→3 and 3→4.
			for (int i=1; i<ChunkSet.Count-1; i++) {
				int IDX = ChunkSet[i+1].ID;
				RPC.AddPoint(ChunkSet[i].ID, Rel, ChunkSet[i].Vector, IDX, null);
			}
			RPC.AddInput(ChunkSet[ChunkSet.Count-1].ID, Rel, ChunkSet[ChunkSet.Count-1].Vector, 0, Target, null);
		}
	}

	/// <summary>
	/// Drops the first and last characters, turning "(1.0, 2.0, 3.0)" into "1.0, 2.0, 3.0".
	/// </summary>
	string Shave (string S) {
		return S.Substring (1, S.Length - 2);
	}

	/// <summary>
	/// Starts SaveConnection as a coroutine; SaveDetail is read when it begins.
	/// </summary>
	void SaveDetails () {

		StartCoroutine (SaveConnection ());
	}

}
