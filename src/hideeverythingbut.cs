/*
 * Script step that fades everything except Target and its descendants to Amount: Target becomes an
 * exception, and AllBut(true) spares all descendants of every exception. When Target is not found,
 * it returns before calling Finished.
 */
using UnityEngine;
using Scripted;

public class hideeverythingbut : ScriptStep
{
	public string Target;
	FaderSystem FS;
	public string AndChildren = "yes";
	public string Amount = "0.05";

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

		FS = DataCore.GetCore().GetComponent<FaderSystem>();
			
		FS.AddException(G);

		float TheAmount = .05f;
		TheAmount = float.Parse(Amount);
		FS.DefaultAlpha = TheAmount;
		FS.AllBut(true);
		Finished();
	}

	private void ExceptChildren(GameObject G)
	{
		for (int i = 0; i < G.transform.GetChildCount(); ++i)
		{
			GameObject C = G.transform.GetChild(i).gameObject;

			FS.AddException(C);
		}
	}
}
