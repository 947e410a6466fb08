using UnityEngine;

/// <summary>
/// Marks an object whose history is drawn by its INonTrivialHistory Target; history playback
/// finds these markers under every root object.
/// </summary>
public class NonTrivialHistory : MonoBehaviour
{
	public INonTrivialHistory Target;

	/// <summary>
	/// Adds the marker to the target's own object, once per target.
	/// </summary>
	public static void Enable(INonTrivialHistory T)
	{
		Component C = T as Component;
		if (C == null)
			return;
		foreach (NonTrivialHistory N in C.GetComponents<NonTrivialHistory>())
		{
			if (N.Target == T)
				return;
		}
		C.gameObject.AddComponent<NonTrivialHistory>().Target = T;
	}
}
