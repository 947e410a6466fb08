/*
 * Adds an AnimationPosResponse with the parsed amount and ties it to this behaviour's enabled
 * state.
 */
using UnityEngine;

public class DynamicAnimate : DynamicBehaviour
{
	public string amount = "1";

	public override Created Apply()
	{
		var pivot = gameObject.AddComponent<AnimationPosResponse>();
		pivot.amount = ParseFloat(this.amount, "amount", pivot);

		Internals.Add(pivot);
		OnlyActiveWhenEnabled(pivot);

		return new Created(Internals.ToArray());
	}
}
