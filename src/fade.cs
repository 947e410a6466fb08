/*
 * Script step that fades the named object to Amount, including its children unless AndChildren is
 * anything other than yes; when no object has that name, it returns without calling Finished.
 */
using UnityEngine;
using Scripted;

public class fade : ScriptStep
{
	public string Target;
	public string Amount = "0.1";
	public string AndChildren = "yes";

	// Use this for initialization
	public override void Begin()
	{
		Blocking = false;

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

		float TheAmount = float.Parse(Amount);

		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

		FS.FadeItem(G, TheAmount, GoChildren);
		Finished();
	}
}
