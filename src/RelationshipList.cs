using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The walker's list panel: one row per object related to the walker's target, copied from
/// Template (a button with a RelModeButton and a Text), 30 units apart, reading "Name - phrase"
/// in the relationship's colour. Pressing a row moves the walker to that object.
/// </summary>
public class RelationshipList : MonoBehaviour
{
	public GameObject Template;

	List<GameObject> Rows = new List<GameObject>();

	public void Prepare(GameObject G)
	{
		foreach (GameObject R in Rows)
			Destroy(R);
		Rows.Clear();
		Template.SetActive(false);
		RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
		foreach (RelatedTo RT in G.GetComponents<RelatedTo>())
		{
			if (RT.Target == null)
				continue;
			GameObject Row = Instantiate(Template);
			Row.transform.SetParent(Template.transform.parent, false);
			Row.GetComponent<RectTransform>().anchoredPosition = Template.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, -30 * Rows.Count);
			Row.GetComponent<RelModeButton>().Target = RT.Target;
			Identity I = RT.Target.GetComponent<Identity>();
			string Label = I != null ? I.Name : RT.Target.name;
			Text T = Row.GetComponentInChildren<Text>(true);
			foreach (RelDetail D in RD.Relationships)
			{
				if (D.Name != RT.Relationship)
					continue;
				Label += " - " + (RT.Forwards ? D.ForwardsString : D.BackwardsString);
				T.color = D.Colour;
			}
			T.text = Label;
			Row.SetActive(true);
			Rows.Add(Row);
		}
	}
}
