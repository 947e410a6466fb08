/*
 * Step that moves Target to To's position plus Offset over Timing seconds, easing each axis with
 * SmoothStep; Skip jumps to the end and Reset returns to the start.
 */
using UnityEngine;

public class moveobject : ScriptStep {
	
	public string Target;
	public string To;
	public string Offset;
	public float Timing = 2.0f;
	
	private Vector3 Start;
	private Vector3 End;
	private GameObject Ob;
	
	private float StartTime;
	
	public override void Begin() {
		Ob = Parent.GetObjectByName (Target);
		Start = Ob.transform.position;
		GameObject ToObj = Parent.GetObjectByName(To);
		// Offset is 'x,y,z': '0,2,0' ends two units above To, and without an offset the step uses
		// (1,1,1).
		Vector3 Off = new Vector3(1,1,1);
		if (!string.IsNullOrEmpty(Offset)) {
			string[] SplitString = Offset.Split(',');
			Off = new Vector3(float.Parse(SplitString[0]),float.Parse(SplitString[1]),float.Parse(SplitString[2]));

		}
		End = ToObj.transform.position+Off;

		Debug.Log ("Moving To "+End);	

		StartTime = Time.time;
	}
	
	public override void OnUpdate() {
		float TimeProgress = (Time.time-StartTime)/Timing;
		
		// Snapping to End makes the final position exact before the step is marked finished.
		if (TimeProgress > 1.0f) {
			Ob.transform.position = End;
			Finished();
		}
		
		Ob.transform.position = new Vector3(
			Mathf.SmoothStep(Start.x,End.x,TimeProgress),
			Mathf.SmoothStep(Start.y,End.y,TimeProgress),
			Mathf.SmoothStep(Start.z,End.z,TimeProgress));
	}
	
	public override void Reset() {
		Ob.transform.position = Start;
	}
	
	public override void Skip() {
		Ob.transform.position = End;
	}
}
