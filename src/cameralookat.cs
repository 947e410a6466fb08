/*
 * Step that turns the main camera to face Target over Timing seconds. Begin briefly applies LookAt
 * to read the end rotation, then restores the start rotation. OnUpdate slerps with SmoothStep
 * easing; Skip jumps to the end and Reset returns to the start.
 */
using UnityEngine;

public class cameralookat : ScriptStep {
	
	public string Target;
	public float Timing = 2.0f;

	private Quaternion Start;
	private Quaternion End;
	private float StartTime;

	private Camera Cam;

	public override void Begin() {
		Start = Camera.main.transform.rotation;

		GameObject TargetObj = Parent.Get (Target);
	
		Cam = Camera.main;
		Cam.transform.LookAt (TargetObj.transform);
		End = Cam.transform.rotation;
		Cam.transform.rotation = Start;
		StartTime = Time.time;
	}
	
	public override void OnUpdate() {
		float TimeProgress = (Time.time-StartTime)/Timing;
		
		if (TimeProgress > 1.0f) {
			Finished();
		}
		Cam.transform.rotation = Quaternion.Slerp(Start,End,Mathf.SmoothStep(0,1.0f,TimeProgress));
	}
	
	public override void Reset() {
		Cam.transform.rotation = Start;
	}
	
	public override void Skip() {
		Cam.transform.rotation = End;
	}
}
