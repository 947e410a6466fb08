using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The legend panel of a discrete display mode: one row for each entry of Table, a copy of
/// Template (an Image with a Text below it) in the entry's colour and with its label, each row
/// RowHeight below the one before.
/// </summary>
public class DisplayModeLegend : MonoBehaviour
{
	public ColourLookup Table;
	public GameObject Template;
	public float RowHeight = 25;

	List<GameObject> Rows = new List<GameObject>();

	public void Refresh()
	{
		foreach (GameObject G in Rows)
			Destroy(G);
		Rows.Clear();
		if (Table == null || Template == null)
			return;
		Template.SetActive(false);
		foreach (ColourLookup.Entry E in Table.Entries)
		{
			GameObject Row = (GameObject)Instantiate(Template);
			Row.transform.SetParent(Template.transform.parent, false);
			Row.transform.localPosition = Template.transform.localPosition + new Vector3(0, -RowHeight * Rows.Count, 0);
			Row.name = E.Label;
			Row.SetActive(true);
			Row.GetComponentInChildren<Image>().color = E.Colour;
			Row.GetComponentInChildren<Text>().text = E.Label;
			Rows.Add(Row);
		}
	}
}
