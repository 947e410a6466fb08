/*
 * Step that activates Obj and its descendants, places Obj at Target's position plus Offset, turns
 * it to face Target and finishes at once.
 */
using UnityEngine;

public class pointer : ScriptStep {

	public string Target;
	public string Obj;
	public string Offset;

	private Quaternion Start;
	private Quaternion End;

	public override void Begin() {
		GameObject PointerObj = Parent.GetObjectByName (Obj);
		GameObject TargetObj = Parent.GetObjectByName (Target);

		Activate(PointerObj);

		// Defaults to (1,1,1) when no offset is given.
		Vector3 Off = new Vector3(1,1,1);
		if (!string.IsNullOrEmpty(Offset)) {
			string[] SplitString = Offset.Split(',');
			Off = new Vector3(float.Parse(SplitString[0]),float.Parse(SplitString[1]),float.Parse(SplitString[2]));
			
		}

		// Example: with Target at (0,0,0) and Offset '0,1,0', the pointer sits at (0,1,0), looking
		// down at the target.
		PointerObj.transform.position = TargetObj.transform.position+Off;
		PointerObj.transform.LookAt (TargetObj.transform);

		Finished ();

	}

	private void Activate(GameObject GO) {
		for (int i=0;i<GO.transform.GetChildCount();i++)
		{
			Activate(GO.transform.GetChild(i).gameObject);
		}
		
		GO.active = true;
	}
	
	private void Deactivate(GameObject GO) {
		for (int i=0;i<GO.transform.GetChildCount();i++)
		{
			Deactivate(GO.transform.GetChild(i).gameObject);
		}
		
		GO.active = false;
	}
}
