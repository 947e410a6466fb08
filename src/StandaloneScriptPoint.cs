/*
 * Runs one ScriptStep outside a script: a new GameObject begins the step, ticks OnUpdate every
 * frame and destroys itself once the step completes.
 */
using UnityEngine;

public class StandaloneScriptPoint : MonoBehaviour {

	public ScriptStep Step;

	public static GameObject RunScriptStep(ScriptStep SS) {
		GameObject GO = new GameObject ();
		StandaloneScriptPoint SSP = GO.AddComponent<StandaloneScriptPoint> ();
		SSP.Step = SS;
		SSP.Step.Begin ();

		return GO;
	}

	// Update is called once per frame
	void Update () {
		Step.OnUpdate ();

		if (Step.Complete) {
			Destroy(this.gameObject);
		}
	}
}
