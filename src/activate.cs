/*
 * Step that finds Target by a 'Parent/Child' path, sets it and all its descendants active, and
 * finishes in Begin.
 */
using UnityEngine;

public class activate : ScriptStep {

	public string Target = string.Empty;

	public override void Begin() {
		// Uses the inactive lookup, so a plain name without '/' yields null.
		GameObject TargetObject = Parent.GetInactiveObjectByName (Target);
		Activate (TargetObject);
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
