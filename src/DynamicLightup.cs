/*
 * Adds a LightUpResponse set up from the parsed flash rate and colour. It then replaces the
 * object's materials with the Light material from Resources and tints that material.
 */
using UnityEngine;

public class DynamicLightup : DynamicBehaviour
{
	public string colour = "1,0,0,1";
	public string flashrate = "0";

	public override Created Apply()
	{
		var lightup = gameObject.AddComponent<LightUpResponse>();
		lightup.FlashRate = ParseFloat(this.flashrate, "FlashRate", lightup);
		lightup.Colour = ParseColour(this.colour, "Colour", lightup);
		Internals.Add(lightup);
		OnlyActiveWhenEnabled(lightup);
		Material mat = (Material)Resources.Load("Materials/Light");
		MeshRenderer gomeshren = gameObject.GetComponent<MeshRenderer>();
		gomeshren.materials = new Material[] { mat };
		gomeshren.material.color = lightup.Colour;
		// _Paint takes the same RGB with alpha zero, while the main colour keeps the parsed alpha.
		gomeshren.material.SetColor( "_Paint" , new Color( lightup.Colour.r , lightup.Colour.g , lightup.Colour.b , 0f ) );
		
		return new Created(Internals.ToArray());
	}
}
