/*
 * Step that turns on emission of Target's particle system and finishes without waiting.
 */
using UnityEngine;

public class pulseemitter : ScriptStep {
	
	public string Target;
	
	public override void Begin() {
		GameObject TargetObj = Parent.GetObjectByName(Target);
		
		ParticleSystem PS = TargetObj.GetComponent<ParticleSystem>();
		PS.enableEmission = true;
		
		Finished();
	}
}
