using UnityEngine;

public class OnlyOnMobile : MonoBehaviour 
{
	/// <summary>
	/// Destroys GO and all of its descendants.
	/// </summary>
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
		// On non-mobile platforms, Start destroys this object together with all of its children.
#if !UNITY_IPHONE && !UNITY_ANDROID
		DestroyAllChildren(this.gameObject);
#endif
	}

}
