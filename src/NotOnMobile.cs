/*
 * Offers a recursive helper that destroys a GameObject after first visiting each of its children.
 */
using UnityEngine;

public class NotOnMobile : MonoBehaviour 
{
	void DestroyAllChildren(GameObject GO)
	{
		for (int i = 0; i < GO.transform.GetChildCount(); i++) 
		{
			var o = GO.transform.GetChild(i).gameObject;
			DestroyAllChildren(o);
		}

		Destroy(GO);
	}

	void Start () 
	{
		
	}

}
