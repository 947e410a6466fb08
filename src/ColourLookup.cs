using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colour table of a discrete display mode: each whole value has a label and a colour.
/// </summary>
[Serializable]
public class ColourLookup
{
	[Serializable]
	public class Entry
	{
		public int Value;
		public string Label = string.Empty;
		public Color Colour = Color.white;
	}

	public List<Entry> Entries = new List<Entry>();
	// The colour of a value the table does not list.
	public Color Missing = Color.grey;

	public Color Get(int Value)
	{
		foreach (Entry E in Entries)
		{
			if (E.Value == Value)
				return E.Colour;
		}
		return Missing;
	}
}
