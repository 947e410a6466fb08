using System.Collections.Generic;
using UnityEngine;

public class DynamicTranslucentInVisionMode : DynamicBehaviour
{
	public string colour = "";
	public string mode = "Temperature";
	public string children = "1";
	
	public override Created Apply()
	{
		List<GameObject> GOList = new List<GameObject>();
		GOList.Add( gameObject );
		
		Material translucentmat = (Material)Resources.Load("Materials/TranslucentAsset");
		// Only "1" takes in child renderers; any other value affects just this object.
		if( children == "1" )
		{
			MeshRenderer[] Renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
			foreach( MeshRenderer mr in Renderers )
			{
				if( mr.gameObject == gameObject )
					continue;
				GOList.Add( mr.gameObject );
			}
		}
		DisplayMode DMode = null;
		foreach( GameObject obj in GOList )
		{
			DisplayMode displayMode = obj.AddComponent<DisplayMode>();
			obj.tag = "Visualisation";
			if( DMode == null )
				DMode = displayMode;
			
			// Each object gets its own copy of the material, so each keeps its own colour.
			displayMode.Mat = new Material( translucentmat);
			if( colour == string.Empty )
			{
				// An empty colour keeps the object's current _Paint; an object without a
				// MeshRenderer keeps the material's own.
				MeshRenderer own = obj.GetComponent<MeshRenderer>();
				if( own != null )
				{
					Color c = own.material.GetColor( "_Paint" );
					displayMode.Mat.SetColor( "_Paint" , c );
				}
			}
			else
			{
				Color c = ParseColour( colour );
				displayMode.Mat.SetColor( "_Paint" , c );
			}
			displayMode.Name = mode;
		
			Internals.Add( displayMode );
			OnlyActiveWhenEnabled( displayMode );
		}
		
		// The list is reloaded only when children were added.
		if( GOList.Count > 1 )
		{
			DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
			DMB.ReloadObjectList();
		}
		
		return new Created(Internals.ToArray());
	}
}
