using UnityEngine;

/// <summary>
/// Pinning step: pins the shared property named Target.
/// </summary>
public class pinproperty : ScriptStep {
	public string Target;
	
	public override void Begin() {
		PinSet.Pin(Target);
		Finished();
	}
}
