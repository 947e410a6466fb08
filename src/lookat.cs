/*
 * Step that turns Obj to face Target over Timing seconds, working like cameralookat but on any
 * object; a missing Target finishes the step immediately.
 */
using UnityEngine;

public class lookat : ScriptStep {

	public string Target;
	public string Obj;
	public float Timing = 2.0f;
	
	private Quaternion Start;
	private Quaternion End;
	private float StartTime;
	
	private GameObject Ob;
	
	public override void Begin() {
		Debug.Log ("Looking At "+Target);

		GameObject TargetObj = Parent.GetObjectByName (Target);

		if (TargetObj==null) {
			Debug.Log ("Can't Find The Object!");
			Finished ();
			return;
		}

		Ob = Parent.GetObjectByName (Obj);
		// LookAt is applied only to read End; Start is then restored so the turn eases from the
		// original rotation.
		Start = Ob.transform.rotation;

		Ob.transform.LookAt (TargetObj.transform);
		End = Ob.transform.rotation;
		Ob.transform.rotation = Start;
		StartTime = Time.time;
	}
	
	public override void OnUpdate() {
		float TimeProgress = (Time.time-StartTime)/Timing;
		
		// Progress past 1 finishes the step, and SmoothStep clamps its input, so the rotation
		// rests at End.
		if (TimeProgress > 1.0f) {
			Finished();
		}
		
		Ob.transform.rotation = Quaternion.Slerp(Start,End,Mathf.SmoothStep(0,1.0f,TimeProgress));
	}
	
	public override void Reset() {
		Ob.transform.rotation = Start;
	}
	
	public override void Skip() {
		Ob.transform.rotation = End;
	}
}
