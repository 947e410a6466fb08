/*
 * Drives the sibling Laminator's Speed as a percentage of maxspeed. Enabling starts playback from
 * the end that matches the sign of speed. Disabling puts Perc at one end and reverses the speed.
 */
using UnityEngine;

public class AnimationSpeedResponse : MonoBehaviour 
{
	private Laminator AnimationProvider;
	public float speed = 100f, maxspeed = 1f;
	
	void Start()
	{
		AnimationProvider = gameObject.GetComponent<Laminator>();
	}
	
	void Update()
	{
		// For example, speed 50 with maxspeed 2 gives 1.
		float sp = maxspeed * (speed/100f);
		AnimationProvider.Speed = sp;
	}
	
	void OnDisable()
	{
		float sp = maxspeed;
		if( sp > 0f )
		{
			AnimationProvider.Perc = 1f;
			AnimationProvider.Speed = -sp;
		}
		else
		{
			AnimationProvider.Perc = 0f;
			AnimationProvider.Speed = -sp;
		}
	}
	
	void OnEnable()
	{
		if( AnimationProvider == null )
		{
			AnimationProvider = gameObject.GetComponent<Laminator>();
		}
		float sp = maxspeed * (speed/100f);
		// A positive speed plays forward from 0; zero or a negative speed starts at 1.
		if( speed > 0f )
		{
			AnimationProvider.Perc = 0f;
			AnimationProvider.Speed = sp;
		}
		else
		{
			AnimationProvider.Perc = 1f;
			AnimationProvider.Speed = sp;
		}
	}
}
