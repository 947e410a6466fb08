/*
 * Highlights its object while Active by swapping the shader of one renderer material and feeding
 * it a colour and an amount. When Active goes false it restores the shader captured in Start.
 * WasActive limits the swap and the animation blend or stop to each transition.
 */
using UnityEngine;

public class ObjectiveObject : MonoBehaviour 
{
	public AnimationClip Anim;
	public Shader ReplacementShader;
	public int MaterialIndex;
	public bool Active;
	private bool WasActive;
	public Color Colour;
	public float Scale = 1.1f;

	private Shader BackupShader;

	[HideInInspector]
	public Alerter Alert;

	// Use this for initialization
	void Start () 
	{
		BackupShader = GetComponent<Renderer>().materials[MaterialIndex].shader;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Active)
		{
			if (!WasActive)
			{
				if (ReplacementShader != null)
				{
					GetComponent<Renderer>().materials[MaterialIndex].shader = ReplacementShader;
				}
				
				if (Anim != null)
					GetComponent<Animation>().Blend(Anim.name);

				WasActive = true;
			}

			// Colour and amount are re-sent every frame while active.
			GetComponent<Renderer>().materials[MaterialIndex].SetColor("_AlertColor", Colour);
			GetComponent<Renderer>().materials[MaterialIndex].SetFloat("_Amount", Scale);
		} else
		{
			if (WasActive)
			{
				if (Anim != null)
					GetComponent<Animation>().Stop(Anim.name);

				GetComponent<Renderer>().materials[MaterialIndex].shader = BackupShader;
			}

			WasActive = false;
		}
	}
}
