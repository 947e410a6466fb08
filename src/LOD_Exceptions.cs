using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The objects held at full detail while a display mode or a relationship view shows them. The
/// scenes have no level-of-detail groups, so keeping the set is all there is to it.
/// </summary>
public class LOD_Exceptions
{
	List<GameObject> Forced = new List<GameObject>();

	public void Force(GameObject G)
	{
		if (G != null && !Forced.Contains(G))
			Forced.Add(G);
	}

	public void UnForce(GameObject G)
	{
		Forced.Remove(G);
	}

	public void Clear()
	{
		Forced.Clear();
	}

	/// <summary>
	/// Lets every object outside the set drop its detail; without level-of-detail groups there is
	/// none to drop.
	/// </summary>
	public void HideOthers()
	{
	}
}
