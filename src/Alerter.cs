/*
 * Marks a scene object for the alert overlay. Start registers the component with the
 * AlertOverlayCamera found on the DataCore object, and OnDestroy removes it from the one on the
 * main camera, if there is one. The public fields carry its display settings and alert states.
 */
using UnityEngine;

public class Alerter : MonoBehaviour
{
	public string Name = null;
    public AlertState State = AlertState.OK;
    [HideInInspector]
    public AlertState PreviousState = AlertState.OK;

	public Color Colour = UnityEngine.Color.white;
	public bool DefaultUpwards = false;
    public bool EvenWhenDisabled = false;

    public enum AlertState { OK, Active, Alternate };

    [HideInInspector]
    public bool SelfDestruct = false;
    [HideInInspector]
    public float Transition = -1f;
    [HideInInspector]
    public int PreviousAngle = 0;

    public string[] Interactions;

	// Use this for initialization
	void Start () 
	{
		// Search for an AlertOverlayCamera
		var camera = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
		camera.AddAlerter(this);
		if (DefaultUpwards) PreviousAngle = 2;
	}

	void OnDestroy()
	{
		if (Camera.main == null) return;
		var camera = Camera.main.GetComponent<AlertOverlayCamera>();
		if (camera != null) camera.RemoveAlerter(this);
	}
}
