/*
 * Script step that fades every non-immune object tagged Tag to the fader's DefaultAlpha, leaving
 * out children, and registers immune tagged objects as exceptions.
 */
using UnityEngine;
using System;
using Scripted;

public class fadetag : ScriptStep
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
					FS.FadeItem(G, FS.DefaultAlpha, false);
				}
			}
		}

		Finished();
	}
}
