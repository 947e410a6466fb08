/*
 * A script step that passes minimum and maximum, 0 and 100 by default, to the DisplayModeBase's
 * LockRange, then calls Finished.
 */
using UnityEngine;

public class lockrange : ScriptStep
{
	public string minimum = "0";
	public string maximum = "100";

	public override void Begin()
	{
		Blocking = false;

		// float.Parse throws on text that is not a number, before the DisplayModeBase lookup.
		float Mini = float.Parse(minimum);
		float Maxi = float.Parse(maximum);

		DisplayModeBase Dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();

		if (Dmb == null)
		{
			Debug.Log ("Display Mode Base Not Found");

			return;
		}

		Dmb.LockRange (Mini, Maxi);

		Finished();
	}
}
