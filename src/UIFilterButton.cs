/*
 * A click removes the filter matching this button's style and key from the filter system.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFilterButton : MonoBehaviour {

	public FilterSystem.FilterDef FD;

	void Start ()
	{
	}

	public void Click()
	{
		FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
		FS.RemoveFilter(FD.Style, FD.Key);
	}
}
