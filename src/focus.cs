/*
 * Step that sets the runner's FocusedObject, which GetObjectByName searches first; an empty Target
 * or "none" clears it.
 */
using UnityEngine;

public class focus : ScriptStep {

	public string Target;

	public override void Begin() {
		if (Target==string.Empty || Target=="none") {
			Parent.FocusedObject = null;
			Finished ();
			return;
		} else { 
			Parent.FocusedObject = GameObject.Find (Target);
			if (Parent.FocusedObject == null) {
				Debug.LogWarning("Instruction System: Focus Object '"+Target+"' Not Found");
			}
		}

		Finished ();
	}
}
