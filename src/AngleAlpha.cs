using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the layout ring's centre: the labels (TextMesh) of the ring's pointers fade with the angle
/// they make with the view, full on the side towards the camera and MinAlpha on the far side. A
/// label someone else is fading is left to them.
/// </summary>
public class AngleAlpha : MonoBehaviour
{
	public float MinAlpha = 0.2f;

	List<TextMesh> Labels = new List<TextMesh>();
	List<float> Set = new List<float>();

	/// <summary>
	/// Collects the labels of the pointer copies again (not the "Pointer" template).
	/// </summary>
	public void Reload()
	{
		Labels.Clear();
		Set.Clear();
		foreach (TextMesh T in GetComponentsInChildren<TextMesh>())
		{
			if (T.transform.parent == null || T.transform.parent.name == "Pointer")
				continue;
			Labels.Add(T);
			Set.Add(T.color.a);
		}
	}

	void LateUpdate()
	{
		Camera C = Camera.main;
		if (C == null)
			return;
		Vector3 View = (C.transform.position - transform.position).normalized;
		for (int i = Labels.Count - 1; i >= 0; i--)
		{
			TextMesh T = Labels[i];
			if (T == null || T.color.a != Set[i])
			{
				Labels.RemoveAt(i);
				Set.RemoveAt(i);
				continue;
			}
			float Facing = Vector3.Dot((T.transform.position - transform.position).normalized, View);
			Color Col = T.color;
			Col.a = Mathf.Lerp(MinAlpha, 1, (Facing + 1) / 2);
			T.color = Col;
			Set[i] = Col.a;
		}
	}
}
