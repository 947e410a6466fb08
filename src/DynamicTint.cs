/*
 * Adds a TintResponse with the parsed flash rate and two colours, and registers it to run only
 * while this behaviour is enabled.
 */
using UnityEngine;

public class DynamicTint : DynamicBehaviour
{
	public string coloura = "1,0,0,1";
	public string colourb = "0,1,0,1";
	public string flashrate = "0";
	
	public override Created Apply()
	{	
		var tint = gameObject.AddComponent<TintResponse>();
		tint.FlashRate = ParseFloat(this.flashrate, "FlashRate", tint);
		tint.ColourA = ParseColour(this.coloura, "Colour", tint);
		tint.ColourB = ParseColour(this.colourb, "Colour", tint);
		Internals.Add(tint);
		OnlyActiveWhenEnabled(tint);
		return new Created(Internals.ToArray());
	}
}
