/*
 * Walks a character to a set pose and then plays a clip on it. Interact takes control, records the
 * current pose and camera pitch, and creates a ControlLerp aimed at StartingPosition. FixedUpdate
 * advances that lerp. While Step is 1, Update blends body and camera rotation by the share of
 * distance covered, then starts the clip once the lerp is Complete. In Step 2 it waits for the
 * clip to reach 98% or stop, then restores time scale and step strength and ends control.
 */
using UnityEngine;

public class PlayerAnimationInteraction : Interaction {
	
	public AnimationClip Clip;
	public GameObject On;
	public float AnimationWalkSpeed = 3.0f;
	public float AnimationTurnSpeed = 40.0f;
	public Vector3 StartingPosition;
	public Quaternion StartingRotation;
	public Quaternion CameraStartingRotation;

	AnimationState Watching;
	int Step = 0; //0 = idle, 1 = transition, 2 = animating
	float TotalTime;
	float InitialDist;
	
	ControlLerp Cont;
	Vector3 FromPosition;
	Quaternion FromRotation;
	Quaternion CameraFromRotation;
	
	CameraAndMovement CM;
	StepEffects Stp;
	
	void Start() {
	}
	// Update is called once per frame
	void Update () {
		if(Step == 1) {
			// Progress runs from 0 at the start to 1 at the target, measured by distance. An object
			// already at the target counts as arrived.
			float DiffAmount = InitialDist - (On.transform.position - StartingPosition).magnitude;
			float Percent = InitialDist > 0 ? DiffAmount / InitialDist : 1f;
			
			if(Cont.Complete) {
				Cont = null;
				On.GetComponent<Animation>().Play(Clip.name);
				Watching = On.GetComponent<Animation>()[Clip.name];
				Step = 2;
			} else {
				On.transform.rotation = Quaternion.Lerp(FromRotation, StartingRotation, Mathf.SmoothStep(0, 1, Percent));
				if(CM.RedirectY != null)
					CM.RedirectY.transform.localRotation = Quaternion.Lerp(CameraFromRotation, CameraStartingRotation, Mathf.SmoothStep(0, 1, Percent));
				// Over the last tenth of the walk, step strength ramps from 0 to 1. At 95%
				// progress it is 1 - 0.05 * 10 = 0.5.
				if(Percent > 0.9f) {
					if(Stp != null)
						Stp.Strength = 1 - ((1-Percent) * 10);
				}
			}
		}
		if(Step == 2 && Watching != null) {
			if(Watching.normalizedTime >= 0.98) {
				Watching = null;				
				Running = false;
				Step = 0;
				Time.timeScale = 1.0f;
				if(Stp != null)
					Stp.Strength = 1;
				ControlSystem.EndControl();
				return;
			}
			// Ends the interaction in the same way if the clip stops before reaching 98%.
			if(!On.GetComponent<Animation>().isPlaying) {
				Watching = null;
				Running = false;
				Step = 0;
				Time.timeScale = 1.0f;
				if(Stp != null)
					Stp.Strength = 1;
				ControlSystem.EndControl();
				return;
			}
		}
	}
	
	public override void Interact(Interactor I)
	{
		CM = On.GetComponent<CameraAndMovement>();
		Stp = On.GetComponent<StepEffects>();
		ControlSystem.StartControl();
		FromPosition = On.transform.position;
		FromRotation = On.transform.rotation;
		if(CM.RedirectY != null)
			CameraFromRotation = CM.RedirectY.transform.localRotation;
		
		// Walk time is distance over walk speed, so 6 units at 3 per second is 2 s. Turn time is
		// the acos of the quaternion dot in degrees over turn speed. The longer of the two is
		// kept.
		TotalTime = ((StartingPosition - FromPosition).magnitude / AnimationWalkSpeed);
		float TurnTime = Mathf.Acos(Quaternion.Dot(FromRotation, StartingRotation)) * Mathf.Rad2Deg;
		TurnTime /= AnimationTurnSpeed;
		if(TurnTime > TotalTime)
			TotalTime = TurnTime;
		Step = 1;
		
		CharacterMotor Motor = On.GetComponent<CharacterMotor>();
		if(Motor != null) {
		}
		
		Cont = new ControlLerp(On);
		Cont.Destination = StartingPosition;
		
		// Distance from the start point, which Update uses as the base for progress.
		InitialDist = (On.transform.position - StartingPosition).magnitude;
		
		Running = true;
	}
	
	void FixedUpdate() {
		if(Cont != null)
			Cont.Update();
	}
}
