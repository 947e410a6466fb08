/*
 * Walks a GameObject and all its descendants, replacing each renderer material whose name matches
 * a Desktop entry in Swap with that entry's Mobile material.
 */
using UnityEngine;

[System.Serializable]
public class SwapMat
{
	public Material Desktop;
	public Material Mobile;
}

public class MobileMaterial : MonoBehaviour 
{
    public SwapMat[] Swap;

	void SwapMaterials(GameObject GO)
	{
		if(GO.GetComponent<Renderer>()!=null)
		{
			// Check if it contains the material
			var mats = GO.GetComponent<Renderer>().materials;
			for (int i=0; i<mats.Length; i++)
			{
				var m = mats[i];
				// Materials read through the renderer are instance copies named like "Steel
				// (Instance)", so the suffix is stripped before comparing.
				var name = m.name.Replace(" (Instance)", string.Empty);

				foreach (var item in this.Swap)
				{
					if(name==item.Desktop.name)
					{
						mats[i] = item.Mobile;
					}
				}

			}

			GO.GetComponent<Renderer>().materials = mats;
		}

		for (int i = 0; i < GO.transform.GetChildCount(); i++) 
		{
			var o = GO.transform.GetChild(i).gameObject;
			SwapMaterials(o);
		}
	}

	void Start () 
	{

	}

}
