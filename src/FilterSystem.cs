/*
 * Narrows the scene to the objects that match every active filter, where a filter is either a tag
 * or a relationship path to a chosen asset. Adding or removing a filter calls Reprocess, which
 * marks matches as FaderSystem exceptions and fades out everything else. Each added filter also
 * registers an escape token, so Escaped pops the newest filter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Scripted;

public class FilterSystem : MonoBehaviour, EscapableAction
{
	public class FilterDef
	{
		public enum FilterStyle
		{
			tag,
			relationship
		}

		public enum FilterRelDir
		{
			both,
			up,
			down
		}

		public FilterStyle Style;
		public string Key;
		/// <summary>
		/// The object a relationship filter leads to; null when no Identity matched the ID.
		/// </summary>
		public GameObject _asset;
		public FilterRelDir _dir;
		public string _relationship = string.Empty;
	}

	public List<FilterDef> Filters = new List<FilterDef>();

	public GameObject FilterUIControl;
	public ToggleSet Toggler;

	/// <summary>
	/// False until the first Reprocess with filters has run AllBut; after that, changes fade and
	/// unfade objects one by one.
	/// </summary>
	bool Active = false;

	public void AddTagFilter(string Tag)
	{
		string ExtToken = "T";
		FilterSystem.FilterDef FD = new FilterSystem.FilterDef();
		FD.Style = FilterSystem.FilterDef.FilterStyle.tag;
		FD.Key = Tag;
		Filters.Add(FD);
		ExtToken += Tag;

		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
		// DefaultAlpha 0 makes AllBut hide non-matching objects completely.
		FS.DefaultAlpha = 0;

		Reprocess();
		Escapable.AddEscapable(this, ExtToken);
	}

	public void AddRelationshipFilter(int ID, string Relationship, string Direction)
	{
		string ExtToken = "R";
		// The key looks like "42_Location_both" and doubles as the escape token after "R".
		string Key = ID.ToString() + "_" + Relationship + "_" + Direction;

		FilterSystem.FilterDef FD = new FilterSystem.FilterDef();
		FD.Style = FilterSystem.FilterDef.FilterStyle.relationship;
		FD.Key = Key;

		UnityEngine.Object[] Ents = FindObjectsOfType(typeof(GameObject));
		foreach (GameObject G in Ents)
		{
			Identity Ident = G.GetComponent<Identity>();
			// Only the first object whose Identity matches ID becomes the asset.
			if (Ident != null && Ident.ARDIID == ID)
			{
				FD._asset = G;
				break;
			}
		}

		FD._relationship = Relationship;
		// An unknown direction leaves _dir at its default value, both.
		try { FD._dir = (FilterSystem.FilterDef.FilterRelDir)Enum.Parse(typeof(FilterSystem.FilterDef.FilterRelDir), Direction); } catch { }


		Filters.Add(FD);
		ExtToken += Key;

		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
		FS.DefaultAlpha = 0;
		Reprocess();
		Escapable.AddEscapable(this, ExtToken);
	}

	/// <summary>
	/// Follows links named Rel from A, going forward when Dir allows down and backward when Dir
	/// allows up. Seen holds the objects that this walk has already left, so a cycle of links ends;
	/// the two walks that "both" starts each keep their own.
	/// </summary>
	private RelatedTo FindLinkBetween(GameObject A, GameObject B, FilterDef.FilterRelDir Dir, string Rel, HashSet<GameObject> Seen = null)
	{
		if (Seen == null) Seen = new HashSet<GameObject>();
		// Add returns false for an object already in Seen, which ends the walk there.
		if (!Seen.Add(A)) return null;
		RelatedTo[] R = A.GetComponents<RelatedTo>();
		foreach (RelatedTo Re in R)
		{
			if (Re.Relationship == Rel)
			{
				// Below the first step the last link must run the way the walk goes as well.
				if (Re.Target == B && (Dir == FilterDef.FilterRelDir.both || Re.Forwards == (Dir == FilterDef.FilterRelDir.down)))
				{
					return Re;
				}

				// A failure while following one link is ignored, and the next link is tried.
				try
				{
					if (Re.Forwards)
					{
						if (Dir == FilterDef.FilterRelDir.down || Dir == FilterDef.FilterRelDir.both)
						{
							RelatedTo DO = FindLinkBetween(Re.Target, B, FilterDef.FilterRelDir.down, Rel, Dir == FilterDef.FilterRelDir.both ? null : Seen);
							if (DO != null)
							{
								return DO;
							}
						}
					}
					else
					{
						if (Dir == FilterDef.FilterRelDir.up || Dir == FilterDef.FilterRelDir.both)
						{
							RelatedTo DO = FindLinkBetween(Re.Target, B, FilterDef.FilterRelDir.up, Rel, Dir == FilterDef.FilterRelDir.both ? null : Seen);
							if (DO != null)
							{
								return DO;
							}
						}
					}
				}
				catch
				{
				}
			}
		}

		return null;
	}

	private void Reprocess()
	{
		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

		// With no filters left, fades are cancelled and the filter UI is closed.
		if (Filters.Count == 0)
		{
			FS.Cancel();
			Toggler.CloseAll();
			FilterUIControl.SetActive(false);
			Active = false;
			return;
		}

		FilterUIControl.SetActive(true);
		FilterUIControl.GetComponent<FilterUI>().UpdateList();

		UnityEngine.Object[] Ents = FindObjectsOfType(typeof(GameObject));
		Tagged tagger = null;

		// Exceptions are rebuilt from scratch on every pass, so objects that stop matching lose
		// their protection.
		FS.Exceptions.Clear();

		foreach (GameObject G in Ents)
		{
			tagger = null;
			bool AllConditions = false;
			foreach (FilterDef D in Filters)
			{
				if (D.Style == FilterDef.FilterStyle.tag)
				{
					// Filters are ANDed together, and the first failure stops checking the rest.
					AllConditions = false;
					if (tagger == null)
					{
						tagger = G.GetComponent<Tagged>();
					}
					if (tagger != null)
					{
						foreach (string S in tagger.Tags)
						{
							if (S == D.Key)
							{
								AllConditions = true;
								break;
							}
						}
					}

					if (!AllConditions)
					{
						break;
					}
				}
				else if(D.Style == FilterDef.FilterStyle.relationship)
				{
					AllConditions = false;
					// The asset itself always passes its own relationship filter.
					if (D._asset == G)
					{
						AllConditions = true;
					}
					else
					{
						RelatedTo R2 = FindLinkBetween(G, D._asset, D._dir, D._relationship);
						
						if (R2 != null)
						{
							AllConditions = true;
							if (R2.LinkVia != null)
							{
								// The object a link passes through is kept visible as well.
								FS.AddException(R2.LinkVia);
							}
						}
					}

					if (!AllConditions)
					{
						break;
					}
				}
			}

			if (AllConditions)
			{
				FS.AddException(G);
				// Once the view is active, each object is set on its own: matches unfade, and the
				// rest fade straight to 0 without their children.
				if (Active)
				{
					FS.UnFadeItem(G);
				}
			}
			else
			{
				if (Active)
				{
					FS.FadeItem(G, 0, false);
				}
			}
		}

		// On the first pass, AllBut fades everything that is not an exception.
		if (!Active)
		{
			FS.AllBut(false);
			Active = true;
		}

		scriptperspective.Standalone("fadeexcepted", "auto");
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// Removes the first filter with this style and key, rebuilding the same escape token the add
	/// method registered.
	/// </summary>
	public void RemoveFilter(FilterDef.FilterStyle FS, string Key)
	{
		for (int i = 0; i < Filters.Count; ++i)
		{
			if (Filters[i].Style == FS)
			{
				if (Key == Filters[i].Key)
				{
					Filters.RemoveAt(i);
					string ExtString = "R";
					if (FS == FilterDef.FilterStyle.tag)
					{
						ExtString = "T";
					}

					ExtString += Key;
					Escapable.RemoveEscapable(this, ExtString);
					Reprocess();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Escape removes the most recently added filter and refreshes the view.
	/// </summary>
	public void Escaped()
	{
		if (Filters.Count > 0)
		{
			FilterDef FD = Filters[Filters.Count - 1];
			Filters.RemoveAt(Filters.Count - 1);
			Reprocess();
		}

		Escapable.RemoveEscapable(this, Escapable.EscapeKey);
	}
}
