using UnityEngine;

/// <summary>
/// Pinning step. Target is never used, and it only signals completion.
/// </summary>
public class pinproperty : ScriptStep {
	public string Target;
	
	public override void Begin() {
		Finished();
	}
}
