/*
 * Drives the sibling Laminator's Perc from amount, which is read as a percentage. Each frame and
 * on enable, Perc becomes amount/100; disabling sets it back to zero. The Laminator lookup is
 * retried while it is still missing.
 */
using UnityEngine;

public class AnimationPosResponse : MonoBehaviour 
{
	private Laminator AnimationProvider;
	public float amount = 1f;
	
	void Start()
	{
		AnimationProvider = gameObject.GetComponent<Laminator>();
	}
	
	void Update()
	{
		if( AnimationProvider == null )
		{
			AnimationProvider = gameObject.GetComponent<Laminator>();
		}
		if( AnimationProvider != null )
		{
			// For example, amount 50 gives Perc 0.5.
			AnimationProvider.Perc = amount/100f;
		}
	}
	
	void OnDisable()
		{
			// Resets playback to the start when a Laminator was found.
			if( AnimationProvider != null )
				AnimationProvider.Perc = 0f;
		}
	
	void OnEnable()
	{
		if( AnimationProvider == null )
		{
			AnimationProvider = gameObject.GetComponent<Laminator>();
		}
		if( AnimationProvider != null )
			AnimationProvider.Perc = amount/100f;
	}
}
