/*
 * Activation calls FindAsset for asset hits and HighlightAsset for tag hits, passing the stored ID
 * in both cases.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISearchButton : MonoBehaviour {

	public enum HitType { asset, tag };
	public HitType Style;

	public string ID = string.Empty;

	public SearchUI Parent;

	public void Activate()
	{
		if (Style == HitType.asset)
			Parent.FindAsset(ID);
		else
			Parent.HighlightAsset(ID);
	}
	public void DeActivate()
	{
	}
}
