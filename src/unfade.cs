/*
 * Script step that finishes at once and then brings the named object back to full alpha, with its
 * children unless AndChildren is anything other than yes.
 */
using UnityEngine;
using Scripted;

public class unfade : ScriptStep
{
	public string Target;
	public string AndChildren = "yes";

	// Use this for initialization
	public override void Begin()
	{
		Blocking = false;
		Finished();

		GameObject G = GameObject.Find(Target);
		if (G == null)
		{
			return;
		}

		bool GoChildren = true;
		if (AndChildren != "yes")
		{
			GoChildren = false;
		}

		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

		FS.UnFadeItem(G, GoChildren);
	}
}
