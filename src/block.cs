using UnityEngine;

public class block : ScriptStep {

	public override void Begin() {
		// Never finishes, so a resource script holds on its last state until Escape stops it.
		Blocking = true;
	}
}
