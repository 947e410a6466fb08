/*
 * Script step that cancels all fades, so every faded object returns to full alpha and the skybox
 * comes back.
 */
using UnityEngine;
using Scripted;

public class unhideeverything : ScriptStep
{
	FaderSystem FS;
	// Use this for initialization
	public override void Begin()
	{
		Blocking = false;

		FS = DataCore.GetCore().GetComponent<FaderSystem>();
		FS.Cancel();
		Debug.Log("Everything should now be back to normal!");
		Finished();
	}
}
