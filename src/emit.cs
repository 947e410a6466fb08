/*
 * Step that starts Target's particle system and finishes only after the system has been seen
 * playing and then stopped, so a looping system does not finish on its own.
 */
using UnityEngine;

public class emit : ScriptStep {

	public string Target;

	private ParticleSystem Sys;
	private bool WasRunning;

	public override void Begin() {
		GameObject TargetObj = Parent.GetObjectByName(Target);
		Sys = TargetObj.GetComponent<ParticleSystem>();
		Sys.enableEmission = true;
		Sys.Play ();

		WasRunning = false;
	}

	public override void OnUpdate() {
		if (Sys.isPlaying) WasRunning = true;

		if (!Sys.isPlaying && WasRunning) {
			Debug.Log ("Emission Complete!");
			Finished();
		}
	}
}
