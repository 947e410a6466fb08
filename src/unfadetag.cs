/*
 * Script step that unfades every non-immune object tagged Tag, together with its children, and
 * registers immune tagged objects as exceptions; the fader brings each back to full alpha over one
 * second.
 */
using UnityEngine;
using System;
using Scripted;

public class unfadetag : ScriptStep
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
					FS.UnFadeItem(G);
				}
			}
		}

		Finished();
	}
}
