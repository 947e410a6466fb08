/*
 * Script step that unpins the first pin named Target, then finishes.
 */
using UnityEngine;

public class unpinproperty : ScriptStep {
	public string Target = string.Empty;
	
	public override void Begin() {
		PinSet.Unpin(Target);
		Finished();
	}
}
