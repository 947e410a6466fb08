/*
 * Adds a Trailer set up from the parsed axis, cut, colour, tracking flag and sample rate. It also
 * adds a ToggleEffects labelled Show Trails / Hide Trails that controls the trailer.
 */
using UnityEngine;
using System.Linq;

public class DynamicTrace : DynamicBehaviour
{
	public string axis = "0,1,0";
	public string cut = "0.5";
	public string colour = "0,0,0.8,0.5";
	public string active = "1";
	public string updaterate = "1";
	
	public override Created Apply()
	{
		var trailer = gameObject.AddComponent<Trailer>();
		trailer.axis = ParseVector3(axis);
		trailer.cut = ParseFloat(cut);
		trailer.Colour = ParseColour(colour);
		trailer.Tracking = ParseBool(active, "Tracking", trailer);
		trailer.SampleRate = ParseFloat( this.updaterate );
		// The trailer starts off and is handed to the toggle as its only behaviour.
		trailer.enabled = false;
		
		var toggle = gameObject.AddComponent<ToggleEffects>();
		toggle.Name = "Show Trails";
		toggle.OnName = "Show Trails";
		toggle.OffName = "Hide Trails";
		toggle.Behaviours = new MonoBehaviour[] { trailer };
		
		Internals.Add(toggle);
		Internals.Add(trailer);
		OnlyActiveWhenEnabled(trailer);

		return new Created(Internals.ToArray());
	}
}
