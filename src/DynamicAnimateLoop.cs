/*
 * Adds an AnimationSpeedResponse with the parsed speed and maxspeed. It switches the sibling
 * Laminator to looping and registers the response to run only while this behaviour is enabled.
 */
using UnityEngine;

public class DynamicAnimateLoop : DynamicBehaviour
{
	public string speed = "1";
	public string maxspeed = "10";
	
	public override Created Apply()
	{
		var pivot = gameObject.AddComponent<AnimationSpeedResponse>();
		pivot.speed = ParseFloat(this.speed, "speed", pivot);
		pivot.maxspeed = ParseFloat(this.maxspeed, "maxspeed", pivot);
		// set loop setting of laminator to true
		gameObject.GetComponent<Laminator>().Loop = true;
		Internals.Add(pivot);
		OnlyActiveWhenEnabled(pivot);

		return new Created(Internals.ToArray());
	}
}
