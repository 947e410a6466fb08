/*
 * Fades an object and its descendants by camera distance, opaque at Min or closer and transparent
 * at Max, writing alpha into each renderer's _LineColor and disabling renderers whose alpha is not
 * above zero.
 */
using UnityEngine;

public class ProxAlpha : MonoBehaviour {

	float Alpha = 0;
	public float Min = 1.0f;
	public float Max = 2.0f;
	void Update()
	{
		float MaxD = (this.transform.position - Camera.main.transform.position).magnitude;

		MaxD = MaxD - Min;
		if(MaxD < 0)
			MaxD = 0;

		// With Min 1 and Max 2, a distance of 1.5 gives MaxD 0.5 and alpha 0.5; beyond Max alpha
		// goes negative.
		float Alpha = 1.0f -(MaxD/(Max - Min));


		this.Alpha = Alpha;
		UpdateChildren (gameObject);
	}

	void UpdateChildren(GameObject G)
	{
		if(G.GetComponent<Renderer>() != null)
		{
			if(Alpha > 0)
				G.GetComponent<Renderer>().enabled = true;
			else
				G.GetComponent<Renderer>().enabled = false;

			Color C = G.GetComponent<Renderer>().material.GetColor("_LineColor");
			G.GetComponent<Renderer>().material.SetColor("_LineColor", new Color(C.r, C.g, C.b, Alpha));
		}
		for(int i = 0; i < G.transform.GetChildCount(); i ++)
		{
			UpdateChildren(G.transform.GetChild (i).gameObject);
		}
	}
}
