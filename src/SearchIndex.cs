using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Index of the searchable assets (their Identity), on the core object. A search matches names
/// without regard to case, and also the asset ID when the text is a number.
/// </summary>
public class SearchIndex : MonoBehaviour
{
	public class SearchResult
	{
		public GameObject GO;

		public SearchResult(GameObject G)
		{
			GO = G;
		}
	}

	List<Identity> Index = new List<Identity>();

	/// <summary>
	/// Reads the searchable Identities of the scene again.
	/// </summary>
	public void Reload()
	{
		Index.Clear();
		foreach (Identity I in FindObjectsOfType<Identity>())
		{
			if (I.Searchable)
				Index.Add(I);
		}
	}

	static SearchIndex Get()
	{
		SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
		if (SI == null)
		{
			SI = DataCore.GetCore().AddComponent<SearchIndex>();
			SI.Reload();
		}
		return SI;
	}

	public static void Refresh()
	{
		Get().Reload();
	}

	public static SearchResult[] Search(string Text, bool Secondaries, bool Exact)
	{
		return Get().SearchFor(Text, Secondaries, Exact);
	}

	/// <summary>
	/// Assets whose name holds Text (is Text, when Exact), whole-name matches first; parts of
	/// other assets (Secondary) only when Secondaries is set.
	/// </summary>
	public SearchResult[] SearchFor(string Text, bool Secondaries, bool Exact)
	{
		List<SearchResult> Whole = new List<SearchResult>();
		List<SearchResult> Part = new List<SearchResult>();
		string T = Text.Trim().ToLowerInvariant();
		foreach (Identity I in Index)
		{
			if (I == null || (I.Secondary && !Secondaries))
				continue;
			string N = I.Name.ToLowerInvariant();
			if (N == T || I.ARDIID.ToString() == T)
				Whole.Add(new SearchResult(I.gameObject));
			else if (!Exact && T != string.Empty && N.Contains(T))
				Part.Add(new SearchResult(I.gameObject));
		}
		Whole.AddRange(Part);
		return Whole.ToArray();
	}

	/// <summary>
	/// The objects of asset ID, the asset itself before its parts.
	/// </summary>
	public SearchResult[] SearchForID(int ID)
	{
		List<SearchResult> R = new List<SearchResult>();
		foreach (Identity I in Index)
		{
			if (I != null && I.ARDIID == ID)
				R.Insert(I.Secondary ? R.Count : 0, new SearchResult(I.gameObject));
		}
		return R.ToArray();
	}
}
