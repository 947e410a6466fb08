using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The actions an object offers right now (its ready interactions, in component order), run by name.
/// </summary>
public class Interactor
{
	public GameObject Target;
	public List<Interaction> IList = new List<Interaction>();

	public Interactor()
	{
	}

	public Interactor(GameObject G)
	{
		Target = G;
		foreach (Interaction I in G.GetComponents<Interaction>())
		{
			if (I.isReady())
				IList.Add(I);
		}
	}

	public void Interact(string Name)
	{
		foreach (Interaction I in IList)
		{
			// A toggle renames itself after each press, while a panel row keeps the name it was
			// built with, so either of its names reaches it.
			ToggleEffects T = I as ToggleEffects;
			if (I.Name == Name || (T != null && (T.OnName == Name || T.OffName == Name)))
			{
				I.Interact(this);
				return;
			}
		}
		Debug.LogWarning("No Action Named " + Name);
	}
}
