/*
 * Step that sets the named object and all its descendants inactive, then finishes at once.
 */
using UnityEngine;

public class deactivate : ScriptStep {
	public string Target;
	
	public override void Begin() {
		GameObject TargetObject = Parent.GetObjectByName (Target);
		Deactivate (TargetObject);
		Finished ();
	}
	

	private void Deactivate(GameObject GO) {
		for (int i=0;i<GO.transform.GetChildCount();i++)
		{
			Deactivate(GO.transform.GetChild(i).gameObject);
		}
		
		GO.active = false;
	}
}
