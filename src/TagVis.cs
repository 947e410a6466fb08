using UnityEngine;

/// <summary>
/// How ShowTagged shows one tagged object: brought back in (shown), faded, or highlighted (its
/// materials tinted with Highlight). Remove puts the object back as it was.
/// </summary>
public class TagVis : MonoBehaviour
{
	public enum VisMode { shown, faded, highlighted }

	public VisMode Mode;
	public Color Highlight = new Color(1f, 0.8f, 0f, 1f);
	public float FadeAmount = 0.1f;

	Color[] Original;

	public void Show(VisMode M)
	{
		Restore();
		Mode = M;
		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
		if (M == VisMode.faded)
		{
			FS.FadeItem(gameObject, FadeAmount, true);
			return;
		}
		FS.UnFadeItem(gameObject);
		Renderer R = GetComponent<Renderer>();
		if (M != VisMode.highlighted || R == null)
			return;
		Material[] Mats = R.materials;
		Original = new Color[Mats.Length];
		for (int i = 0; i < Mats.Length; i++)
		{
			Original[i] = Mats[i].GetColor("_Color");
			Mats[i].SetColor("_Color", Highlight);
		}
	}

	void Restore()
	{
		Renderer R = GetComponent<Renderer>();
		if (Original != null && R != null)
		{
			Material[] Mats = R.materials;
			for (int i = 0; i < Mats.Length && i < Original.Length; i++)
				Mats[i].SetColor("_Color", Original[i]);
		}
		Original = null;
		if (Mode == VisMode.faded)
			DataCore.GetCore().GetComponent<FaderSystem>().UnFadeItem(gameObject);
		Mode = VisMode.shown;
	}

	public void Remove()
	{
		Restore();
		Destroy(this);
	}
}
