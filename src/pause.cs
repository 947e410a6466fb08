/*
 * Blocking step that holds the script for time seconds, parsed from text, then finishes.
 */
using UnityEngine;

public class pause : ScriptStep {

	private float EndTime;
	public string time = "1";

	public override void Begin() {
		EndTime = Time.time+float.Parse (time);
		Blocking = true;
	}

	public override void OnUpdate() {
		if (Time.time>EndTime) {
			Blocking = false;
			Finished();
		}
	}
}
