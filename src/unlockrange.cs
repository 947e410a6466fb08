/*
 * A script step that calls AutoRange on the core's DisplayModeBase, then Finished; without one it
 * logs and stops.
 */
using UnityEngine;

public class unlockrange : ScriptStep
{
	public override void Begin()
	{
		Blocking = false;

		DisplayModeBase Dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();

		if (Dmb == null)
		{
			Debug.Log ("Display Mode Base Not Found");

			return;
		}

		Dmb.AutoRange ();

		Debug.Log ("Unlocking Display Mode Range!");

		Finished();
	}
}
