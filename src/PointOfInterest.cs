/*
 * Moves the main camera's rig under this object for a close view and puts it back on escape.
 * Activate records the local transforms of the camera and its parent rig, the rig's OrbitalCamera
 * movement and the rig's parent. It then zeroes both under this transform and disables orbiting.
 * Disable restores all of these, so it must follow an Activate.
 */
using UnityEngine;

public class PointOfInterest : MonoBehaviour, EscapableAction
{
	public bool FixedView;

	public void Escaped()
	{
		Disable ();
	}

	private OrbitalCamera.OrbitMovement OldMovement;
	private Vector3 OldPosition;
	private Quaternion OldRotation;
	private Transform LastParent;
	private Vector3 OldCamPosition;
	private Quaternion OldCamRotation;
	private Camera Controlling;

	// Use this for initialization
	void Start ()
	{

	}

	public float Distance;
	private float OldDistance;

	public void Activate()
	{
		this.enabled = true;

		Controlling = Camera.main;

		OldCamPosition = Controlling.transform.localPosition;
		OldCamRotation = Controlling.transform.localRotation;

		OldPosition = Controlling.transform.parent.localPosition;
		OldRotation = Controlling.transform.parent.localRotation;

		OrbitalCamera Settings = Controlling.transform.parent.gameObject.GetComponent<OrbitalCamera>();

		OldMovement = Settings.Movement;
		Settings.Movement = OrbitalCamera.OrbitMovement.Fixed;
		Settings.enabled = false;

		LastParent = Controlling.transform.parent.parent;

		// The camera's parent rig is what gets reparented; the camera and rig are then zeroed so
		// the view sits at this object's origin.
		Controlling.transform.parent.parent = transform;
		
		Controlling.transform.localPosition = new Vector3(0, 0, 0);
		Controlling.transform.localRotation = Quaternion.identity;

		Controlling.transform.parent.localPosition = new Vector3(0, 0, 0);
		Controlling.transform.parent.localRotation = Quaternion.identity;

		// Registered so that an escape reaches Escaped, which calls Disable; Disable unregisters
		// it.
		Escapable.AddEscapable(this, true);
	}
	
	public void Disable()
	{
		Controlling.transform.parent.parent = LastParent;
		
		Controlling.transform.parent.localPosition = OldPosition;
		Controlling.transform.parent.localRotation = OldRotation;
		
		Controlling.transform.localPosition = OldCamPosition;
		Controlling.transform.localRotation = OldCamRotation;

		Escapable.RemoveEscapable(this);


		OrbitalCamera Settings = Controlling.transform.parent.gameObject.GetComponent<OrbitalCamera>();
		
		Settings.Movement = OldMovement;
		Settings.enabled = true;
	}
}
