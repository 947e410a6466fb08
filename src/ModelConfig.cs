/*
 * Loads the model file named by ModelName when the object starts and builds it as a child of this
 * object using AssetMaterial. It then scales the model so its largest bounds side is 10 units,
 * paints it mid grey, and moves it so its bounds centre sits at the world origin. Any name
 * containing ".fbx" is built through FBXCreator; every other name goes through OBJCreator.
 */
using UnityEngine;
using System;
using System.IO;


public class ModelConfig : MonoBehaviour
{
	
	public Material AssetMaterial;
	public string ModelName = string.Empty;

	private GameObject G;
	
	private void Start()
	{
		LoadM();
	}
	
	public void ChangeColor()
	{
		G.GetComponent<MeshRenderer>().material.SetColor("_Paint",new Color(255,255,255,255));
	}	
	
	public void OnGUI()
	{
	}
	

	
	
	private void LoadM()
	{
		StreamReader r = File.OpenText(ModelName);
		string Asset = r.ReadToEnd();
		r.Close();
		
		// Lower-casing first means "Model.FBX" also matches, and the test looks anywhere in the
		// name, not only at its end.
		if(ModelName.ToLower().IndexOf(".fbx")!=-1)
		{
			G = FBXCreator.CreateFromText(Asset,false);
			
			MeshRenderer[] Renders = G.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer R in Renders)
			{
				R.material = AssetMaterial;
			}
			
			G.GetComponent<Renderer>().material = AssetMaterial;
			G.transform.parent = gameObject.transform;
			G.transform.localPosition = Vector3.zero;
			Renders = G.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer R in Renders)
			{
				MeshFilter MF = R.gameObject.GetComponent<MeshFilter>();
				// Each child mesh gets a collider built from the same shared mesh its MeshFilter
				// draws. Only the FBX branch adds colliders.
				MeshCollider MC = R.gameObject.AddComponent<MeshCollider>();
				MC.sharedMesh = MF.sharedMesh;
			}
		}
		else
		{
			G = OBJCreator.CreateFromText(Asset,"ModelSample",false);
			
			G.GetComponent<Renderer>().material = AssetMaterial;
			G.transform.parent = gameObject.transform;
			G.transform.localPosition = Vector3.zero;
		}
		
		
		
		float ScaleFactor = 1.0f;
		float Maxed       = G.GetComponent<Renderer>().bounds.size.x;
		
		if( G.GetComponent<Renderer>().bounds.size.y > Maxed )
		{ Maxed = G.GetComponent<Renderer>().bounds.size.y; }
		
		if( G.GetComponent<Renderer>().bounds.size.z > Maxed )
		{ Maxed = G.GetComponent<Renderer>().bounds.size.z; }
		
		// Example: bounds of 2 x 5 x 1 give Maxed 5 and ScaleFactor 2, which makes the longest
		// side 10 units.
		ScaleFactor = 10.0f / Maxed;
		
		G.transform.localScale = new Vector3(ScaleFactor,ScaleFactor,ScaleFactor);
		G.transform.rotation = Quaternion.identity;
		
		
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		MR.material.SetColor("_Paint",new Color(0.50f,0.50f,0.50f,1));
		
		MeshRenderer[] Renders2 = G.GetComponentsInChildren<MeshRenderer>();
		
		foreach(MeshRenderer R in Renders2)
		{
			R.material.SetColor("_Paint",new Color(0.50f,0.50f,0.50f,1));
		}
		
		
		Bounds BTR = MR.bounds;
		// Subtracting the root renderer's world bounds centre shifts the model so that centre
		// lands on the world origin.
		G.transform.position = G.transform.position - (BTR.center);
		
	}
	
	
}
