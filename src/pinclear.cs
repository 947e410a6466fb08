/*
 * Script step that removes all pins, if a PinSet exists, then finishes.
 */
using UnityEngine;

public class pinclear : ScriptStep {
	public override void Begin() {
		PinSet.Clear();
		Finished();
	}
}
