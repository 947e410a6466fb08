/*
 * Step that activates only the named object itself, logs an error if it is missing, and finishes
 * at once.
 */
using UnityEngine;

public class enable : ScriptStep {

	public string Target;
	public string AndChildren;

	public override void Begin() {
		GameObject TargetObj = Parent.GetObjectByName (Target);
		if (TargetObj == null) {
			Debug.LogError("Could Not Find Target Object");
		} else {
			TargetObj.active = true;
		}


		Finished ();
	}
}
