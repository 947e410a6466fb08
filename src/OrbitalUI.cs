/*
 * Holds scene references for the orbital view. Start begins a fade-in by recording its start time
 * with FadingOut false. Activate sets a GameObject and every descendant active or inactive.
 */
using UnityEngine;

public class OrbitalUI : MonoBehaviour 
{
	public CamTransition TransitioningCamera;
	
	public Transform U1Start;
	public Transform InductionStart;
	
	public PeopleList TrackerList;
	
	public Material Highlight;
	public Material Subtle;
	
	public GameObject TrackingObjects;
	
	public Transform GovenorPoint;
	public Transform HydraulicPoint;
	
	private int Mode = 0;
	
	/// <summary>
	/// A value of -1 means no fade has started.
	/// </summary>
	private float FadeTimer = -1f;
	private bool FadingOut = true;
	
	void Start()
	{	
   		Fade(false);
	}
	
	private void Fade(bool Direction)
	{
		FadingOut = Direction;
   		FadeTimer = Time.time;
	}

	private void Activate(GameObject G, bool Mode)
	{
		G.active = Mode;
		for (int i = 0; i < G.transform.GetChildCount(); i++) {
			var o = G.transform.GetChild(i).gameObject;
		Activate(o, Mode);
		}
	}
}
