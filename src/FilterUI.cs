using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The filter panel: one row per active filter, copied from Template (a button with a
/// UIFilterButton and a Text), 30 units apart. Pressing a row removes its filter.
/// </summary>
public class FilterUI : MonoBehaviour
{
	public GameObject Template;

	List<GameObject> Rows = new List<GameObject>();

	public void UpdateList()
	{
		foreach (GameObject G in Rows)
			Destroy(G);
		Rows.Clear();
		Template.SetActive(false);
		FilterSystem FS = DataCore.GetCore().GetComponent<FilterSystem>();
		foreach (FilterSystem.FilterDef FD in FS.Filters)
		{
			GameObject Row = Instantiate(Template);
			Row.transform.SetParent(Template.transform.parent, false);
			Row.GetComponent<RectTransform>().anchoredPosition = Template.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, -30 * Rows.Count);
			Row.GetComponent<UIFilterButton>().FD = FD;
			string Label = "Tagged '" + FD.Key + "'";
			if (FD.Style == FilterSystem.FilterDef.FilterStyle.relationship)
			{
				Identity I = FD._asset != null ? FD._asset.GetComponent<Identity>() : null;
				Label = FD._relationship + " of " + (I != null ? I.Name : FD.Key);
			}
			Row.GetComponentInChildren<Text>(true).text = Label;
			Row.SetActive(true);
			Rows.Add(Row);
		}
	}
}
