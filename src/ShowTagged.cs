using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the core object: shows, fades or highlights every asset carrying a tag (Immune ones are left
/// alone). Escape takes all of it back.
/// </summary>
public class ShowTagged : MonoBehaviour, EscapableAction
{
	public float FadeAmount = 0.1f;

	List<TagVis> Shown = new List<TagVis>();

	public void Add(string Tag, TagVis.VisMode Mode)
	{
		foreach (Tagged T in FindObjectsOfType<Tagged>())
		{
			if (T.Immune || !T.IsTagged(Tag))
				continue;
			TagVis V = T.GetComponent<TagVis>();
			if (V == null)
			{
				V = T.gameObject.AddComponent<TagVis>();
				Shown.Add(V);
			}
			V.FadeAmount = FadeAmount;
			V.Show(Mode);
		}
		if (!Escapable.Contains(this))
			Escapable.AddEscapable(this, false);
	}

	public void Escaped()
	{
		Escapable.RemoveEscapable(this);
		foreach (TagVis V in Shown)
		{
			if (V != null)
				V.Remove();
		}
		Shown.Clear();
	}
}
