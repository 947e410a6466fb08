/*
 * Adds an AnimationSpeedResponse with the parsed speed. maxspeed keeps the response's default of
 * 1, and the Laminator's loop setting is left as it is.
 */
using UnityEngine;

public class DynamicAnimateOneShot : DynamicBehaviour
{
	public string speed = "1";
	
	public override Created Apply()
	{
		var pivot = gameObject.AddComponent<AnimationSpeedResponse>();
		pivot.speed = ParseFloat(this.speed, "speed", pivot);

		Internals.Add(pivot);
		OnlyActiveWhenEnabled(pivot);

		return new Created(Internals.ToArray());
	}
}
