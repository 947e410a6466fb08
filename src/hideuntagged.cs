/*
 * Script step that hides everything not carrying Tag: immune and tagged objects become exceptions,
 * and AllBut(true) then fades all other objects to Amount while sparing the exceptions'
 * descendants.
 */
using UnityEngine;
using System;
using Scripted;

public class hideuntagged : ScriptStep
{
	public string Tag;
	FaderSystem FS;
	public string Amount = "0.05";

	// Use this for initialization
	public override void Begin()
	{
		Blocking = false;

		FS = DataCore.GetCore().GetComponent<FaderSystem>();

		UnityEngine.Object[] Ents = FindObjectsOfType(typeof(GameObject));

		foreach (GameObject G in Ents)
		{
			Tagged t = G.GetComponent<Tagged>();

			if (t != null)
			{
				if (t.Immune)
				{
					FS.AddException(G);
				}
				else if (t.IsTagged(Tag))
				{
					FS.AddException(G);
				}
			}
		}

		float TheAmount = .05f;
		// Amount is parsed with float.Parse, so text that is not a number throws here.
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
			ExceptChildren(C);
		}
	}
}
