/*
 * A script step that calls LockCurrentRange on the core's DisplayModeBase, then Finished; without
 * one it logs and returns before Finished.
 */
using UnityEngine;

public class lockcurrentrange : ScriptStep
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

		Dmb.LockCurrentRange ();

		Debug.Log ("Locking Display Mode Range!");

		Finished();
	}
}
